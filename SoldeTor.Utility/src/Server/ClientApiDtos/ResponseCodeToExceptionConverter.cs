/*
 * Maps result codes from the client API DTO enums to ExceptionApi subclasses so server code can
 * report telephony and contact failures as typed exceptions. Each ToException overload switches on
 * one result enum and returns null for success or a new, unthrown exception object, leaving the
 * throw to the caller. ThrowIfNotSucceeded instead accepts any enum, matches on the member's name
 * and throws directly. All members are static and stateless, so the methods need no set-up, can be
 * called in any order and share nothing between calls.
 */
using System;
using SoldeTor.Utility.ClientApiDtos;
using SoldeTor.Utility.Server.Exceptions;


namespace SoldeTor.Utility.Server.ClientApiDtos
{
    using DropResult = SoldeTor.Utility.ClientApiDtos.DropResult;
    using BlindTransferResult = SoldeTor.Utility.ClientApiDtos.BlindTransferResult;
    using RedirectResult = SoldeTor.Utility.ClientApiDtos.RedirectResult;
    using SetCallForwardingResult = SoldeTor.Utility.ClientApiDtos.SetCallForwardingResult;
    using StartConsultationResult = SoldeTor.Utility.ClientApiDtos.StartConsultationResult;
    using SubscribePresenceResult = SoldeTor.Utility.ClientApiDtos.SubscribePresenceResult;
    using UnsubscribePresenceResult = SoldeTor.Utility.ClientApiDtos.UnsubscribePresenceResult;

    /// <summary>
    /// Converts result code (e.g. from DropResult) to exceptions of type ExceptionApi
    /// </summary>
    public static class ResponseCodeToExceptionConverter
    {

