using System;
using CALBEREL.Atlas.Web.ServerPush.Base;
using Newtonsoft.Json;

namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Single instance; entries are only written when server event logging is enabled in the settings.
	/// </summary>
	public class LogServerEvents : Log, ILogServerEvents
	{
		private static readonly LogServerEvents instance;

		// Constructor(s)

		static LogServerEvents()
		{
			instance = new LogServerEvents();
		}

		private LogServerEvents()
		{
		}

		public static LogServerEvents Instance => instance;

		// Properties

		private bool LoggingEnabledForServerEvents
		{
			get
			{
				try
				{
					return Settings.Settings.LoggingEnabledForServerEvents;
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
			if (!LoggingEnabledForServerEvents)
				return;

			Write(LogSources.ServerEvents, description(), LogLevels.Information.ToString());
		}

		public void Write(Func<string> description, Exception exception)
		{
			Write(LogSources.ServerEvents, description(), exception, LogLevels.Error.ToString());
		}

		/// <summary>
		/// The result is appended to the description as JSON.
		/// </summary>
		public void Write(Func<string> description, Result result)
		{
			if (!LoggingEnabledForServerEvents)
				return;

			Write(LogSources.ServerEvents, description().Trim().TrimEnd('.') + ". Result = [" + JsonConvert.SerializeObject(result) + "]", LogLevels.Information.ToString());
		}
	}
}
