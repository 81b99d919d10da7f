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
    }
}
