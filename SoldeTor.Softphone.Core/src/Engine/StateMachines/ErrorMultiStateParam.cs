/*
 * Describes how a failed state-machine step is reported and retried: a message code, retry
 * interval and count, the action to attempt, and the transitions for success and failure. The
 * static factories preset only the message code and retry interval for particular failures.
 * MaxRetry stays at its default of one in the presets, and the action and both transitions are
 * left unset for the caller to supply.
 */
using CALBEREL.SoldeTor.Localization;
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines
{
    internal class ErrorMultiStateParam : StateMachineEvents.IErrorParam<MultiCalls.MultiStates.MultiState>
    {
        /// <summary>
        /// The asynchronous step to attempt; it receives this same parameter object and yields a
        /// bool.
        /// </summary>
        public Func<StateMachineEvents.IErrorParam<MultiCalls.MultiStates.MultiState>, Task<bool>> ActionToSuccess { get; set; }

        /// <summary>
        /// gets or sets the error message id to show
        /// </summary>
        /// <value>error message id</value>
        public MessageCode ErrorCode { get; set; }

        /// <summary>
        /// Defaults are one second and one retry; the presets below override only the interval.
        /// </summary>
        public TimeSpan IntervalToRetry { get; set; } = TimeSpan.FromSeconds(1);

        public int MaxRetry { get; set; } = 1;

        public MultiCalls.ITransition<MultiCalls.MultiStates.MultiState> SuccessTransition { get; set; }

        public MultiCalls.ITransition<MultiCalls.MultiStates.MultiState> FailedTransition { get; set; }

        /// <summary>
        /// gets error for failed softphone state
        /// </summary>
        public static ErrorMultiStateParam GetSoftphoneStateFail() => new ErrorMultiStateParam
        {
            IntervalToRetry = TimeSpan.FromSeconds(10),
            ErrorCode = MessageCode.REQUEST_FAILED
        };

        public static ErrorMultiStateParam OpenSoftphoneFailed() => new ErrorMultiStateParam
        {
            IntervalToRetry = TimeSpan.FromSeconds(3),
            ErrorCode = MessageCode.REQUEST_FAILED
        };

        /// <summary>
        /// The shortest preset interval, at 500 milliseconds, against 3, 5 or 10 seconds for the
        /// others.
        /// </summary>
        public static ErrorMultiStateParam GetSoftphoneStateOnIncomingVoipPush() => new ErrorMultiStateParam
        {
            ErrorCode = MessageCode.REQUEST_FAILED,
            IntervalToRetry = TimeSpan.FromMilliseconds(500)

        };
        /// <summary>
        /// Same values as GetSoftphoneStateFail: a ten-second interval with REQUEST_FAILED.
        /// </summary>
        public static ErrorMultiStateParam GetSoftphoneStateOnEventHubConnected() => new ErrorMultiStateParam
        {
            ErrorCode = MessageCode.REQUEST_FAILED,
            IntervalToRetry = TimeSpan.FromSeconds(10)
        };

        /// <summary>
        /// gets error for missing microphone permission
        /// </summary>
        public static ErrorMultiStateParam NoMicrophone() => new ErrorMultiStateParam
        {
            IntervalToRetry = TimeSpan.FromSeconds(5),
            ErrorCode = MessageCode.NoMicrophone
        };
    }
}
