/*
 * Translates telephony, presence and configuration data between the client API types declared at
 * the bottom of this namespace and two other model sets: the Server.Models types used by the
 * softphone side and the WebClientApi DTOs. Every converter is a static extension method. The
 * larger converters build their result by calling the smaller object and enum converters, so a
 * GetCallReply passes through the Call, call state, capability and STUN/TURN converters in turn.
 * No state is shared between calls, and each method builds a new object from its argument. Null
 * handling differs by method: some return an empty model, some return null, and some dereference
 * the argument directly. Enum converters either fall back to an Unknown or OutOfService value or
 * throw ArgumentException for values they do not list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeTor.Utility.ClientApiDtos
{
    /// <summary>
    /// Holds only static extension methods, so call sites read as value.ToSoftphoneModel().
    /// Overloads share a name and are picked by argument type, which is how ToSoftphoneDto alone
    /// covers softphone state, STUN/TURN servers and presence.
    /// </summary>
    public static class DtoConverter
    {
        /// <summary>
        /// Maps each listed client call state to the server state of the same name. Any other
        /// value, including a cast integer outside the enum, becomes
        /// Server.Models.CallState.Unknown instead of throwing, so an unlisted state does not stop
        /// the conversion of the call that carries it.
        /// </summary>
        public static Server.Models.CallState ToSoftphoneModel(this CallState callState)
        {
            return callState switch
            {
                CallState.Dialing => Server.Models.CallState.Dialing,
                CallState.Signalling => Server.Models.CallState.Signalling,
                CallState.Connected => Server.Models.CallState.Connected,
                CallState.OnHold => Server.Models.CallState.OnHold,
                CallState.Idle => Server.Models.CallState.Idle,
                CallState.New => Server.Models.CallState.New,
                CallState.Busy => Server.Models.CallState.Busy,
                CallState.Dialtone => Server.Models.CallState.Dialtone,
                CallState.Disconnected => Server.Models.CallState.Disconnected,
                CallState.Failed => Server.Models.CallState.Failed,
                _ => Server.Models.CallState.Unknown,
            };
        }

        /// <summary>
        /// Inverse of the client-to-server call state mapping. Unlisted server values, Unknown
        /// among them, fall to the client Unknown, so a round trip of any listed state gives back
        /// the same name.
        /// </summary>
        public static CallState ToClientApiDto(this Server.Models.CallState callState)
        {
            return callState switch
            {
                Server.Models.CallState.Dialing => CallState.Dialing,
                Server.Models.CallState.Signalling => CallState.Signalling,
                Server.Models.CallState.Connected => CallState.Connected,
                Server.Models.CallState.OnHold => CallState.OnHold,
                Server.Models.CallState.Idle => CallState.Idle,
                Server.Models.CallState.New => CallState.New,
                Server.Models.CallState.Busy => CallState.Busy,
                Server.Models.CallState.Dialtone => CallState.Dialtone,
                Server.Models.CallState.Disconnected => CallState.Disconnected,
                Server.Models.CallState.Failed => CallState.Failed,
                _ => CallState.Unknown,
            };
        }

        /// <summary>
        /// Reinterprets a numeric capability value as the server CallCapability enum without
        /// checking which bits or values are defined.
        /// </summary>
        public static Server.Models.CallCapability ToSoftphoneModel(this long callCapabilities)
        {
            // The long is narrowed to int first, so only its low 32 bits reach the enum in an
            // unchecked context; for example 6 becomes enum value 6 unchanged.
            return (Server.Models.CallCapability)(int)callCapabilities;
        }

        /// <summary>
        /// Only InService is passed through; every other state, whatever it means on the client
        /// side, is reported as OutOfService.
        /// </summary>
        public static WebClientApi.Dto.Telephony.SoftphoneState ToSoftphoneDto(this SoftphoneState state)
        {
            switch (state)
            {
                case SoftphoneState.InService:
                    return WebClientApi.Dto.Telephony.SoftphoneState.InService;

                default:
                    return WebClientApi.Dto.Telephony.SoftphoneState.OutOfService;
            }
        }

        /// <summary>
        /// Builds the full call model for a GetCall reply. The nested Call is converted first, then
        /// the reply's SDP data and STUN/TURN servers are set on that same object.
        /// </summary>
        public static Server.Models.CallInfo ToSoftphoneModel(this GetCallReply reply)
        {
            // A null reply yields an empty CallInfo rather than null, so callers can read its
            // fields without checking.
            if (reply == null)
            {
                return new Server.Models.CallInfo();
            }

            // ToSoftphoneModel(Call) also returns an empty CallInfo for a null Call, so the
            // assignments below always have an object to fill.
            var callInfo = ToSoftphoneModel(reply.Call);
            callInfo.SdpDataXcc = reply.SdpDataXcc;
            // A missing server list becomes an empty list, never null. Each entry goes through
            // ToSoftphoneDto(StunTurnServer), which dereferences its argument, so a null entry
            // throws NullReferenceException and an unlisted server type throws ArgumentException.
            callInfo.StunTurnServers = reply.StunTurnServers == null ? new List<Server.Models.StunTurnServerDto>()
                : new List<Server.Models.StunTurnServerDto>(reply.StunTurnServers.Select(x => ToSoftphoneDto(x)));
            return callInfo;
        }

        /// <summary>
        /// Copies the call identity and partner fields and converts the nested state and
        /// capabilities. A null call gives an empty CallInfo.
        /// </summary>
        public static Server.Models.CallInfo ToSoftphoneModel(this Call call)
        {
            // CallGuid goes through whichever ToGuid overload matches its type. Both overloads
            // give Guid.Empty for a missing value, while malformed text makes Guid.Parse throw.
            return call == null
                ? new Server.Models.CallInfo()
                : new Server.Models.CallInfo
                {
                    CallGuid = ToGuid(call.CallGuid),
                    PartnerName = call.PartnerName,
                    PartnerNumber = call.PartnerNumber,
                    PartnerContactId = call.PartnerContactId,
                    State = ToSoftphoneModel(call.State),
                    Capabilities = ToSoftphoneModel(call.CallStateCapabilities)
                };
        }

        /// <summary>
        /// Carries only the softphone state, which passes through the InService-or-OutOfService
        /// mapping above. A null reply gives a DTO left at its default values.
        /// </summary>
        public static WebClientApi.Dto.Telephony.ReplyDtos.OpenSoftphoneReplyDto ToSoftphoneDto(this OpenSoftphoneReply reply)
        {
            return reply == null
                ? new WebClientApi.Dto.Telephony.ReplyDtos.OpenSoftphoneReplyDto()
                : new WebClientApi.Dto.Telephony.ReplyDtos.OpenSoftphoneReplyDto
                {
                    SoftphoneState = DtoConverter.ToSoftphoneDto(reply.SoftphoneState)
                };
        }

        /// <summary>
        /// A null EntityGuid gives Guid.Empty; otherwise only Value is parsed and Name is ignored.
        /// A Value that is null, empty or not GUID text makes Guid.Parse throw.
        /// </summary>
        public static Guid ToGuid(this EntityGuid entityGuid)
        {
            return entityGuid == null
                ? Guid.Empty
                : Guid.Parse(entityGuid.Value);
        }

        /// <summary>
        /// Unlike the EntityGuid overload, null and empty strings both give Guid.Empty here. Text
        /// such as "abc" is not a GUID, so Guid.Parse throws FormatException.
        /// </summary>
        public static Guid ToGuid(this string entityGuid)
        {
            return string.IsNullOrEmpty(entityGuid)
                ? Guid.Empty
                : Guid.Parse(entityGuid);
        }

        /// <summary>
        /// Guid.ToString() writes the hyphenated 36-character form, which Guid.Parse reads back, so
        /// guid.ToEntityGuid().ToGuid() returns the original GUID. The name argument is stored as
        /// given.
        /// </summary>
        public static EntityGuid ToEntityGuid(this Guid guid, string name = "")
        {
            return new EntityGuid
            {
                Value = guid.ToString(),
                Name = name
            };
        }

        /// <summary>
        /// Copies a STUN/TURN server into the web API reply DTO field by field, so the server must
        /// be non-null. The Urls array reference is assigned, so source and DTO share one array and
        /// a change to its elements shows in both.
        /// </summary>
        public static WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerReplyDto ToWebApiDto(this StunTurnServer server)
        {
            return new WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerReplyDto()
            {
                Channel = server.Channel,
                Credential = server.Credential,
                Ident = server.Ident,
                Secret = server.Secret,
                ServerName = server.ServerName,
                ServerType = ToWebApiDto(server.ServerType),
                Urls = server.Urls,
                UserName = server.UserName
            };
        }

        /// <summary>
        /// Maps each of the four server types to the web API type of the same name. Any other
        /// numeric value throws ArgumentException with the value in the message, which aborts the
        /// enclosing server conversion.
        /// </summary>
        public static WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType ToWebApiDto(this StunTurnServer.Types.StunTurnServerType type)
        {
            switch (type)
            {
                case StunTurnServer.Types.StunTurnServerType.Stun:
                    return WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Stun;
                case StunTurnServer.Types.StunTurnServerType.Turn:
                    return WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Turn;
                case StunTurnServer.Types.StunTurnServerType.TurnSecure:
                    return WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.TurnSecure;
                case StunTurnServer.Types.StunTurnServerType.Xirsys:
                    return WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Xirsys;
                default:
                    throw new ArgumentException($"Unknown StunTurnType {type}");
            }
        }

        /// <summary>
        /// Same field copy as ToWebApiDto(StunTurnServer), but targeting the server model.
        /// ToSoftphoneModel(GetCallReply) calls it for every server in a call reply, and Urls is
        /// shared with the source here too.
        /// </summary>
        public static Server.Models.StunTurnServerDto ToSoftphoneDto(this StunTurnServer server)
        {
            return new Server.Models.StunTurnServerDto()
            {
                Channel = server.Channel,
                Credential = server.Credential,
                Ident = server.Ident,
                Secret = server.Secret,
                ServerName = server.ServerName,
                ServerType = ToSoftphoneDto(server.ServerType),
                Urls = server.Urls,
                UserName = server.UserName
            };
        }

        /// <summary>
        /// Four-way name-for-name type mapping into the server model. Like the web API variant, it
        /// throws ArgumentException on any unlisted value.
        /// </summary>
        public static Server.Models.StunTurnServerType ToSoftphoneDto(this StunTurnServer.Types.StunTurnServerType type)
        {
            switch (type)
            {
                case StunTurnServer.Types.StunTurnServerType.Stun:
                    return Server.Models.StunTurnServerType.Stun;
                case StunTurnServer.Types.StunTurnServerType.Turn:
                    return Server.Models.StunTurnServerType.Turn;
                case StunTurnServer.Types.StunTurnServerType.TurnSecure:
                    return Server.Models.StunTurnServerType.TurnSecure;
                case StunTurnServer.Types.StunTurnServerType.Xirsys:
                    return Server.Models.StunTurnServerType.Xirsys;
                default:
                    throw new ArgumentException($"Unknown StunTurnType {type}");
            }
        }

        /// <summary>
        /// Copies the presence text fields unchanged and maps the state through
        /// ToSoftphoneDto(PresenceState). The item must be non-null, because it is dereferenced
        /// directly.
        /// </summary>
        public static Server.Models.PresenceItem ToSoftphoneDto(this PresenceItem presenceItem)
        {
            return new Server.Models.PresenceItem
            {
                State = ToSoftphoneDto(presenceItem.State),
                Info = presenceItem.Info,
                Period = presenceItem.Period,
                Notice = presenceItem.Notice
            };
        }

        /// <summary>
        /// Reduces the finer client presence states to fewer server states. After the mapping the
        /// server side cannot tell, for example, RingingInternal from SpeakingExternal. Any
        /// unlisted value throws ArgumentException.
        /// </summary>
        public static Server.Models.PresenceState ToSoftphoneDto(this PresenceState presenceState)
        {
            switch (presenceState)
            {
                case PresenceState.None: return Server.Models.PresenceState.None;
                case PresenceState.Available: return Server.Models.PresenceState.Available;
                // Every call-related activity, whether speaking or ringing, internal or external,
                // is reported as plain Busy.
                case PresenceState.Busy:
                case PresenceState.SpeakingExternal:
                case PresenceState.SpeakingInternal:
                case PresenceState.RingingExternal:
                case PresenceState.RingingInternal:
                    return Server.Models.PresenceState.Busy;
                // The idle variant is merged into BeRightBack.
                case PresenceState.BeRightBack:
                case PresenceState.BeRightBackIdle:
                    return Server.Models.PresenceState.BeRightBack;
                case PresenceState.DoNotDisturb: return Server.Models.PresenceState.DoNotDisturb;
                case PresenceState.Unavailable: return Server.Models.PresenceState.Unavailable;
                case PresenceState.LoggedOff: return Server.Models.PresenceState.LoggedOff;
                default: throw new ArgumentException($"Unknown presenceState {presenceState}");
            }
        }

        /// <summary>
        /// Converts a whole sequence. A null input gives null rather than an empty list, unlike the
        /// STUN/TURN handling in ToSoftphoneModel(GetCallReply). Null elements become null entries,
        /// because the per-item converter maps null to null.
        /// </summary>
        public static List<Server.Models.StunTurnServerDto> ToSoftphoneModelClass(this IEnumerable<WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerReplyDto> dto)
        {
            return dto == null ? null : dto.Select(x => ToSoftphoneModelClass(x)).ToList();
        }

        /// <summary>
        /// Same field copy as ToSoftphoneDto(StunTurnServer), starting from the web API DTO
        /// instead. Null maps to null, and the Urls array reference is carried over unchanged.
        /// </summary>
        public static Server.Models.StunTurnServerDto ToSoftphoneModelClass(this WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerReplyDto dto)
        {
            return dto == null ? null
                : new Server.Models.StunTurnServerDto
                {
                    ServerType = ToSoftphoneModelClass(dto.ServerType),
                    ServerName = dto.ServerName,
                    Urls = dto.Urls,
                    UserName = dto.UserName,
                    Credential = dto.Credential,
                    Ident = dto.Ident,
                    Secret = dto.Secret,
                    Channel = dto.Channel
                };
        }

        /// <summary>
        /// Maps the web API server type back to the server model. Together with
        /// ToWebApiDto(StunTurnServerType), each of the four listed types makes a round trip by
        /// name.
        /// </summary>
        public static Server.Models.StunTurnServerType ToSoftphoneModelClass(this WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType dto)
        {
            switch (dto)
            {
                case WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Stun: return Server.Models.StunTurnServerType.Stun;
                case WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Turn: return Server.Models.StunTurnServerType.Turn;
                case WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.TurnSecure: return Server.Models.StunTurnServerType.TurnSecure;
                case WebClientApi.Dto.Configuration.ReplyDtos.StunTurnServerType.Xirsys: return Server.Models.StunTurnServerType.Xirsys;
                default: throw new ArgumentException($"Unknown StunTurn server type {dto}");
            }
        }

        /// <summary>
        /// Null maps to null. The device id and device type go through their own converters, and an
        /// unlisted device type throws ArgumentException from
        /// ToSoftphoneModelClass(TelephonyDeviceType).
        /// </summary>
        public static Server.Models.TelephonyDevice ToSoftphoneModelClass(this Utility.ClientApiDtos.TelephonyDevice dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.TelephonyDevice
            {
                DeviceId = ToSoftphoneModelClass(dto.DeviceId),
                DeviceType = ToSoftphoneModelClass(dto.DeviceType),
                DisplayName = dto.DisplayName,
                DisplayNumber = dto.DisplayNumber
            };
        }

        /// <summary>
        /// Null maps to null. The integer Type is copied as a raw number with no mapping, unlike
        /// the device type enum, so whatever it encodes passes through unchanged.
        /// </summary>
        public static Server.Models.TelephonyDeviceId ToSoftphoneModelClass(this Utility.ClientApiDtos.TelephonyDeviceId dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.TelephonyDeviceId
            {
                VirtualLineId = dto.VirtualLineId,
                Type = dto.Type
            };
        }

        /// <summary>
        /// Mirror of the converter above. Converting an id to the server model and back gives equal
        /// VirtualLineId and Type values.
        /// </summary>
        public static Utility.ClientApiDtos.TelephonyDeviceId ToClientApiDto(this Server.Models.TelephonyDeviceId model)
        {
            if (model == null) { return null; }
            return new Utility.ClientApiDtos.TelephonyDeviceId
            {
                VirtualLineId = model.VirtualLineId,
                Type = model.Type
            };
        }

        /// <summary>
        /// All nine device types map name for name. Any other value throws ArgumentException rather
        /// than falling back to Unknown, even though both enums have an Unknown member.
        /// </summary>
        public static Server.Models.TelephonyDeviceType ToSoftphoneModelClass(this Utility.ClientApiDtos.TelephonyDeviceType dto)
        {
            switch (dto)
            {
                case Utility.ClientApiDtos.TelephonyDeviceType.Unknown: return Server.Models.TelephonyDeviceType.Unknown;
                case Utility.ClientApiDtos.TelephonyDeviceType.Cti: return Server.Models.TelephonyDeviceType.Cti;
                case Utility.ClientApiDtos.TelephonyDeviceType.Softphone: return Server.Models.TelephonyDeviceType.Softphone;
                case Utility.ClientApiDtos.TelephonyDeviceType.SoftphoneMobile: return Server.Models.TelephonyDeviceType.SoftphoneMobile;
                case Utility.ClientApiDtos.TelephonyDeviceType.Office: return Server.Models.TelephonyDeviceType.Office;
                case Utility.ClientApiDtos.TelephonyDeviceType.Mobile: return Server.Models.TelephonyDeviceType.Mobile;
                case Utility.ClientApiDtos.TelephonyDeviceType.Homeoffice: return Server.Models.TelephonyDeviceType.Homeoffice;
                case Utility.ClientApiDtos.TelephonyDeviceType.Custom1: return Server.Models.TelephonyDeviceType.Custom1;
                case Utility.ClientApiDtos.TelephonyDeviceType.Custom2: return Server.Models.TelephonyDeviceType.Custom2;
                default: throw new ArgumentException($"Unknown Telephony Device Type {dto}");
            }
        }

        /// <summary>
        /// Maps the five forwarding types name for name and throws on any other value.
        /// ToClientApiDto below is its exact inverse for the same five.
        /// </summary>
        public static Server.Models.CallForwardingType ToSoftphoneModelClass(this Utility.ClientApiDtos.CallForwardingType dto)
        {
            switch (dto)
            {
                case Utility.ClientApiDtos.CallForwardingType.Off: return Server.Models.CallForwardingType.Off;
                case Utility.ClientApiDtos.CallForwardingType.DoNotDisturb: return Server.Models.CallForwardingType.DoNotDisturb;
                case Utility.ClientApiDtos.CallForwardingType.AllCalls: return Server.Models.CallForwardingType.AllCalls;
                case Utility.ClientApiDtos.CallForwardingType.InternalCalls: return Server.Models.CallForwardingType.InternalCalls;
                case Utility.ClientApiDtos.CallForwardingType.ExternalCalls: return Server.Models.CallForwardingType.ExternalCalls;
                default: throw new ArgumentException($"Unknown Call Forwarding Type {dto}");
            }
        }

        /// <summary>
        /// Inverse of the client-to-server forwarding type mapping, with the same throw on unlisted
        /// values.
        /// </summary>
        public static Utility.ClientApiDtos.CallForwardingType ToClientApiDto(this Server.Models.CallForwardingType dto)
        {
            switch (dto)
            {
                case Server.Models.CallForwardingType.Off: return Utility.ClientApiDtos.CallForwardingType.Off;
                case Server.Models.CallForwardingType.DoNotDisturb: return Utility.ClientApiDtos.CallForwardingType.DoNotDisturb;
                case Server.Models.CallForwardingType.AllCalls: return Utility.ClientApiDtos.CallForwardingType.AllCalls;
                case Server.Models.CallForwardingType.InternalCalls: return Utility.ClientApiDtos.CallForwardingType.InternalCalls;
                case Server.Models.CallForwardingType.ExternalCalls: return Utility.ClientApiDtos.CallForwardingType.ExternalCalls;
                default: throw new ArgumentException($"Unknown Call Forwarding Type {dto}");
            }
        }

        /// <summary>
        /// Maps the six forwarding number types name for name and throws ArgumentException on
        /// anything else.
        /// </summary>
        public static Server.Models.CallForwardingNumberType ToSoftphoneModelClass(this Utility.ClientApiDtos.CallForwardingNumberType dto)
        {
            switch (dto)
            {
                case Utility.ClientApiDtos.CallForwardingNumberType.Any: return Server.Models.CallForwardingNumberType.Any;
                case Utility.ClientApiDtos.CallForwardingNumberType.Office: return Server.Models.CallForwardingNumberType.Office;
                case Utility.ClientApiDtos.CallForwardingNumberType.Mobile: return Server.Models.CallForwardingNumberType.Mobile;
                case Utility.ClientApiDtos.CallForwardingNumberType.HomeOffice: return Server.Models.CallForwardingNumberType.HomeOffice;
                case Utility.ClientApiDtos.CallForwardingNumberType.Private: return Server.Models.CallForwardingNumberType.Private;
                case Utility.ClientApiDtos.CallForwardingNumberType.Voicemail: return Server.Models.CallForwardingNumberType.Voicemail;
                default: throw new ArgumentException($"Unknown Call Forwarding Number Type {dto}");
            }
        }

        /// <summary>
        /// Only three arrow values are listed; any other value throws ArgumentException. That
        /// exception also aborts ToSoftphoneModelClass(GetActiveTelephonyDeviceReply), which calls
        /// this.
        /// </summary>
        public static Server.Models.TelephonyDeviceArrows ToSoftphoneModelClass(this TelephonyDeviceArrows dto)
        {
            switch (dto)
            {
                case TelephonyDeviceArrows.UpAndDown: return Server.Models.TelephonyDeviceArrows.UpAndDown;
                case TelephonyDeviceArrows.UpAndDownGrayed: return Server.Models.TelephonyDeviceArrows.UpAndDownGrayed;
                case TelephonyDeviceArrows.Up: return Server.Models.TelephonyDeviceArrows.Up;
                default: throw new ArgumentException($"Unknown Telephony Device Arrows {dto}");
            }
        }

        /// <summary>
        /// Null maps to null. Both enum fields go through converters that throw, so an unlisted
        /// forwarding type or number type aborts the conversion of the whole forwarding entry.
        /// </summary>
        public static Server.Models.CallForwarding ToSoftphoneModelClass(this Utility.ClientApiDtos.CallForwarding dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.CallForwarding
            {
                Type = ToSoftphoneModelClass(dto.Type),
                CallNumberToDisplay = dto.CallNumberToDisplay,
                CallNumber = dto.CallNumber,
                CallNumberType = ToSoftphoneModelClass(dto.CallNumberType),
                IsActive = dto.IsActive,
                SpecialDisplayName = dto.SpecialDisplayName
            };
        }

        /// <summary>
        /// Assembles the active-device model from its parts. Each part converter runs in the order
        /// the initializer lists them. An exception from any enum converter (arrows, result, device
        /// type or forwarding type) propagates, and no partial model is returned.
        /// </summary>
        public static Server.Models.ActiveTelephonyDevice ToSoftphoneModelClass(this GetActiveTelephonyDeviceReply dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.ActiveTelephonyDevice
            {
                CallForwardingFirst = ToSoftphoneModelClass(dto.CallForwardingFirst),
                CallForwardingSecond = ToSoftphoneModelClass(dto.CallForwardingSecond),
                Device = ToSoftphoneModelClass(dto.Device),
                DeviceArrows = ToSoftphoneModelClass(dto.DeviceArrows),
                Result = ToSoftphoneModelClass(dto.Result)
            };
        }

        /// <summary>
        /// Six result codes map name for name; any other value throws.
        /// </summary>
        public static Server.Models.GetTelephonyDeviceResult ToSoftphoneModelClass(this Utility.ClientApiDtos.GetTelephonyDeviceResult dto)
        {
            switch (dto)
            {
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.Succeeded: return Server.Models.GetTelephonyDeviceResult.Succeeded;
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.Failed: return Server.Models.GetTelephonyDeviceResult.Failed;
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.DeviceNotFound: return Server.Models.GetTelephonyDeviceResult.DeviceNotFound;
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.DeviceNotInService: return Server.Models.GetTelephonyDeviceResult.DeviceNotInService;
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.TelephonyServiceNotConnected: return Server.Models.GetTelephonyDeviceResult.TelephonyServiceNotConnected;
                case Utility.ClientApiDtos.GetTelephonyDeviceResult.DeviceNotActiveOnAnyClient: return Server.Models.GetTelephonyDeviceResult.DeviceNotActiveOnAnyClient;
                default: throw new ArgumentException($"Unknown Get Telephony Device Result {dto}");
            }
        }

        /// <summary>
        /// Five result codes map name for name; any other value throws.
        /// </summary>
        public static Server.Models.SetActiveTelephonyDeviceResult ToSoftphoneModelClass(this Utility.ClientApiDtos.SetActiveTelephonyDeviceResult dto)
        {
            switch (dto)
            {
                case Utility.ClientApiDtos.SetActiveTelephonyDeviceResult.Succeeded: return Server.Models.SetActiveTelephonyDeviceResult.Succeeded;
                case Utility.ClientApiDtos.SetActiveTelephonyDeviceResult.Failed: return Server.Models.SetActiveTelephonyDeviceResult.Failed;
                case Utility.ClientApiDtos.SetActiveTelephonyDeviceResult.DeviceNotFound: return Server.Models.SetActiveTelephonyDeviceResult.DeviceNotFound;
                case Utility.ClientApiDtos.SetActiveTelephonyDeviceResult.TelephonyServiceNotConnected: return Server.Models.SetActiveTelephonyDeviceResult.TelephonyServiceNotConnected;
                case Utility.ClientApiDtos.SetActiveTelephonyDeviceResult.PhoneCallInProgress: return Server.Models.SetActiveTelephonyDeviceResult.PhoneCallInProgress;
                default: throw new ArgumentException($"Unknown Set Active Telephony Device Result {dto}");
            }
        }

        /// <summary>
        /// Both forwarding lists stay null when the source list is null, through the
        /// null-conditional operator. Otherwise each becomes a new list of converted entries in
        /// which null entries stay null. The follow-me on and off settings are converted one by
        /// one.
        /// </summary>
        public static Server.Models.MDTOGetCallForwardingsReply ToSoftphoneModelClass(this GetCallForwardingsReply dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.MDTOGetCallForwardingsReply
            {
                CallForwardings = dto.CallForwardings?.Select(x => ToSoftphoneModelClass(x)).ToList(),
                RecentCallForwardings = dto.RecentCallForwardings?.Select(x => ToSoftphoneModelClass(x)).ToList(),
                CallForwardingFollowMeOn = ToSoftphoneModelClass(dto.CallForwardingFollowMeOn),
                CallForwardingFollowMeOff = ToSoftphoneModelClass(dto.CallForwardingFollowMeOff)
            };
        }

        /// <summary>
        /// Null maps to null. The contained device goes through
        /// ToSoftphoneModelClass(TelephonyDevice), which also passes null through.
        /// </summary>
        public static Server.Models.CallForwardingFollowMe ToSoftphoneModelClass(this CallForwardingFollowMe dto)
        {
            if (dto == null) { return null; }
            return new Server.Models.CallForwardingFollowMe
            {
                Device = ToSoftphoneModelClass(dto.Device),
                IsActive = dto.IsActive
            };
        }

        /// <summary>
        /// The source is fixed to GarveNix, and ContactGuid is passed to the constructor as given,
        /// including when it is null or empty.
        /// </summary>
        public static Server.Models.ContactLite ToSoftphoneModelClass(this ContactItemLite dto)
        {
            if (dto == null) { return null; }
            // The object initializer runs after the constructor, so the fields listed below
            // overwrite any values the constructor may have set for them.
            return new Server.Models.ContactLite(Server.Models.ContactLite.SourceType.GarveNix, dto.ContactGuid)
            {
                IsUserContact = dto.IsUserContact,
                FirstName = dto.FirstName,
                LastName = dto.LastName,
                DisplayName = dto.DisplayName,
                Company = dto.Company,
                Department = dto.Department,
                City = dto.City,
                CompanyNumber = dto.CompanyNumber,
                MobileNumber = dto.MobileNumber,
                PrivateNumber = dto.PrivateNumber,
                OtherNumber = dto.OtherNumber,
                OtherNumber2 = dto.OtherNumber2,
                HasPhoto = dto.HasPhoto
            };
        }

        /// <summary>
        /// The reply must be non-null, since dto is dereferenced directly. The consultation call id
        /// goes through a ToGuid overload, so a missing id gives Guid.Empty rather than an error.
        /// </summary>
        public static Server.Models.StartConsultationReplyModel ToSoftphoneModel(this StartConsultationReply dto)
        {
            return new Server.Models.StartConsultationReplyModel
            {
                ConsultationCallId = ToGuid(dto.CallGuidConsultation),
            };
        }
    }

    /// <summary>
    /// Holds one presence reading. State keeps the fine-grained client value that
    /// ToSoftphoneDto(PresenceState) later reduces, while Info, Period and Notice are carried as
    /// plain text.
    /// </summary>
    public class PresenceItem
    {
        public PresenceItem() { }

        public PresenceState State { get; set; }

        public string Info { get; set; }

        public string Period { get; set; }

        public string Notice { get; set; }
    }

    /// <summary>
    /// Has no fields, so an instance carries no data of its own.
    /// </summary>
    public class AttachPresenceEventRequest
    {
        public AttachPresenceEventRequest() { }
    }

    public class DetachPresenceEventRequest
    {
        public DetachPresenceEventRequest() { }
    }

    public class DetachPresenceEventReply
    {
        public DetachPresenceEventReply() { }
    }

    /// <summary>
    /// EventCase is an ordinary settable property, not computed from PresenceChangedEvent, so
    /// whoever builds an event must set the two consistently. Nothing here ties Type to either of
    /// them.
    /// </summary>
    public class PresenceEvent
    {
        public PresenceEvent() { }
        public Types.EventType Type { get; set; }

        public PresenceChangedEvent PresenceChangedEvent { get; set; }

        public EventOneofCase EventCase { get; set; }

        public enum EventOneofCase
        {
            None = 0,
            PresenceChangedEvent = 2,
        }

        /// <summary>
        /// Nested static class that only scopes the EventType enum, reached as
        /// PresenceEvent.Types.EventType.
        /// </summary>
        public static class Types
        {
            public enum EventType
            {
                PresenceChanged = 0,
            }
        }
    }

    /// <summary>
    /// Pairs a user guid, kept as an unparsed string, with a subscription id and the presence item
    /// that goes with it.
    /// </summary>
    public class PresenceChangedEvent
    {
        public PresenceChangedEvent() { }

        public string UserGuid { get; set; }

        public ulong SubscriptionId { get; set; }

        public PresenceItem PresenceItem { get; set; }
    }

    /// <summary>
    /// The observed user can be named by guid, XMPP address or a list of email addresses. These are
    /// independent properties, and nothing here checks which of them is set.
    /// </summary>
    public class SubscribePresenceRequest
    {
        public SubscribePresenceRequest() { }
        public int ExpirationInMinutes { get; set; }
        public string ObservedUserGuid { get; set; }
        public string ObservedXmppAddress { get; set; }
        public string[] ObservedEmailAddresses { get; set; }
    }

    /// <summary>
    /// Returns the result code, the subscription id and a presence item together in one reply.
    /// </summary>
    public class SubscribePresenceReply
    {
        public SubscribePresenceReply() { }
        public SubscribePresenceResult Result { get; set; }
        public ulong SubscriptionId { get; set; }
        public PresenceItem PresenceItem { get; set; }
    }

    /// <summary>
    /// Carries only the id of the subscription to end.
    /// </summary>
    public class UnsubscribePresenceRequest
    {
        public UnsubscribePresenceRequest() { }

        public ulong SubscriptionId { get; set; }

    }

    public class UnsubscribePresenceReply
    {
        public UnsubscribePresenceReply() { }

        public UnsubscribePresenceResult Result { get; set; }
    }

    /// <summary>
    /// Asks for presence by subscription id rather than by user.
    /// </summary>
    public class GetCurrentPresenceRequest
    {
        public GetCurrentPresenceRequest() { }

        public ulong SubscriptionId { get; set; }
    }

    public class GetCurrentPresenceReply
    {
        public GetCurrentPresenceReply() { }
        public GetCurrentPresenceResult Result { get; set; }
        public PresenceItem PresenceItem { get; set; }
    }

    /// <summary>
    /// Holds a GUID in text form plus a name. ToGuid(EntityGuid) reads only Value, and ToEntityGuid
    /// writes both.
    /// </summary>
    public class EntityGuid
    {
        public EntityGuid() { }

        public string Value { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Kind states which System.UriKind Value is meant as, but nothing here parses Value to check
    /// it.
    /// </summary>
    public class EntityUri
    {
        public EntityUri() { }

        public string Value { get; set; }

        public string Name { get; set; }

        public UriKind Kind { get; set; }
    }

    /// <summary>
    /// The server type enum is nested in Types, so it is reached as
    /// StunTurnServer.Types.StunTurnServerType. Both converters above list all four of its members.
    /// </summary>
    public class StunTurnServer
    {
        public StunTurnServer() { }
        public Types.StunTurnServerType ServerType { get; set; }
        public string ServerName { get; set; }
        public string[] Urls { get; set; }
        public string UserName { get; set; }
        public string Credential { get; set; }
        public string Ident { get; set; }
        public string Secret { get; set; }
        public string Channel { get; set; }

        public static class Types
        {
            /// <summary>
            /// Values 0 to 3 are set explicitly. Each converter switch lists all four and throws on
            /// any other number cast to this type.
            /// </summary>
            public enum StunTurnServerType
            {
                Stun = 0,
                Turn = 1,
                TurnSecure = 2,
                Xirsys = 3,
            }
        }
    }

    /// <summary>
    /// Both expiry values are plain longs with no unit fixed by this type, and nothing here
    /// compares them with a clock.
    /// </summary>
    public class TokenData
    {
        public TokenData() { }
        public string Token { get; set; }
        public long TokenExpiresAt { get; set; }
        public string RefreshToken { get; set; }
        public long RefreshTokenExpiresAt { get; set; }
    }

    /// <summary>
    /// Flat user record. Guid is a string that ToGuid(string) can turn into a System.Guid, giving
    /// Guid.Empty when it is null or empty.
    /// </summary>
    public class UserData
    {
        public UserData() { }
        public string Guid { get; set; }
        public string Token { get; set; }
        public bool IsGuest { get; set; }
        public string Language { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string DistinguishedName { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddressCity { get; set; }
        public string Department { get; set; }
        public string PhoneNumberOffice { get; set; }
        public string PhoneNumberHomeOffice { get; set; }
        public string PhoneNumberMobile { get; set; }
        public string PhoneNumberPrivate { get; set; }
        public string FaxNumberOffice { get; set; }
        public string FaxNumberOther { get; set; }
        public string EmailOffice { get; set; }
        public string EmailOther { get; set; }
    }

    /// <summary>
    /// Type is a raw int that both device id converters copy in each direction without interpreting
    /// it.
    /// </summary>
    public class TelephonyDeviceId
    {
        public TelephonyDeviceId() { }

        public string VirtualLineId { get; set; }

        public int Type { get; set; }
    }
}
