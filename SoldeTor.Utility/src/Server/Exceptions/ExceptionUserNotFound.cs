/*
 * ExceptionApi subtype with three constructors; the inner-only form wraps a cause under the "Api
 * Error" message.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionUserNotFound : ExceptionApi
    {
        public ExceptionUserNotFound() { }
        public ExceptionUserNotFound(Exception inner) : base(inner) { }
        public ExceptionUserNotFound(string message, Exception inner)
            : base(message, inner) { }
    }
}
