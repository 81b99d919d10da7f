/*
 * Bridges the server event hub into the call service. InitHubEvents subscribes fourteen hub
 * events, and CleanHub removes the same fourteen and detaches softphone events on the hub. Most
 * handlers do nothing but map the hub event to an EventNames value and enqueue it with its
 * unchanged payload, so the call service handles them in queue order. A call-state change also
 * fires an immediate notification after queuing. A gained connection re-attaches softphone events
 * before queuing. Pings bypass the queue entirely.
 */
using WebClientApi.Dto.Configuration.Events;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using System;

namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// event hub handler which is responsible for calling methods in callservice to handle the respective events
    /// </summary>
    public class EventHubHandler
    {
        /// <summary>
        /// Every collaborator (logging, server communication with its event hub, and the call
        /// service) is reached through this container.
        /// </summary>
        private readonly IDependencyContainer _dependencyResolver;
        public EventHubHandler() 
        {
            // The container is obtained once here and used by both subscription and cleanup, so
            // both operate on the same event hub instance.
            _dependencyResolver = StateDependencyContainer.Create();
        }

        /// <summary>
        /// method to initialize the event handlers for the hub
        /// hint: never call distincitve calls directly but use an abstraction which pushes them on an event queue. Otherwise you will get a race condition between
        /// SendAsync and the Response to it.
        /// </summary>        
        public void InitHubEvents()
        {          
            _dependencyResolver.LogSoftphone.Info2("");

            // Softphone-level state and early SDP events come first; each handler only queues its
            // payload.
            _dependencyResolver.ServerCommunication.EventHub.SoftphoneStateChangedEvent += HandleHubSoftphoneStateChangedEvent;
            _dependencyResolver.ServerCommunication.EventHub.EarlySdpReceivedEvent += HandleHubEarlySdpReceivedEvent;

            // Call lifecycle events; the hub event names differ from the handler names
            // (InitOutbound goes to the outgoing-call handler), so edit this list and CleanHub
            // together.
            _dependencyResolver.ServerCommunication.EventHub.OutboundCallCreatedEvent += HandleHubOutboundCallCreatedEvent;
            _dependencyResolver.ServerCommunication.EventHub.OutboundCallFailedEvent += HandleHubOutboundCallFailedEvent;
            _dependencyResolver.ServerCommunication.EventHub.CallStateEvent += HandleHubCallStateEvent;
            _dependencyResolver.ServerCommunication.EventHub.InitOutboundEvent += HandleHubOutgoingCallInitializedEvent;
            _dependencyResolver.ServerCommunication.EventHub.InitInboundEvent += HandleHubIncomingCallInitializedEvent;
            _dependencyResolver.ServerCommunication.EventHub.MediaConnectionCancelledEvent += HandleHubMediaConnectionCancelledEvent;
            _dependencyResolver.ServerCommunication.EventHub.ConfigSectionChangedEvent += HandleHubConfigSectionChangedEvent;        
            _dependencyResolver.ServerCommunication.EventHub.ReceiveSdpEvent += HandleHubSdpReceivedEvent;
            _dependencyResolver.ServerCommunication.EventHub.CallPartnerChangedEvent += HandleHubCallPartnerChangedEvent;

            // Connection lifecycle events: reconnecting is queued, a connection change is partly
            // handled inline, and pings go straight to the call service.
            _dependencyResolver.ServerCommunication.EventHub.HubReconnectingEvent += HandleHubReconnecting;
            _dependencyResolver.ServerCommunication.EventHub.HubConnectionChangedEvent += EventHub_HubConnectionChangedEvent;
            _dependencyResolver.ServerCommunication.EventHub.HubReceivedPingEvent += EventHub_HubReceivedPingEvent;
        }

        /// <summary>
        /// Must mirror InitHubEvents exactly; any handler subscribed there but not removed here
        /// keeps queuing events after cleanup.
        /// </summary>
        public void CleanHub()
        {
            _dependencyResolver.ServerCommunication.EventHub.SoftphoneStateChangedEvent -= HandleHubSoftphoneStateChangedEvent;
            _dependencyResolver.ServerCommunication.EventHub.EarlySdpReceivedEvent -= HandleHubEarlySdpReceivedEvent;

            _dependencyResolver.ServerCommunication.EventHub.OutboundCallCreatedEvent -= HandleHubOutboundCallCreatedEvent;
            _dependencyResolver.ServerCommunication.EventHub.OutboundCallFailedEvent -= HandleHubOutboundCallFailedEvent;
            _dependencyResolver.ServerCommunication.EventHub.CallStateEvent -= HandleHubCallStateEvent;
            _dependencyResolver.ServerCommunication.EventHub.InitOutboundEvent -= HandleHubOutgoingCallInitializedEvent;
            _dependencyResolver.ServerCommunication.EventHub.InitInboundEvent -= HandleHubIncomingCallInitializedEvent;
            _dependencyResolver.ServerCommunication.EventHub.MediaConnectionCancelledEvent -= HandleHubMediaConnectionCancelledEvent;
            _dependencyResolver.ServerCommunication.EventHub.ConfigSectionChangedEvent -= HandleHubConfigSectionChangedEvent;
            _dependencyResolver.ServerCommunication.EventHub.ReceiveSdpEvent -= HandleHubSdpReceivedEvent;
            _dependencyResolver.ServerCommunication.EventHub.CallPartnerChangedEvent -= HandleHubCallPartnerChangedEvent;

            _dependencyResolver.ServerCommunication.EventHub.HubReconnectingEvent -= HandleHubReconnecting;
            _dependencyResolver.ServerCommunication.EventHub.HubConnectionChangedEvent -= EventHub_HubConnectionChangedEvent;
            _dependencyResolver.ServerCommunication.EventHub.HubReceivedPingEvent -= EventHub_HubReceivedPingEvent;

            // Counterpart of the AttachEvents call made when the hub reports a connection, done
            // after the local handlers are removed.
            _dependencyResolver.ServerCommunication.EventHub.DetachEvents(HubEventsType.SoftPhone);
        }

        /// <summary>
        /// handles the OutgoingCallInitializedEvent
        /// </summary>
        /// <param name="e">outgoing call initialized event args</param>
        private void HandleHubOutgoingCallInitializedEvent(OutboundCallInitializedEvent e)
        {
            // The event name is what the state machine dispatches on; the payload type must match
            // what the receiving state expects for that name.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.OutboundCallInitialized, e);
        }

        /// <summary>
        /// handles the IncomingCallInitializedEvent
        /// </summary>
        /// <param name="e">incoming call initialized event args</param>
        private void HandleHubIncomingCallInitializedEvent(InboundCallInitializedEvent e)
        {
            // Same pattern as the outbound case: the payload is passed through unchanged.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.InboundCallInitialized, e);
        }


        /// <summary>
        /// Queued like every other call event, so a cancellation is handled only after any events
        /// already waiting in the queue.
        /// </summary>
        private void HandleHubMediaConnectionCancelledEvent(MediaConnectionCancelledEvent e)
        {
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.MediaConnectionCancelled, e);
        }

        /// <summary>
        /// handles the SdpReceivedEvent
        /// </summary>
        /// <param name="e">sdp received event args</param>
        private void HandleHubSdpReceivedEvent(SdpReceivedEvent e)
        {
            // SDP arriving here is queued separately from early SDP, which uses its own event
            // name.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.SdpReceived, e);
        }

        /// <summary>
        /// handles the conf call notification event
        /// </summary>
        /// <param name="e">conf call notification event args</param>
        private void HandleHubCallPartnerChangedEvent(CallPartnerChangedEvent e)
        {
            // A change of call partner is queued under CallPartnerChanged with the hub payload as
            // parameter.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.CallPartnerChanged, e);
        }

        private void HandleHubSoftphoneStateChangedEvent(SoftphoneStateChangedEventDto e)
        {
            // The softphone state DTO is queued as-is; interpretation happens in the state
            // machine.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.SoftphoneStateChanged, e);
        }

        private void HandleHubEarlySdpReceivedEvent(EarlySdpReceivedEvent e)
        {
            // Early SDP gets a distinct event name, so states can handle it differently from the
            // regular SDP event.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.EarlySdpReceived, e);
        }

        private void HandleHubOutboundCallCreatedEvent(OutboundCallCreatedEvent e)
        {
            // Creation and failure of an outbound call are queued as separate events rather than
            // one event with a result flag.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.OutboundCallCreated, e);
        }

        private void HandleHubOutboundCallFailedEvent(OutboundCallFailedEvent e)
        {
            // The failure payload is passed unchanged, so any failure detail it holds reaches the
            // state machine.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.OutboundCallFailed, e);
        }

        /// <summary>
        /// handles the CallStateChanges event
        /// </summary>
        /// <param name="e">call state changes event args</param>
        private void HandleHubCallStateEvent(CallStateChangedEvent e)
        {
            // The event is queued first; the notification below is then raised directly,
            // independent of when the queue processes the event.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.CallStateChanged, e);
            // This is the only handler that calls the call service for anything besides queuing.
            _dependencyResolver.CallService.InvokeCallStateChanged();
        }

        private void HandleHubConfigSectionChangedEvent(ConfigSectionChangedEventDto e)
        {
            // Configuration changes pass through the same queue as call events, so they are
            // ordered relative to them.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.ConfigSectionChanged, e);
        }

        /// <summary>
        /// No hub event is subscribed to this handler in InitHubEvents, so it is never invoked
        /// here.
        /// </summary>
        private void HandleHubClosedAsync(Exception error)
        {
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.EventHubClosed, error);
        }

        private void HandleHubReconnecting(Exception error)
        {
            // The reconnect exception itself becomes the event parameter.
            _dependencyResolver.CallService.AddEventToQueue(StateMachines.StateMachineEvents.EventNames.EventHubReconnecting, error);
        }

        private void EventHub_HubConnectionChangedEvent(bool isConnected, HubConnectionChangeReason reason, Exception error)
        {
            // Only a transition to connected is acted on; a report of a disconnection does nothing
            // here.
            if (isConnected)
            {
                // Softphone events are re-attached on every connect, matching the DetachEvents
                // call in CleanHub.
                _dependencyResolver.ServerCommunication.EventHub?.AttachEvents(HubEventsType.SoftPhone);

                // The parameter is the hub's current connection state, or null when the event hub
                // reference is null.
                _dependencyResolver.CallService.AddEventToQueue(
                    StateMachines.StateMachineEvents.EventNames.EventHubConnected,
                    _dependencyResolver.ServerCommunication.EventHub?.ConnectionState);
            }
        }

        private void EventHub_HubReceivedPingEvent(Guid eventGuid)
        {
            // Pings are not queued; the call service receives the event Guid directly.
            _dependencyResolver.CallService.OnReceivedPingEvent(eventGuid);
        }
    }
}
