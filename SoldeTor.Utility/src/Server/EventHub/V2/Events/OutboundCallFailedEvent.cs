/*
 * Outbound call event holding only the call GUID and RequestId.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    public class OutboundCallFailedEvent : ICallEvent
    {
        public Guid CallId { get; set; }

        public Guid RequestId { get; set; }
    }
}
