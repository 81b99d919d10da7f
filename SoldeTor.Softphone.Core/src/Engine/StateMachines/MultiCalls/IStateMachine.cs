/*
 * Generic machine over an enum state: it takes named events with a parameter, exposes its current
 * state and raises CurrentStateChanged.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls
{
    interface IStateMachine<out TState> where TState : Enum
    {
        TState CurrentState { get; }

        event EventHandler CurrentStateChanged;

        Task HandleEventAsync(EventNames eventName, object param);
    }
}
