/*
 * Request and reply data classes for softphone sessions, call control, WebRTC signalling, device
 * and call-forwarding settings, parallel ringing, push subscriptions, call log and user
 * authentication. Most operations come as a Request/Reply pair. Many replies carry a result type
 * of their own in Result, plus any returned data. Several requests and replies have no properties
 * at all, so their type alone distinguishes them. Every class has an empty public parameterless
 * constructor and public auto-properties, and no field is checked or given a value beyond the
 * language defaults. Call, TelephonyDevice, TelephonyDeviceId and CallForwarding are reused across
 * many of them.
 */
using System;

namespace SoldeTor.Utility.ClientApiDtos
{
	#region Softphone

	/// <summary>
	/// Has no properties, so the type alone distinguishes it. The same holds for
	/// DetachSoftphoneEventRequest, CloseSoftphoneRequest, CloseAllSoftphonesRequest and the other
	/// empty classes below.
	/// </summary>
	public class AttachSoftphoneEventRequest
	{
		public AttachSoftphoneEventRequest()
		{ }
	}


	public class DetachSoftphoneEventRequest
	{
		public DetachSoftphoneEventRequest()
		{ }
	}



	public class DetachSoftphoneEventReply
	{
		public DetachSoftphoneEventReply()
		{ }
	}

	public class OpenSoftphoneRequest
	{
		public OpenSoftphoneRequest()
		{ }

		public String ClientInfo { get; set; }
	}


	/// <summary>
	/// Holds the same single ClientInfo field as OpenSoftphoneRequest, so the two differ only by
	/// type.
	/// </summary>
	public class OpenSoftphoneForMobileRequest
	{
		public OpenSoftphoneForMobileRequest()
		{ }

		public String ClientInfo { get; set; }
	}

	public class OpenSoftphoneReply
	{
		public OpenSoftphoneReply()
		{ }

		/// <summary>
		/// Result and SoftphoneState are independent fields, so the reply can carry a state
		/// whatever the result. SoftphoneState is the same type that SoftphoneStateChangedEvent and
		/// GetSoftphoneStateReply carry.
		/// </summary>
		public OpenSoftphoneResult  Result          { get; set; }
		public SoftphoneState       SoftphoneState  { get; set; }
	}


	public class CloseSoftphoneRequest
	{
		public CloseSoftphoneRequest()
		{ }
	}


    public class CloseAllSoftphonesRequest
    {
        public CloseAllSoftphonesRequest()
		{ }
    }


	public class CloseSoftphoneReply
	{
		public CloseSoftphoneReply()
		{ }
	}


	public class ResetUserRequest
	{
		public ResetUserRequest()
		{ }
	}


	public class ResetUserReply
	{
		public ResetUserReply()
		{ }

		public ResetUserResult Result { get; set; }
	}
	#endregion


	#region User

	public class DialRequest
	{
		public DialRequest()
		{}

		public String    Number             { get; set; }
		/// <summary>
		/// ClientRequestGuid reappears in NewCallCreatedEvent and NewCallFailedEvent. That shared
		/// value is what links those events back to this dial.
		/// </summary>
		public String    ClientRequestGuid  { get; set; }
	}


	public class DialReply
	{
		public DialReply()
		{}

		public DialResult   Result      { get; set; }
		/// <summary>
		/// CallGuid is independent of Result here. Nothing in the class keeps it null on failure or
		/// set on success.
		/// </summary>
		public String       CallGuid    { get; set; }
	}


	public class DropRequest
	{
		public DropRequest()
		{}

		public String    CallGuid    { get; set; }
	}


	public class DropReply
	{
		public DropReply()
		{}

		public DropResult   Result  { get; set; }
	}


	public class AnswerRequest
	{
		public AnswerRequest()
		{}

		public String    CallGuid    { get; set; }
	}


	public class AnswerReply
	{
		public AnswerReply()
		{}

		public AnswerResult    Result  { get; set; }
	}


	public class HoldRequest
	{
		public HoldRequest()
		{}

		public String    CallGuid    { get; set; }
	}


	public class HoldReply
	{
		public HoldReply()
		{}

		public HoldResult   Result  { get; set; }
	}


	public class UnholdRequest
	{
		public UnholdRequest()
		{}

		public String    CallGuid    { get; set; }
	}


	public class UnholdReply
	{
		public UnholdReply()
		{}

		public UnholdResult   Result  { get; set; }
	}


	public class BlindTransferRequest
	{
		public BlindTransferRequest()
		{}

