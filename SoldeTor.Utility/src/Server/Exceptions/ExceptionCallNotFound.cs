/*
 * ExceptionApi subtype; the on-hold and consultation variants derive from it and pass a fixed
 * message with a null inner exception.
 */
using System;

namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionCallNotFound
        : ExceptionApi
    {
        public ExceptionCallNotFound() { }
        public ExceptionCallNotFound(Exception inner) : base(inner) { }
        public ExceptionCallNotFound(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
