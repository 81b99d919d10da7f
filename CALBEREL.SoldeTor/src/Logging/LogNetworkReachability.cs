using System;

namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Single instance; entries are only written when network reachability logging is enabled in the
	/// settings. Instance adds the level-tagged methods through <see cref="LogAdapterWithLevel"/>.
	/// </summary>
	public class LogNetworkReachability : Log, ILog
	{
		private static readonly ILogWithLevel instance;

		// Constructor(s)

		static LogNetworkReachability()
		{
			instance = new LogAdapterWithLevel(new LogNetworkReachability());
		}

		private LogNetworkReachability()
		{
		}

		public static ILogWithLevel Instance => instance;

		// Properties

		private bool LoggingEnabledForNetworkReachability
		{
			get
			{
				try
				{
					return Settings.Settings.LoggingEnabledForNetworkReachability;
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
			if (!LoggingEnabledForNetworkReachability)
				return;

			Write(LogSources.NetworkReachability, description(), LogLevels.Information.ToString());
		}

		public void Write(Func<string> description, Exception exception)
		{
			Write(LogSources.NetworkReachability, description(), exception, LogLevels.Error.ToString());
		}
	}
}
