/*
 * Timeout event arguments that add the id of the call the timeout belongs to, alongside the
 * inherited timeout Guid.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents
{
    /// <inheritdoc/>
    internal class CallStateTimeoutEventArgs : StateTimeoutEventArgs
    {
        public CallStateTimeoutEventArgs(Guid timeoutId, Guid callId) : base(timeoutId)
        {
            CallId = callId;
        }

        public Guid CallId { get; }
    }
}
