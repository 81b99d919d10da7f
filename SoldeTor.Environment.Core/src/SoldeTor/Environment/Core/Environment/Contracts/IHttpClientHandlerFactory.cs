/*
 * Declares factories for HTTP message handlers: unsecured ones with an optional timeout and
 * cookies, and a secured one taking a Func<bool, Task<string>> token callback.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SoldeTor.Environment.Core.Environment.Contracts
{
    public interface IHttpClientHandlerFactory
    {
        HttpMessageHandler CreateUnSecureHandler(bool withCookie = true);
        HttpMessageHandler CreateUnSecureHandler(TimeSpan customTimeout, bool withCookie = true);

        HttpMessageHandler CreateSecureHandler(
            Func<bool, Task<string>> getToken, 
            TimeSpan customTimeout,            
            bool withCookie = true);
            
    }
}
