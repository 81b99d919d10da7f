/*
 * ExceptionApi subtype that the held-call and consultation-call variants derive from, each passing
 * its own message and a null inner exception.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionInvalidCallStateCapability : ExceptionApi
    {
        public ExceptionInvalidCallStateCapability() { }
        public ExceptionInvalidCallStateCapability(Exception inner) : base(inner) { }
        public ExceptionInvalidCallStateCapability(string message, Exception inner)
            : base(message, inner) { }
    }
}
