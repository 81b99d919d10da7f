/*
 * Creates the app's HttpClient on Android's native AndroidClientHandler, with cookie handling
 * switched off and the timeout taken from Net.REQUEST_TIMEOUT_EVENTS.
 */
using System.Net.Http;
using Xamarin.Android.Net;
using CALBEREL.SoldeTor.Base;

namespace CALBEREL.SoldeTor.Android.Classes.Net
{
    public class HttpClientFactoryAndroid : CALBEREL.SoldeTor.Net.HttpClientFactory
    {
        public override HttpClient CreateHttpClient()
        {
            var handler = new AndroidClientHandler();
            handler.UseCookies = false;

            return new HttpClient(handler) { Timeout = SoldeTor.Base.Net.REQUEST_TIMEOUT_EVENTS };
        }
    }
}
