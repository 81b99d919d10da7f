/*
 * Handles the Busy state, entered only from Dialing after the call is rejected. It raises the
 * call-rejected signal on entry and clears it on exit, so the flag stays set only while this state
 * is active. The state lasts 2 seconds, and its timeout event leads to Disconnecting; a user
 * disconnect, dispose or service stop ends it earlier.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    internal class BusyMonoHandler : TimeOutMonoHandlerBase
    {
        /// <summary>
        /// Short timeout, so a rejected call shows as busy for 2 seconds before Disconnecting.
        /// </summary>
        private static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(2);

        public BusyMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(
                dependencies, call, MonoState.Busy, StateTimeout, EventNames.RejectedStateTimeout)
        {
        }

        #region State Handler Methods

        protected internal override Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object o)
        {
            if (previous != MonoState.Dialing)
            {
                // A wrong entry state throws here instead of transitioning to Error.
                throw new InvalidOperationException($"Unexpected Transition from {previous} to {State}");
            }

            CallService.SignalCallRejected(true);
            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        public override Task ExitAsync()
        {
            // Cleared whichever state follows, pairing with the true set in OnEnterAsync.
            CallService.SignalCallRejected(false);
            return base.ExitAsync();
        }

        protected internal override Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case EventNames.DisconnectingCall:
                    return MonoTransition.ToDisconnectingAsync();

                case EventNames.CallConnectionStateChanged:
                    // Connection state changes are ignored while busy.
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);

                case EventNames.CallStateChanged:
                    if (param is CallStateChangedEvent callStateChangedEvent)
                        return Process(callStateChangedEvent);
                    // A CallStateChanged without a CallStateChangedEvent parameter breaks out to
                    // HandleInvalidEventAsync.
                    break;

                case EventNames.CallServiceStopped:
                case EventNames.DisposeCall:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());

                case EventNames.RejectedStateTimeout:
                    return Task.FromResult<ITransition<MonoState>>(HandleTimeOut(param as StateTimeoutEventArgs,
                        MonoTransition.ToDisconnecting()));

                case EventNames.MediaConnectionCancelled:
                    return HandleMediaConnectionCancelled(true);
            }

            return HandleInvalidEventAsync(eventName);
        }

        #endregion

        private Task<ITransition<MonoState>> Process(CallStateChangedEvent callStateChangedEvent)
        {
            // Only the capabilities are copied; the reported call state itself causes no
            // transition here.
            Call.Capabilities = callStateChangedEvent.Capabilities;

            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }
    }
}
