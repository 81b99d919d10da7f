/*
 * Event data for accepting a call: whether the connection was created, the remote SDP and the
 * STUN/TURN servers.
 */
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs
{
    internal class AcceptingArgs : CallEvent
    {
        public bool CallConnectionCreated { get; set; }
        public string RemoteSdp { get; set; }
        public StunTurnServerDto[] StunTurnServers { get; set; }
    }
}
