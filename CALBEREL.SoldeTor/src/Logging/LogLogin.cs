/*
 * Process-wide login logger, created once by the static constructor and reached through Instance;
 * it writes entries through the inherited Log writer under the Login source.
 */
using System;

using CALBEREL.SoldeTor.Settings;

namespace CALBEREL.SoldeTor.Logging
{
	public class LogLogin : Log, ILogLogin
	{
		private static readonly ILogLogin instance;

		// Constructor(s)

		static LogLogin()
		{
			instance = new LogLogin();
		}

		private LogLogin()
		{
		}

		public static ILogLogin Instance => instance;

		// Properties

        private bool LoggingEnabledForLogin
        {
            get
            {
                try
                {
                    // A failure to read the setting counts as disabled, so this getter does not
                    // throw.
                    return Settings.Settings.LoggingEnabledForLogin;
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
            // The check happens before description() runs, so no message is built when logging is
            // off; the exception overload below skips this check and always writes at Error level.
            if (!LoggingEnabledForLogin)
                return;

            // Log level information, but we can keep the possibility to use level error.
            Write(LogSources.Login, description(), LogLevels.Information.ToString());
		}

		public void Write(Func<string> description, Exception exception)
		{
            Write(LogSources.Login, description(), exception, LogLevels.Error.ToString());
        }
	}
}
