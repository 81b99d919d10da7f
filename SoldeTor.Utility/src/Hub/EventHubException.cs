/*
 * Exception subclass whose two constructors either take nothing or pass a message up.
 */
using System;

namespace SoldeTor.Utility.Hub
{
    public class EventHubException : Exception
    {
        public EventHubException()
        {

        }

        public EventHubException(string message) : base(message)
        {

        }

    }
}
