/*
 * Waits for a new call to be initialized, then sends inbound calls to Signaling with the event's
 * parameter and outbound calls to Dialing. A failed outbound call goes to the error state with a
 * single retry whose action always succeeds. As a result, the failure message is shown for about
 * three seconds before the call moves to Idle.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    using System;
    using System.Threading.Tasks;

    using CALBEREL.SoldeTor.Localization;

    using Utility.Server.EventHub.V2.Events;

    using SoldeTor.Softphone.Core.DependencyInjection;
    using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

    internal class InitiatingMonoHandler : MonoStateHandlerBase, IHandleCallPartnerChanged
    {
        public InitiatingMonoHandler(
            IDependencyContainer dependencies,
            ICall call) : base(dependencies, call, MonoState.Initiating)
        {
        }

        public override Task<ITransition<MonoState>> EnterAsync(
            MonoState previous,
            object param)
        {
            // nothing to do
            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        public override Task<ITransition<MonoState>> HandleAsync(
            EventNames eventName,
            object param)
        {
            this.LogInfo($"{nameof(HandleAsync)} in State: {this.State} with event: {eventName}");

            switch (eventName)
            {
                case EventNames.InitializeCall:

                    // The InitializeCall param is passed on only for inbound calls; the outbound
                    // path does not use it.
                    return Task.FromResult<ITransition<MonoState>>(this.Call.IsInbound
                        ? MonoTransition.ToSignaling(param)
                        : MonoTransition.ToDialing());

                case EventNames.DisposeCall:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());

                case EventNames.CallPartnerChanged:
                    var dto = param as CallPartnerChangedEvent;
                    if (dto != null)
                    {
                        return Task.FromResult<ITransition<MonoState>>(HandleCallPartnerChanged(dto));
                    }

                    // A null param, or a param of another type, throws
                    // InvalidEventParameterException.
                    throw new InvalidEventParameterException<MonoState>(
                            eventName, param, State, typeof(CallPartnerChangedEvent));

                case EventNames.OutboundCallFailed:

                    // Trace: after the three-second IntervalToRetry, the retry event decrements
                    // MaxRetry from 1 to 0. The action then returns true, and SuccessTransition
                    // moves the call to Idle.
                    return MonoTransition.ToErrorAsync(new ErrorMonoStateParam(Call.Id)
                    {
                        ErrorCode = MessageCode.SOFTPHONE_OUTBOUND_CALL_FAILED,
                        MaxRetry = 1,
                        ActionToSuccess = e => {
                            return Task.FromResult(true);
                        },
                        IntervalToRetry = TimeSpan.FromSeconds(3),
                        SuccessTransition = MonoTransition.ToIdle()
                    });
            }

            return Task.FromResult<ITransition<MonoState>>(HandleInvalidEvent(eventName));
        }
    }
}
