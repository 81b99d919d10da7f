/*
 * Maps each listed MessageCode to what is shown for it: a title, a message text, a severity level
 * and a source that marks it as belonging to the softphone or to the app. Most texts come from the
 * localized Texts class, but some entries hold fixed English literals such as "Reject" or "Cannot
 * connect.". NoError maps to an empty title and message at Info level. The AppOutgoingCall and
 * SOFTPHONE_RELEASE_COMPLETE entries also leave the title empty, so anything that displays these
 * entries has to allow for a missing heading.
 */
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Localization
{
    /// <summary>
    /// The table is a static field, so it is built once, when the class is first used, and every
    /// caller shares it.
    /// </summary>
    public static class MessageTexts
    {
        /// <summary>
        /// The Texts values are read only once, while the table is built, and later results from
        /// Texts are not picked up. Every key must be distinct: the collection initializer calls
        /// Add, so a repeated key throws when the type initializes, and any later use of the class
        /// then fails. A value with no entry of its own, such as a bitwise combination of codes,
        /// makes the indexer throw KeyNotFoundException, which TryGetValue avoids. The readonly
        /// modifier fixes only the reference, so entries can still be added or replaced at run
        /// time, and all callers see the change. Several codes share their wording and differ only
        /// in level or source. For example, PoorConnection is a Warning from SoftPhone,
        /// NetworkDisturbed_no_audio is a Warning from App and ReframeMuteCtrlTitle is an Error
        /// from App, yet all three show the same connection-error title and message. Callers read
        /// the values through the tuple names title, message, level and source.
        /// </summary>
        public static readonly Dictionary<MessageCode, (string title, string message, MessageLevel level, MessageSource source)> MESSAGES = new Dictionary<MessageCode, (string, string, MessageLevel, MessageSource)>
        {
            { MessageCode.NoError, (string.Empty, string.Empty, MessageLevel.Info,  MessageSource.SoftPhone) },
            { MessageCode.PoorConnection, (
                Texts.ViewSoftphone_ConnectionErrorTitle, Texts.ViewSoftphone_ConnectionErrorMessage, MessageLevel.Warning, MessageSource.SoftPhone) },
            { MessageCode.PoorSignallingConnection, (
                Texts.ViewSoftphone_SignallingConnectionErrorTitle, Texts.ViewSoftphone_ConnectionErrorMessage, MessageLevel.Warning, MessageSource.SoftPhone) },
            { MessageCode.CallRejected,   (
                "Reject", "The partner has rejected the call.", MessageLevel.Warning,  MessageSource.SoftPhone) },
            { MessageCode.CallCannotConnect, (
                "Error", "Cannot connect.", MessageLevel.Warning,  MessageSource.SoftPhone) },
            { MessageCode.ConnectionLost, (
                Texts.ViewSoftphone_ConnectionFailedTitle, Texts.ViewSoftphone_ConnectionFailedMessage, MessageLevel.Warning, MessageSource.SoftPhone) },
            { MessageCode.ApiError,   (
                Texts.ViewSoftphone_ConnectionErrorTitle, "Cannot connect.", MessageLevel.Error,  MessageSource.SoftPhone) },
            { MessageCode.NoAnswer,   (
                Texts.SoftPhone_NotAnswered, "Cannot connect.", MessageLevel.Error,   MessageSource.SoftPhone) },
            { MessageCode.GeneralError,   (
                "Error", "Error", MessageLevel.Error,  MessageSource.SoftPhone) },
            { MessageCode.ConsultationFailed, (
                Texts.ConsultationFailed, Texts.ConsultationFailed, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.SoftphoneNotFound, (
                Texts.ConsultationFailed, Texts.ErrorDetail_SoftphoneNotFound, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.SoftphoneNotInService, (
                Texts.ConsultationFailed, Texts.ErrorDetail_SoftphoneNotInService, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.CallNotFound, (
                Texts.ConsultationFailed, Texts.ErrorDetail_CallNotFound, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.InvalidCallStateCapability, (
                Texts.ConsultationFailed, Texts.ErrorDetail_InvalidCallStateCapability, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.InvalidDestinationNumber, (
                Texts.ConsultationFailed, Texts.ErrorDetail_InvalidDestinationNumber, MessageLevel.Error, MessageSource.SoftPhone) },
            { MessageCode.OutboundCallFailed, (
                Texts.ExceptionGenericTitle, Texts.ExceptionGenericMessage, MessageLevel.Error,  MessageSource.SoftPhone) },
            { MessageCode.NoMicrophone, (
                Texts.Error_NoMicrophonePermission_title, Texts.Error_NoMicrophonePermission_text, MessageLevel.Error,  MessageSource.SoftPhone) },
            { MessageCode.AppServiceDisconnected, (
                Texts.ExceptionTelephonyServiceNotConnectedTitle, Texts.ExceptionTelephonyServiceNotConnectedMessage, MessageLevel.Warning, MessageSource.App) },
            { MessageCode.AppOutgoingCall, (
                string.Empty, Texts.ViewSoftphone_OutgoingCallInfo, MessageLevel.Info, MessageSource.App) },
            { MessageCode.WebRtcMediaServerApiError, (
                Texts.ViewSoftphone_ConnectionErrorTitle, "Cannot connect.", MessageLevel.Error, MessageSource.App) },
            { MessageCode.WebRtcMediaUdpTimeout, (
                Texts.ViewSoftphone_ConnectionFailedTitle, Texts.ViewSoftphone_ConnectionFailedMessage, MessageLevel.Error, MessageSource.App) },
            { MessageCode.REQUEST_FAILED, (
                Texts.ExceptionTelephonyServiceNotConnectedTitle, Texts.ExceptionTelephonyServiceNotConnectedMessage, MessageLevel.Error, MessageSource.App) },
            { MessageCode.ConnectionToCallPartnerFailed, (
                Texts.ViewSoftphone_ConnectionFailedTitle, Texts.ViewSoftphone_ConnectionFailedMessage, MessageLevel.Error, MessageSource.App) },
            { MessageCode.ON_HOLD_FAILED, (
                "Hold", "The call could not be put on hold.", MessageLevel.Warning, MessageSource.App) },
            { MessageCode.CallStateTryUnholdingOnServerFailed, (
                "Hold", "The call could not be taken off hold.", MessageLevel.Warning, MessageSource.App) },
            { MessageCode.SOFTPHONE_RELEASE_COMPLETE, (
                string.Empty, Texts.ViewSoftphone_CallEndingTextInfo, MessageLevel.Info, MessageSource.App) },
            { MessageCode.ReframeMuteCtrlTitle, (
                Texts.ViewSoftphone_ConnectionErrorTitle, Texts.ViewSoftphone_ConnectionErrorMessage, MessageLevel.Error, MessageSource.App) },
            { MessageCode.NetworkDisturbed_no_audio, (
                Texts.ViewSoftphone_ConnectionErrorTitle, Texts.ViewSoftphone_ConnectionErrorMessage, MessageLevel.Warning, MessageSource.App) },
            { MessageCode.ExceptionManager_RejectFailed, (
                "Reject", "The call could not be rejected.", MessageLevel.Error, MessageSource.App) },
            { MessageCode.DisconnectionRejected, (
                Texts.ViewSoftphone_ConnectionFailedTitle, Texts.ViewSoftphone_ConnectionFailedMessage, MessageLevel.Error, MessageSource.App) }
        };
    }

}
