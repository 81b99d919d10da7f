using System.Collections.Generic;

namespace CALBEREL.SoldeTor.LocalNotifications
{
    /// <summary>
    /// Platform code assigns Instance. It stays null until then.
    /// </summary>
    public abstract class LocalNotifications : ILocalNotifications
    {
        public static ILocalNotifications Instance { get; set; }

        public abstract void PlayDefaultSound();
        public abstract void ShowNotification(string title, string text);
        public abstract void ShowNotification(string title, string text, Dictionary<string, string> customData);
        public abstract void Vibrate();

        /// <summary>
        /// A notification carrying a message type (its number) is shown only when that type is
        /// enabled for pushes in the settings; one without a readable type is shown.
        /// </summary>
        protected bool ShouldShowPush(string messageType)
        {
            if (!int.TryParse(messageType, out int type))
                return true;
            return (Settings.Settings.GetEnabledPushMessageTypes() & (Atlas.PushNotifications.Client.PNMessageTypes)type) != 0;
        }
    }
}
