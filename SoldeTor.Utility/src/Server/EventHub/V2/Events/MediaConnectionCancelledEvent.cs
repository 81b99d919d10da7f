/*
 * Immutable call event: CallId is get-only and set once by the constructor, and ToString prints
 * the type name, a colon and the GUID.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    public class MediaConnectionCancelledEvent : ICallEvent
    {
        public Guid CallId { get; }

        public MediaConnectionCancelledEvent(Guid callId)
        {
            CallId = callId;
        }

        public override string ToString()
        {
            return $"{nameof(MediaConnectionCancelledEvent)}: {CallId}";
        }
    }
}