        /// <summary>
        /// Each ToException returns null on success and an ExceptionApi otherwise; unknown codes
        /// map to the base type.
        /// </summary>
        public static ExceptionApi ToException(this DropResult resultCode)
        {
            // A null result means success, so callers must test the returned value before throwing
            // it: in C#, throwing a null reference raises NullReferenceException instead of an
            // ExceptionApi.
            switch (resultCode)
            {
                case DropResult.Succeeded:
                    return null;
                case DropResult.CallNotFound:
                    return new ExceptionCallNotFound();
                case DropResult.SoftphoneNotFound:
                    return new ExceptionSoftphoneNotFound();
                case DropResult.SoftphoneNotInService:
                    return new ExceptionSoftphoneNotInService();
                case DropResult.InvalidCallStateCapability:
                    return new ExceptionInvalidCallStateCapability();
                // Values cast from integers that no member defines also land here, e.g.
                // (DropResult)999 yields a plain ExceptionApi rather than an error.
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Failed and unknown codes both become the generic exception.
        /// </summary>
        public static ExceptionApi ToException(this GetSoftphoneStateResult resultCode)
        {
            // Only SoftphoneNotFound gets its own subtype; every other code that is not Succeeded
            // reaches the shared generic branch.
            switch (resultCode)
            {
                case GetSoftphoneStateResult.Succeeded:
                    return null;
                case GetSoftphoneStateResult.SoftphoneNotFound:
                    return new ExceptionSoftphoneNotFound();
                case GetSoftphoneStateResult.Failed:
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Maps the same codes as the DropResult overload, plus InvalidDestinationNumber, e.g.
        /// BlindTransferResult.InvalidDestinationNumber returns a new
        /// ExceptionInvalidDestinationNumber.
        /// </summary>
        public static ExceptionApi ToException(this BlindTransferResult resultCode)
        {
            switch (resultCode)
            {
                case BlindTransferResult.Succeeded:
                    return null;
                case BlindTransferResult.CallNotFound:
                    return new ExceptionCallNotFound();
                case BlindTransferResult.SoftphoneNotFound:
                    return new ExceptionSoftphoneNotFound();
                case BlindTransferResult.SoftphoneNotInService:
                    return new ExceptionSoftphoneNotInService();
                case BlindTransferResult.InvalidCallStateCapability:
                    return new ExceptionInvalidCallStateCapability();
                case BlindTransferResult.InvalidDestinationNumber:
                    return new ExceptionInvalidDestinationNumber();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Branch for branch this matches the BlindTransferResult overload, so both operations
        /// surface identical exception types for the same failure.
        /// </summary>
        public static ExceptionApi ToException(this RedirectResult resultCode)
        {
            switch (resultCode)
            {
                case RedirectResult.Succeeded:
                    return null;
                case RedirectResult.CallNotFound:
                    return new ExceptionCallNotFound();
                case RedirectResult.SoftphoneNotFound:
                    return new ExceptionSoftphoneNotFound();
                case RedirectResult.SoftphoneNotInService:
                    return new ExceptionSoftphoneNotInService();
                case RedirectResult.InvalidCallStateCapability:
                    return new ExceptionInvalidCallStateCapability();
                case RedirectResult.InvalidDestinationNumber:
                    return new ExceptionInvalidDestinationNumber();
                default:
                    return new ExceptionApi();
            }
        }


        /// <summary>
        /// InvalidCallNumber maps to ExceptionInvalidNumber, not the destination variant.
        /// </summary>
        public static ExceptionApi ToException(this SetCallForwardingResult resultCode)
        {
            // The same SetCallForwardingResult.InvalidCallNumber value throws ArgumentException
            // when passed to ThrowIfNotSucceeded, because that method has no case for the name;
            // choose the path by the exception type callers expect.
            switch (resultCode)
            {
                case SetCallForwardingResult.Succeeded:
                    return null;
                case SetCallForwardingResult.DeviceNotFound:
                    return new ExceptionDeviceNotFound();
                case SetCallForwardingResult.TelephonyServiceNotConnected:
                    return new ExceptionTelephonyServiceNotConnected();
                case SetCallForwardingResult.InvalidCallNumber:
                    return new ExceptionInvalidNumber();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Same mapping as the SetCallForwardingResult overload but without an InvalidCallNumber
        /// case, so any such code would fall to the generic branch.
        /// </summary>
        public static ExceptionApi ToException(this GetCallForwardingResult resultCode)
        {
            switch (resultCode)
            {
                case GetCallForwardingResult.Succeeded:
                    return null;
                case GetCallForwardingResult.DeviceNotFound:
                    return new ExceptionDeviceNotFound();
                case GetCallForwardingResult.TelephonyServiceNotConnected:
                    return new ExceptionTelephonyServiceNotConnected();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Only TelephonyServiceNotConnected is distinguished; callers cannot tell Failed from
        /// NotAvailable by the returned type.
        /// </summary>
        public static ExceptionApi ToException(this GetParallelRingingResult resultCode)
        {
            switch (resultCode)
            {
                case GetParallelRingingResult.Succeeded:
                    return null;
                case GetParallelRingingResult.TelephonyServiceNotConnected:
                    return new ExceptionTelephonyServiceNotConnected();
                // NotAvailable gets no own exception and is reported as a generic failure.
                case GetParallelRingingResult.Failed:
                case GetParallelRingingResult.NotAvailable:
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Mirrors the GetParallelRingingResult overload exactly, so get and set report the same
        /// exception types.
        /// </summary>
        public static ExceptionApi ToException(this SetParallelRingingResult resultCode)
        {
            switch (resultCode)
            {
                case SetParallelRingingResult.Succeeded:
                    return null;
                case SetParallelRingingResult.TelephonyServiceNotConnected:
                    return new ExceptionTelephonyServiceNotConnected();
                // NotAvailable gets no own exception and is reported as a generic failure.
                case SetParallelRingingResult.Failed:
                case SetParallelRingingResult.NotAvailable:
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// DeviceNotFound and TelephonyServiceNotConnected still return exceptions, so callers
        /// should treat any non-null result as the device being unavailable.
        /// </summary>
        public static ExceptionApi ToException(this GetTelephonyDeviceResult resultCode)
        {
            switch (resultCode)
            {
                // DeviceNotInService counts as success here, so the device is still returned to
                // the caller.
                case GetTelephonyDeviceResult.Succeeded:
                case GetTelephonyDeviceResult.DeviceNotInService:
                    return null;
                case GetTelephonyDeviceResult.DeviceNotFound:
                    return new ExceptionDeviceNotFound();
                case GetTelephonyDeviceResult.TelephonyServiceNotConnected:
                    return new ExceptionTelephonyServiceNotConnected();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// SizeLimitExceeded maps to its own subtype, letting callers react to an oversized contact
        /// list separately from a missing user.
        /// </summary>
        public static ExceptionApi ToException(this GetContactListResult resultCode)
        {
            switch (resultCode)
            {
                case GetContactListResult.Succeeded:
                    return null;
                case GetContactListResult.UserNotFound:
                    return new ExceptionUserNotFound();
                case GetContactListResult.SizeLimitExceeded:
                    return new ExceptionSizeLimitExceeded();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// UserNotFound is checked as its own case ahead of ContactNotFound, so callers can tell a
        /// missing owner from a missing entry.
        /// </summary>
        public static ExceptionApi ToException(this GetContactItemLiteResult resultCode)
        {
            switch (resultCode)
            {
                case GetContactItemLiteResult.Succeeded:
                    return null;
                case GetContactItemLiteResult.UserNotFound:
                    return new ExceptionUserNotFound();
                case GetContactItemLiteResult.ContactNotFound:
                    return new ExceptionContactNotFound();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Unlike most overloads, an unknown code throws instead of returning a generic exception.
        /// </summary>
        public static ExceptionApi ToException(this StartConsultationResult result)
        {
            // Failed is listed explicitly and returns the base ExceptionApi, so the default branch
            // is reached only by values no member defines, e.g. (StartConsultationResult)99.
            switch (result)
            {
                case StartConsultationResult.Succeeded:
                    return null;
                case StartConsultationResult.Failed:
                    return new ExceptionApi();
                case StartConsultationResult.SoftphoneNotFound:
                    return new ExceptionSoftphoneNotFound();
                case StartConsultationResult.SoftphoneNotInService:
                    return new ExceptionSoftphoneNotInService();
                case StartConsultationResult.CallNotFound:
                    return new ExceptionCallNotFound();
                case StartConsultationResult.InvalidCallStateCapability:
                    return new ExceptionInvalidCallStateCapability();
                case StartConsultationResult.InvalidDestinationNumber:
                    return new ExceptionInvalidDestinationNumber();
                default:
                    // Thrown, not returned, so callers must expect this directly from the call.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Failed and default return the same generic exception, so only Succeeded yields null and
        /// no failure is distinguished.
        /// </summary>
        public static ExceptionApi ToException(this SubscribePresenceResult resultCode)
        {
            switch (resultCode)
            {
                case SubscribePresenceResult.Succeeded:
                    return null;
                case SubscribePresenceResult.Failed:
                    return new ExceptionApi();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Same shape as the SubscribePresenceResult overload: any code other than Succeeded
        /// returns a plain ExceptionApi.
        /// </summary>
        public static ExceptionApi ToException(this UnsubscribePresenceResult resultCode)
        {
            switch (resultCode)
            {
                case UnsubscribePresenceResult.Succeeded:
                    return null;
                case UnsubscribePresenceResult.Failed:
                    return new ExceptionApi();
                default:
                    return new ExceptionApi();
            }
        }

        /// <summary>
        /// Matches on the enum member name, so it works for any result enum whose members use these
        /// names; e.g. SetCallForwardingResult.DeviceNotFound throws ExceptionDeviceNotFound.
        /// </summary>
        public static void ThrowIfNotSucceeded<T>(this T enumValue) where T : Enum
        {
            // Unfortunately this approach allows to throw this exception for every enum value
            // not just for those which belong to DropResult,
            // e.g. an ArgumentException could be throw for a CallCapability enum value

            switch (enumValue.ToString())
            {
                // Success returns normally; every other known name throws.
                case "Succeeded":
                    // Leaving the switch ends the void method, so a successful call has no effect
                    // and needs no result check by the caller.
                    break;

                // Failed throws the base type, consistent with the overloads that map Failed to a
                // generic ExceptionApi.
                case "Failed":
                    throw new ExceptionApi();

                // Softphone names map to the same subtypes as in the ToException overloads, so
                // both paths agree for DropResult, BlindTransferResult, RedirectResult and
                // StartConsultationResult codes.
                case "SoftphoneNotFound":
                    throw new ExceptionSoftphoneNotFound();

                case "SoftphoneNotInService":
                    throw new ExceptionSoftphoneNotInService();

                // Specific names come before CallNotFound so each maps to its own subtype; the
                // switch matches exact names, so order only aids reading.
                case "OnHoldCallNotFound":
                    // Unlike the overloads, this method knows the on-hold and consultation
                    // variants, so enums with those member names can only be converted here.
                    throw new ExceptionOnHoldCallNotFound();

                case "ConsultationCallNotFound":
                    throw new ExceptionConsultationCallNotFound();

                case "CallNotFound":
                    throw new ExceptionCallNotFound();

                // The on-hold and consultation capability names each get their own subtype rather
                // than collapsing into ExceptionInvalidCallStateCapability.
                case "InvalidOnHoldCallStateCapability":
                    throw new ExceptionInvalidOnHoldCallStateCapability();

                case "InvalidConsultationCallStateCapability":
                    throw new ExceptionInvalidConsultationCallStateCapability();

                case "InvalidCallStateCapability":
                    throw new ExceptionInvalidCallStateCapability();

                // Matched by name, so BlindTransferResult, RedirectResult and
                // StartConsultationResult members called InvalidDestinationNumber all throw this
                // same type.
                case "InvalidDestinationNumber":
                    throw new ExceptionInvalidDestinationNumber();

                // Throws the same subtype that the GetContactListResult overload returns for
                // SizeLimitExceeded.
                case "SizeLimitExceeded":
                    throw new ExceptionSizeLimitExceeded();

                // Applies to any enum with a UserNotFound member, such as GetContactListResult,
                // GetContactItemLiteResult and GetContactPhotoResult.
                case "UserNotFound":
                    throw new ExceptionUserNotFound();

                // Covers the call forwarding, parallel ringing and telephony device enums, each of
                // which has a member with this name.
                case "TelephonyServiceNotConnected":
                    throw new ExceptionTelephonyServiceNotConnected();

                // Matches both SetCallForwardingResult.DeviceNotFound and
                // GetTelephonyDeviceResult.DeviceNotFound, since only the name is compared.
                case "DeviceNotFound":
                    throw new ExceptionDeviceNotFound();

                // Unlike the GetTelephonyDeviceResult overload, DeviceNotInService is a failure
                // here.
                case "DeviceNotInService":
                    // The thrown type is the softphone variant; no device-specific in-service
                    // exception is used.
                    throw new ExceptionSoftphoneNotInService();

                // Names not listed, including InvalidCallNumber and NotAvailable, end here with an
                // ArgumentException that is not an ExceptionApi.
                default:
                    // An integer value with no defined member formats as its digits, e.g. "999",
                    // so it also reaches this branch; the message names the enum type through
                    // GetType, such as the full name of SetParallelRingingResult.
                    throw new ArgumentException($"Request failed, but no ExceptionApi defined for {enumValue.GetType()}");
            }
        }

        /// <summary>
        /// Unknown codes throw ArgumentOutOfRangeException instead of returning a generic
        /// exception.
        /// </summary>
        public static ExceptionApi ToException(this GetContactPhotoResult result)
        {
            // Like the StartConsultationResult overload, Failed is an explicit case returning the
            // base ExceptionApi, so the default branch is reached only by undefined values.
            switch (result)
            {
                case GetContactPhotoResult.Succeeded:
                    return null;
                case GetContactPhotoResult.Failed:
                    return new ExceptionApi();
                case GetContactPhotoResult.UserNotFound:
                    return new ExceptionUserNotFound();
                case GetContactPhotoResult.ContactNotFound:
                    return new ExceptionContactNotFound();
                default:
                    // The thrown exception carries the parameter name and the offending value,
                    // e.g. (GetContactPhotoResult)42 is reported with 42 as its actual value.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
    }
}
