/*
 * Carries the Guid identifying a state timeout, and in the generic subclass an additional payload;
 * ToString shows the Guid after the type name.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents
{
    internal class StateTimeoutEventArgs
    {
        public StateTimeoutEventArgs(Guid guid) => Guid = guid;

        public Guid Guid { get; }

        public override string ToString() => $"{base.ToString()} (time out guid: '{Guid}')";
    }

    internal class StateTimeoutEventArgs<T> : StateTimeoutEventArgs
    {
        public T Param { get; set; }

        public StateTimeoutEventArgs(Guid guid, T param) : base(guid) => Param = param;
    }
}
