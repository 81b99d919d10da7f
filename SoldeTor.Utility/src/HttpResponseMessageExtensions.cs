/*
 * Turns a failed HTTP response into a typed exception. The raw response body becomes the exception
 * message. If the body is JSON with a string "detail" property, that text is also kept separately.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;

namespace SoldeTor.Utility
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task EnsureSuccessStatusCodeAsync(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;
            // A missing Content gives a null body. JsonDocument.Parse then throws, so the catch
            // below sets detail to null.
            var content = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            string detail;            
            try {                
                // Any non-JSON body, missing "detail" property or non-string value throws and
                // falls into the catch.
                var root = JsonDocument.Parse(content).RootElement;
                root = root.GetProperty("detail");
                detail = root.GetString(); //reason                            
            }
            catch (Exception)  {   // no structural error
                detail = null;                                
            }
            // Status code, raw body and optional detail travel together to the caller.
            throw new HttpResponseException(response.StatusCode, content, detail);
        }
    }


    public class HttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public string Detail { get; }

        public HttpResponseException(HttpStatusCode statusCode, string content, string detail = null) : base(content)
        {
            StatusCode = statusCode;
            Detail = detail;
        }
    }
}
