/*
 * Hands out HubLogger instances that all share one threshold and one ILogWithLevel sink.
 */
using CALBEREL.SoldeTor.Logging;
using Microsoft.Extensions.Logging;


namespace SoldeTor.Utility.Hub
{
    public class HubLoggerProvider : ILoggerProvider
    {
        private readonly LogLevel _logLevel;
        private ILogWithLevel _log;

        public HubLoggerProvider(LogLevel logLevel, ILogWithLevel log)
        {
            _logLevel = logLevel;
            _log = log;
        }

        /// <summary>
        /// The category name is ignored, so every category logs identically.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => 
            new HubLogger(_logLevel, _log);

        /// <summary>
        /// The provider owns no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
