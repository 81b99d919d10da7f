/*
 * Declares the application-level client the rest of the app uses for softphone, call control,
 * WebRTC signalling, authentication, push subscriptions, contacts, avatars, telephony devices,
 * call forwarding and presence, with every operation returned as a Task except IsApiStarted and
 * CleanUp. StartApi takes the server URL and an HTTP handler factory, and IsApiStarted reports
 * whether it has run. No other member receives a server address or HTTP setup except one
 * UnregisterPushSubscriptionApi overload. The aliases above pin CallState, SoftphoneState and the
 * two event types to one namespace each, so the signatures use those types whatever else the
 * imported namespaces contain.
 */
using System;
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony.ReplyDtos;
using WebClientApi.Dto.User;
using SoldeTor.Environment.Core.Environment.Contracts;
using SoldeTor.Utility.Server.Models;
using CallState = SoldeTor.Utility.Server.Models.CallState;
using SoftphoneState = WebClientApi.Dto.Telephony.SoftphoneState;
using InboundCallInitializedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.InboundCallInitializedEvent;
using SdpReceivedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.SdpReceivedEvent;


namespace SoldeTor.Utility.API
{
    public interface IApiClient
    {
        bool IsApiStarted { get; }

        Task StartApi(string apiUrl, IHttpClientHandlerFactory clientFactory);

        Task AcceptApiAsync(Guid callId);

        /// <summary>
        /// Takes the whole inbound-call event; the overload below takes the event id and the call
        /// id as separate Guids instead.
        /// </summary>
        Task SendWebRtcAnswerAsync(InboundCallInitializedEvent e, string sdp, string error);

        Task SendWebRtcAnswerAsync(Guid incomingCallInitializedEventId, Guid callId, string sdp, string error);

        Task SendWebRtcOfferAsync(Guid callId, Guid eventId, string sdp, string error);

        Task<string> StartSdpRenegotiationAsync(string sdp, Guid callId);

        Task<Guid> DialApiAsync(string number);

        /// <summary>
        /// Callers that omit faster get false.
        /// </summary>
        Task DisconnectAsyncApi(Guid callId, bool faster = false);

        Task<OpenSoftphoneReplyDto> ApiOpenSoftphone();

        Task ApiCloseSoftphone();

        Task<CallInfo> GetCallAsync(Guid callGuid);

        Task<CallInfo[]> GetCallsAsync();

        Task<CallState> GetCallStateAsync(Guid callGuid);

        Task<SoftphoneState> GetSoftphoneState();

        /// <summary>
        /// usersRest is optional and defaults to null, so callers may pass their own users service
        /// or leave it out.
        /// </summary>
        Task<AuthenticateResponseDto> ApiAuthenticate(string username, string password, string clientGuid, IUsersRestService2 usersRest  = null);

        Task<AuthenticateResponseDto> AuthenticateByRefreshToken(string accessToken, string refreshToken, string clientGuid, Guid userGuid);

        Task<Guid> ApiGetSessionGuid();

        Task RejectApiAsync(Guid callId);

        Task ConfirmSdpReceivedApi(SdpReceivedEvent e, string error);

        /// <summary>
        /// Gives only a yes/no answer; the method below also returns the exception that went with
        /// the check, if any.
        /// </summary>
        Task<bool> IsApiConnected();
        Task<(bool isConnected, Exception exception)> IsApiConnectedWithExceptionDetails();

        Task SignalRPing();

        Task TelephonyPong(Guid eventGuid);

        Task RegisterPushSubscriptionApi(string pushSubscriptionId);

        /// <summary>
        /// The three overloads take more setup in turn: only the subscription id, then credentials
        /// and client Guid, then also the web service URL and handler factory that StartApi takes.
        /// </summary>
        Task UnregisterPushSubscriptionApi(string pushSubscriptionId);

        Task UnregisterPushSubscriptionApi(string pushSubscriptionId, string userName, string password, string clientGuid);

        Task UnregisterPushSubscriptionApi(string webServiceUrl, IHttpClientHandlerFactory clientFactory, string pushSubscriptionId, string userName, string password, string clientGuid);

        Task SetCallStateAsync(Guid callId, CallState callState);

        Task KeepSoftphoneAliveAsync();

        Task CloseAllSoftphonesAsync();

        void CleanUp();

        Task AddCallLogEntry(Guid calGuid, string logEntry);

        Task<bool> ResetSoftphoneAsync();

        Task<bool> Hold(Guid callId);

        Task<bool> UnHold(Guid callId);

        /// <summary>
        /// Both parameters are Guids, so passing them in the wrong order still compiles; the
        /// connected call comes first and the held call second.
        /// </summary>
        Task<bool> SwapHold(Guid callIdConnected, Guid callIdOnHold);

        Task BlindTransferAsync(Guid callId, string callNumber);

        Task RedirectAsync(Guid callId, string callNumber);

        Task<ContactLite> GetContactItemLiteAsync(Guid userOrContactGuid);

        Task<System.Collections.Generic.List<ContactLite>> GetContactListLiteAsync();

        Task<byte[]> GetContactPhotoAsync(Guid contactGuid);

        /// <summary>
        /// hash is optional and defaults to null.
        /// </summary>
        Task<GetAvatarResult> GetAvatarAsync(string id, string hash = null);

        Task<StartConsultationReplyModel> StartConsultationAsync(string number, Guid callId);

        /// <summary>
        /// The held call's id comes first and the consulted call's id second; both are Guids, so
        /// swapped arguments are not caught by the compiler.
        /// </summary>
        Task<bool> ConsultationTransfer(Guid heldCallId, Guid consultedCallId);

        Task<ActiveTelephonyDevice> GetActiveTelephonyDeviceAsync();

        /// <summary>
        /// The tuple returns a row count, the currently active device id and the array of devices
        /// together.
        /// </summary>
        Task<(int numberOfRowsFromWhole, TelephonyDeviceId activTelephonyDeviceId, TelephonyDevice[] devices)>
            GetTelephonyDevicesAsync();

        Task<MDTOGetCallForwardingsReply> GetCallForwardingsAsync(TelephonyDeviceId deviceId);

        Task SetCallForwardingAsync(TelephonyDeviceId deviceId, string callNumber, CallForwardingType callForwardingType);

        Task SetCallForwardingFollowMeAsync(TelephonyDeviceId deviceId, bool followMe);

        Task<SetActiveTelephonyDeviceResult> SetActiveTelephonyDeviceAsync(TelephonyDeviceId deviceId);

        Task<bool> GetParallelRingingAsync();

        Task SetParallelRingingAsync(bool enabled);

        /// <summary>
        /// Returns a PresenceChangedEvent, while unsubscribing below uses a numeric subscription id
        /// rather than the ContactLite.
        /// </summary>
        Task<SoldeTor.Utility.Server.EventHub.V2.Events.PresenceChangedEvent> SubscribePresenceAsync(ContactLite contactLite);

        Task<bool> UnsubscribePresenceAsync(ulong subscriptionId);
    }
}
