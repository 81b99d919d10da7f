using System;

namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Single instance; entries are only written when uncategorized logging is enabled in the settings.
	/// </summary>
	public class LogUncategorized : Log, ILog
	{
		private static readonly LogUncategorized instance;

		// Constructor(s)

		static LogUncategorized()
		{
			instance = new LogUncategorized();
		}

		private LogUncategorized()
		{
		}

		public static LogUncategorized Instance => instance;

		// Properties

		private bool LoggingEnabledForUncategorized
		{
			get
			{
				try
				{
					return Settings.Settings.LoggingEnabledForUncategorized;
				}
				catch
				{
					return false;
				}
			}
		}

		// Public methods

		public void Write(Func<string> description)
		{
			if (!LoggingEnabledForUncategorized)
				return;

			Write(LogSources.Uncategorized, description(), LogLevels.Information.ToString());
		}

		public void Write(Func<string> description, Exception exception)
		{
			Write(LogSources.Uncategorized, description(), exception, LogLevels.Error.ToString());
		}
	}
}
