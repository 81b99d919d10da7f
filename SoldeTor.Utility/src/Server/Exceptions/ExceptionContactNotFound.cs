/*
 * ExceptionApi subtype; the inner-only constructor inherits the "Api Error" message, and the third
 * constructor sets a custom one.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionContactNotFound : ExceptionApi
    {
        public ExceptionContactNotFound() { }
        public ExceptionContactNotFound(Exception inner) : base(inner) { }
        public ExceptionContactNotFound(string message, Exception inner)
            : base(message, inner) { }
    }
}
