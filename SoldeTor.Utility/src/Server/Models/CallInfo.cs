/*
 * Property bag describing one call: its Guid, the partner's name, number and contact id, state,
 * capabilities, the SdpDataXcc string and a list of StunTurnServerDto entries.
 */
using System;
using System.Collections.Generic;

namespace SoldeTor.Utility.Server.Models
{
    public class CallInfo
    {
        public Guid CallGuid { get; set; }
        public string PartnerName { get; set; }
        public string PartnerNumber { get; set; }
        public string PartnerContactId { get; set; }
        public CallState State { get; set; }
        public CallCapability Capabilities { get; set; }
        public string SdpDataXcc { get; set; }
        public List<StunTurnServerDto> StunTurnServers { get; set; }
    }
}
