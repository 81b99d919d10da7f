/*
 * Holds the error details passed as the parameter of MonoTransition.ToError for one call: the call
 * id, a MessageCode, a retry interval and count, an optional async action returning bool, and a
 * success and a failed transition. The static factories preset common cases and leave every other
 * member at its default.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates
{
    /// <inheritdoc cref="IErrorParam{TState}" />
    internal class ErrorMonoStateParam : IErrorParam<MonoState>, ICallEvent
    {
        /// <summary>
        /// Default of one second; NoMicrophone raises it to 5 s and AbortNotConnectedCall to 3 s.
        /// </summary>
        public TimeSpan IntervalToRetry { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Default of one retry; none of the factories below change it.
        /// </summary>
        public int MaxRetry { get; set; } = 1;

        public ErrorMonoStateParam(Guid callId)
        {
            CallId = callId;
        }

        /// <inheritdoc />
        public Guid CallId { get; }

        /// <inheritdoc />
        public Func<IErrorParam<MonoState>, Task<bool>> ActionToSuccess { get; set; }

        /// <inheritdoc />
        public MessageCode ErrorCode { get; set; }

        /// <inheritdoc />
        public ITransition<MonoState> SuccessTransition { get; set; }

        /// <inheritdoc />
        public ITransition<MonoState> FailedTransition { get; set; }
        
        /// <summary>
        /// Sets only the error code, so ActionToSuccess and both transitions stay null, with the 1
        /// s interval and one retry.
        /// </summary>
        public static ErrorMonoStateParam PoorSignallingConnection(Guid callId)
        {
            return new ErrorMonoStateParam(callId)
                   {
                       ErrorCode = MessageCode.CallFailedSignalling
                   };
        }
        
        /// <summary>
        /// The action always completes with true and no transitions are set, so only the code and
        /// the 5 s interval differ from the defaults.
        /// </summary>
        public static ErrorMonoStateParam NoMicrophone(Guid callId)
        {
            return new ErrorMonoStateParam(callId)
                   {
                       ErrorCode = MessageCode.MicConnectionLost,
                       IntervalToRetry = TimeSpan.FromSeconds(5),
                       ActionToSuccess = param => Task.FromResult(true)
                   };
        }

        /// <summary>
        /// Both transitions point to Disconnecting, so either outcome ends the call there.
        /// </summary>
        public static ErrorMonoStateParam AbortNotConnectedCall(Guid callId)
        {
            return new ErrorMonoStateParam(callId)
                   {
                       ActionToSuccess = param => Task.FromResult(true),
                       SuccessTransition = MonoTransition.ToDisconnecting(),
                       FailedTransition = MonoTransition.ToDisconnecting(),
                       IntervalToRetry = TimeSpan.FromSeconds(3),
                       ErrorCode = MessageCode.DisconnectionRejected
                   };
        }
    }
}
