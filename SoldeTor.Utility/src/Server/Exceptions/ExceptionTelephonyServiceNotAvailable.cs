/*
 * ExceptionApi subtype; its inner-only constructor forwards to the base, so the message is "Api
 * Error" and the original error becomes InnerException.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionTelephonyServiceNotAvailable
        : ExceptionApi
    {
        public ExceptionTelephonyServiceNotAvailable() { }
        public ExceptionTelephonyServiceNotAvailable(Exception inner) : base(inner) { }
        public ExceptionTelephonyServiceNotAvailable(string message, Exception inner)
            : base(message, inner) { }
    }
}
