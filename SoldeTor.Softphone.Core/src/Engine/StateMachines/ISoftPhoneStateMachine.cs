/*
 * Contract for the softphone's top-level machine: it takes named events with an optional, nullable
 * parameter, exposes its MultiState and raises StateChanged.
 */
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines;

interface ISoftPhoneStateMachine
{
    MultiState CurrentState { get; }

    event System.EventHandler StateChanged;

    Task HandleAsync(EventNames eventName, object? param);

    bool IsInStartingState();

    bool IsInIdleState();
}