		/// <summary>
		/// BlindTransferRequest and RedirectRequest have identical fields, CallGuid and
		/// DestinationNumber. Only the class and its result type differ.
		/// </summary>
		public String   CallGuid           { get; set; }
		public String   DestinationNumber  { get; set; }
	}


	public class BlindTransferReply
	{
		public BlindTransferReply()
		{}

		public BlindTransferResult   Result  { get; set; }
	}


	public class RedirectRequest
	{
		public RedirectRequest()
		{}

		public String   CallGuid           { get; set; }
		public String   DestinationNumber  { get; set; }
	}


	public class RedirectReply
	{
		public RedirectReply()
		{}

		public RedirectResult   Result  { get; set; }
	}


	public class StartConsultationRequest
	{
		public StartConsultationRequest()
		{}

		public String   CallGuid            { get; set; }
		public String   DestinationNumber   { get; set; }
		/// <summary>
		/// Carries a ClientRequestGuid like DialRequest. Its reply returns a call identifier in a
		/// field named CallGuidConsultation rather than CallGuid.
		/// </summary>
		public String   ClientRequestGuid   { get; set; }
	}


	public class StartConsultationReply
	{
		public StartConsultationReply()
		{}

		public StartConsultationResult  Result                 { get; set; }
		public String                   CallGuidConsultation  { get; set; }
	}


	public class RetrieveRequest
	{
		public RetrieveRequest()
		{}

		/// <summary>
		/// RetrieveRequest and ConsultationTransferRequest take the same pair of call identifiers,
		/// CallGuidOnHold and CallGuidConsultation. They differ only in class and result type.
		/// </summary>
		public String   CallGuidOnHold     { get; set; }
		public String   CallGuidConsultation  { get; set; }
	}


	public class RetrieveReply
	{
		public RetrieveReply()
		{}

		public RetrieveResult   Result        { get; set; }
	}


	public class ConsultationTransferRequest
	{
		public ConsultationTransferRequest()
		{}

		public String   CallGuidOnHold     { get; set; }
		public String   CallGuidConsultation  { get; set; }
	}


	public class ConsultationTransferReply
	{
		public ConsultationTransferReply()
		{}

		public ConsultationTransferResult  Result  { get; set; }
	}


	public class SwapHoldRequest
	{
		public SwapHoldRequest()
		{}

		/// <summary>
		/// Takes CallGuidConnected where RetrieveRequest and ConsultationTransferRequest take
		/// CallGuidConsultation.
		/// </summary>
		public String   CallGuidOnHold     { get; set; }
		public String   CallGuidConnected  { get; set; }
	}


	public class SwapHoldReply
	{
		public SwapHoldReply()
		{}

		public SwapHoldResult  Result  { get; set; }
	}


	// WebRTC

	public class SendWebRtcOfferRequest
	{
		public SendWebRtcOfferRequest()
		{}

		/// <summary>
		/// Shares the EventGuid string field with OutgoingCallInitializedEvent,
		/// IncomingCallInitializedEvent and SdpReceivedEvent.
		/// </summary>
		public String   EventGuid   { get; set; }
		public String   CallGuid    { get; set; }
		/// <summary>
		/// IsError, SdpData and Error are independent properties. The class does not tie them, so
		/// any combination can be set, for example IsError true with SdpData also filled.
		/// </summary>
		public Boolean  IsError     { get; set; }
		public String   SdpData     { get; set; }
		public String   Error       { get; set; }
	}


	/// <summary>
	/// Empty reply, like SendWebRtcAnswerReply and ConfirmSdpReceivedReply, so no result value
	/// comes back through this type.
	/// </summary>
	public class SendWebRtcOfferReply
	{
		public SendWebRtcOfferReply()
		{}
	}


	public class SendWebRtcAnswerRequest
	{
		public SendWebRtcAnswerRequest()
		{}

		public String   EventGuid   { get; set; }
		public String   CallGuid    { get; set; }
		public Boolean  IsError     { get; set; }
		public String   SdpData     { get; set; }
		public String   Error       { get; set; }
	}


	public class SendWebRtcAnswerReply
	{
		public SendWebRtcAnswerReply()
		{}
	}



	public class ConfirmSdpReceivedRequest
	{
		public ConfirmSdpReceivedRequest()
		{}

		/// <summary>
		/// Same EventGuid, CallGuid, IsError and Error fields as SendWebRtcAnswerRequest, but
		/// without SdpData.
		/// </summary>
		public String   EventGuid   { get; set; }
		public String   CallGuid    { get; set; }
		public Boolean  IsError     { get; set; }
		public String   Error       { get; set; }
	}


