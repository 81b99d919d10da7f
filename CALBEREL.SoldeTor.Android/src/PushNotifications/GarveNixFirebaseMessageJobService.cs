/*
 * Runs push-notification bundles as scheduled jobs. OnStartJob first re-registers a call-state
 * listener on the calling thread, then hands the job extras to HandleMessage on a thread-pool
 * task. HandleMessage converts them, picks a tab and, depending on the app state, stores call
 * identification entries, starts a softphone call, shows a system notification or sets a badge.
 * JobFinished is called from that task once HandleMessage returns, which it does even on failure
 * because it logs and swallows exceptions. The call-state listener is held in a static field
 * shared by every service instance.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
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
using Xamarin.Essentials;
using CALBEREL.Atlas.PushNotifications.Client;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine;
using Device = CALBEREL.SoldeTor.Environment.Device;
using Navigation = CALBEREL.SoldeTor.UI.Navigation;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    /// <summary>
    /// Not exported, so other apps can't start the service directly; the explicit name fixes the
    /// Java class name used in the manifest.
    /// </summary>
    [Service(Name = "com.calberel.mxphoneconnect.GarveNixFirebaseMessageJobService", Exported = false)]
    public class GarveNixFirebaseMessageJobService : JobService
    {
        /// <summary>
        /// Sets the shared listener to null when the type is first used, so the first job registers
        /// a listener without stopping an earlier one.
        /// </summary>
        static GarveNixFirebaseMessageJobService()
        {
            garvenixPhoneStateListener = null;
        }

        /// <summary>
        /// Unlike the handler's version, this one uses a PhoneStateListener on every API level and
        /// passes no incoming number. An existing listener is stopped and its dialog dismissed
        /// before the replacement is registered.
        /// </summary>
        private void CreateGarveNixPhoneStateListener()
        {
            // Created from the service itself when nothing has set Device up yet, so the
            // permission checks can read it.
            if (Device.Instance == null)
                Device.Instance = new Environment.Device(this, PackageManager, PackageName);

            LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageJobService.CreateGarveNixPhoneStateListener: " +
                $"CallAnnouncement = [{Device.Instance.CallAnnouncement}], " +
                $"ReadCallLog = [{Device.Instance.ReadCallLog}], " +
                $"ReadPhoneState = [{Device.Instance.ReadPhoneState}]");

            // Same precedence as in the handler: returns when phone-state access is not
            // authorized, or on API 28 and later when call-log access is not authorized.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28 
            && Device.Instance.ReadCallLog != AuthorizationStatus.Authorized
            || Device.Instance.ReadPhoneState != AuthorizationStatus.Authorized)
                return;         
            
            try
            {
                var manager = GetSystemService(Context.TelephonyService) as global::Android.Telephony.TelephonyManager;
                if (manager == null)
                    return;

                if (garvenixPhoneStateListener != null)
                {
                    // The None flag stops updates to the old listener before it is replaced.
                    manager.Listen(garvenixPhoneStateListener, global::Android.Telephony.PhoneStateListenerFlags.None);
                    garvenixPhoneStateListener.DismissAlertDialog();
                }

                garvenixPhoneStateListener = new GarveNixPhoneStateListener(this);
                manager.Listen(garvenixPhoneStateListener, global::Android.Telephony.PhoneStateListenerFlags.CallState);
            }
            catch(System.Exception exception)
            {
                LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageJobService.CreateGarveNixPhoneStateListener", exception);
            }
        }

        /// <summary>
        /// Same flow as the handler's HandleMessage, except that a softphone call announcement
        /// arriving while the app is paused or not running starts a softphone call instead of being
        /// dropped. Runs on a thread-pool thread started by OnStartJob.
        /// </summary>
        private void HandleMessage(BaseBundle bundle)
        {
            try
            {
                var notification = bundle.ToPushNotification();                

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

                LogPushNotifications.Instance.Write(() => string.Format($"GarveNixFirebaseMessageJobService.HandleMessage: {Texts.ReceivedRemoteNotification}",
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

                if (notification.MessageType == PNMessageTypes.ConsolidatedCallAnnouncement)
                {
                    DataBase.Telephony.Telephony.Instance.InsertOrUpdateIdentificationEntries(notification.CallAnnouncement, notification.CallAnnouncementPhoneNumbers, notification.CallAnnouncementTimeStamp);
                    return;
                }

                // The softphone is initialized with ApplicationContext, while notifications use
                // the service itself as context.
                if (App.Paused || !App.Running)
                {
                    if (notification.MessageType == PNMessageTypes.SofphoneCallAnnouncement)
                        StartSofphoneCall(ApplicationContext, notification);
                    else
                        ShowNotification(notification, tab);
                    return;
                }

                // For a running app on services before 8.0.0, the tab badge is set with
                // int.MaxValue; otherwise nothing more happens.
                if (!CALBEREL.SoldeTor.Environment.VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V8_0_0))
                    Badges.Instance.SetBadge(tab, int.MaxValue, BadgeNotificationTypes.None);
            }
            catch (System.Exception exception)
            {
                LogPushNotifications.Instance.Write(() => $"GarveNixFirebaseMessageJobService.HandleMessage: failed to process push notification", exception);
            }
        }

        /// <summary>
        /// Returning true tells the job scheduler that work continues on another thread. The
        /// listener is registered first, before the task starts, so it exists before the message is
        /// handled.
        /// </summary>
        public override bool OnStartJob(JobParameters parameters)
        {
            CreateGarveNixPhoneStateListener();

            var task = Task.Run(() =>
            {
                HandleMessage(parameters.Extras);
                // false means the job is not rescheduled. This line is reached even when handling
                // fails, since HandleMessage catches every exception.
                JobFinished(parameters, false);
            });

            return true;
        }

        /// <summary>
        /// Returning false means a job the system stops is dropped, not retried; the running task
        /// is not cancelled.
        /// </summary>
        public override bool OnStopJob(JobParameters parameters)
        {
            return false;
        }

        /// <summary>
        /// Initializes the softphone engine, then forwards the call push only when it carries a
        /// call id; with an empty Guid nothing is passed on.
        /// </summary>
        private void StartSofphoneCall(global::Android.Content.Context context, PushNotification notification)
        {
            InitializeHelper.InitSoftPhone(context);

            Guid notificationGuid = notification.CallAnnouncementCallId;
            Guid emptyGuid = Guid.Empty;
            if (!emptyGuid.Equals(notificationGuid))
            {
                LogPushNotifications.Instance.Write(() => $"************ SOFTPHONE CALL ****************");
                CallSignallingPushDto dto = notification.ToCallPushNotification();
                // _lock belongs to the service instance, so this serializes OnIncomingVoipPush
                // only among calls made through the same instance.
                lock (_lock)
                {
                    LogPushNotifications.Instance.Write(() => $"************ OnIncomingVoipPush ****************");
                    CallService.Instance.OnIncomingVoipPush(dto);
                }
            }
        }

        /// <summary>
        /// Shows one notification per message type and replaces an earlier one of that type, since
        /// the id is the numeric MessageType. An empty alert with badge 0 clears all notifications
        /// instead.
        /// </summary>
        private void ShowNotification(PushNotification notification, Navigation.Tabs tab)
        {
            try
            {
                var notificationManager = GetSystemService(global::Android.Content.Context.NotificationService) as global::Android.App.NotificationManager;
                if (notificationManager == null)
                    return;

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

                var androidNotification = BuildAndroidNotification(notification, tab, this);
                if (androidNotification == null)
                    return;

                notificationManager.Notify((int)notification.MessageType, androidNotification);
            }
            catch (System.Exception exception)
            {
                LogPushNotifications.Instance.Write(() => "GarveNixFirebaseMessageJobService.ShowNotification", exception);
            }
        }

        /// <summary>
        /// Builds the same notification as the handler, but without the battery-optimization intent
        /// action, the max priority or the ongoing flag. On services of 8.0.0 or later a parsable
        /// badge becomes the notification number, e.g. "5" gives 5.
        /// </summary>
        public static global::Android.App.Notification BuildAndroidNotification(PushNotification notification, Navigation.Tabs tab, global::Android.Content.Context context)
        {
            var baseBundle = new global::Android.OS.Bundle();
            baseBundle.PutString("MessageId", notification.MessageId);
            baseBundle.PutInt("MessageType", (int)notification.MessageType);
            baseBundle.PutInt("Tab", (int)tab);

            var settingsIntent = new Intent(context, typeof(PushNotificationsActivity));            
            settingsIntent.PutExtras(baseBundle);
            settingsIntent.AddFlags(ActivityFlags.ClearTop);

            var notificationBuilder = LocalNotifications.LocalNotifications.CreateNotificationBuilder("notifications");
            if (notificationBuilder == null)
                return null;

            using (notificationBuilder)
            {
                // The request code and CancelCurrent tie the pending intent to the message type,
                // so a newer push of the same type replaces the older intent's extras; OneShot
                // allows a single use.
                notificationBuilder
                    .SetAutoCancel(true)                    
                    .SetContentIntent(PendingIntent.GetActivity(context, (int)notification.MessageType, settingsIntent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable))
                    .SetContentText(notification.Alert)                    
                    .SetSmallIcon(Resource.Drawable.white)                    
                    .SetVisibility(NotificationCompat.VisibilityPublic)
                    .SetCategory(NotificationCompat.CategoryMessage);

                if ((int)global::Android.OS.Build.VERSION.SdkInt < 31)
                {
                    notificationBuilder
                        .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon));
                }
                else
                {
                    notificationBuilder.SetColor(
                       ContextCompat.GetColor(global::Android.App.Application.Context, Resource.Color.notification_background));
                }

                IVersionInformation versionInformation = CALBEREL.SoldeTor.Environment.VersionInformation.Instance;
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
        /// Per-instance lock around OnIncomingVoipPush, while the listener below is static and
        /// shared.
        /// </summary>
        readonly object _lock = new object();
        private static GarveNixPhoneStateListener garvenixPhoneStateListener;        
    }
}
