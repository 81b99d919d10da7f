/*
 * Result of fetching a call: the SdpDataXcc string and the STUN/TURN servers.
 */
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs
{
    internal class GetCallFinishedEvent : CallEvent
    {
        public string SdpDataXcc { get; set; }
        public StunTurnServerDto[] StunTurnServers { get; set; }
    }
}
