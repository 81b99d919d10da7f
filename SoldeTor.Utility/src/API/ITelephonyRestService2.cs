/*
 * Declares the Refit contract for the telephony REST endpoints: opening and closing softphones,
 * dialing and dropping calls, WebRTC offer, answer and SDP confirmation, call state, hold and
 * transfer, push registration, and telephony device, forwarding and parallel-ringing settings.
 * Refit generates the implementation. It maps each method to the HTTP verb and relative path in
 * its attribute, resolved against the client's base address, and deserializes the reply into the
 * declared return type. The Bearer Authorization header declared on the interface applies to every
 * method.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.API
{
    [Headers("Authorization: Bearer")]
    public interface ITelephonyRestService2
    {
        [Post("/openSoftphoneForMobile")]
        Task<OpenSoftphoneReply> OpenSoftphoneForMobile(OpenSoftphoneForMobileRequest request);

        [Post("/closeSoftphone")]
        Task CloseSoftphone(CloseSoftphoneRequest request);

        /// <summary>
        /// Takes no request object, unlike CloseSoftphone, which names the softphone to close.
        /// </summary>
        [Post("/closeAllSoftphones")]
        Task CloseAllSoftphones();

        [Post("/dial")]
        Task<DialReply> Dial(DialRequest request);

        [Post("/drop")]
        Task Drop(DropRequest request);

        /// <summary>
        /// The three SDP-related methods mark their parameter with [Body], so Refit serializes it
        /// into the request body.
        /// </summary>
        [Post("/sendWebRtcOffer")]
        Task SendWebRtcOffer([Body]SendWebRtcOfferRequest payload);

        [Post("/sendWebRtcAnswer")]
        Task SendWebRtcAnswer([Body]SendWebRtcAnswerRequest payload);

        [Post("/confirmSdpReceived")]
        Task ConfirmSdpReceived([Body]ConfirmSdpReceivedRequest request);

        [Post("/setCallState")]
        Task SetCallState(SetCallStateRequest request);

        /// <summary>
        /// As a GET, GetCallRequest's public properties go out as query-string parameters;
        /// GetCallState below reuses the same request type.
        /// </summary>
        [Get("/getCall")]
        Task<GetCallReply> GetCall(GetCallRequest request);

        /// <summary>
        /// Returns the call array directly rather than wrapped in a reply object like most other
        /// methods here.
        /// </summary>
        [Get("/getCalls")]
        Task<Call[]> GetCalls();

        [Get("/getCallState")]
        Task<CallState> GetCallState(GetCallRequest request);

        [Post("/registerPushSubscription")]
        Task RegisterPushSubscription(RegisterPushSubscriptionRequest request);

        [Post("/unregisterPushSubscription")]
        Task UnregisterPushSubscription(UnregisterPushSubscriptionRequest request);

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [Post("/keepSoftphoneAlive")]
        Task KeepSoftphoneAlive();

        [Post("/addCallLogEntry")]
        Task AddCallLogEntry(AddCallLogEntryRequest request);

        [Get("/getSoftphoneState")]
        Task<GetSoftphoneStateReply> GetSoftphoneState();

        [Post("/confirmPingReceived")]
        Task ConfirmPingReceived(ConfirmPingReceivedRequest request);

        [Post("/startSdpRenegotiation")]
        Task<StartSdpRenegotiationReply> StartSdpRenegotiation(StartSdpRenegotiationRequest request);

        /// <summary>
        /// Sends no request object and returns a ResetUserReply.
        /// </summary>
        [Post("/resetUser")]
        Task<ResetUserReply> ResetUser();

        [Post("/hold")]
        Task<HoldReply> Hold(HoldRequest request);

        [Post("/unhold")]
        Task<UnholdReply> Unhold(UnholdRequest request);

        [Post("/blindTransfer")]
        Task<BlindTransferReply> BlindTransfer(BlindTransferRequest request);

        [Post("/redirect")]
        Task<RedirectReply> Redirect(RedirectRequest request);

        [Post("/startConsultation")]
        Task<StartConsultationReply> StartConsultation(StartConsultationRequest request);

        [Post("/consultationTransfer")]
        Task<ConsultationTransferReply> ConsultationTransfer(ConsultationTransferRequest request);

        [Post("/swapHold")]
        Task<SwapHoldReply> SwapHold(SwapHoldRequest request);

        [Get("/getActiveTelephonyDevice")]
        Task<GetActiveTelephonyDeviceReply> GetActiveTelephonyDevice();

        [Get("/getTelephonyDevices")]
        Task<GetTelephonyDevicesReply> GetTelephonyDevices();

        [Get("/getCallForwardings")]
        Task<GetCallForwardingsReply> GetCallForwardings(GetCallForwardingsRequest request);

        [Post("/setCallForwarding")]
        Task<SetCallForwardingReply> SetCallForwarding(SetCallForwardingRequest request);

        [Post("/setCallForwardingFollowMe")]
        Task<SetCallForwardingFollowMeReply> SetCallForwardingFollowMe(
            SetCallForwardingFollowMeRequest request);

        [Post("/setActiveTelephonyDevice")]
        Task<SetActiveTelephonyDeviceReply> SetActiveTelephonyDevice(
            SetActiveTelephonyDeviceRequest request);

        [Get("/getParallelRinging")]
        Task<GetParallelRingingReply> GetParallelRinging();

        [Post("/setParallelRinging")]
        Task<SetParallelRingingReply> SetParallelRinging(SetParallelRingingRequest request);

        /// <summary>
        /// Refit fills a property of type HttpClient with the client behind the generated
        /// implementation, giving access to its settings such as BaseAddress.
        /// </summary>
        HttpClient Client { get; }
    }
}
