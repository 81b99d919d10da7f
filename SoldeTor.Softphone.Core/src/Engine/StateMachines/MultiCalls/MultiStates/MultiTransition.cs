/*
 * Describes where the top-level machine should go next: a target MultiState plus an optional
 * parameter, which StateMachineBase passes to the target handler's EnterAsync. The constructor is
 * private, so transitions come only from the static factories, grouped by target state. Each Async
 * variant wraps the same value in an already completed task, for handler code that returns Task.
 * Empty means stay put: StateMachineBase ignores it, and a chain of transitions ends there.
 */
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates
{
    internal class MultiTransition : ITransition<MultiState>
    {
        #region ITransition implementation

        /// <summary>
        /// Prints only the target state; the parameter is left out.
        /// </summary>
        public override string ToString() => To.ToString();

        public MultiState To { get; }

        /// <summary>
        /// The payload type depends on the factory used: a CallState, a dialled number string, an
        /// inbound call parameter, an early SDP event, an outbound call event, an error
        /// description, or null.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// An empty transition is applied as no change at all, not as a move into a state named
        /// Empty.
        /// </summary>
        public bool IsEmpty => To == MultiState.Empty;

        private MultiTransition(MultiState to, object parameter = null)
        {
            To = to;
            Parameter = parameter;
        }

        public static ITransition<MultiState> ToNotInService() => new MultiTransition(MultiState.NotInService, null);

        public static Task<ITransition<MultiState>> ToNotInServiceAsync() => Task.FromResult(ToNotInService());

        public static ITransition<MultiState> ToInitiating() => new MultiTransition(MultiState.Initiating, null);

        public static ITransition<MultiState> ToLineOutOfService() => new MultiTransition(MultiState.LineOutOfService, null);

        public static Task<ITransition<MultiState>> ToLineOutOfServiceAsync() => Task.FromResult(ToLineOutOfService());

        public static ITransition<MultiState> ToLineInService() => new MultiTransition(MultiState.LineInService, null);

        public static Task<ITransition<MultiState>> ToLineInServiceAsync() => Task.FromResult(ToLineInService());

        public static ITransition<MultiState> ToProcessing() => new MultiTransition(MultiState.Processing, null);

        public static Task<ITransition<MultiState>> ToProcessingAsync() => Task.FromResult(ToProcessing());

        /// <summary>
        /// The Processing overloads differ only in the parameter they carry, and that choice
        /// decides what the Processing handler receives on entry.
        /// </summary>
        public static ITransition<MultiState> ToProcessing(CallState state) => new MultiTransition(MultiState.Processing, state);

        public static ITransition<MultiState> ToProcessing(string number) => new MultiTransition(MultiState.Processing, number);

        public static ITransition<MultiState> ToProcessing(InboundCallCreatedParam param) => new MultiTransition(MultiState.Processing, param);

        public static ITransition<MultiState> ToProcessing(EarlySdpReceivedEvent param) => new MultiTransition(MultiState.Processing, param);

        public static ITransition<MultiState> ToProcessing(OutboundCallCreatedEvent param) => new MultiTransition(MultiState.Processing, param);

        public static Task<ITransition<MultiState>> ToProcessingAsync(OutboundCallCreatedEvent param) => Task.FromResult(ToProcessing(param));

        public static ITransition<MultiState> ToSoftphoneOpening() => new MultiTransition(MultiState.SoftphoneOpening, null);

        public static Task<ITransition<MultiState>> ToSoftphoneOpeningAsync() => Task.FromResult(ToSoftphoneOpening());

        public static ITransition<MultiState> ToError(ErrorMultiStateParam error) => new MultiTransition(MultiState.Error, error);

        public static Task<ITransition<MultiState>> ToErrorAsync(ErrorMultiStateParam error) => Task.FromResult(ToError(error));

        /// <summary>
        /// Shortcut that fills the error parameter with the softphone-state failure.
        /// </summary>
        public static ITransition<MultiState> ToGetSoftphoneStateError() => ToError(ErrorMultiStateParam.GetSoftphoneStateFail());

        public static ITransition<MultiState> ToReconnecting() => new MultiTransition(MultiState.Reconnecting, null);

        public static Task<ITransition<MultiState>> ToReconnectingAsync() => Task.FromResult(ToReconnecting());

        public static ITransition<MultiState> ToSynchronizing() => new MultiTransition(MultiState.Synchronizing, null);

        /// <summary>
        /// A single shared instance that handlers can return whenever an event should not change
        /// the state.
        /// </summary>
        public static ITransition<MultiState> Empty { get; } = new MultiTransition(MultiState.Empty);
        #endregion
    }
}
