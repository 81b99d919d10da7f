using CALBEREL.Atlas.PushNotifications.Client;

namespace CALBEREL.SoldeTor.Base.PushNotifications
{
    /// <summary>
    /// Push message types by the names the receiver uses. MXPHONECALL is the softphone call
    /// announcement that PushNotificationsManager registers for when the softphone is in use.
    /// </summary>
    public static class GarveNixPushMessageType
    {
        public const PNMessageTypes MXPHONECALL = PNMessageTypes.SofphoneCallAnnouncement;
    }
}
