/*
 * ExceptionApi subtype; the parameterless form keeps the default message, and the inner-only form
 * uses "Api Error".
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionSoftphoneNotFound : ExceptionApi
    {
        public ExceptionSoftphoneNotFound() { }
        public ExceptionSoftphoneNotFound(Exception inner) : base(inner) { }
        public ExceptionSoftphoneNotFound(string message, Exception inner)
            : base(message, inner) { }
    }
}
