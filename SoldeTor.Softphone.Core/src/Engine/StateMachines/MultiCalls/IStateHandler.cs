/*
 * One handler per state: EnterAsync gets the state left behind and a parameter, HandleAsync takes
 * events, and both answer with a transition.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls
{
    interface IStateHandler<TState> where TState : Enum
    {
        TState State { get; }

        Task<ITransition<TState>> EnterAsync(TState previous, object param);

        Task<ITransition<TState>> HandleAsync(EventNames eventName, object param);

        Task ExitAsync();
    }
}
