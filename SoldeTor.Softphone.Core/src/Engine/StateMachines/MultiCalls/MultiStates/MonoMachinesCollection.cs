/*
 * Keeps one per-call state machine for each call id in a concurrent dictionary and routes events
 * to them. The public AddAsync overloads build a call through the call service. The private
 * AddAsync then wraps that call in a MonoStateMachine, registers it under the call id, subscribes
 * to its state changes and starts it with InitializeCall. Later events reach either the one
 * machine named by the event's call id or all machines at once, and none of these dispatches is
 * awaited. A machine that reports Idle is unsubscribed, removed and disposed, and every state
 * change of any machine is republished as CallServiceStateChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates
{
    internal class MonoMachinesCollection : IMonoMachinesCollection
    {
        #region private fields

        private readonly IDependencyContainer _dependencies;

        /// <summary>
        /// Keyed by call id. Entries are added only in the private AddAsync and removed only when
        /// their machine reaches Idle, so a machine is reachable here from its creation until it
        /// goes idle.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IMonoStateMachine> _callStateMachines =
                new ConcurrentDictionary<Guid, IMonoStateMachine>();

        #endregion

        #region IMonoMachinesCollection implementation

        public MonoMachinesCollection(IDependencyContainer dependencies)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        }

        public event EventHandler CallServiceStateChanged;

        /// <summary>
        /// Throws KeyNotFoundException for an unknown call id; TryGetMachine is the lookup that
        /// does not throw.
        /// </summary>
        public IStateMachine<MonoState> this[Guid callId] => _callStateMachines[callId];

        public async Task AddAsync(string number, Guid callId)
        {
            // Outgoing call: the second argument is false here, while the inbound path with a
            // known number passes true.
            var call = _dependencies.CallService.CreateSingleActiveCall(callId, false, number);
            call.Partner.TryToChange(string.Empty, number);
            await AddAsync(call, null);
        }

        public async Task AddAsync(InboundCallCreatedParam inboundCallCreatedParam)
        {
            ICall call;

            // An inbound call with no number yet is created as an early call; the number and name
            // arrive later.
            if (string.IsNullOrEmpty(inboundCallCreatedParam.Number))
            {
                call = _dependencies.CallService.CreateEarlyCall(inboundCallCreatedParam.CallId);
            }
            else
            {
                call = _dependencies.CallService.CreateSingleActiveCall(
                    inboundCallCreatedParam.CallId,
                    true,
                    inboundCallCreatedParam.Number,
                    inboundCallCreatedParam.PartnerName);
            }

            // Set on both kinds of inbound call after creation, so an early call still receives
            // the capabilities and contact id carried by the parameter.
            call.Capabilities = inboundCallCreatedParam.Capabilities;
            call.Partner.ContactId = inboundCallCreatedParam.PartnerContactId;

            // The whole parameter is passed on so that the new machine's InitializeCall handling
            // receives it.
            await AddAsync(call, inboundCallCreatedParam);
        }

        public async Task AddAsync(EarlySdpReceivedEvent earlySdpReceivedEvent)
        {
            var call = _dependencies.CallService.CreateEarlyCall(earlySdpReceivedEvent.CallId);
            await AddAsync(call, earlySdpReceivedEvent);
        }


        private Task AddAsync(ICall call, object param)
        {
            var callStateMachine = new MonoStateMachine(_dependencies, call);

            // A second add with the same call id throws before any subscription or initialization,
            // and the machine already stored stays untouched.
            if (!_callStateMachines.TryAdd(call.Id, callStateMachine))
                throw new InvalidOperationException($"Call State Machine {call.Id} already exists");

            LogSoftphone.Instance.Info($"Created callStateMachine for callId {call.Id}");

            // Subscribed before initialization starts, so state changes caused by InitializeCall
            // are already observed here.
            callStateMachine.CurrentStateChanged += CallStateMachineOnCurrentStateChanged;

            // Not awaited, so the completed task returned below says nothing about whether
            // initialization has finished.
            var unused = callStateMachine.HandleEventAsync(StateMachineEvents.EventNames.InitializeCall, param);

            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            // Each machine is only sent DisposeCall, without awaiting. The dictionary is not
            // cleared here; entries leave it only through the Idle branch of the state-change
            // handler.
            foreach (var monoState in _callStateMachines.Values)
            {
                var unused = monoState.HandleEventAsync(StateMachineEvents.EventNames.DisposeCall, null);
            }

            return Task.CompletedTask;
        }

        private void CallStateMachineOnCurrentStateChanged(object sender, EventArgs e)
        {
            var callStateMachine = sender as IMonoStateMachine;

            if (callStateMachine == null)
                throw new ArgumentException("Sender is not a state machine");

            // Reaching Idle ends a machine's life here. It is unsubscribed first so it raises no
            // further callbacks into this collection, then removed and disposed.
            if (callStateMachine.CurrentState == MonoState.Idle)
            {
                LogSoftphone.Instance.Info($"MonoStateMachine {callStateMachine.CallId} came to state {MonoState.Idle}");
                callStateMachine.CurrentStateChanged -= CallStateMachineOnCurrentStateChanged;

                // Dispose runs only when this handler actually removed the entry; otherwise the
                // machine is left as it is and a warning is logged.
                if (_callStateMachines.TryRemove(callStateMachine.CallId, out _))
                    callStateMachine.Dispose();
                else
                    LogSoftphone.Instance.Warn($"Cannot remove MonoStateMachine {callStateMachine.CallId} from collection");
            }

            // Raised for every state change of any machine, not only on removal, and only after
            // the dictionary has been updated.
            OnCallServiceStateChanged();
        }

        public bool Any()
        {
            return _callStateMachines.Any();
        }

        public IMonoStateMachine[] GetAll()
        {
            return _callStateMachines.Values.ToArray();
        }

        public bool TryGetMachine(Guid callId, out IMonoStateMachine stateMachine)
        {
            return _callStateMachines.TryGetValue(callId, out stateMachine);
        }

        protected virtual void OnCallServiceStateChanged()
        {
            CallServiceStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void TransitEvent(StateMachineEvents.EventNames eventName, ICallEvent param)
        {
            if (param == null)
                throw new ArgumentNullException(nameof(param));

            // Routing uses the call id inside the event. An event for an unknown or already
            // removed call is logged and dropped.
            if (_callStateMachines.TryGetValue(param.CallId, out var process))
            {
                var unused = process.HandleEventAsync(eventName, param);
            }
            else
            {
                _dependencies.LogSoftphone.Warn($"Unable to find the state machine for call (id = '{param.CallId}')");
            }
        }

        /// <summary>
        /// Sends the event to every machine currently in the dictionary and discards the returned
        /// tasks, so the method returns once each handler has been started.
        /// </summary>
        public void TransitEventToAll(StateMachineEvents.EventNames eventName, object param = null)
        {
            // It is essential to use ToList to run task asynchronously and execute in parallel
            var unused = _callStateMachines.Values.AsParallel().Select(sm => sm.HandleEventAsync(eventName, param)).ToList();
        }
        #endregion
    }
}
