using System;
using System.Collections.Generic;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    using SoldeTor.Utility.Server.Models;

    /// <summary>
    /// Pushed when an inbound call is set up for this client.
    /// </summary>
    public class InboundCallInitializedEvent : ICallEvent
    {
        public Guid CallId { get; set; }    // Tel GUID, was called TelGuid before

        public Guid EventGuid { get; set; }

        public string SdpDataXcc { get; set; }  // Only available if Mobile Client already received SDP from web server (i.e. call setup from WebRTC softphone)

        public Guid DeviceGuid { get; set; }

        public List<StunTurnServerDto> StunTurnServers { get; set; }
    }
}
