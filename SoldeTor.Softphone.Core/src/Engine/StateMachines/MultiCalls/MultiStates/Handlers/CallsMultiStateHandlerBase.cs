/*
 * Base for multi-call state handlers that own a collection of per-call state machines. Entering
 * any derived state first pings the event hub and then runs that state's own OnEnterAsync. Call
 * events are passed to the per-call machines without changing the multi-call state. Before leaving
 * service, the handler clears all call machines and local audio. It then goes to NotInService
 * directly, or to LineInService or LineOutOfService depending on whether the event hub is
 * connected.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    /// <summary>
    /// Base Handler for MultiCallStates containing basic transition handlings for any MultiCalls States
    /// </summary>
    internal abstract class CallsMultiStateHandlerBase : MultiStateHandlerBase
    {
        /// <summary>
        /// CallMachines associated with CallsMultiStateMachine
        /// </summary>
        protected IMonoMachinesCollection CallMachines { get; }

        /// <inheritdoc />
        protected CallsMultiStateHandlerBase(IDependencyContainer dependencies, IMonoMachinesCollection callMachines, MultiState state) : base(dependencies, state)
        {
            CallMachines = callMachines ?? throw new ArgumentNullException(nameof(callMachines));
        }

        /// <inheritdoc />
        public override Task<ITransition<MultiState>> EnterAsync(MultiState previous, object param)
        {
            // Runs for every derived state before its own entry logic.
            EventHub.FastPing();
            return OnEnterAsync(previous, param);
        }

        /// <summary>
        /// Passes the event on to the call state machines
        /// </summary>
        protected internal virtual Task<ITransition<MultiState>> TransitToCallAsync(EventNames eventNames, object param)
        {
            // Only an ICallEvent is accepted; null or any other type ends in
            // ArgumentNullException.
            if (param is ICallEvent callEvent)
            {
                return Task.FromResult(TransitToCall(eventNames, callEvent));
            }

            throw new ArgumentNullException(nameof(param));
        }

        internal virtual ITransition<MultiState> TransitToCall(EventNames eventName, ICallEvent param)
        {
            CallMachines.TransitEvent(eventName, param);
            // The empty transition lets the per-call machines react to the event while the
            // multi-call state stays where it is.
            return MultiTransition.Empty;
        }

        /// <summary>
        /// Removes all Sub MachineStates and transitions State to NotInService
        /// </summary>
        protected internal virtual async Task<ITransition<MultiState>> ToNotInAsync()
        {
            LogSoftphone.Info2("ToNotInAsync");
            // Clearing is awaited before the transition, so the call machines and audio are torn
            // down before NotInService is entered.
            await ClearAsync();
            return await MultiTransition.ToNotInServiceAsync();
        }

        internal virtual Task ClearAsync()
        {
            LogSoftphone.Info2($"Clear on {nameof(State)}: {State}");
            // The three teardown tasks run concurrently, and the returned task faults if any of
            // them does.
            return Task.WhenAll(CallMachines.ClearAsync(), CallService.OnStopLocalMediaAsync(), CallService.DeactivateAudioSessionAsync());
        }

        internal virtual async Task<ITransition<MultiState>> TryToLineInAsync()
        {
            LogSoftphone.Info2(nameof(TryToLineInAsync));
            await ClearAsync();
            return TryToLineIn();
        }

        internal virtual ITransition<MultiState> TryToLineIn()
        {
            return TryToLineIn(EventHub.IsHubConnected);
        }

        internal virtual ITransition<MultiState> TryToLineIn(bool isEventHubConnected)
        {
            // A connected hub gives LineInService and a disconnected one gives LineOutOfService;
            // the parameterless overload reads the flag once from the event hub.
            return isEventHubConnected
                ? MultiTransition.ToLineInService()
                : MultiTransition.ToLineOutOfService();
        }
    }
}
