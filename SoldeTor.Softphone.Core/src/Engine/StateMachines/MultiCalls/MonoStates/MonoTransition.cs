/*
 * Describes a move of a call's state machine to a target MonoState, with an optional parameter for
 * the next state. The constructor is private, so every instance comes from the static factories,
 * and both properties are fixed once built. Each Async variant wraps the matching synchronous
 * result in an already completed Task for handlers that return Task of ITransition. Typed
 * parameters travel as object: OutboundCallInitializedEvent for Dialing, AcceptingArgs for
 * Accepting, ErrorMonoStateParam for Error, and any object for Signaling; the other factories pass
 * null. Empty is one shared instance whose target is MonoState.Empty.
 */
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates
{
    /// <inheritdoc />
    internal class MonoTransition : ITransition<MonoState>
    {
        public MonoState To { get; }

        /// <summary>
        /// Null unless the factory takes an argument.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// Compares only the target; since the constructor is private, only the shared Empty
        /// instance has this target.
        /// </summary>
        public bool IsEmpty => To == MonoState.Empty;

        private MonoTransition(MonoState to, object parameter = null)
        {
            To = to;
            Parameter = parameter;
        }

        /// <summary>
        /// Same target as the parameterless overload below, but carries the outbound call event to
        /// the Dialing state.
        /// </summary>
        public static ITransition<MonoState> ToDialing(OutboundCallInitializedEvent outboundCallInitializedEvent)
        {
            return new MonoTransition(MonoState.Dialing, outboundCallInitializedEvent);
        }

        public static ITransition<MonoState> ToDialing()
        {
            return new MonoTransition(MonoState.Dialing);
        }

        /// <summary>
        /// A new transition is built on each call and the task is already completed when returned.
        /// </summary>
        public static Task<ITransition<MonoState>> ToDialingAsync()
        {
            return Task.FromResult(ToDialing());
        }

        /// <summary>
        /// The only factory taking an untyped parameter; any object, null included, is passed
        /// through as is.
        /// </summary>
        public static ITransition<MonoState> ToSignaling(object param)
        {
            return new MonoTransition(MonoState.Signaling, param);
        }

        public static ITransition<MonoState> ToConnected()
        {
            return new MonoTransition(MonoState.Connected);
        }

        public static Task<ITransition<MonoState>> ToConnectedAsync()
        {
            return Task.FromResult(ToConnected());
        }

        public static ITransition<MonoState> ToDisconnecting()
        {
            return new MonoTransition(MonoState.Disconnecting);
        }

        public static Task<ITransition<MonoState>> ToDisconnectingAsync()
        {
            return Task.FromResult(ToDisconnecting());
        }

        public static ITransition<MonoState> ToAccepting()
        {
            return new MonoTransition(MonoState.Accepting);
        }

        /// <summary>
        /// Carries AcceptingArgs; the parameterless overload above leaves Parameter null.
        /// </summary>
        public static ITransition<MonoState> ToAccepting(AcceptingArgs args)
        {
            return new MonoTransition(MonoState.Accepting, args);
        }

        public static ITransition<MonoState> ToRejecting()
        {
            return new MonoTransition(MonoState.Rejecting);
        }

        public static ITransition<MonoState> ToIdle()
        {
            return new MonoTransition(MonoState.Idle);
        }

        public static Task<ITransition<MonoState>> ToIdleAsync()
        {
            return Task.FromResult(ToIdle());
        }

        public static ITransition<MonoState> ToBusy()
        {
            return new MonoTransition(MonoState.Busy);
        }

        public static Task<ITransition<MonoState>> ToBusyAsync()
        {
            return Task.FromResult(ToBusy());
        }

        public static ITransition<MonoState> ToHolding()
        {
            return new MonoTransition(MonoState.Holding);
        }

        public static Task<ITransition<MonoState>> ToHoldingAsync()
        {
            return Task.FromResult(ToHolding());
        }

        public static ITransition<MonoState> ToOnHold()
        {
            return new MonoTransition(MonoState.OnHold);
        }

        public static Task<ITransition<MonoState>> ToOnHoldAsync()
        {
            return Task.FromResult(ToOnHold());
        }

        public static ITransition<MonoState> ToUnholding()
        {
            return new MonoTransition(MonoState.Unholding);
        }

        public static Task<ITransition<MonoState>> ToUnholdingAsync()
        {
            return Task.FromResult(ToUnholding());
        }

        /// <summary>
        /// For example ToError(ErrorMonoStateParam.NoMicrophone(id)) targets Error with a parameter
        /// holding MicConnectionLost and a 5 s interval.
        /// </summary>
        public static ITransition<MonoState> ToError(ErrorMonoStateParam args)
        {
            return new MonoTransition(MonoState.Error, args);
        }
        
        public static Task<ITransition<MonoState>> ToErrorAsync(ErrorMonoStateParam args)
        {
            return Task.FromResult(ToError(args));
        }

        /// <summary>
        /// Repair has no Async variant, unlike most other targets.
        /// </summary>
        public static ITransition<MonoState> ToRepair()
        {
            return new MonoTransition(MonoState.Repair);
        }

        /// <summary>
        /// Empty transition to prevent change state.
        /// </summary>
        public static ITransition<MonoState> Empty { get; } = new MonoTransition(MonoState.Empty);
    }
}
