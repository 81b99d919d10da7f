using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Android
{
    /// <summary>
    /// The Android head's handler factory: the shared handlers (untrusted SSL, bearer token) with the
    /// platform's log.
    /// </summary>
    public class HttpClientHandlerFactory : CALBEREL.SoldeTor.Environment.Core.HttpClientHandlerFactory
    {
        public HttpClientHandlerFactory(ILogWithLevel log) : base(log)
        {
        }
    }
}
