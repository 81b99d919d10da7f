/*
 * Generic engine for enum-keyed state machines in which each state is handled by an IStateHandler.
 * HandleEventAsync passes an event to the current handler and applies the transition it returns.
 * Applying a transition exits the old handler, switches CurrentHandler (which raises
 * CurrentStateChanged), and enters the new handler with the previous state and the parameter. It
 * then applies whatever transition EnterAsync returned, so one event can walk through several
 * states until it reaches an empty transition or the current state. Handler calls are wrapped in
 * logged actions.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls
{
    internal abstract class StateMachineBase<TState> : IStateMachine<TState> where TState : Enum
    {
        #region State Control

        /// <summary>
        /// After construction this changes only through the CurrentHandler setter, so every change
        /// after the start raises CurrentStateChanged.
        /// </summary>
        private IStateHandler<TState> _currentHandler;

        public virtual TState CurrentState => CurrentHandler.State;

        protected IReadOnlyDictionary<TState, IStateHandler<TState>> Handlers { get; }

        protected IStateHandler<TState> CurrentHandler
        {
            get => _currentHandler;
            private set
            {
                _currentHandler = value;
                OnCurrentStateChanged();
            }
        }

        protected IDependencyContainer Dependencies { get; }

        public event EventHandler CurrentStateChanged;

        protected virtual void OnCurrentStateChanged()
        {
            CurrentStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected StateMachineBase(IDependencyContainer dependencies, TState start, IReadOnlyDictionary<TState, IStateHandler<TState>> handlers)
        {
            Handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
            Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));

            // The field is set directly, so no CurrentStateChanged is raised for the start state.
            // A start state with no handler throws KeyNotFoundException.
            _currentHandler = handlers[start];

            dependencies.LogSoftphone.Info($"State machine '{GetType().Name}' initiated with state handler '{_currentHandler.GetType().Name}'");
        }

        internal virtual Task ChangeStateAsync(ITransition<TState> transition)
        {
            if (!transition.IsEmpty)
                return ChangeStateAsync(transition.To, transition.Parameter);
            else
                return Task.CompletedTask;
        }

        internal Task ChangeStateAsync(TState to, object param = null)
        {
            // A transition to the current state is a no-op: neither ExitAsync nor EnterAsync runs,
            // and this also ends a chain of transitions.
            if (!CurrentState.Equals(to))
                return ChangeStateAsync(CurrentHandler, Handlers[to], param);
            else
                return Task.CompletedTask;
        }

        internal virtual async Task ChangeStateAsync(IStateHandler<TState> from, IStateHandler<TState> to, object param = null, bool secondRun = false)
        {
            Dependencies.LogSoftphone.Info($"Change state from '{from.State}' to '{to.State}' with param '{param?.GetType()}'");

            // Order matters here. The old handler is exited before CurrentHandler changes, and the
            // state-change event fires before the new handler is entered, so listeners already see
            // the new state while EnterAsync is still pending.
            await Dependencies.LogSoftphone.RunActionAsync($"exit from '{from.State}'", from.ExitAsync);

            CurrentHandler = to;

            // from is still the handler just left, so its state, or the state an error handler
            // recorded, becomes the entered handler's previous state.
            TState previous = GetPreviousState(to.State, from);

            var result = await Dependencies.LogSoftphone.RunActionAsync(
                    $"enter into state '{to.State}'",
                    () => to.EnterAsync(previous, param),
                    LoggerExtensions.TransitionToString
            );
            // The transition returned by EnterAsync is applied in turn. For example, if entering
            // Processing returns ToError, the machine goes straight on to Error; Empty stops the
            // chain.
            await ChangeStateAsync(result);
        }

        internal virtual TState GetPreviousState(TState toState, IStateHandler<TState> fromState) =>
            GetPreviousState(toState, fromState.State, fromState as IErrorHandler<TState>);

        internal virtual TState GetPreviousState(TState toState, TState fromState, IErrorHandler<TState> errorState)
        {
            // An error handler reports the state it came from instead of its own. For example,
            // leaving Error with PreviousState Processing to enter LineInService gives Processing,
            // not Error.
            var currentState = errorState == null ? fromState : errorState.PreviousState;
            var errorStateName = (errorState != null ? ">>> IErrorHandler " : string.Empty);

            Dependencies.LogSoftphone.Info($"{currentState} {errorStateName}>>> {toState}");
            return currentState;
        }
        #endregion

        public virtual async Task HandleEventAsync(StateMachineEvents.EventNames eventName, object param)
        {
            if (CurrentHandler == null)
            {
                Dependencies.LogSoftphone.Error(new Exception("Unable to handle event, current state is null"));
                return;
            }

            var result = await Dependencies.LogSoftphone.RunActionAsync(
                    LogHandleEvent(eventName, param),
                    () => CurrentHandler.HandleAsync(eventName, param),
                    LoggerExtensions.TransitionToString
            );
            // The event's resulting transition goes through the same chain, so the awaited task
            // ends only after all follow-up states have been entered.
            await ChangeStateAsync(result);
        }

        private protected virtual string LogHandleEvent(StateMachineEvents.EventNames @event, object param)
        {
            // For Dial, only the last three characters of the parameter are logged, so
            // "0123456789" becomes "789". Strings shorter than three characters are kept whole
            // because of Math.Max.
            object parameter = @event == StateMachineEvents.EventNames.Dial
                ? param?.ToString().Substring(Math.Max(0, param.ToString().Length - 3))
                : param;

            return $"handling of '{@event}' on state '{CurrentState}' (parameter: {parameter ?? "null"})";
        }
    }
}
