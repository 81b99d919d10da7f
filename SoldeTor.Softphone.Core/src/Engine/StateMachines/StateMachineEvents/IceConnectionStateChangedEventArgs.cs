/*
 * Call-scoped event carrying an ICE connection state; ToString appends that state in parentheses
 * to the default type-name text.
 */
using System;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents
{
    public class IceConnectionStateChangedEventArgs : ICallEvent
    {
        /// <inheritdoc />
        public Guid CallId { get; set; }

        public IceConnectionState IceConnectionState { get; set; }

        public override string ToString() 
            => $"{base.ToString()} ({IceConnectionState})";
    }
}
