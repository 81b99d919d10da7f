/*
 * Base of the server API exceptions shown here; the inner-only constructor always uses the fixed
 * message "Api Error".
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionApi : Exception
    {
        public ExceptionApi() { }

        public ExceptionApi(Exception inner) : base("Api Error", inner) { }

        public ExceptionApi(string message, Exception inner) : base(message, inner) { }
    }
}
