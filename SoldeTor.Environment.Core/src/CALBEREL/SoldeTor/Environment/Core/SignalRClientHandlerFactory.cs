using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Environment.Core
{
    /// <summary>
    /// Handlers for the SignalR hub connection: the hub client sends the token from its own
    /// AccessTokenProvider and reads the status itself, so the secure handler is the plain
    /// transport handler.
    /// </summary>
    public class SignalRClientHandlerFactory : HttpClientHandlerFactory
    {
        public SignalRClientHandlerFactory(ILogWithLevel log) : base(log)
        {
        }

        public override HttpMessageHandler CreateSecureHandler(Func<bool, Task<string>> getToken, TimeSpan customTimeout, bool withCookie = true)
        {
            return CreateUnSecureHandler(customTimeout, withCookie);
        }
    }
}
