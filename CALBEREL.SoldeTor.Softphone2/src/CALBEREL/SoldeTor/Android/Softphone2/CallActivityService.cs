/*
 * Runs as an unbound foreground service that keeps the call notification on screen and turns
 * intent actions into call actions. OnStartCommand reads whether the selected call is inbound and
 * then queues the work on a single-thread executor, so actions are handled one at a time in
 * arrival order. Ringing and active-call notifications share one foreground id and differ only by
 * currentNotificationType. Reject, hang-up and close end in StopAndClose, while view actions open
 * the call activity with the action passed on.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using Java.Util.Concurrent;
using CALBEREL.SoldeTor.Logging;
using System;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Android.Softphone2 {
    /// <summary>
    /// These are the same two foreground types passed to StartForeground on Android Q and later.
    /// </summary>
    [Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.PhoneCall | global::Android.Content.PM.ForegroundService.Microphone, Exported = false)]
    public class CallActivityService : Service {
        /// <summary>
        /// The show-view, full-screen and info actions have no case of their own in OnStartCommand
        /// and reach the default branch, which forwards them to the call activity.
        /// </summary>
        public const string ACTION_START_OUTGOING_CALL = "START_OUTGOING_CALL";
        public const string ACTION_START_INCOMING_CALL = "START_INCOMING_CALL";
        public const string ACTION_UPDATE_CALL_INFO = "UPDATE_CALL_INFO";
        public const string ACTION_SHOW_CALL_VIEW = "ACTION_SHOW_CALL_VIEW";
        public const string ACTION_SHOW_CONSULTATION_VIEW = "ACTION_SHOW_CONSULTATION_VIEW";
        public const string ACTION_SHOW_REDIRECT_VIEW = "ACTION_SHOW_REDIRECT_VIEW";
        public const string ACTION_ACTIVE_CALL = "ACTION_ACTIVE_CALL";
        public const string ACTION_FULL_SCREEN = "ACTION_FULL_SCREEN";
        public const string ACTION_CLOSE = "ACTION_CLOSE";
        public const string ACTION_DENY_CALL = "ACTION_DENY_CALL";
        public const string ACTION_ACCEPT_CALL = "ACTION_ACCEPT_CALL";
        public const string ACTION_HANGUP_CALL = "ACTION_HANGUP_CALL";
        public const string ACTION_SHOW_INFO = "ACTION_SHOW_INFO";

        /// <summary>
        /// Created in OnCreate and used by every OnStartCommand, so queued actions never run at the
        /// same time as each other.
        /// </summary>
        IExecutor _serviceExecutor;
        /// <summary>
        /// 1 while the ringing notification is shown and 3 once the active-call one is; it stays 0
        /// until the first notification is posted.
        /// </summary>
        int currentNotificationType;

        /// <summary>
        /// Returning null makes the service start-only, so clients cannot bind to it.
        /// </summary>
        public override IBinder OnBind(Intent intent) {
            return null;
        }

        public override void OnCreate() {
            base.OnCreate();
            // With no call in progress there is nothing to show, so notifications are removed and
            // the service asks to stop.
            if (CallService.Instance?.HasCalls != true) {
                StopAndClose();
            }

            _serviceExecutor = Executors.NewSingleThreadExecutor();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) {
            LogSoftphone.Instance.Info($"OnStartCommand in CallActivityService. {intent?.Action}");
            var action = intent?.Action;
            if (action == null) {
                LogSoftphone.Instance.Warn($"No action found in intent of call activity service.");
                return StartCommandResult.NotSticky;
            }

            // Read on the calling thread before queueing, so the queued work uses the inbound flag
            // as it was when the intent arrived.
            bool isInbound = CallService.Instance.SelectedCall?.IsInbound == true;

            _serviceExecutor.Execute(new Java.Lang.Runnable(() => {
                try {
                    switch (action) {
                        case ACTION_START_INCOMING_CALL:
                            // The inbound flag is fixed to true here instead of being read from
                            // the selected call.
                            ShowRingingNotification(true);
                            break;
                        case ACTION_UPDATE_CALL_INFO:
                            UpdateNotification(isInbound);
                            break;
                        case ACTION_START_OUTGOING_CALL:
                        case ACTION_ACTIVE_CALL:
                            ShowActiveCallNotification(isInbound);
                            break;
                        case ACTION_DENY_CALL:
                            RejectCall();
                            break;
                        case ACTION_HANGUP_CALL:
                            HangUpCall();
                            break;
                        case ACTION_ACCEPT_CALL:
                            ShowActiveCallNotification(isInbound);
                            // If the app is closed, the call activity is opened with the accept
                            // action and AcceptCall is not run here; otherwise the call is
                            // accepted directly from the service.
                            if (CallNotificationManager.Instance.AppIsClosed()) {
                                StartCallActivity(action);
                            } else {
                                AcceptCall();
                            }
                            break;
                        case ACTION_CLOSE:
                            StopAndClose();
                            break;
                        default:
                            var call = CallService.Instance.SelectedCall;
                            // A call that is still ringing when a view is opened gets the
                            // active-call notification before the activity starts.
                            if (call?.IncomingState == CallIncomingState.Ringing) {
                                ShowActiveCallNotification(isInbound);
                            }
                            StartCallActivity(action);
                            break;
                    }
                } catch (System.Exception e) {
                    // Errors are logged and not rethrown to the executor.
                    LogSoftphone.Instance.Error(e);
                }
            }));
            // NotSticky: if the system kills the service, it is not restarted until a new intent
            // arrives.
            return StartCommandResult.NotSticky;
        }

        private void ShowRingingNotification(bool isInbound) {
            LogSoftphone.Instance.Info();
            currentNotificationType = 1;
            ShowNotification(isInbound);

            CallService.Instance.AddLogEntry("Show Notification");
        }

        private void ShowActiveCallNotification(bool isInbound) {
            // Once the active-call notification is showing, repeated accept or active actions do
            // not post it again.
            if (currentNotificationType == 3) {
                return;
            }
            currentNotificationType = 3;
            LogSoftphone.Instance.Info();
            ShowNotification(isInbound);
        }

        private void ShowNotification(bool isInbound) {
            LogSoftphone.Instance.Info($"Current Notification Type:{currentNotificationType}");


            // The cast requires CallService.Instance to be a CallServiceDroid, because the avatar
            // bitmap comes from that class.
            var notification = CallNotificationManager.Instance.GetCallNotification(CallService.Instance.CallPartnerName, currentNotificationType, isInbound, (CallService.Instance as CallServiceDroid).GetAvatarBitmap(CallService.Instance.SelectedCall?.Partner?.ContactId));
            // With no notification, StartForeground is skipped and the foreground state stays as
            // it was.
            if (notification == null) {
                LogSoftphone.Instance.Warn($"Notification is null.");
                return;
            }

            // The fixed id 42348 makes each post replace the same notification instead of adding a
            // new one.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Q) {
                StartForeground(42348, notification, global::Android.Content.PM.ForegroundService.PhoneCall | global::Android.Content.PM.ForegroundService.Microphone);
            } else {
                StartForeground(42348, notification);
            }
        }

        private void UpdateNotification(bool isInbound) {
            LogSoftphone.Instance.Info();
            ShowNotification(isInbound);
        }

        private void RejectCall() {
            LogSoftphone.Instance.Info();
            CallService.Instance.RejectSingleCall();
            StopAndClose();
        }

        private void HangUpCall() {
            LogSoftphone.Instance.Info();
            CallService.Instance.TryToDisconnectSingleCall();
            StopAndClose();
        }

        /// <summary>
        /// Unlike reject and hang-up, accepting keeps the service running so the notification stays
        /// up for the active call.
        /// </summary>
        private void AcceptCall() {
            LogSoftphone.Instance.Info();
            CallService.Instance.AcceptSingleCall();
        }

        private void StartCallActivity(string action) {
            LogSoftphone.Instance.Info();

            var callActivityType = CallNotificationManager.Instance.GetCallActivity(ShowViewType.NONE);
            LogSoftphone.Instance.Info($"callActivityType:{callActivityType}");

            Intent newIntent = new Intent(this, callActivityType);
            // NewTask is needed because the activity is started from a service context and not
            // from an activity.
            newIntent.AddFlags(ActivityFlags.NewTask
                | ActivityFlags.ClearTop
                | ActivityFlags.BroughtToFront
                | ActivityFlags.FromBackground
                );

            newIntent.SetAction(action);
            newIntent.PutExtra("partner_name", CallService.Instance.CallPartnerName);
            StartActivity(newIntent);
        }

        /// <summary>
        /// Notifications are cleared first, then the foreground notification is removed, and only
        /// then does the service stop itself.
        /// </summary>
        private void StopAndClose() {
            CallNotificationManager.Instance.RemoveAllNotifications();
            StopForeground(StopForegroundFlags.Remove);
            StopSelf();
        }

        public override void OnDestroy() {
            if (!CallService.Instance.HasCalls) {
                StopAndClose();
            }
        }
    }
}
