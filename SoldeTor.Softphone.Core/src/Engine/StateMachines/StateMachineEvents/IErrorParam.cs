/*
 * Describes an error to retry: an action that returns whether it succeeded, a message code,
 * transitions for success and failure, a retry interval and a maximum retry count.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents
{
    interface IErrorParam<T> where T : Enum
    {
        Func<IErrorParam<T>, Task<bool>> ActionToSuccess { get; }

        MessageCode ErrorCode { get; }
        ITransition<T> SuccessTransition { get; }

        ITransition<T> FailedTransition { get; set; }

        TimeSpan IntervalToRetry { get; }

        int MaxRetry { get; set; }
    }
}
