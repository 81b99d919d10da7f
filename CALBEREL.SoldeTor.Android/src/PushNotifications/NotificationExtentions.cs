/*
 * Turns the extras bundle of an incoming push message into a PushNotification. ToPushNotification
 * fills alert, badge and sound from the first key found in each pair. It also parses the data
 * value, which is a JSON string, into a string dictionary and hands it to ParseExtras.
 * ToCallPushNotification reads only the data value and passes the raw string to the other
 * ParseExtras overload.
 */
using System.Collections.Generic;
using Android.Content;
using CALBEREL.SoldeTor.Android.Environment;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using Newtonsoft.Json;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    internal static class NotificationExtentions
    {
        public static CALBEREL.SoldeTor.PushNotifications.PushNotification ToPushNotification(this global::Android.OS.BaseBundle bundle)
        {
            var notification = new CALBEREL.SoldeTor.PushNotifications.PushNotification();

            // The plain key is tried before the "gcm.notification." one, and the loop stops at the
            // first present key. If neither key exists, Alert keeps the value the new
            // PushNotification starts with.
            foreach (var key in new[] { "alert", "gcm.notification.alert" })
                if (bundle.ContainsKey(key))
                {
                    notification.Alert = bundle.GetString(key);
                    break;
                }

            foreach (var key in new[] { "badge", "gcm.notification.badge" })
                if (bundle.ContainsKey(key))
                {
                    notification.Badge = bundle.GetString(key);
                    break;
                }

            foreach (var key in new[] { "sound", "gcm.notification.sound" })
                if (bundle.ContainsKey(key))
                {
                    notification.Sound = bundle.GetString(key);
                    break;
                }

            foreach (var key in new[] { "data", "gcm.notification.data" })
                if (bundle.ContainsKey(key))
                {
                    // The JSON must be an object whose values can be read as strings, because it
                    // is deserialized into Dictionary<string, string>.
                    var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(bundle.GetString(key));
                    notification.ParseExtras(data);
                    break;
                }

            return notification;
        }

        public static CALBEREL.SoldeTor.PushNotifications.PushNotification ToCallPushNotification(this global::Android.OS.BaseBundle bundle)
        {
            var notification = new CALBEREL.SoldeTor.PushNotifications.PushNotification();

            // Here the prefixed key is checked before the plain one, the reverse of the order
            // ToPushNotification uses.
            foreach (var key in new[] { "gcm.notification.data", "data" })
                if (bundle.ContainsKey(key))
                {
                    notification.ParseExtras(bundle.GetString(key));
                    break;
                }

            return notification;
        }
    }
}
