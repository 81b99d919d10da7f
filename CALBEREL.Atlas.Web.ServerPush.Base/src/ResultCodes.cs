/*
 * Defines numeric result codes in bands of ten million whose bases match the ResultTypes
 * categories. Detailed codes are written as offsets from the Error and Info bases.
 */
namespace CALBEREL.Atlas.Web.ServerPush.Base
{
  public enum ResultCodes
  {
    Success = 0,
    CredentialsMissing = 10000000,
    Error = 20000000,
    /// <summary>
    /// Offsets give readable values, for example ErrorGenericTimeout is 20000000 + 20 = 20000020.
    /// Hundreds and thousands group related codes, and steps of five tell cases apart within a
    /// group.
    /// </summary>
    ErrorGenericEventClassDoesNotExist = Error + 5,
    ErrorGenericEventTypeDoesNotExist = Error + 10,
    ErrorGenericMissingConnectionId = Error + 15,
    ErrorGenericTimeout = Error + 20,
    ErrorAcknowledgeEvents = Error + 500,
    ErrorFunctionDoesNotExist = Error + 1000,
    ErrorNoSubscriptionsAvailable = Error + 2000,
    ErrorSendCommand = Error + 2500,
    ErrorSendCommandEventClassIsMissingDoCommand = Error + 2505,
    ErrorSubscribeEvent = Error + 4000,
    ErrorUnsubscribeEvent = Error + 5000,
    ErrorUnsubscribeEventClassNotSubscribed = Error + 5005,
    ErrorUnsubscribeEventTypeNotSubscribed = Error + 5010,
    ErrorWaitForEvents = Error + 6000,
    ErrorWaitForEventsNoEventsSubscribed = Error + 6005,
    Auth_EventsLoginFailure = Error + 7000,
    ApplicationFailure = Error + 8000,
    TelephonyActionFailed = Error + 8005,
    SoftphoneDialFailed = Error + 8010,
    TrashCanceled = Error + 8015,
    RemoveMemberCanceled = Error + 8020,
    SetRoleModeratorCanceled = Error + 8025,
    EventList = 30000000,
    Info = 40000000, 
    /// <summary>
    /// Info codes reuse the Error offsets for the same operation: 4000 for subscribe, 5000 for
    /// unsubscribe and 6000 for waiting, so InfoWaitForEventsWaitingForEvents is 40006000.
    /// </summary>
    InfoUpdateSubscriptionsUpdatingSubscriptions = Info + 2000,
    InfoSubscribeEventTypeAlreadySubscribed = Info + 4000,
    InfoSubscribeEventEventQueuedForSubscribtion = Info + 4005,
    InfoUnsubscribeEventEventQueuedForUnsubscribtion = Info + 5000,
    InfoWaitForEventsWaitingForEvents = Info + 6000,
    InfoWaitForEventsWaitingForEventsSuperceded = Info + 6005,
    KeepAlive = 50000000,
    /// <summary>
    /// Lies outside every band and is the code Result falls back to when a category has no match.
    /// </summary>
    Unknown = 99999999
  }
}