	public class ConfirmSdpReceivedReply
	{
		public ConfirmSdpReceivedReply()
		{}
	}


	public class ConfirmPingReceivedRequest
	{
		public ConfirmPingReceivedRequest()
		{ }

		/// <summary>
		/// EventGuid has the same string shape as PingEvent.EventGuid. ClientInfo is the same field
		/// OpenSoftphoneRequest sends.
		/// </summary>
		public String EventGuid  { get; set; }
		public String ClientInfo { get; set; }
	}


	public class ConfirmPingReceivedReply
	{
		public ConfirmPingReceivedReply()
		{ }
	}


	public class KeepSoftphoneAliveRequest
	{
		public KeepSoftphoneAliveRequest()
		{ }
	}


	public class KeepSoftphoneAliveReply
	{
		public KeepSoftphoneAliveReply()
		{ }
	}


	public class SetCallStateRequest
	{
		public SetCallStateRequest()
		{ }

		public String    CallGuid    { get; set; }
		/// <summary>
		/// Sets a CallState against a CallGuid. Its reply class has no Result field.
		/// </summary>
		public CallState State       { get; set; }
	}


	public class SetCallStateReply
	{
		public SetCallStateReply()
		{ }
	}


	public class StartSdpRenegotiationRequest
	{
		public StartSdpRenegotiationRequest()
		{}

		public String   CallGuid   { get; set; }
		public String   SdpData    { get; set; }
	}


	public class StartSdpRenegotiationReply
	{
		public StartSdpRenegotiationReply()
		{}

		public StartSdpRenegotiationResult Result { get; set; }
		/// <summary>
		/// The reply returns SDP in a field named SdpDataXcc, as SdpReceivedEvent and
		/// EarlySdpReceivedEvent do, while the request sends it as SdpData.
		/// </summary>
		public String SdpDataXcc { get; set; }
	}

	#endregion


	#region Telephony device

	public class GetCallRequest
	{
		public GetCallRequest()
		{ }

		public String CallGuid { get; set; }
	}

	public class GetCallReply
	{
		public GetCallReply()
		{ }

		public GetCallResult    Result         { get; set; }
		public Call             Call           { get; set; }
		/// <summary>
		/// Besides the Call record, the reply carries the SdpDataXcc and StunTurnServers fields
		/// that IncomingCallInitializedEvent also holds.
		/// </summary>
		public String           SdpDataXcc     { get; set; }
		public StunTurnServer[] StunTurnServers{ get; set; }
	}


	public class GetCallStateReply
	{
		public GetCallStateReply()
		{ }

		/// <summary>
		/// GetCallStateReply and GetCallsReply both reuse GetCallResult as their result type.
		/// </summary>
		public GetCallResult    Result { get; set; }
		public CallState        State  { get; set; }
	}


	/// <summary>
	/// Has no properties, so nothing sent here narrows the list returned in GetCallsReply.
	/// </summary>
	public class GetCallsRequest
	{
		public GetCallsRequest()
		{ }

		
	}


	public class GetCallsReply
	{
		public GetCallsReply()
		{ }

		public GetCallResult    Result { get; set; }
		public Call[]           Calls  { get; set; }
	}
	#endregion


	#region Push

	public class RegisterPushSubscriptionRequest
	{
		public RegisterPushSubscriptionRequest()
		{ }

		/// <summary>
		/// Platform is a raw Int32, not an enum, so no set of values is checked here.
		/// UnregisterPushSubscriptionRequest sends the same two fields.
		/// </summary>
		public Int32   Platform       { get; set; }
		public String  SubscriptionId { get; set; }
	}


	public class RegisterPushSubscriptionReply
	{
		public RegisterPushSubscriptionReply()
		{ }

		public RegisterPushSubscriptionResult Result { get; set; }
	}


	public class UnregisterPushSubscriptionRequest
	{
		public UnregisterPushSubscriptionRequest()
		{ }

		public Int32   Platform       { get; set; }
		public String  SubscriptionId { get; set; }
	}


	public class UnregisterPushSubscriptionReply
	{
		public UnregisterPushSubscriptionReply()
		{ }

		public UnregisterPushSubscriptionResult Result { get; set; }
	}

	public class GetSoftphoneStateRequest
	{
		public GetSoftphoneStateRequest()
		{ }
	}

	public class GetSoftphoneStateReply
	{
		public GetSoftphoneStateReply()
		{ }

		public GetSoftphoneStateResult Result { get; set; }
		public SoftphoneState SoftphoneState { get; set; }
	}

	#endregion


	#region Call log

