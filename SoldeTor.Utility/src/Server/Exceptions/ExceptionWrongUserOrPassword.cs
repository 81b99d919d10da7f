/*
 * ExceptionApi subtype with the standard three constructors; wrapping only an inner exception
 * gives the fixed "Api Error" message.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{

    public class ExceptionWrongUserOrPassword : ExceptionApi
    {
        public ExceptionWrongUserOrPassword() { }

        public ExceptionWrongUserOrPassword(Exception inner) : base(inner) { }

        public ExceptionWrongUserOrPassword(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
