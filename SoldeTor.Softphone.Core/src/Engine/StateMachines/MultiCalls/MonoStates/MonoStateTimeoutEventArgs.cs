/*
 * Timeout event arguments for a single call, one without and one with a typed parameter, each
 * adding a CallId to the base timeout Guid so that code checking for ICallEvent, such as
 * MonoStateMachine's event logging, can tell which call timed out.
 */
using System;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates
{
    /// <inheritdoc cref="StateTimeoutEventArgs" />
    /// <inheritdoc cref="ICallEvent" />
    internal class MonoStateTimeoutEventArgs : StateTimeoutEventArgs, ICallEvent
    {
        public Guid CallId { get; }

        public MonoStateTimeoutEventArgs(Guid callId, Guid timeoutGuid) : base(timeoutGuid)
        {
            CallId = callId;
        }
    }

    /// <summary>
    /// Event args for Mono states with a parameter
    /// </summary>
    internal class MonoStateTimeoutEventArgs<T> : StateTimeoutEventArgs<T>, ICallEvent
    {
        public Guid CallId { get; }

        public MonoStateTimeoutEventArgs(Guid callId, Guid timeoutGuid, T param) : base(timeoutGuid, param)
        {
            CallId = callId;
        }
    }
}
