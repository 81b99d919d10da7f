/*
 * Top-level softphone state machine that starts in NotInService with one handler per MultiState
 * and moves through the handler-driven transitions of StateMachineBase. Call-level machines are
 * reached only through the Processing, Reconnecting and Synchronizing handlers, which share one
 * machine collection. StateChanged merges this machine's own state changes with the Processing
 * handler's CallServiceStateChanged, so listeners hear about both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates
{
    internal class MultiStateMachine : StateMachineBase<MultiState>, ISoftPhoneStateMachine
    {
        #region State Control

        /// <summary>
        /// Null whenever the current handler does not implement IProcessingHandler.
        /// </summary>
        protected internal virtual IProcessingHandler ProcessingHandler => CurrentHandler as IProcessingHandler;

        public event EventHandler StateChanged;

        protected virtual void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a single machine collection with its own dependency container and hands it to
        /// every handler that needs it.
        /// </summary>
        internal MultiStateMachine(IDependencyContainer dependencies)
            : this(new MultiStateDependencyContainer(dependencies), new MonoMachinesCollection(new MonoStateDependencyContainer(dependencies)))
        {
        }

        internal MultiStateMachine(IDependencyContainer dependencies, IMonoMachinesCollection machines)
            : this(dependencies, MultiState.NotInService, InitHandlers(dependencies, machines))
        {
        }

        private static IList<IStateHandler<MultiState>> InitHandlers(
            IDependencyContainer dependencies,
            IMonoMachinesCollection machines)
        {
            return new IStateHandler<MultiState>[]
            {
                new NotInMultiHandler(dependencies),
                new OpeningMultiHandler(dependencies),
                new InitiatingMultiHandler(dependencies),
                new LineOutMultiHandler(dependencies),
                new LineInMultiHandler(dependencies),
                new ProcessingMultiHandler(dependencies, machines),
                new ReconnectingMultiHandler(dependencies, machines),
                new SynchronizingMultiHandler(dependencies, machines),
                new ErrorMultiHandler(dependencies)
            };
        }

        /// <summary>
        /// ToDictionary throws if two handlers report the same State. Single and the cast throw
        /// unless exactly one handler is for Processing and that handler implements
        /// IProcessingHandler.
        /// </summary>
        protected MultiStateMachine(
            IDependencyContainer dependencies,
            MultiState start,
            IList<IStateHandler<MultiState>> handlers)
            : base(
            dependencies,
            start,
            handlers.ToDictionary(k => k.State, v => v))
        {
            ((IProcessingHandler)handlers.Single(handler => handler.State == MultiState.Processing)).CallServiceStateChanged +=
                    (a, b) => OnStateChanged();
        }

        /// <summary>
        /// The base event is raised first, so CurrentStateChanged listeners are notified before
        /// StateChanged listeners.
        /// </summary>
        protected override void OnCurrentStateChanged()
        {
            base.OnCurrentStateChanged();
            OnStateChanged();
        }
        #endregion

        public Task HandleAsync(EventNames eventName, object param)
        {
            return HandleEventAsync(eventName, param);
        }

        /// <summary>
        /// NotInService and LineOutOfService count as both starting and idle; LineInService is idle
        /// but not starting.
        /// </summary>
        public bool IsInStartingState()
        {
            return CurrentState == MultiState.NotInService || CurrentState == MultiState.Initiating
                    || CurrentState == MultiState.SoftphoneOpening || CurrentState == MultiState.LineOutOfService;
        }

        public bool IsInIdleState()
        {
            return CurrentState == MultiState.NotInService || CurrentState == MultiState.LineOutOfService
                    || CurrentState == MultiState.LineInService;
        }
    }
}
