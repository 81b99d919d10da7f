using System;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams
{
    /// <summary>
    /// Contains the Parameters for InboundCall when IsHubConnected Event is fired and ringing, but local machine has no ICall available
    /// </summary>
    public class InboundCallCreatedParam
    {
        public Guid CallId { get; set; }
        public string SdpDataXcc { get; set; }
        public StunTurnServerDto[] StunTurnServers { get; set; }
        public string Number { get; set; }
        public string PartnerName { get; set; }
        public string PartnerContactId { get; set; }
        public CallCapability Capabilities { get; set; }
    }
}
