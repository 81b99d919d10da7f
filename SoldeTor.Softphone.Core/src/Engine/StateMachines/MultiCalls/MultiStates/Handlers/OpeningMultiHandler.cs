/*
 * Drives the multi-call state machine while the softphone is being opened. On entry, and again
 * when the event hub connects or the API initializes, it checks whether the API is started. If so,
 * it fires an unawaited open attempt and moves to Initiating; otherwise it stays in this state.
 * The open attempt reads the softphone state, opens the softphone when it is not in service, and
 * queues a SoftphoneStateChanged event, or an OpenSoftphoneFailed event on error. A ten-second
 * timer queues a timeout event that leads to Error; it restarts after every event that causes no
 * transition and is stopped on exit.
 */
using System;
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.Events;
using WebClientApi.Dto.Telephony.ReplyDtos;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.Exceptions;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal class OpeningMultiHandler : MultiStateHandlerBase
    {
        protected internal virtual IDelayedTask TimeOut { get; }

        private static readonly TimeSpan DurationToRestartCallService = TimeSpan.FromSeconds(10);

        public OpeningMultiHandler(IDependencyContainer dependencies)
            : base(dependencies, MultiState.SoftphoneOpening)
        {
            // The callback only queues an event with an OpenSoftphoneFailed error, so the move to
            // Error still passes through the event queue and Handle.
            TimeOut = DelayedTasks.DelayedTask.Init(DurationToRestartCallService, () =>
            {
                CallService.AddEventToQueue(EventNames.OpeningSoftphoneStateTimeout,
                    ErrorMultiStateParam.OpenSoftphoneFailed());
            });
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            TimeOut.Start();
            CallService.IsReopenSoftphonePending = false;
            return Task.FromResult(TryToInitiating());
        }

        public override Task<ITransition<MultiState>> HandleAsync(EventNames eventName, object param)
        {
            // Stopping before handling and restarting only on an empty transition gives each
            // ignored event a fresh ten-second window; any real transition leaves the timer
            // stopped.
            TimeOut.Stop();
            var transition = Handle(eventName, param);
            if (transition.IsEmpty) TimeOut.Start();
            return Task.FromResult(transition);
        }

        public override Task ExitAsync()
        {
            TimeOut.Stop();
            return Task.CompletedTask;
        }

        internal virtual ITransition<MultiState> Handle(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case EventNames.EventHubConnected:
                case EventNames.ApiInitialized:
                    return TryToInitiating();
                case EventNames.CallServiceStopped:
                    return TryToNotInService();
                case EventNames.OpenSoftphoneFailed:
                case EventNames.OpeningSoftphoneStateTimeout:
                    // The param is cast with as, so a param of any other type reaches ToError as
                    // null.
                    return MultiTransition.ToError(param as ErrorMultiStateParam);
                default:
                    return MultiTransition.Empty;
            }
        }

        private ITransition<MultiState> TryToInitiating()
        {
            if (ApiClient?.IsApiStarted ?? false)
            {
                // The task is not awaited, so Initiating is returned before the open finishes; its
                // result arrives later as a queued event.
                TryOpenSoftphoneAsync();
                return MultiTransition.ToInitiating();
            }
            return MultiTransition.Empty;
        }

        internal virtual async Task TryOpenSoftphoneAsync()
        {
            // SetLicense runs outside the try, so an exception from it does not queue
            // OpenSoftphoneFailed.
            CallService.SetLicense();
            try
            {
                await OpenSoftphoneAsync();
            }
            catch (Exception e)
            {
                LogSoftphone.Error2(e);
                AddOpenSoftphoneFailedToQueue();
            }
        }

        internal virtual async Task OpenSoftphoneAsync()
        {
            SoftphoneState? state = SoftphoneState.OutOfService;
            try
            {
                state = await ApiClient.GetSoftphoneState();
            }
            catch (ExceptionSoftphoneNotFound e)
            {
                LogSoftphone.Info2($"Softphone not found. {e}");
            }
            catch (Exception e)
            {
                LogSoftphone.Info2($"GetSoftphoneState failed. {e}");
            }

            // A failed or missing state read leaves the value OutOfService, so any lookup error
            // falls through to opening the softphone rather than aborting.
            if (state != SoftphoneState.InService)
            {
                CallService.AddLogEntry("Before ApiOpenSoftphone");
                OpenSoftphoneReplyDto openSoftphoneReply = await ApiClient.ApiOpenSoftphone();
                state = openSoftphoneReply?.SoftphoneState;
                CallService.AddLogEntry("After ApiOpenSoftphone");
                // If the reply is null or carries no state, the state is read again; a null from
                // that read makes state.Value below throw, which TryOpenSoftphoneAsync turns into
                // an OpenSoftphoneFailed event.
                state = state ?? await ApiClient.GetSoftphoneState();
            }

            CallService.AddLogEntry($"Received Softphone State:{state}");
            CallService.AddEventToQueue(EventNames.SoftphoneStateChanged,
                new SoftphoneStateChangedEventDto {SoftphoneState = state.Value});
        }

        internal virtual void AddOpenSoftphoneFailedToQueue()
        {
            CallService.AddEventToQueue(EventNames.OpenSoftphoneFailed, ErrorMultiStateParam.OpenSoftphoneFailed());
        }

        /// <summary>
        /// A stopped call service moves straight to NotInService, with no condition checked.
        /// </summary>
        internal virtual ITransition<MultiState> TryToNotInService()
        {
            return MultiTransition.ToNotInService();
        }
    }
}