	public class AddCallLogEntryRequest
    {
        public AddCallLogEntryRequest()
        {}

        public String   CallGuid    { get; set; }
        public String   LogEntry    { get; set; }
    }



    public class AddCallLogEntryReply
    {
        public AddCallLogEntryReply()
        {}
    }
    #endregion


    #region Call forwarding


	public class GetActiveTelephonyDeviceRequest
	{
		public GetActiveTelephonyDeviceRequest()
        {}
    }



    public class GetActiveTelephonyDeviceReply
    {
        public GetActiveTelephonyDeviceReply()
        {}

		public GetTelephonyDeviceResult Result				{ get; set; }
		public TelephonyDevice			Device				{ get; set; }
		/// <summary>
		/// Two separate CallForwarding slots plus DeviceArrows. Each one stays null unless it is
		/// set.
		/// </summary>
		public CallForwarding           CallForwardingFirst  { get; set; }
        public CallForwarding           CallForwardingSecond { get; set; }
        public TelephonyDeviceArrows    DeviceArrows         { get; set; }
    }



    public class CallForwarding
    {
        public CallForwarding()
        {}

        public CallForwardingType                Type                  { get; set; }
        /// <summary>
        /// CallNumberToDisplay and CallNumber are separate strings, so the displayed text can
        /// differ from CallNumber. SpecialDisplayName is a third, independent display field.
        /// </summary>
        public String                            CallNumberToDisplay   { get; set; }
        public String                            CallNumber            { get; set; }
        public CallForwardingNumberType          CallNumberType        { get; set; }
        public Boolean                           IsActive              { get; set; }
        public String                            SpecialDisplayName    { get; set; }
    }


    public class GetTelephonyDevicesRequest
    {
        public GetTelephonyDevicesRequest()
        {}
    }



    public class GetTelephonyDevicesReply
    {
        public GetTelephonyDevicesReply()
        {}

		public GetTelephonyDeviceResult Result				{ get; set; }
		public TelephonyDevice[]		Devices				{ get; set; }
		/// <summary>
		/// ActiveDeviceId has the same type as TelephonyDevice.DeviceId, so it can be compared
		/// against each entry in Devices.
		/// </summary>
		public TelephonyDeviceId		ActiveDeviceId		{ get; set; }
    }



    public class SetActiveTelephonyDeviceRequest
    {
        public SetActiveTelephonyDeviceRequest()
        {}

        public TelephonyDeviceId DeviceId { get; set; }
    }



    public class SetActiveTelephonyDeviceReply
    {
        public SetActiveTelephonyDeviceReply()
        {}

        public SetActiveTelephonyDeviceResult Result { get; set; }
    }



    public class GetCallForwardingsRequest
    {
        public GetCallForwardingsRequest()
        {}

        public TelephonyDeviceId DeviceId { get; set; }
    }



    public class CallForwardingFollowMe
    {
        public CallForwardingFollowMe()
        {}

        public TelephonyDevice  Device   { get; set; }
        public Boolean          IsActive { get; set; }
    }



    public class GetCallForwardingsReply
    {
        public GetCallForwardingsReply()
        {}

        public GetCallForwardingResult   Result                    { get; set; }
        public CallForwarding[]          CallForwardings           { get; set; }
        /// <summary>
        /// RecentCallForwardings is a second array of the same type beside CallForwardings.
        /// FollowMeOn and FollowMeOff are two separate CallForwardingFollowMe records, each holding
        /// a device and an IsActive flag.
        /// </summary>
        public CallForwarding[]          RecentCallForwardings     { get; set; }
        public CallForwardingFollowMe    CallForwardingFollowMeOn  { get; set; }
        public CallForwardingFollowMe    CallForwardingFollowMeOff { get; set; }
    }



    public class SetCallForwardingRequest
    {
        public SetCallForwardingRequest()
        {}

        public TelephonyDeviceId    DeviceId     { get; set; }
        public CallForwardingType   Type         { get; set; }
        /// <summary>
        /// CallNumber is a plain string with no format check here, and it is sent together with
        /// Type and DeviceId.
        /// </summary>
        public String               CallNumber   { get; set; }
    }



    public class SetCallForwardingReply
    {
        public SetCallForwardingReply()
        {}

        public SetCallForwardingResult Result { get; set; }
    }



    public class SetCallForwardingFollowMeRequest
    {
        public SetCallForwardingFollowMeRequest()
        {}

        public TelephonyDeviceId    DeviceId     { get; set; }
        public Boolean              FollowMe     { get; set; }
    }



