/*
 * Selects the notification channel kind: ringing calls, call control, or messages.
 */
namespace CALBEREL.SoldeTor.Android.LocalNotifications
{
    enum NotificationType
    {
        RingingCall,
        ControlCall,
        Messages
    }
}
