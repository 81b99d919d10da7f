/*
 * Turns a push-notification bundle into a database update, a system notification or a badge
 * change, and then re-registers a call-state listener for the incoming number. Process is the
 * entry point. It passes the bundle to HandleMessage, which converts it, picks a navigation tab
 * from the message type and decides what to do from the app state and the service version. When
 * the app is paused or not running, ShowNotification and the static BuildAndroidNotification
 * produce the system notification. The two listener fields are static, so every instance shares
 * and replaces the same registered listener. Failures are caught and logged, not thrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Core.App;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.SoldeTor.Android.Environment;
using CALBEREL.SoldeTor.Android.LocalNotifications;
using CALBEREL.SoldeTor.Android.Telephony;
using CALBEREL.SoldeTor.DataBase.Telephony;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.UI.Controls;
using Java.Lang;
using Device = CALBEREL.SoldeTor.Environment.Device;
using Navigation = CALBEREL.SoldeTor.UI.Navigation;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    public class GarveNixFirebaseMessageHandler
    {
        /// <summary>
        /// Stores the context that every system-service lookup, the Device fallback and each new
        /// listener use.
        /// </summary>
        public GarveNixFirebaseMessageHandler(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Replaces the shared call-state listener. On API 31 and later a TelephonyCallback-based
        /// listener that carries the incoming number is registered; below that a PhoneStateListener
        /// is used and the number is not passed. An earlier listener has its alert dialog dismissed
        /// and is unregistered first, so a repeated push does not leave the older one registered.
        /// </summary>
        private void CreateGarveNixPhoneStateListener(string incomingNumber)
        {
            // Device may not be set up yet when a push arrives, so it is created here from the
            // context; the permission checks below read it.
            if (Device.Instance == null)
                Device.Instance = new Environment.Device(context, context.PackageManager, context.PackageName);

            LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.CreateGarveNixPhoneStateListener: " +
                $"CallAnnouncement = [{Device.Instance.CallAnnouncement}], " +
                $"ReadCallLog = [{Device.Instance.ReadCallLog}], " +
                $"ReadPhoneState = [{Device.Instance.ReadPhoneState}]");

            // && binds tighter than ||, so this returns on any API level when phone-state access
            // isn't authorized, and on API 28 and later also when call-log access isn't
            // authorized. Example: on API 27 with the call log denied but phone state authorized,
            // the method continues.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28
            && Device.Instance.ReadCallLog != AuthorizationStatus.Authorized
            || Device.Instance.ReadPhoneState != AuthorizationStatus.Authorized)
                return;

            try
            {
                // The manager is stored in a field but fetched again on every call.
                telephonyManager = context.GetSystemService(Context.TelephonyService) as global::Android.Telephony.TelephonyManager;
                if (telephonyManager == null)
                    return;

                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 31)
                {
                    if (garvenixTelephonyListener != null)
                    {
                        garvenixTelephonyListener.DismissAlertDialog();
                        telephonyManager.UnregisterTelephonyCallback(garvenixTelephonyListener);
                    }

                    garvenixTelephonyListener = new GarveNixTelephonyListener(context, incomingNumber);
                    // Callbacks are delivered on the context's main executor, so the listener runs
                    // on the main thread.
                    telephonyManager.RegisterTelephonyCallback(context.MainExecutor, garvenixTelephonyListener);
                }
                else
                {
                    if (garveNixPhoneStateListener != null)
                    {
                        // Listening with the None flag stops updates to the old PhoneStateListener
                        // before its dialog is dismissed and the field is replaced.
                        telephonyManager.Listen(garveNixPhoneStateListener, global::Android.Telephony.PhoneStateListenerFlags.None);
                        garveNixPhoneStateListener.DismissAlertDialog();
                    }

                    garveNixPhoneStateListener = new GarveNixPhoneStateListener(context);
                    // CallState limits updates to call-state changes; this listener gets no
                    // incoming number from the push.
                    telephonyManager.Listen(garveNixPhoneStateListener, global::Android.Telephony.PhoneStateListenerFlags.CallState);
                }
            }
            catch (System.Exception exception)
            {
                // A failed registration is only logged, so Process still returns normally after
                // HandleMessage has run.
                LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.CreateGarveNixPhoneStateListener", exception);
            }
        }

        /// <summary>
        /// Maps a message type to the tab a notification should open, which is the same mapping
        /// HandleMessage builds inline. Types without a case, such as ConsolidatedCallAnnouncement
        /// or SofphoneCallAnnouncement, give Tabs.None.
        /// </summary>
        public static Navigation.Tabs GetTab(PNMessageTypes messageType)
        {
            switch (messageType)
            {
                case PNMessageTypes.IncomingMessage:
                case PNMessageTypes.ReadMessage:
                case PNMessageTypes.TextMessage:
                    return Navigation.Tabs.TextMessages;
                case PNMessageTypes.CallAnnouncement:
                    return Navigation.Tabs.Calls;
                case PNMessageTypes.PresenceChanged:
                    return Navigation.Tabs.Presence;
                case PNMessageTypes.ServerStatus:
                    return Navigation.Tabs.ServerStatus;
                default:
                    return Navigation.Tabs.None;
            }
        }

        /// <summary>
        /// Decides what a push does. Consolidated call announcements only update the identification
        /// entries. A paused or stopped app gets a system notification. A running app only gets a
        /// badge, and only when the service is older than 8.0.0. Any exception, including one from
        /// converting the bundle, is logged and swallowed.
        /// </summary>
        private void HandleMessage(BaseBundle bundle)
        {
            try
            {               
                var notification = bundle.ToPushNotification();

                // Types without a case keep Tabs.None, and that value is carried into the
                // notification extras.
                var tab = Navigation.Tabs.None;
                switch (notification.MessageType)
                {
                    case PNMessageTypes.IncomingMessage:
                    case PNMessageTypes.ReadMessage:
                    case PNMessageTypes.TextMessage:
                        tab = Navigation.Tabs.TextMessages;
                        break;

                    case PNMessageTypes.CallAnnouncement:
                        tab = Navigation.Tabs.Calls;
                        break;

                    case PNMessageTypes.PresenceChanged:
                        tab = Navigation.Tabs.Presence;
                        break;

                    case PNMessageTypes.ServerStatus:
                        tab = Navigation.Tabs.ServerStatus;
                        break;
                }

                // The format string comes from the localized Texts and is passed twelve arguments
                // in this order; the ninth is always the literal NULL.
                LogPushNotifications.Instance.Write(() => string.Format($"GarveNixFirebaseMessageHandler.HandleMessage: {Texts.ReceivedRemoteNotification}",
                    notification.AlertToLog,
                    notification.MessageType,
                    notification.MessageId,
                    notification.CallAnnouncement,
                    notification.CallAnnouncementPhoneNumbers,
                    notification.CallAnnouncementTimeStamp,
                    notification.Badge,
                    notification.Sound,
                    "NULL",
                    App.Paused,
                    App.Resumed,
                    App.Running));

                // This type is handled before the app-state check, so it stores entries without a
                // notification whether or not the app is running.
                if (notification.MessageType == PNMessageTypes.ConsolidatedCallAnnouncement)
                {
                    DataBase.Telephony.Telephony.Instance.InsertOrUpdateIdentificationEntries(notification.CallAnnouncement, notification.CallAnnouncementPhoneNumbers, notification.CallAnnouncementTimeStamp);
                    return;
                }

                // While the app is in the background, a softphone call announcement is dropped
                // here without a notification; the job service starts a softphone call for the
                // same type instead.
                if (App.Paused || !App.Running)
                {
                    if (notification.MessageType != PNMessageTypes.SofphoneCallAnnouncement)
                        ShowNotification(context, notification, tab);
                    return;
                }

                // Only reached while the app is running and not paused. On services before 8.0.0
                // the tab badge is set with int.MaxValue and no notification type; on 8.0.0 and
                // later nothing happens here, and a background app's notification carries the
                // parsed badge number instead.
                if (!CALBEREL.SoldeTor.Environment.VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V8_0_0))
                    Badges.Instance.SetBadge(tab, int.MaxValue, BadgeNotificationTypes.None);
            }            
            catch (System.Exception exception)
            {
                LogPushNotifications.Instance.Write(() => $"GarveNixFirebaseMessageHandler.HandleMessage: failed to process push notification", exception);
            }
        }

        /// <summary>
        /// HandleMessage runs for every bundle; the listener is refreshed when a telephony manager
        /// can be obtained.
        /// </summary>
        public void Process(global::Android.OS.PersistableBundle bundle)
        {
            LogPushNotifications.Instance.Write(() => $"Process new bundle");
            HandleMessage(bundle);

            // Runs after HandleMessage even when that failed, because HandleMessage swallows its
            // exceptions. GetString gives null when the key is absent, and the number only reaches
            // the API 31+ listener.
            CreateGarveNixPhoneStateListener(bundle.GetString("incoming_number"));
        }

        /// <summary>
        /// Shows one notification per message type: the notification id and the pending-intent
        /// request code are both the numeric MessageType, so a new push of the same type replaces
        /// the previous one.
        /// </summary>
        private void ShowNotification(Context context, PushNotification notification, Navigation.Tabs tab)
        {
            try
            {
                LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.BuildAndroidNotification.ShowNotification");

                var notificationManager = context.GetSystemService(global::Android.Content.Context.NotificationService) as global::Android.App.NotificationManager;
                if (notificationManager == null)
                    return;

                // A push without an alert is a silent update. A badge of exactly 0 clears every
                // notification of the app; any other badge, including one that can't be parsed,
                // leaves them as they are.
                if (string.IsNullOrWhiteSpace(notification.Alert))
                {
                    try
                    {
                        if (int.TryParse(notification.Badge, out int badge) && badge.Equals(0))
                            notificationManager.CancelAll();
                    }
                    catch { }

                    return;
                }

                var androidNotification = BuildAndroidNotification(notification, tab, context);
                if (androidNotification == null)
                    return;

                notificationManager.Notify((int)notification.MessageType, androidNotification);
            }
            catch (System.Exception exception)
            {
                LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.ShowNotification", exception);
            }
        }

        /// <summary>
        /// Builds a notification whose tap opens PushNotificationsActivity with MessageId,
        /// MessageType and Tab as extras. Returns null when no builder can be created for
        /// "notifications", and callers then show nothing.
        /// </summary>
        public static global::Android.App.Notification BuildAndroidNotification(PushNotification notification, Navigation.Tabs tab, global::Android.Content.Context context)
        {
            LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.BuildAndroidNotification.BuildAndroidNotification Create Notification");

            var baseBundle = new global::Android.OS.Bundle();
            baseBundle.PutString("MessageId", notification.MessageId);
            baseBundle.PutInt("MessageType", (int)notification.MessageType);
            baseBundle.PutInt("Tab", (int)tab);

            var settingsIntent = new Intent(context, typeof(PushNotificationsActivity));            
            settingsIntent.PutExtras(baseBundle);
            // ClearTop closes any activities above an existing PushNotificationsActivity in the
            // task when the notification is tapped.
            settingsIntent.AddFlags(ActivityFlags.ClearTop);
            settingsIntent.SetAction(global::Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);

            var notificationBuilder = LocalNotifications.LocalNotifications.CreateNotificationBuilder("notifications");
            if (notificationBuilder == null)
                return null;

            LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageHandler.BuildAndroidNotification.notificationBuilder");

            // Build runs inside the using block, so the returned Notification is produced before
            // the builder wrapper is disposed.
            using (notificationBuilder)
            {
                // OneShot lets the intent fire once. CancelCurrent drops an earlier pending intent
                // with the same request code so the extras are fresh. Immutable is required for
                // pending intents from API 31 on.
                notificationBuilder
                    .SetAutoCancel(true)                    
                    .SetContentIntent(PendingIntent.GetActivity(context, (int)notification.MessageType, settingsIntent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable))
                    .SetContentText(notification.Alert)                    
                    .SetSmallIcon(Resource.Drawable.white)
                    .SetPriority(NotificationCompat.PriorityMax)
                    .SetOngoing(false)
                    .SetVisibility(NotificationCompat.VisibilityPublic)
                    .SetCategory(NotificationCompat.CategoryMessage);

                var sdkInt = (int)global::Android.OS.Build.VERSION.SdkInt;
                // Below API 31 the app icon is decoded and attached as the large icon; from API 31
                // on only the accent color is set.
                if (sdkInt < 31)
                {
                    LogPushNotifications.Instance.Write(() => $"sdkInt {sdkInt}");

                    notificationBuilder
                       .SetLargeIcon(global::Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon));
                }
                else
                {
                    notificationBuilder.SetColor(
                            AndroidX.Core.Content.ContextCompat.GetColor(global::Android.App.Application.Context, Resource.Color.notification_background));
                }

                IVersionInformation versionInformation = CALBEREL.SoldeTor.Environment.VersionInformation.Instance;
                // The number shown comes from the push only on services of 8.0.0 or later; a
                // missing or unparsable badge leaves it unset. Example: Badge "3" gives
                // SetNumber(3).
                if (versionInformation != null && 
                    versionInformation.CheckServiceVersion(ServiceVersions.V8_0_0))
                {
                    if (int.TryParse(notification.Badge, out int badge))
                        notificationBuilder.SetNumber(badge);
                }

                return notificationBuilder.Build();
            }            
        }

        /// <summary>
        /// Static, so every handler instance sees and replaces the same listeners, while
        /// telephonyManager below belongs to each instance.
        /// </summary>
        private static Telephony.GarveNixPhoneStateListener garveNixPhoneStateListener;
        private static Telephony.GarveNixTelephonyListener garvenixTelephonyListener;
        private global::Android.Telephony.TelephonyManager telephonyManager;
        private readonly global::Android.Content.Context context;
    }
}