    public class SetCallForwardingFollowMeReply
    {
        public SetCallForwardingFollowMeReply()
        {}

        /// <summary>
        /// Reuses SetCallForwardingResult from SetCallForwardingReply rather than a result type of
        /// its own.
        /// </summary>
        public SetCallForwardingResult Result { get; set; }
    }

    #endregion


    #region Parallel ringing

    public class SetParallelRingingRequest
    {
        public SetParallelRingingRequest()
        {}
        
        public Boolean ParallelRingingEnabled { get; set; }
    }



    public class SetParallelRingingReply
    {
        public SetParallelRingingReply()
        {}

        public SetParallelRingingResult Result { get; set; }
    }



    public class GetParallelRingingRequest
    {
        public GetParallelRingingRequest()
        {}
    }



    public class GetParallelRingingReply
    {
        public GetParallelRingingReply()
        {}

        public GetParallelRingingResult Result { get; set; }
        /// <summary>
        /// Returned beside Result, so it keeps the default false whenever it is not set.
        /// </summary>
        public Boolean ParallelRingingEnabled { get; set; }
    }

	#endregion

	#region User service
	public class UserServiceHealthCheckRequest
	{
		public UserServiceHealthCheckRequest()
		{ }
	}

	public class UserServiceHealthCheckReply
	{
		public UserServiceHealthCheckReply()
		{ }

		public String Status { get; set; }
	}


	public class AuthenticateRequest
	{
		public AuthenticateRequest()
		{ }

		public String AccountName { get; set; }
		public String Password { get; set; }
	}


	public class AuthenticateByAuthorizationTokenRequest
	{
		public AuthenticateByAuthorizationTokenRequest()
		{ }

        public String Token { get; set; }
	}

	public class AuthenticateReply
	{
		public AuthenticateReply()
		{}

		public AuthenticationResult Result   { get; set; }
		public String UserGuid { get; set; }
		public Boolean IsGuest { get; set; }
	}


    public class CreateAuthorizationTokenRequest
    {
        public CreateAuthorizationTokenRequest()
        {}

        public String UserGuid { get; set; }
        /// <summary>
        /// Lifetime is an Int32 whose unit is not given here. AddOrUpdateJwtRefreshTokenRequest has
        /// a Lifetime field of the same type.
        /// </summary>
        public Int32  Lifetime { get; set; }
    }


    public class CreateAuthorizationTokenReply
    {
        public CreateAuthorizationTokenReply()
        {}

        public CreateAuthorizationTokenResult  Result { get; set; }
        public String                          Token  { get; set; }
    }

	public class GetUserDataRequest
	{
		public GetUserDataRequest()
		{ }

        public String UserGuid  { get; set; }
	}


	public class GetUserDataReply
	{
		public GetUserDataReply()
		{ }

		public GetUserDataResult    Result { get; set; }
		public UserData             UserData { get; set; }
		public TokenData            TokenData { get; set; }
		/// <summary>
		/// SessionGuid sits beside UserData and TokenData. It is the same string field that the
		/// refresh-token requests below take together with UserGuid.
		/// </summary>
		public String				SessionGuid { get; set; }
	}



	public class SetUserLanguageRequest
	{
		public SetUserLanguageRequest()
		{ }

		public String Language { get; set; }
	}

	public class SetUserLanguageReply
	{
		public SetUserLanguageReply()
		{ }

		public SetUserLanguageResult Result { get; set; }
	}


	public class AddOrUpdateJwtRefreshTokenRequest
	{
		public AddOrUpdateJwtRefreshTokenRequest()
		{ }

		public String UserGuid     { get; set; }
		public String SessionGuid  { get; set; }
		public String RefreshToken { get; set; }
		public Int32  Lifetime     { get; set; }
	}


	public class AddOrUpdateJwtRefreshTokenReply
	{
		public AddOrUpdateJwtRefreshTokenReply()
		{ }

		public AddOrUpdateJwtRefreshTokenResult Result { get; set; }
	}


	public class GetJwtRefreshTokenRequest
	{
		public GetJwtRefreshTokenRequest()
		{ }

		/// <summary>
		/// Sends the same UserGuid and SessionGuid pair as AddOrUpdateJwtRefreshTokenRequest,
		/// without the token or lifetime.
		/// </summary>
		public String UserGuid    { get; set; }
		public String SessionGuid { get; set; }
	}


	public class GetJwtRefreshTokenReply
	{
		public GetJwtRefreshTokenReply()
		{ }

		public GetJwtRefreshTokenResult Result       { get; set; }
		public String                   RefreshToken { get; set; }
	}

	#endregion
}
