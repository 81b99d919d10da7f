/*
 * Holds a call in an error state. On entry it validates the error parameter, shows the error's
 * message and schedules a delayed ErrorStateRetry event for this call. When that event arrives,
 * the parameter's action runs. Success follows the parameter's success transition. Failure
 * schedules another attempt, follows the failed transition, or restarts the call service once the
 * retry budget is used up. The same parameter object passes through every attempt, so its MaxRetry
 * counter is shared state that drops by one per attempt. Leaving the state stops the pending timer
 * and removes the shown message.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using CALBEREL.SoldeTor.Localization;

    using DelayedTasks;

    using StateMachineEvents;

    using Utility.Server.EventHub.V2.Events;

    using SoldeTor.Softphone.Core.DependencyInjection;

    internal class ErrorMonoStateHandler : MonoStateHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// Timer for the current attempt. It is replaced on each reschedule and stopped in
        /// ExitAsync.
        /// </summary>
        private IStateTimeOutTask<ErrorMonoStateParam> _stateTimeOutTask;

        /// <summary>
        /// Only used in log messages.
        /// </summary>
        private MonoState _previousState;

        /// <summary>
        /// Message currently shown, or None when there is nothing to remove on exit.
        /// </summary>
        private MessageCode _errorCode;

        /// <summary>
        /// Error codes for which the call service is told to prepare ending the call as soon as the
        /// state is entered.
        /// </summary>
        private readonly MessageCode[] _errorsCauseToEndCall = { MessageCode.SOFTPHONE_RELEASE_COMPLETE };

        public ErrorMonoStateHandler(
            IDependencyContainer dependencies,
            ICall call)
            : base(dependencies, call, MonoState.Error)
        {
        }

        public override Task<ITransition<MonoState>> EnterAsync(
            MonoState previous,
            object param)
        {
            _previousState = previous;

            var error = param as ErrorMonoStateParam;

            if (error == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            // check callId
            if (error.CallId != this.Call.Id)
            {
                throw new ArgumentException("CallId not matching", nameof(param));
            }

            // check next state in case of success for error
            if (error.SuccessTransition?.To == MonoState.Error)
            {
                // A success transition that targets Error itself is rejected.
                throw new ArgumentException("NextStateIfSuccess");
            }

            // prepare to End call
            if (_errorsCauseToEndCall.Contains(error.ErrorCode))
            {
                this.CallService.PrepareToEndCall(this.Call.Id);
            }

            // add error message
            this.ShowErrorMessage(error.ErrorCode);

            // create task
            this.CreateTaskToRunAction(error);

            // The handler stays in Error; the next step comes from the ErrorStateRetry event
            // scheduled above.
            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        private void CreateTaskToRunAction(ErrorMonoStateParam error)
        {
            // IntervalToRetry sets the delay. The same error object given to Start is read back as
            // the retry event's Param in HandleAsync.
            _stateTimeOutTask = new StateTimeOutTask<ErrorMonoStateParam>(
                error.IntervalToRetry, this.CallService, StateMachineEvents.EventNames.ErrorStateRetry, this.Call.Id);

            _stateTimeOutTask.Start(error);
        }

        public override async Task<ITransition<MonoState>> HandleAsync(
            StateMachineEvents.EventNames eventName,
            object param)
        {
            switch (eventName)
            {
                case StateMachineEvents.EventNames.DisconnectingCall:
                    return MonoTransition.ToDisconnecting();

                case StateMachineEvents.EventNames.CallServiceStopped:
                    return MonoTransition.ToIdle();

                case StateMachineEvents.EventNames.ErrorStateRetry:
                    // A retry event with any other payload breaks out to HandleInvalidEvent.
                    var eventArgs = param as StateTimeoutEventArgs<ErrorMonoStateParam>;
                    if (eventArgs != null)
                    {
                        return await RunActionAndCheckResult(eventArgs.Param);
                    }

                    break;

                case StateMachineEvents.EventNames.CallPartnerChanged:
                    var dto = param as CallPartnerChangedEvent;
                    if (dto != null)
                    {
                        return HandleCallPartnerChanged(dto);
                    }

                    if (!(param is CallPartnerChangedEvent))
                    {
                        throw new InvalidEventParameterException<MonoState>(
                            eventName, param, State, typeof(CallPartnerChangedEvent));
                    }

                    break;

                case StateMachineEvents.EventNames.DisposeCall:
                    return MonoTransition.ToIdle();
            }

            return HandleInvalidEvent(eventName);
        }

        public override Task ExitAsync()
        {
            // The pending retry timer is stopped and the error message is removed before the base
            // exit runs.
            _stateTimeOutTask?.Stop();
            HideErrorMessage();

            return base.ExitAsync();
        }

        private async Task<ITransition<MonoState>> RunActionAndCheckResult(ErrorMonoStateParam errorParam)
        {
            if (errorParam == null)
            {
                throw new ArgumentNullException(nameof(errorParam));
            }

            try
            {
                // The counter is decremented before the check, so a MaxRetry of 1 allows one run
                // of the action. The first event brings it to 0 and runs the action; a further
                // event brings it to -1 and restarts the call service. A missing action restarts
                // at once.
                if (--errorParam.MaxRetry < 0 || errorParam.ActionToSuccess == null)
                {
                    this.LogInfo($"Restart after failed retry from State:{_previousState} in state:{State}");
                    this.CallService.Restart();
                    return MonoTransition.Empty;
                }

                // A true result without a SuccessTransition counts as a failure and falls through
                // to the retry logic below. Exceptions from the action are logged and treated the
                // same way.
                if (await errorParam.ActionToSuccess(errorParam) && errorParam.SuccessTransition != null)
                {
                    this.LogInfo($"Successful action in State:{State} from state:{_previousState}");
                    return errorParam.SuccessTransition;
                }
            }
            catch (Exception e)
            {
                this.LogError(e);
            }

            // Example: with MaxRetry 3 and an action that keeps returning false, the counter reads
            // 2, 1 and 0 after three attempts. After the third, 0 is not above zero, so
            // FailedTransition is used if it is set.
            if (errorParam.MaxRetry > 0)
            {
                // retry to run action
                this.CreateTaskToRunAction(errorParam);
                return MonoTransition.Empty;
            }

            if (errorParam.FailedTransition != null)
            {
                this.LogInfo($"Change due to failed action to state:{errorParam.FailedTransition} from state:{_previousState} in state:{State}");
                return errorParam.FailedTransition;
            }

            // schedule one more retry so that the next attempt triggers the restart
            this.CreateTaskToRunAction(errorParam);
            return MonoTransition.Empty;
        }

        private void ShowErrorMessage(MessageCode errorCode)
        {
            _errorCode = errorCode;

            // None means no message was shown, which also tells HideErrorMessage there is nothing
            // to remove.
            if (errorCode == MessageCode.None)
            {
                return;
            }

            this.CallService.SetMessage(errorCode, 0);
        }

        private void HideErrorMessage()
        {
            if (_errorCode == MessageCode.None)
            {
                return;
            }

            this.CallService.RemoveMessage(_errorCode);
            _errorCode = MessageCode.None;
        }
    }
}
