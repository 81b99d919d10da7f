/*
 * Final state of a call: entering it removes the call from the call service, and every event after
 * that is ignored.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    using System.Threading.Tasks;

    using StateMachineEvents;

    using SoldeTor.Softphone.Core.DependencyInjection;

    internal class IdleMonoHandler : MonoStateHandlerBase
    {
        public IdleMonoHandler(
            IDependencyContainer dependencies,
            ICall call) : base(dependencies, call, MonoState.Idle)
        {
        }

        public override async Task<ITransition<MonoState>> EnterAsync(
            MonoState previous, object param)
        {
            // Removal is awaited before Empty is returned, so no further transition starts from
            // this state.
            await this.CallService.RemoveCallAsync(this.Call);

            return MonoTransition.Empty;
        }

        public override Task<ITransition<MonoState>> HandleAsync(
            StateMachineEvents.EventNames eventName,
            object param)
        {
            // when already in idle state can't handle any event
            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }
    }
}
