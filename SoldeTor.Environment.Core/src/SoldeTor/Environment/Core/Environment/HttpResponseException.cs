/*
 * Exception carrying an HTTP status code, the response body as its Message, and an optional detail
 * string taken from that body.
 */
using System;
using System.Net;

namespace SoldeTor.Environment.Core.Environment
{
    public class HttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        public string Detail { get; }

        public HttpResponseException(HttpStatusCode statusCode, string content, string detail = null) : base(content)
        {
            this.StatusCode = statusCode;
            this.Detail = detail;
        }
    }
}
