/*
 * Handles incoming push broadcasts. When the user is not logged on, it only prepares shared
 * services (HTTP factory, push manager, softphone log and API client) and drops the message.
 * Softphone call messages go to StartSofphoneCall. That method initializes the softphone, may stop
 * the server connection, passes the call announcement to CallService, refreshes the web API URL
 * and then restarts the connection. All other messages are converted to a PersistableBundle and
 * processed by GarveNixFirebaseMessageHandler. Exceptions are logged and not rethrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Android.Classes.Net;
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using CALBEREL.SoldeTor.Config;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.Settings;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Utility;
using SoldeTor.Utility.Server;
using SoldeTor.Softphone.Core.Logging;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Softphone2;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    /// <summary>
    /// The receiver name is fixed in the attribute, so its manifest entry does not depend on the C#
    /// namespace.
    /// </summary>
    [BroadcastReceiver(Name = "com.calberel.mxphoneconnect.GarveNixFirebaseMessageReceiver")]
    public class GarveNixFirebaseMessageReceiver : BroadcastReceiver
    {

        private static ComponentName componentName = null;
        private static int jobId = 0;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseMessageReceiver)}.{nameof(OnReceive)}:{intent?.Extras}");

                // Aborting an ordered broadcast stops it from reaching receivers of lower
                // priority. For a normal broadcast this step is skipped.
                if (IsOrderedBroadcast)
                    InvokeAbortBroadcast();

                // The factory and the manager are created only if still null, so repeated
                // broadcasts reuse them. The return also skips the "finished" log at the end.
                if (Settings.Settings.IsLoggedOn == false)
                {
                    if (HttpClientFactory.Instance == null)
                        HttpClientFactory.Instance = new HttpClientFactoryAndroid();

                    if (PushNotificationsManager.Instance == null)
                        PushNotificationsManager.Instance = new PushNotificationsManager();

                    LogSoftphone.Init(new ClientLogSoftphoneOutput());
                    ServerCommunicationManagement.InitApiClient(Settings.Settings.DeviceGuid, LogSoftphone.Instance);

                    return;
                }

                // get notification information
                PushNotification notification = intent?.Extras.ToCallPushNotification();

                // Softphone call messages take their own path and return, so they never reach
                // GarveNixFirebaseMessageHandler.
                if (IsSoftPhoneCallNotification(notification))
                {
                    StartSofphoneCall(notification);
                    return;
                }

                // get notification information
                PersistableBundle extras = intent?.Extras.ToPersistable();

                // process bundle data
                GarveNixFirebaseMessageHandler handler = new GarveNixFirebaseMessageHandler(Application.Context);
                handler.Process(extras);
            }
            catch (Exception ex)
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseMessageReceiver)}.{nameof(OnReceive)}: failed to schedule job. context = [{context}], intent = [{intent}]", ex);
            }

            // This is written only after the generic handler ran or an exception was caught,
            // because both earlier returns leave before it.
            LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseMessageReceiver)}.{nameof(OnReceive)}:finished");
        }

        private bool IsSoftPhoneCallNotification(PushNotification notification)
        {
            return notification.MessageType == SoldeTor.Base.PushNotifications.GarveNixPushMessageType.MXPHONECALL;
        }

        private void StartSofphoneCall(PushNotification notification)
        {
            try
            {
                // This runs before any use of CallService.Instance or
                // ServerCommunicationManagement.Instance below.
                InitializeHelper.InitSoftPhone(Application.Context);

                // check if the app is not in foreground and websocket is not connected
                if(CallService.Instance.CurrentState == MultiState.Idle 
                    && !ServerCommunicationManagement.Instance.EventHub.IsAlive)
                {
                    // The connection is stopped only when no call is active and the event hub is
                    // not alive. TryToStarting further down runs on every path that gets that far,
                    // and it is not awaited.
                    ServerCommunicationManagement.Instance.Stop();
                }

                // Gibt es etwas zu tun?
                Guid callId = notification.CallAnnouncementCallId;
                CallService.Instance.AddLogEntry($"SOFTPHONE push notification received.", callId);
                // An empty call id skips the call handling and the URL check, but the restart
                // attempt and the notification cleanup below still run.
                if (!Guid.Empty.Equals(callId))
                {
                    var callInfo = notification.ToCallPushNotification();

                    LogPushNotifications.Instance.Write(
                        ()=> " ************ SOFTPHONE CALL -->"
                             + notification.CallerNumber + " - " 
                             + callInfo.CallPartnerDisplayName + "<-- **************** "
                    );

                    // Ruf der Bearbeitung anstossen. 
                    CallService.Instance.OnIncomingVoipPush(callInfo);

                    // check if the web api url is set
                    CheckWebClientApiUrl();
                }

                ServerCommunicationManagement.Instance.TryToStarting(false).Forget();

                //Remove automatically generated a notification
                CallNotificationManager.Instance?.RemoveAutoGeneratedStandardNotifications();
            }
            catch (Exception ex)
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseMessageReceiver)}.{nameof(StartSofphoneCall)}: failed parocess incoming call. notification = [{notification}]", ex);
            }
        }

        private void CheckWebClientApiUrl()
        {
            if (HttpClientFactory.Instance == null)
                HttpClientFactory.Instance = new HttpClientFactoryAndroid();

            if (Globalization.Instance == null)
                Globalization.Instance = new Android.Environment.Globalization();

            // The two null checks above create the factory and Globalization only if they are
            // missing, before the config lookup runs. With no ConfigManager instance nothing
            // happens. Otherwise the fetched URL is handed to the server communication, and a
            // failure is only logged.
            ConfigManager.Instance?.TryToGetWebClientApiUrl((url) =>
            {
                // Web-Url ist gesetzt
                ServerCommunicationManagement.Instance.SetWebServiceUrl(url);
            },
            ex => LogPushNotifications.Instance.Write(() => "Error by GetWebClientApiUrl ", ex));
        }
    }
}
