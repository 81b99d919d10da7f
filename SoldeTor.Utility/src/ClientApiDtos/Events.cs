/*
 * Plain data classes that carry call, softphone and telephony-service notifications. Each is built
 * with an empty parameterless constructor and then filled through public auto-properties. No class
 * here checks or links its fields: identifiers such as UserGuid, CallGuid, SessionGuid and
 * EventGuid are plain strings, so their format and presence are up to whoever fills or reads them.
 * Several classes share field names and types with one another and with the request types in this
 * namespace. Unset strings and arrays stay null, enums take their zero value, and numbers stay 0.
 */
using System;

namespace SoldeTor.Utility.ClientApiDtos
{
    #region Calls

    public class SoftphoneStateChangedEvent
    {
        public SoftphoneStateChangedEvent()
        {}

        public String     UserGuid        { get; set; }
        public String     SessionGuid     { get; set; }
        public SoftphoneState   SoftphoneState { get; set; }
    }
    

    public class CallStateChangedEvent
    {
        public CallStateChangedEvent()
        {}

        public String     UserGuid        { get; set; }
        public String     CallGuid        { get; set; }
        public CallState  State           { get; set; }
        /// <summary>
        /// CallStateCapabilities is a raw Int64 rather than an enum, so no range or combination of
        /// values is checked here. Call and NewCallCreatedEvent carry the same field.
        /// </summary>
        public Int64      CallStateCapabilities   { get; set; }
        /// <summary>
        /// Same Int64 field as Call.TimeConnected. The code gives it no unit, and it stays 0 when
        /// not assigned.
        /// </summary>
        public Int64      TimeConnected   { get; set; }
    }


    public class CallPartnerChangedEvent
    {
        public CallPartnerChangedEvent()
        {}

        public String     UserGuid         { get; set; }
        public String     CallGuid         { get; set; }
        public String     PartnerName      { get; set; }
        public String     PartnerNumber    { get; set; }
        public String     PartnerContactId { get; set; }
    }


    public class OutgoingCallInitializedEvent
    {
        public OutgoingCallInitializedEvent()
        {}

        public String             UserGuid        { get; set; }
        /// <summary>
        /// EventGuid is the same string field that SendWebRtcOfferRequest, SendWebRtcAnswerRequest,
        /// ConfirmSdpReceivedRequest and ConfirmPingReceivedRequest carry, so a later request can
        /// name this event.
        /// </summary>
        public String             EventGuid       { get; set; }
        public String             CallGuid        { get; set; }
        public String             SessionGuid     { get; set; }
        /// <summary>
        /// The array is neither bounded nor required here, so it can be null, empty or hold any
        /// number of servers.
        /// </summary>
        public StunTurnServer[]   StunTurnServers { get; set; }
    }


    public class IncomingCallInitializedEvent
    {
        public IncomingCallInitializedEvent()
        { }

        public String   UserGuid    { get; set; }
        public String   EventGuid   { get; set; }
        public String   CallGuid    { get; set; }
        public String   SessionGuid { get; set; }
        public String   SdpDataXcc  { get; set; }
        public StunTurnServer[] StunTurnServers { get; set; }
    }


    public class SdpReceivedEvent
    {
        public SdpReceivedEvent()
        {}

        public String    UserGuid            { get; set; }
        public String    EventGuid           { get; set; }
        public String    CallGuid            { get; set; }
        public String    SessionGuid         { get; set; }
        public String    SdpDataXcc          { get; set; }
        public Boolean   EarlyMediaEnabled   { get; set; }
    }


    public class MediaConnectionCancelledEvent
    {
        public MediaConnectionCancelledEvent()
        {}

        public String   UserGuid    { get; set; }
        public String   CallGuid    { get; set; }
        public String   SessionGuid { get; set; }
    }


    public class PingEvent
    {
        public PingEvent()
        {}

        public String    EventGuid    { get; set; }
        public String    UserGuid     { get; set; }
        /// <summary>
        /// SessionGuids is an array, so one PingEvent can name several sessions of the same
        /// UserGuid. A null array and an empty one remain distinct values for a reader.
        /// </summary>
        public String[]  SessionGuids { get; set; }
        public String    ServerInfo   { get; set; }
    }


#endregion


    #region Telephony service

    public class CallsOnTheLineChangedEvent
    {
        public CallsOnTheLineChangedEvent()
        {}

        public String   UserGuid    { get; set; }
        public Call[]   Calls       { get; set; }
    }



    /// <summary>
    /// Combines the state fields of CallStateChangedEvent with the partner fields of
    /// CallPartnerChangedEvent in one record. CallsOnTheLineChangedEvent, GetCallReply and
    /// GetCallsReply all reuse it.
    /// </summary>
    public class Call
    {
        public Call()
        {}

        public String    CallGuid                       { get; set; }
        public CallState State                          { get; set; }
        public String    PartnerName                    { get; set; }
        public String    PartnerNumber                  { get; set; }
        public Int64     TimeConnected                  { get; set; }
        public Int64     CallStateCapabilities          { get; set; }
        public String    PartnerContactId               { get; set; }
    }



    public class MuteStateChangedEvent
    {
        public MuteStateChangedEvent()
        {}

        public String       UserGuid     { get; set; }
        public MuteState    MuteState    { get; set; }
    }



    public class ActiveDeviceChangedEvent
    {
        public ActiveDeviceChangedEvent()
        {}

        /// <summary>
        /// Unlike most events here, it has no single UserGuid. Instead it holds a list of users, so
        /// one event can name several users.
        /// </summary>
        public String[] AffectedUsers { get; set; }
    }



    public class TelephonyServiceStateChangedEvent
    {
        public TelephonyServiceStateChangedEvent()
        {}

        public TelephonyServiceState    State    { get; set; }
    }



    public class EarlySdpReceivedEvent
    {
        public EarlySdpReceivedEvent()
        {}

        public String   UserGuid    { get; set; }
        public String   CallGuid    { get; set; }
        public String   SdpDataXcc  { get; set; }
        public StunTurnServer[] StunTurnServers { get; set; }
    }



    public class NewCallCreatedEvent
    {
        public NewCallCreatedEvent()
        {}

        public String     UserGuid            { get; set; }
        public String     CallGuid            { get; set; }
        public String     SessionGuid         { get; set; }
        /// <summary>
        /// ClientRequestGuid is the same string field sent in DialRequest and
        /// StartConsultationRequest. NewCallFailedEvent carries it too, so either outcome can be
        /// matched to the request that caused it.
        /// </summary>
        public String     ClientRequestGuid   { get; set; }
        public String     PartnerNumber       { get; set; }
        public CallState  State               { get; set; }
        public Int64      CallStateCapabilities   { get; set; }
    }



    public class NewCallFailedEvent
    {
        public NewCallFailedEvent()
        {}

        public String   UserGuid            { get; set; }
        public String   CallGuid            { get; set; }
        public String   SessionGuid         { get; set; }
        public String   ClientRequestGuid   { get; set; }
    }


    #endregion
}
