/*
 * Handles the line-out-of-service state, waiting for the softphone to report InService while the
 * hub is connected. A one-minute timer restarts the call service if the state does not change. The
 * timer is started on entry, stopped at the start of each HandleAsync, started again only when the
 * handled event produced an empty result, and stopped on exit. Softphone state queries run in the
 * background and report back by queuing GetSoftphoneStateSucceed or GetSoftphoneStateFailed, which
 * Handle turns into line-in-service or error. A reopen request closes the softphone through the
 * API and moves to opening.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal class LineOutMultiHandler : MultiStateHandlerBase
    {
        /// <summary>
        /// Delay after which the timer queues LineOutTimeOut.
        /// </summary>
        private static readonly TimeSpan DurationToRestartCallService = TimeSpan.FromMinutes(1);

        protected internal virtual IDelayedTask TimeOut { get; }

        public LineOutMultiHandler(IDependencyContainer dependencies) : base(dependencies, MultiState.LineOutOfService)
        {
            // The timer only queues an event. The restart itself runs in ToRestart when the
            // machine handles LineOutTimeOut.
            TimeOut = DelayedTask.Init(DurationToRestartCallService,
                () => CallService.AddEventToQueue(StateMachineEvents.EventNames.LineOutTimeOut));
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            TimeOut.Start();
            if (CallService.IsReopenSoftphonePending)
            {
                LogSoftphone.Info("Reopen Softphone is pending");
                CallService.AddEventToQueue(StateMachineEvents.EventNames.ReopenSoftphone);
            }

            return Task.FromResult(MultiTransition.Empty);
        }

        public override async Task<ITransition<MultiState>> HandleAsync(
            StateMachineEvents.EventNames eventName,
            object param)
        {
            // The timer is stopped before handling so that, for an empty result, the wait is
            // counted again from this event rather than from entry.
            TimeOut.Stop();

            // Special case for ReopenSoftphone event, because we need to do an await
            ITransition<MultiState> result;
            if (eventName == StateMachineEvents.EventNames.ReopenSoftphone)
            {
                // ReopenSoftphone is the only event that needs an await, so it bypasses the
                // synchronous Handle method.
                result = await TryToOpening();
            }
            else
            {
                result = Handle(eventName, param);
            }

            // Only renew the delayed task if the StateMachine stays in the LineOutMulti state with no transition
            if (result.IsEmpty)
            {
                TimeOut.Start();
            }

            return result;
        }

        public override Task ExitAsync()
        {
            TimeOut.Stop();
            return Task.CompletedTask;
        }

        internal virtual ITransition<MultiState> Handle(StateMachineEvents.EventNames eventName, object param)
        {
            return eventName switch
            {
                StateMachineEvents.EventNames.OnIncomingVoipPush
                    => TryGetSoftphoneState(),
                StateMachineEvents.EventNames.EventHubConnected
                    => TryGetSoftphoneState(),
                StateMachineEvents.EventNames.GetSoftphoneStateSucceed
                    => TryToLineInServiceState(param),
                StateMachineEvents.EventNames.SoftphoneStateChanged
                    => TryToLineInServiceState(param as SoftphoneStateChangedEventDto),
                StateMachineEvents.EventNames.CallServiceStopped
                    => TryToNotInService(),
                StateMachineEvents.EventNames.GetSoftphoneStateFailed
                    => MultiTransition.ToError(param as ErrorMultiStateParam),
                StateMachineEvents.EventNames.EventHubClosed or StateMachineEvents.EventNames.LineOutTimeOut
                    => ToRestart(),
                _ => MultiTransition.Empty,
            };
        }

        internal virtual ITransition<MultiState> TryToNotInService()
        {
            return MultiTransition.ToNotInService();
        }

        internal virtual ITransition<MultiState> TryGetSoftphoneState()
        {
            // No query is started while the hub is disconnected.
            if (!EventHub.IsHubConnected)
            {
                return MultiTransition.Empty;
            }

            return TryGetSoftphoneState(ErrorMultiStateParam.GetSoftphoneStateOnEventHubConnected());
        }

        internal virtual ITransition<MultiState> TryGetSoftphoneState(ErrorMultiStateParam param)
        {
            // The API call is not awaited. Its outcome arrives later as a queued event carrying
            // either the SoftphoneState or the given error param, while this method returns Empty
            // straight away and the timer is started again.
            ApiClient.GetSoftphoneState().ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    CallService.AddEventToQueue(StateMachineEvents.EventNames.GetSoftphoneStateFailed, param);
                }
                else
                {
                    CallService.AddEventToQueue(StateMachineEvents.EventNames.GetSoftphoneStateSucceed, task.Result);
                }
            });

            return MultiTransition.Empty;
        }

        internal virtual ITransition<MultiState> TryToLineInServiceState(object param)
        {
            // Expects the boxed SoftphoneState that TryGetSoftphoneState queues; any other param
            // throws ArgumentNullException.
            SoftphoneState state = param is SoftphoneState softphoneState
                ? softphoneState
                : throw new ArgumentNullException(nameof(state));
            return TryToLineInServiceState(state);
        }

        internal virtual ITransition<MultiState> TryToLineInServiceState(SoftphoneStateChangedEventDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return TryToLineInServiceState(dto.SoftphoneState);
        }

        internal virtual ITransition<MultiState> TryToLineInServiceState(SoftphoneState softphoneState)
        {
            // Both conditions must hold. For example, InService reported while the hub is down
            // keeps the machine out of service.
            if (!EventHub.IsHubConnected || softphoneState != SoftphoneState.InService)
            {
                return MultiTransition.Empty;
            }

            return MultiTransition.ToLineInService();
        }

        internal virtual async Task<ITransition<MultiState>> TryToOpening()
        {
            try
            {
                await ApiClient.ApiCloseSoftphone();
            }
            catch (Exception e)
            {
                LogSoftphone.Error(e);
            }

            return MultiTransition.ToSoftphoneOpening();
        }

        [ExcludeFromCodeCoverage]
        internal virtual ITransition<MultiState> ToRestart()
        {
            // Returns Empty after requesting the restart, so HandleAsync starts the timer again.
            CallService.Restart();
            return MultiTransition.Empty;
        }
    }
}
