/*
 * Keeps a MonoState machine per call id. Machines come from a dialled number with an id, from an
 * inbound-call parameter or from an early SDP event. They are found by id and cleared together,
 * and take events either singly or all at once, while CallServiceStateChanged reports upward.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;

interface IMonoMachinesCollection
{   
    IStateMachine<MonoState> this[Guid callId] { get; }

    bool Any();

    IMonoStateMachine[] GetAll();

    bool TryGetMachine(Guid callId, out IMonoStateMachine stateMachine);

    Task AddAsync(string number, Guid callId);

    Task AddAsync(MultiCalls.MultiStates.TransitionParams.InboundCallCreatedParam inboundCallCreatedParam);

    Task AddAsync(EarlySdpReceivedEvent earlySdpReceivedEvent);

    Task ClearAsync();

    void TransitEvent(StateMachineEvents.EventNames eventName, ICallEvent param);

    void TransitEventToAll(StateMachineEvents.EventNames eventName, object param = null);

    event EventHandler CallServiceStateChanged;
}
