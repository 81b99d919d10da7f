/*
 * ExceptionApi subtype with three constructors; only the message-plus-inner form replaces the
 * inherited "Api Error" text.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionSizeLimitExceeded : ExceptionApi
    {
        public ExceptionSizeLimitExceeded() { }
        public ExceptionSizeLimitExceeded(Exception inner) : base(inner) { }
        public ExceptionSizeLimitExceeded(string message, Exception inner)
            : base(message, inner) { }
    }
}
