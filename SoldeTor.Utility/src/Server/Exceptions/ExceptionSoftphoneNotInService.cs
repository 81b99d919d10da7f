/*
 * ExceptionApi subtype with the standard three constructors; pass a message explicitly, since the
 * inner-only constructor always says "Api Error".
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionSoftphoneNotInService : ExceptionApi
    {
        public ExceptionSoftphoneNotInService() { }
        public ExceptionSoftphoneNotInService(Exception inner) : base(inner) { }
        public ExceptionSoftphoneNotInService(string message, Exception inner)
            : base(message, inner) { }
    }
}
