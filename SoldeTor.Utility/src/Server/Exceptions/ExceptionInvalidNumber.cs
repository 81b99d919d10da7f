/*
 * ExceptionApi subtype; catching ExceptionApi also catches it, and its inner-only constructor uses
 * the "Api Error" message.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionInvalidNumber : ExceptionApi
    {
        public ExceptionInvalidNumber() { }
        public ExceptionInvalidNumber(Exception inner) : base(inner) { }
        public ExceptionInvalidNumber(string message, Exception inner)
            : base(message, inner) { }
    }
}
