/*
 * Call event carrying encoded SDP data, call, event and device GUIDs, and whether early media is
 * enabled.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    public class SdpReceivedEvent : ICallEvent
    {
        public Guid CallId { get; set; }

        public Guid EventGuid { get; set; }

        public string SdpDataXcc { get; set; }  // Note: This is encoded XML

        public Guid DeviceGuid { get; set; }

        public bool EarlyMediaEnabled { get; set; }
    }
}
