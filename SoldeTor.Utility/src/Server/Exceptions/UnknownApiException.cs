/*
 * Catch-all ExceptionApi subtype with the same three constructors, the inner-only one using "Api
 * Error".
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class UnknownApiException : ExceptionApi
    {
        public UnknownApiException() { }

        public UnknownApiException(Exception inner) : base(inner) { }

        public UnknownApiException(string message, Exception inner) : base(message, inner) { }
    }
}
