/*
 * Contract for local alerts: default sound, vibration, and notifications with optional custom
 * string data.
 */
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.LocalNotifications
{
    public interface ILocalNotifications
    {
        void PlayDefaultSound();
        void ShowNotification(string title, string text);
        void ShowNotification(string title, string text, Dictionary<string, string> customData);
        void Vibrate();
    }

}
