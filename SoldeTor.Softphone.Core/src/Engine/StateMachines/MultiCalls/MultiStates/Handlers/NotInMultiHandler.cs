/*
 * On entry this handler detaches the softphone hub events. An incoming VoIP push or a call service
 * start attaches them again and moves the machine to softphone opening, and every other event
 * returns MultiTransition.Empty.
 */
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Utility.Hub;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal class NotInMultiHandler : MultiStateHandlerBase
    {
        public NotInMultiHandler(IDependencyContainer dependencies) : base(dependencies, MultiState.NotInService)
        {
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(
            MultiState previous,
            object param)
        {
            EventHub?.DetachEvents(HubEventsType.SoftPhone);
            return Task.FromResult(MultiTransition.Empty);
        }

        public override Task<ITransition<MultiState>> HandleAsync(
            EventNames eventName,
            object param)
        {
            if (eventName == EventNames.OnIncomingVoipPush ||
                eventName == EventNames.CallServiceStarted)
            {
                // This attach undoes the detach done on entry, and it happens before the opening
                // transition is returned.
                EventHub?.AttachEvents(HubEventsType.SoftPhone);
                return MultiTransition.ToSoftphoneOpeningAsync();
            }

            return Task.FromResult(MultiTransition.Empty);
        }
    }
}
