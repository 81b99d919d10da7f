/*
 * Call event with call, event and device GUIDs and STUN/TURN servers held in a List, not an array.
 */
using System;
using System.Collections.Generic;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    using SoldeTor.Utility.Server.Models;

    public class OutboundCallInitializedEvent : ICallEvent
    {
        public Guid CallId { get; set; }

        public Guid EventGuid { get; set; }

        public Guid DeviceGuid { get; set; }

        public List<StunTurnServerDto> StunTurnServers { get; set; }
    }
}
