/*
 * ExceptionApi subtype with parameterless, inner-only and message-plus-inner constructors; the
 * inner-only form uses the "Api Error" message.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionInvalidDestinationNumber : ExceptionApi
    {
        public ExceptionInvalidDestinationNumber() { }
        public ExceptionInvalidDestinationNumber(Exception inner) : base(inner) { }
        public ExceptionInvalidDestinationNumber(string message, Exception inner)
            : base(message, inner) { }
    }
}
