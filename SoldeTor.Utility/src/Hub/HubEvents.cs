/*
 * Defines the SignalR event hub contract with two enums: why a hub connection changed, and which
 * groups of server events a subscriber wants. IEventHub offers start, stop and ping control plus
 * the current HubConnectionState. It delivers server pushes as .NET events for telephony,
 * configuration, SDP, presence, device and connection changes. AttachEvents and DetachEvents take
 * HubEventsType flags, so several groups can be chosen in one call.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using WebClientApi.Dto.Configuration.Events;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Environment.Core.Environment.Contracts;
using SdpReceivedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.SdpReceivedEvent;

namespace SoldeTor.Utility.Hub
{
    /// <summary>
    /// None is the zero value and therefore the enum's default.
    /// </summary>
    public enum HubConnectionChangeReason
    {
        None,
        NetworkError,
        PingError,
        Stopping
    }

    /// <summary>
    /// Values are powers of two so they combine, e.g. SoftPhone | Presence is 1 | 4 = 5; Signalling
    /// and TelephonyDevice reuse 1 and 2, so testing either alias is the same as testing SoftPhone
    /// or DeviceSelection.
    /// </summary>
    [Flags]
    public enum HubEventsType
    {
        None = 0,
        SoftPhone = 1,
        DeviceSelection = 2,
        Presence = 4,
        Signalling = SoftPhone,
        TelephonyDevice = DeviceSelection
    }

    public interface IEventHub
    {
        bool IsHubConnected { get; }
        bool IsAlive { get; }

        HubConnectionState ConnectionState { get; }
        void SlowPing();
        void FastPing();
        /// <summary>
        /// forceToReStart defaults to false; the overload below also takes the web service URL and
        /// handler factory.
        /// </summary>
        Task StartAsync(bool forceToReStart = false);

        Task StartAsync(
            string webServiceUrl,
            IHttpClientHandlerFactory clientFactory,
            bool forceToReStart = false);

        /// <summary>
        /// The default None is 0, so it sets no group bit.
        /// </summary>
        void AttachEvents(HubEventsType hubEventsType = HubEventsType.None);
        void DetachEvents(HubEventsType hubEventsType);
        void StopAndClean(bool disposeHub);

        void SetClientApiUrl(string webServiceUrl);

        #region telephony

        event Action<SoftphoneStateChangedEventDto> SoftphoneStateChangedEvent;

        event Action<CallStateChangedEvent> CallStateEvent;

        event Action<EarlySdpReceivedEvent> EarlySdpReceivedEvent;

        event Action<OutboundCallCreatedEvent> OutboundCallCreatedEvent;

        event Action<OutboundCallFailedEvent> OutboundCallFailedEvent;

        event Action<OutboundCallInitializedEvent> InitOutboundEvent;

        event Action<InboundCallInitializedEvent> InitInboundEvent;

        event Action<MediaConnectionCancelledEvent> MediaConnectionCancelledEvent;

        #endregion

        #region config

        event Action<ConfigSectionChangedEventDto> ConfigSectionChangedEvent;

        #endregion

        event Action<SdpReceivedEvent> ReceiveSdpEvent;

        event Action<CallPartnerChangedEvent> CallPartnerChangedEvent;

        #region connection events

        /// <summary>
        /// IEventHub: Occurs when the IEventHub became connected or disconnected.
        /// </summary>
        event Action<bool, HubConnectionChangeReason, Exception> HubConnectionChangedEvent;

        event Action<Exception> HubReconnectingEvent;

        event Action<Guid> HubReceivedPingEvent;

        event Action ActiveDeviceChangedEvent;

        #endregion

        #region temp presence

        event Action<PresenceChangedEvent> PresenceChangedEvent;

        #endregion

        event Action TelephonyServiceStateChanged;
    }
}
