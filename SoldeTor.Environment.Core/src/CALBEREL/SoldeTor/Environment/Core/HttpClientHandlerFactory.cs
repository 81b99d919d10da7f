using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Environment.Core.Environment;
using SoldeTor.Environment.Core.Environment.Contracts;

namespace CALBEREL.SoldeTor.Environment.Core
{
    /// <summary>
    /// Handlers for the web service clients. The unsecure handler sends as it is and leaves the
    /// status to the caller. The secure one goes through HttpHelper: bearer token on every request,
    /// one retry with a renewed token after a 401, a timeout as TimeoutException and any other
    /// error status as HttpResponseException.
    /// </summary>
    public class HttpClientHandlerFactory : IHttpClientHandlerFactory
    {
        /// <summary>
        /// Set once at start by the platform head.
        /// </summary>
        public static IHttpClientHandlerFactory Instance { get; set; }

        protected ILogWithLevel Log { get; }

        private readonly bool _allowChunkedTransfer;

        public HttpClientHandlerFactory(ILogWithLevel log, bool allowChunkedTransfer = true)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
            _allowChunkedTransfer = allowChunkedTransfer;
        }

        public HttpMessageHandler CreateUnSecureHandler(bool withCookie = true)
        {
            return CreateUnSecureHandler(Timeout.InfiniteTimeSpan, withCookie);
        }

        public virtual HttpMessageHandler CreateUnSecureHandler(TimeSpan customTimeout, bool withCookie = true)
        {
            return new UntrustedSslHttpClientHandler(customTimeout, Log, _allowChunkedTransfer) { UseCookies = withCookie };
        }

        /// <summary>
        /// HttpHelper takes the timeout, so the inner handler has none.
        /// </summary>
        public virtual HttpMessageHandler CreateSecureHandler(Func<bool, Task<string>> getToken, TimeSpan customTimeout, bool withCookie = true)
        {
            return new SecureHttpHandler(new HttpHelper(getToken, customTimeout, Log), CreateUnSecureHandler(Timeout.InfiniteTimeSpan, withCookie));
        }

        private class SecureHttpHandler : DelegatingHandler
        {
            private readonly HttpHelper _httpHelper;

            public SecureHttpHandler(HttpHelper httpHelper, HttpMessageHandler innerHandler) : base(innerHandler)
            {
                _httpHelper = httpHelper;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return _httpHelper.SendAsync(request, cancellationToken, base.SendAsync);
            }
        }
    }
}
