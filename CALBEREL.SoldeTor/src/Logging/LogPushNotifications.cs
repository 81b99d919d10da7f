using System;

namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Single instance; entries are only written when push notification logging is enabled in the settings.
	/// </summary>
	public class LogPushNotifications : Log, ILog
	{
		private static readonly LogPushNotifications instance;

		// Constructor(s)

		static LogPushNotifications()
		{
			instance = new LogPushNotifications();
		}

		private LogPushNotifications()
		{
		}

		public static LogPushNotifications Instance => instance;

		// Properties

		private bool LoggingEnabledForPushNotifications
		{
			get
			{
				try
				{
					return Settings.Settings.LoggingEnabledForPushNotifications;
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
			if (!LoggingEnabledForPushNotifications)
				return;

			Write(LogSources.PushNotifications, description(), LogLevels.Information.ToString());
		}

		public void Write(Func<string> description, Exception exception)
		{
			Write(LogSources.PushNotifications, description(), exception, LogLevels.Error.ToString());
		}
	}
}
