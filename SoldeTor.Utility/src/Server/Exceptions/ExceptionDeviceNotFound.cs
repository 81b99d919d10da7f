/*
 * ExceptionApi subtype with the usual three constructors; wrapping just an inner exception yields
 * the "Api Error" message.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionDeviceNotFound : ExceptionApi
    {
        public ExceptionDeviceNotFound() { }
        public ExceptionDeviceNotFound(Exception inner) : base(inner) { }
        public ExceptionDeviceNotFound(string message, Exception inner)
            : base(message, inner) { }
    }
}
