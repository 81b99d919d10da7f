/*
 * Adapts Microsoft.Extensions.Logging calls onto an ILogWithLevel sink. Every message is prefixed
 * with "Hub:". Log levels fold into three outputs: error, warning and info. The threshold given at
 * construction is exposed only through IsEnabled. Log does not check it itself.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using Microsoft.Extensions.Logging;


namespace SoldeTor.Utility.Hub
{
    public class HubLogger : ILogger
    {
        private readonly LogLevel _logLevel;
        private ILogWithLevel _log;

        public HubLogger(LogLevel logLevel, ILogWithLevel log)
        {
                                                                 
            _logLevel = logLevel;
            _log = log; 
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The formatter runs only when an exception is present. Otherwise the state's own
            // ToString text is logged.
            var message = ((exception != null) && (formatter != null)) ? formatter(state, exception) : state.ToString();
            // Error and Critical go to Error2. Warning goes to Warn2. Information, Debug and Trace
            // all fall through to Info2.
            if (logLevel >= LogLevel.Error)
            {
                _log.Error2(exception, $"Hub:{message}");
            }
            else if (logLevel >= LogLevel.Warning)
            {
                _log.Warn2($"Hub:{message}");
            }
            else
            {
                _log.Info2($"Hub:{message}");
            }                                                             
        }

        /// <summary>
        /// The check is inclusive. With a threshold of Warning, Warning, Error and Critical are
        /// enabled.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= _logLevel;

        /// <summary>
        /// Scopes are not tracked. Each call returns a fresh object whose Dispose does nothing.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => new EndScope();

        public class EndScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}
