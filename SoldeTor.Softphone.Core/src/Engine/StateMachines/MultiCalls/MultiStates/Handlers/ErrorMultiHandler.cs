/*
 * Keeps the multi-call machine in an Error state and retries, on a timer, a recovery action
 * supplied with the entry parameter. Entering validates the ErrorMultiStateParam, shows its error
 * message and starts a timeout task that later raises ErrorStateRetry with the same parameter
 * object. Each retry event runs the action and uses up one unit of MaxRetry. On success the given
 * SuccessTransition is taken; otherwise a new timer starts while retries remain. When retries run
 * out, FailedTransition is taken, or if there is none, the call service is restarted and the state
 * goes to NotInService. Leaving stops the timer and clears the message.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    /// <inheritdoc />
    internal class ErrorMultiHandler : MultiStateHandlerBase, IErrorHandler<MultiState>
    {
        /// <summary>
        /// Timer for the pending retry; it is replaced each time a retry is scheduled, and its Guid
        /// is used to filter retry events.
        /// </summary>
        private IStateTimeOutTask<ErrorMultiStateParam> _stateTimeOutTask;

        public ErrorMultiHandler(IDependencyContainer dependencies) : base(dependencies, MultiState.Error)
        {
        }

        /// <inheritdoc />
        public MultiState PreviousState { get; private set; }

        /// <inheritdoc />
        public override Task<ITransition<MultiState>> EnterAsync(MultiState previous, object param)
        {
            return OnEnterAsync(previous, param);
        }

        /// <inheritdoc />
        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            // Stored before validation, so it is set even when entry throws.
            PreviousState = previous;

            if (!(param is ErrorMultiStateParam error))
            {
                throw new ArgumentNullException(nameof(param));
            }

            // A success transition back into Error is refused, so a successful retry cannot keep
            // the machine in this state.
            if (error.SuccessTransition?.To == MultiState.Error)
            {
                throw new ArgumentException("SuccessTransition");
            }

            ShowErrorMessage(error.ErrorCode);
            CreateTaskToRunAction(error);

            return Task.FromResult(MultiTransition.Empty);
        }

        /// <inheritdoc />
        public override Task<ITransition<MultiState>> HandleAsync(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case EventNames.CallServiceStopped:
                    // A stopped call service ends error handling at once, whatever retries remain.
                    return MultiTransition.ToNotInServiceAsync();

                case EventNames.ErrorStateRetry when param is StateTimeoutEventArgs<ErrorMultiStateParam> result:
                    return RunActionAndCheckResult(result);

                default:
                    // Retry events with another parameter type, and all other events, are ignored.
                    return Task.FromResult(MultiTransition.Empty);
            }
        }

        /// <inheritdoc />
        public override Task ExitAsync()
        {
            _stateTimeOutTask?.Stop();
            // Clears any error message shown on entry.
            CallService.SetMessage(CALBEREL.SoldeTor.Localization.MessageCode.LblNone, 0);
            return base.ExitAsync();
        }

        /// <summary>
        /// Shows error from Server
        /// </summary>
        private void ShowErrorMessage(CALBEREL.SoldeTor.Localization.MessageCode errorCode)
        {
            // LblNone means there is no message to show, so nothing is set.
            if (errorCode == CALBEREL.SoldeTor.Localization.MessageCode.LblNone)
            {
                return;
            }

            CallService.SetMessage(errorCode, 0);
        }

        /// <summary>
        /// Creates the Next Retry Task
        /// </summary>
        private void CreateTaskToRunAction(ErrorMultiStateParam error)
        {
            LogSoftphone.Info2($"Scheduling next retry in {error.IntervalToRetry}");
            _stateTimeOutTask = new StateTimeOutTask<ErrorMultiStateParam>(error.IntervalToRetry, CallService, EventNames.ErrorStateRetry, Guid.Empty);
            _stateTimeOutTask.Start(error);
        }

        /// <summary>
        /// Run Action demanded from server
        /// </summary>
        private Task<ITransition<MultiState>> RunActionAndCheckResult(StateTimeoutEventArgs<ErrorMultiStateParam> stateTimeoutEventArgs)
        {
            // Only the event raised by the current timer is acted on; an event with another Guid,
            // or one that arrives when no timer exists, yields an empty transition.
            if (stateTimeoutEventArgs.Guid != _stateTimeOutTask?.Guid)
            {
                return Task.FromResult(MultiTransition.Empty);
            }

            return RunActionAndCheckResult(stateTimeoutEventArgs.Param);
        }

        private async Task<ITransition<MultiState>> RunActionAndCheckResult(ErrorMultiStateParam error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            try
            {
                // The post-decrement compares the old value. With MaxRetry 2, the first retry
                // checks 2 and leaves 1, and the second checks 1 and leaves 0, after which a
                // failure ends retrying. Starting at 0 restarts the call service at the first
                // retry without running the action.
                if (error.MaxRetry-- <= 0 || error.ActionToSuccess == null)
                {
                    LogSoftphone.Info2($"Restart {nameof(CallService)} ({nameof(PreviousState)}: {PreviousState})");
                    CallService.Restart();
                    return MultiTransition.ToNotInService();
                }

                LogSoftphone.Info2("Performing Retry");
                if (await error.ActionToSuccess(error))
                {
                    LogSoftphone.Info2("Retry was successful.");
                    if (error.SuccessTransition != null)
                    {
                        LogSoftphone.Info2($"Making Transition to {error.SuccessTransition.To} after successful retry ({nameof(PreviousState)}: {PreviousState})");
                        return error.SuccessTransition;
                    }

                    // A successful action with no SuccessTransition falls through to the retry
                    // check below, just like a failure.
                    LogSoftphone.Warn2($"No {nameof(error.SuccessTransition)} is defined ({nameof(PreviousState)}: {PreviousState})");
                }
                else
                {
                    LogSoftphone.Info2($"Retry was NOT successful ({nameof(PreviousState)}: {PreviousState})");
                }
            }
            catch (Exception e)
            {
                // An exception from the action is logged and counted as a failed attempt.
                LogSoftphone.Error2(e);
            }
            
            // MaxRetry was already decremented for this attempt, so this checks the attempts still
            // left.
            if (error.MaxRetry > 0)
            {
                CreateTaskToRunAction(error);
                return MultiTransition.Empty;
            }

            LogSoftphone.Info2("All retries failed.");
            if (error.FailedTransition != null)
            {
                LogSoftphone.Info2($"Making Transition to {error.FailedTransition.To} ({nameof(PreviousState)}: {PreviousState})");
                return error.FailedTransition;
            }

            LogSoftphone.Warn2($"Restarting {nameof(CallService)}");
            CallService.Restart();
            return MultiTransition.ToNotInService();
        }
    }
}
