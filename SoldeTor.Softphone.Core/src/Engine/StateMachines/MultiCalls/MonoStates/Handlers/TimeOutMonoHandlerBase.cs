using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    /// <summary>
    /// Base for mono-state handlers that run a state timeout: the timer starts on entry, pauses
    /// while an event is handled, restarts if the state is kept, and stops on exit.
    /// </summary>
    internal abstract class TimeOutMonoHandlerBase : MonoStateHandlerBase
    {
        /// <summary>
        /// Creates a state time out task with timeOutInterval
        /// </summary>
        /// <param name="dependencies"></param>
        /// <param name="call"></param>
        /// <param name="state"></param>
        /// <param name="timeOutInterval"></param>
        /// <param name="timeOutEvent"></param>
        protected TimeOutMonoHandlerBase(IDependencyContainer dependencies, ICall call, MonoState state, TimeSpan timeOutInterval, EventNames timeOutEvent) :
            this(dependencies, call, state, new StateTimeOutTask(timeOutInterval, dependencies.CallService, timeOutEvent, call.Id))
        {
        }

        /// <summary>
        /// Uses the given state time out task
        /// </summary>
        /// <param name="dependencies"></param>
        /// <param name="call"></param>
        /// <param name="state"></param>
        /// <param name="timeOut">IStateTimeOutTask, must not be null</param>
        protected TimeOutMonoHandlerBase(IDependencyContainer dependencies, ICall call, MonoState state, IStateTimeOutTask timeOut) :
            base(dependencies, call, state)
        {
            // Every later Start, Stop and Guid access goes through this task, so a missing one is
            // refused here rather than failing at the first event.
            TimeOut = timeOut ?? throw new ArgumentNullException(nameof(timeOut));
        }

        public override Task<ITransition<MonoState>> EnterAsync(MonoState previous, object param)
        {
            // The timer runs before OnEnterAsync so that a slow entry action, such as a server
            // call, still counts against the state timeout.
            TimeOut.Start();

            return OnEnterAsync(previous, param);
        }

        public override async Task<ITransition<MonoState>> HandleAsync(EventNames eventName, object param)
        {
            LogInfo($"{nameof(HandleAsync)} in State: {this.State} with event: {eventName} and parameter: {param}");

            // Stopping first keeps the timer from firing in the middle of handling; an event that
            // leaves the state in place gets a fresh full interval again.
            TimeOut.Stop();
            ITransition<MonoState> transition = await OnHandleAsync(eventName, param);
            // An empty transition means the state is kept, so the timer is restarted with a new
            // Guid; any timeout already queued under the old Guid will no longer match.
            if (transition.IsEmpty)
            {
                TimeOut.Start();
            }

            return transition;
        }

        public override Task ExitAsync()
        {
            // Stopping on exit keeps a pending timeout from being queued after the handler has
            // left its state.
            TimeOut.Stop();

            return base.ExitAsync();
        }

        protected internal abstract Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object o);

        protected internal abstract Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param);

        protected internal virtual IStateTimeOutTask TimeOut { get; }

        /// <summary>
        /// Checks if the time out belongs to the current delayed task.
        /// !!!Important time out will be triggered only if checked guid are the same!!!
        /// </summary>
        /// <param name="args"></param>
        /// <param name="transition"></param>
        /// <returns></returns>
        protected internal virtual ITransition<MonoState> HandleTimeOut(StateTimeoutEventArgs args, ITransition<MonoState> transition)
        {
            return HandleTimeOut(args, transition, MonoTransition.Empty);
        }

        /// <summary>
        /// Checks if the time out belongs to the current delayed task.
        /// !!!Important time out will be triggered only if checked guid are the same!!!
        /// </summary>
        /// <param name="args"></param>
        /// <param name="timeOut"></param>
        /// <param name="empty"></param>
        /// <returns></returns>
        protected internal virtual ITransition<MonoState> HandleTimeOut(StateTimeoutEventArgs args, ITransition<MonoState> timeOut, ITransition<MonoState> empty)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            LogInfo($"{nameof(HandleTimeOut)} current time out guid from current delayed task '{TimeOut.Guid}', time out guid from arguments'{args.Guid}'");

            // A timeout counts only if its Guid matches the current start of the timer; a stale
            // timeout from an earlier start gets the empty transition.
            return args.Guid == TimeOut.Guid
                ? timeOut
                : empty;
        }
    }
}
