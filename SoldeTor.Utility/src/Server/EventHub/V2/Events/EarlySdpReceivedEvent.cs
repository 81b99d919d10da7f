/*
 * Call event pairing a call GUID with encoded SDP data and an array of STUN/TURN server entries.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    using SoldeTor.Utility.Server.Models;

    public class EarlySdpReceivedEvent : ICallEvent
    {
        public EarlySdpReceivedEvent() { }

        public Guid CallId { get; set; }

        public string SdpDataXcc { get; set; }  // Note: This is encoded XML

        public StunTurnServerDto[] StunTurnServers { get; set; }
    }
}
