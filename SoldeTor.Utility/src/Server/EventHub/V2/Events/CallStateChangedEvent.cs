/*
 * Call event reporting a call's new state and capabilities; the parameterless constructor leaves
 * all three at defaults. ToString appends the state in parentheses to the base text, which is the
 * type's full name unless a base class changes it.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    using SoldeTor.Utility.Server.Models;

    public class CallStateChangedEvent : ICallEvent
    {
        public Guid CallId { get; set; }

        public CallState State { get; set; }

        public CallCapability Capabilities { get; set; }

        public CallStateChangedEvent()
        { }

        public CallStateChangedEvent(Guid callId, CallState state, CallCapability capabilities)
        {
            CallId = callId;
            State = state;
            Capabilities = capabilities;
        }

        public override string ToString()
        {
            return $"{base.ToString()} ({State})";
        }
    }
}
