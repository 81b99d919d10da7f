/*
 * Builds a one-line description of a request for logs: GET shows the URI and headers, POST adds
 * the body and content headers, and other methods show only the method and URI. Authorization
 * header values are replaced by a redaction marker.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SoldeTor.Environment.Core.Environment
{
    public static class HttpRequestMessageExtensions
    {
        public static async Task<string> RequestDescription(this HttpRequestMessage request)
        {
            if (request.Method == HttpMethod.Get)
            {
                return GetRequestDescription(request);
            }
            else if (request.Method == HttpMethod.Post)
            {
                return await PostRequestDescription(request);
            }
            else
            {
                // For example, a PUT gives 'PUT ' plus the URI, with no headers or body.
                return $"{request.Method.ToString().ToUpper()} {request.RequestUri}";
            }
        }

        private static string GetRequestDescription(HttpRequestMessage request)
        {
            // headers are appended to have more info on request in log when request fails
            return $"GET {request.RequestUri}, headers:{SerializeHeaders(request)}";
        }

        private static async Task<string> PostRequestDescription(HttpRequestMessage request)
        {
            var headers = SerializeHeaders(request);
            var body = await SerializeBody(request);
            var contentHeaders = SerializeContentHeaders(request);

            return $"POST {request.RequestUri}, headers:{headers}, body:{body},contentHeaders:{contentHeaders}";
        }

        private static async Task<string> SerializeBody(HttpRequestMessage request)
        {
            if (request.Content == null)
            {
                return "<no body>";
            }

            // The whole body text is read into the description; null Content was already handled
            // above.
            return await request.Content?.ReadAsStringAsync();
        }

        private static string SerializeContentHeaders(HttpRequestMessage request)
        {
            if (request.Content == null || request.Content.Headers == null || !request.Content.Headers.Any())
            {
                return "<no content headers>";
            }

            var separator = ";";
            // Content headers such as Content-Type go through the same formatter, so its
            // Authorization check also applies to them.
            var serializedContentHeaders = string.Join(separator, request.Content?.Headers.Select(h => SerializeHeader(h.Key, h.Value)));
            return serializedContentHeaders;
        }

        private static string SerializeHeaders(HttpRequestMessage request)
        {
            if (request.Headers == null || !request.Headers.Any())
            {
                return "<no headers>";
            }
            var separator = ";";
            // Each header renders as 'Name':(v1,v2), and headers are joined with ';', for example
            // 'Accept':(application/json);'Authorization':(<redacted>).
            var serializedHeaders = string.Join(separator, request?.Headers?.Select(h => SerializeHeader(h.Key, h.Value)));
            return serializedHeaders;
        }

        private static string SerializeHeader(string header, System.Collections.Generic.IEnumerable<string> values)
        {
            // Matched case-insensitively, so 'authorization' is also redacted; the values of every
            // other header are written out as they are.
            if (string.Equals(header, "Authorization", StringComparison.OrdinalIgnoreCase))
            {
                return $"'{header}':(<redacted>)";
            }

            return $"'{header}':({string.Join(",", values)})";
        }
    }
}
