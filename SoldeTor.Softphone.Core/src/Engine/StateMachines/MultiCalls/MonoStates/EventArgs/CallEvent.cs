/*
 * Base event data for a single call, identified only by its CallId.
 */
using System;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs
{
    public class CallEvent : ICallEvent
    {
        public Guid CallId { get; set; }
    }
}
