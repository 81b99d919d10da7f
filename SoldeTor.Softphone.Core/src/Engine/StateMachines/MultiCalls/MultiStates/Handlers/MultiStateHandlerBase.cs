/*
 * Common base for the multi-call state handlers. It holds the dependency container and the state
 * the handler represents, and it exposes services that are resolved from the container on each
 * access. EnterAsync switches the event hub to slow ping for every state and then delegates to the
 * subclass's OnEnterAsync. ExitAsync does nothing unless a subclass overrides it.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal abstract class MultiStateHandlerBase : IStateHandler<MultiState>
    {
        protected private readonly IDependencyContainer _dependencies;

        public virtual MultiState State { get; }

        protected internal abstract Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param);
        public abstract Task<ITransition<MultiState>> HandleAsync(
            StateMachineEvents.EventNames eventName,
            object param);

        /// <summary>
        /// Each property reads the container when it is accessed and throws NotResolvedException if
        /// the service is missing, so a handler fails only when it actually uses an absent service.
        /// </summary>
        protected ILogWithLevel LogSoftphone { get => _dependencies?.LogSoftphone ?? throw new NotResolvedException(nameof(LogSoftphone), typeof(ILogWithLevel)); }
        protected ICallService CallService => _dependencies.CallService ?? throw new NotResolvedException(nameof(CallService), typeof(ICallService));
        protected IEventHub EventHub => _dependencies.ServerCommunication.EventHub ?? throw new NotResolvedException(nameof(EventHub), typeof(IEventHub));
        protected IApiClient ApiClient => _dependencies.ServerCommunication.ApiClient ?? throw new NotResolvedException(nameof(ApiClient), typeof(IApiClient));
        protected IServerCommunicationManagement ServerManagement => _dependencies.ServerCommunication ?? throw new NotResolvedException(nameof(_dependencies.ServerCommunication), typeof(IServerCommunicationManagement));

        protected MultiStateHandlerBase(IDependencyContainer dependencies, MultiState state)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            // Unknown is rejected, so every handler stands for a concrete state.
            State = state switch
            {
                MultiState.Unknown => throw new ArgumentOutOfRangeException(nameof(state)),
                _ => state,
            };
        }

        public virtual Task<ITransition<MultiState>> EnterAsync(MultiState previous, object param)
        {
            // Slow ping is set before the subclass entry logic runs, on every entry.
            EventHub.SlowPing();
            return OnEnterAsync(previous, param);
        }

        public virtual Task ExitAsync()
            => Task.CompletedTask;
    }
}
