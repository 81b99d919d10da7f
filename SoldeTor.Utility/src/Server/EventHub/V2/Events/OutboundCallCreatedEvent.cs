/*
 * Call event pairing an outbound call's number and GUID with a RequestId.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    public class OutboundCallCreatedEvent : ICallEvent
    {
        public string CallNumber { get; set; }

        public Guid CallId { get; set; }

        public Guid RequestId { get; set; }
    }
}
