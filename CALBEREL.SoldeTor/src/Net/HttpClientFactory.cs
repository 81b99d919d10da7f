/*
 * Creates the HttpClient that EventObserver uses, with the REQUEST_TIMEOUT_EVENTS timeout;
 * Instance is settable, so a subclass can replace it.
 */
using System.Net.Http;

namespace CALBEREL.SoldeTor.Net
{
    public class HttpClientFactory
    {
        public static HttpClientFactory Instance { get; set; }

        public virtual HttpClient CreateHttpClient()
        {
            return new HttpClient { Timeout = Base.Net.REQUEST_TIMEOUT_EVENTS };
        }
    }
}
