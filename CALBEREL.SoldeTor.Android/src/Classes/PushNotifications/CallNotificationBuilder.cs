/*
 * Builds Android call notifications and answers app-state questions for shared call handling.
 * GetCallNotification takes a channel builder from LocalNotifications for the call type and adds
 * the icon, title, tap and full-screen intents and the type-specific actions. As a side effect it
 * starts or stops the ringing sound. Intents target either MainActivity or CallActivity, chosen by
 * IsViewLess and the lock state. Deny and hang-up actions go to CallActivityService as
 * foreground-service intents. Any failure while building is logged and yields null, so callers
 * must handle a missing notification.
 */
using System;

using Android.App;

using Android.Content;

using Android.Graphics;

using Android.Net;

using Android.Text;

using Android.Text.Style;

using Android.OS;

using AndroidX.Core.App;

using SoldeTor.Softphone.Core.Logging;

using SoldeTor.Softphone.Core.Engine;

using CALBEREL.SoldeTor.Android.LocalNotifications;

using AApp = Android.App.Application;



namespace CALBEREL.SoldeTor.Android.Classes.PushNotifications
{
    public class CallNotificationBuilder : CallNotificationManager
    {
        public CallNotificationBuilder(CALBEREL.SoldeTor.Logging.ILogWithLevel log)
            : base(log)
        {
        }

        /// <summary>
        /// Returns null both when no channel builder is available and when any step throws. The
        /// ringing type uses the RingingCall channel, and every other type uses the ControlCall
        /// channel.
        /// </summary>
        public override Notification GetCallNotification(Context context, string callerName, int type, bool isInbound, Bitmap avatar = null)
        {
            Notification result;
            try
            {
                Type callActivityType = GetCallActivity();


                LogSoftphone.Instance.Info2($"Call Activity:{callActivityType}");

                AndroidX.Core.App.NotificationCompat.Builder notificationBuilder =
                    (type == TYPE_INCOMING_RINGING)
                    ? LocalNotifications.LocalNotifications.CreateCallNotificationBuilder(NotificationType.RingingCall)
                    : LocalNotifications.LocalNotifications.CreateCallNotificationBuilder(NotificationType.ControlCall);

                if (notificationBuilder == null) return null;

                LogSoftphone.Instance.Info2($"Create notificationBuilder");

                // Ongoing keeps the notification from being swiped away, while auto-cancel
                // dismisses it on tap. Without an avatar, a bundled drawable is decoded as the
                // large icon.
                notificationBuilder
                    .SetSmallIcon(type == TYPE_INCOMING_RINGING ? 2131165752 : 2131165711)
                    .SetLargeIcon(avatar ?? BitmapFactory.DecodeResource(context.Resources, 2131165739))
                    .SetAutoCancel(true)
                    .SetContentIntent(CallNotificationBuilder.GetContentIntent(context, callActivityType, false))
                    .SetOngoing(true)
                    .SetSound(null)
                    .SetContentTitle(callerName)
                    .SetOnlyAlertOnce(true);

                CallNotificationBuilder.AddActions(notificationBuilder, context, type);

                // Types other than ringing and established get no content text and leave the
                // ringing sound untouched.
                switch (type)
                {
                    case TYPE_INCOMING_RINGING:
                        LogSoftphone.Instance.Info2($"Add incoming call notification properties");

                        notificationBuilder
                            .SetContentText(GetRingingContentText(context, 2131689697));
                        // Building a ringing notification also starts the ringing sound, so this
                        // method is not free of side effects.
                        SoldeTor.Environment.Core.Audio.Instance.PlaySound(SoldeTor.Environment.Core.Sound.Ringing, true);
                        break;
                    case TYPE_ESTABLISHED:
                        LogSoftphone.Instance.Info2($"Add active call notification properties");

                        notificationBuilder
                            .SetContentText(GetEstablishedContentText(context, isInbound ? 2131689697 : 2131689702))
                            .SetPriority((int)NotificationPriority.High)
                            .SetCategory(NotificationCompat.CategoryCall)
                            .SetDefaults((int)NotificationDefaults.All)
                            .SetVibrate(new long[1]);
                        // Reaching the established state stops any ringing that an earlier ringing
                        // notification started.
                        SoldeTor.Environment.Core.Audio.Instance.StopSound(SoldeTor.Environment.Core.Sound.Ringing);


                        break;
                }

                // On Android 10 and later these calls run after the switch and overwrite its
                // values. Defaults become lights only, so the All defaults set for established
                // calls apply only on older versions. The full-screen intent carries
                // ACTION_FULL_SCREEN, so it does not replace the tap intent.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    notificationBuilder
                        .SetFullScreenIntent(CallNotificationBuilder.GetContentIntent(context, callActivityType, true), true)
                        .SetCategory(NotificationCompat.CategoryCall)
                        .SetDefaults((int)NotificationDefaults.Lights)
                        .SetPriority((int)NotificationPriority.High);
                }

                // Public visibility shows the full content on the lock screen.
                notificationBuilder
                    .SetVisibility((int)NotificationVisibility.Public);

                    
                Notification build = notificationBuilder.Build();

                result = build;
            }
            catch (System.Exception ex)
            {
                LogSoftphone.Instance.Error2(ex, "");
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Ringing calls get two actions: accept, which opens the call activity directly, and deny,
        /// which goes to the service. All other types get a single bold hang-up action handled by
        /// the service.
        /// </summary>
        private static AndroidX.Core.App.NotificationCompat.Builder AddActions(AndroidX.Core.App.NotificationCompat.Builder notificationBuilder, Context context, int type)
        {
            LogSoftphone.Instance.Info2($"");

            if (type == TYPE_INCOMING_RINGING)
            {
                notificationBuilder.AddAction(CallNotificationBuilder.GetActionWithActivity(context, "ACTION_ACCEPT_CALL", 2131165710, 2131689689, 2131034791, false));
                notificationBuilder.AddAction(CallNotificationBuilder.GetActionWithService(context, "ACTION_DENY_CALL", 2131165709, 2131689703, 2131034797, false));
            }
            else
            {
                notificationBuilder.AddAction(CallNotificationBuilder.GetActionWithService(context, "ACTION_HANGUP_CALL", 2131165709, 2131689695, 2131034768, true));
            }

            return notificationBuilder;
        }

        /// <summary>
        /// Only Foreground importance counts as being in front. A visible but not foreground
        /// process, or any lower importance, reports background.
        /// </summary>
        public override bool IsApplicationInTheBackground()
        {
            ActivityManager.RunningAppProcessInfo runningAppProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(runningAppProcessInfo);
            return !(runningAppProcessInfo.Importance == Importance.Foreground);
        }

        /// <summary>
        /// Update requests for the incoming or outgoing call view always go to MainActivity.
        /// Otherwise the state is logged and the choice is left to the private overload.
        /// </summary>
        public override Type GetCallActivity(ShowViewType viewType = ShowViewType.None)
        {
            if (viewType == ShowViewType.UpdateIncomingCallView
                || viewType == ShowViewType.UpdateOutgoingCallView)
            {
                return typeof(MainActivity);
            }

            // Analize state of app
            LogSoftphone.Instance.Info2($"IsViewLess:{IsViewLess()} PhoneIsLocked:{(global::SoldeTor.Environment.Android.LockManager.PhoneIsLocked(AApp.Context))}");

            // A call with no arguments binds to the private static overload, because that overload
            // needs no default-value substitution, so this does not recurse.
            return GetCallActivity();
        }
        /// <summary>
        /// Uses CallActivity when no live MainActivity is current or the phone is locked, and
        /// MainActivity otherwise.
        /// </summary>
        private static Type GetCallActivity()
        {
            return (IsViewLess() || global::SoldeTor.Environment.Android.LockManager.PhoneIsLocked(AApp.Context)) 
                                ? typeof(Softphone2.CallActivity) 
                                : typeof(MainActivity);
        }

        /// <summary>
        /// Closed here means the same as IsViewLess; the destroyed flag and class name are only
        /// logged.
        /// </summary>
        public override bool AppIsClosed()
        {
            LogSoftphone.Instance.Info2($"IsDestroyed:{Plugin.CurrentActivity.CrossCurrentActivity.Current?.Activity?.IsDestroyed} MainActivity:{Plugin.CurrentActivity.CrossCurrentActivity.Current?.Activity?.LocalClassName?.Contains("MainActivity")}");
            return IsViewLess();
        }

        /// <summary>
        /// True unless the current activity is destroyed or its class name contains MainActivity.
        /// With no current activity, both comparisons are null != true, so the result is true. A
        /// live MainActivity gives false, a destroyed activity gives false, and a live activity of
        /// any other class gives true.
        /// </summary>
        private static bool IsViewLess()
        {
            return 
                ( (Plugin.CurrentActivity.CrossCurrentActivity.Current?.Activity?.IsDestroyed != true)
                 && (Plugin.CurrentActivity.CrossCurrentActivity.Current?.Activity?.LocalClassName?.Contains("MainActivity") != true)
                ) ? true
                : false;
        }

        /// <summary>
        /// Returns quietly when the service or its task list is missing. Otherwise every app task
        /// that has task info is moved to the front, with the home screen behind it and without
        /// counting as a user action.
        /// </summary>
        public override void BringApplicationToFront()
        {
            ActivityManager activityManager = (ActivityManager)AApp.Context.GetSystemService(Context.ActivityService);
            if (activityManager == null || activityManager.AppTasks == null)
                return;

            foreach (ActivityManager.AppTask item in activityManager.AppTasks)
            {
                if (item.TaskInfo != null)
                {
                    activityManager.MoveTaskToFront(item.TaskInfo.TaskId, MoveTaskFlags.WithHomeIntent | MoveTaskFlags.NoUserAction);
                }
            }
        }

        /// <summary>
        /// Both service actions use request code 0 in GetAction; their different action strings
        /// keep their PendingIntents apart.
        /// </summary>
        private static NotificationCompat.Action GetActionWithService(Context context, string action, int iconResId, int titleResId, int colorId, bool boldStyle = false)
        {
            Intent serviceIntent = new Intent(context, typeof(Softphone2.CallActivityService));
            return CallNotificationBuilder.GetAction(context, serviceIntent, action, iconResId, titleResId, colorId, boldStyle);
        }

        /// <summary>
        /// Accept opens whichever activity GetCallActivity picks at this moment. Request code 1
        /// with UpdateCurrent refreshes an existing matching PendingIntent, and Immutable stops
        /// receivers from altering it.
        /// </summary>
        private static NotificationCompat.Action GetActionWithActivity(Context context, string action, int iconResId, int titleResId, int colorId, bool boldStyle = false)
        {
            Intent activityIntent = new Intent(context, CallNotificationBuilder.GetCallActivity());
            activityIntent.SetAction(action);

            PendingIntent pendingIntent =
                PendingIntent.GetActivity(
                    context,
                    1,
                    activityIntent,
                    PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
                );

            return new NotificationCompat.Action.Builder(iconResId, CallNotificationBuilder.GetActionText(context, titleResId, colorId, boldStyle), pendingIntent).Build();
        }

        

        private static NotificationCompat.Action GetAction(Context context, Intent intent, string action, int iconResId, int titleResId, int colorId, bool boldStyle = false)
        {
            intent.SetAction(action);
            // GetForegroundService lets the service start as a foreground service even while the
            // app is in the background. CancelCurrent drops any matching PendingIntent before a
            // new one is created.
            PendingIntent pendingIntent = PendingIntent.GetForegroundService(context, 0, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);

            return new NotificationCompat.Action.Builder(iconResId, CallNotificationBuilder.GetActionText(context, titleResId, colorId, boldStyle), pendingIntent).Build();
        }

        /// <summary>
        /// A colorRes of 0 returns the plain string. Otherwise the whole text gets the color span
        /// and, when boldStyle is set, a bold span, both exclusive at the edges.
        /// </summary>
        private static SpannableString GetActionText(Context context, int stringRes, int colorRes, bool boldStyle)
        {
            if (colorRes != 0)
            {
                Color color = new Color(context.GetColor(colorRes));
                SpannableString spannableString = new SpannableString(context.GetText(stringRes));
                spannableString.SetSpan(new ForegroundColorSpan(color), 0, spannableString.Length(), SpanTypes.ExclusiveExclusive);
                if (boldStyle)
                {
                    spannableString.SetSpan(new StyleSpan(global::Android.Graphics.TypefaceStyle.Bold), 0, spannableString.Length(), SpanTypes.ExclusiveExclusive);
                }
                return spannableString;
            }
            return new SpannableString(context.GetText(stringRes));
        }

        private static string GetHexString(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Produces the receiver emoji, two spaces, then the resource string.
        /// </summary>
        private static SpannableStringBuilder GetRingingContentText(Context context, int stringRes)
        {
            SpannableStringBuilder spannableStringBuilder = new SpannableStringBuilder();
            spannableStringBuilder.Append(CallNotificationBuilder.BuildCallReceiverEmoji());
            spannableStringBuilder.Append("  ");
            spannableStringBuilder.Append(context.GetString(stringRes));
            return spannableStringBuilder;
        }

        private static SpannableStringBuilder GetEstablishedContentText(Context context, int stringRes)
        {
            SpannableStringBuilder spannableStringBuilder = new SpannableStringBuilder();
            spannableStringBuilder.Append(context.GetString(stringRes));
            return spannableStringBuilder;
        }

        private static SpannableString BuildCallReceiverEmoji()
        {
            string value = "📞";
            SpannableString spannableString = new SpannableString(value);
            return spannableString;
        }

        private static SpannableString BuildImageSpan(Context context, int drawableId)
        {
            global::Android.Graphics.Drawables.Drawable drawable = context.GetDrawable(drawableId);
            SpannableString spannableString = new SpannableString(" ");
            SpanAlign alignment = (Build.VERSION.SdkInt >= BuildVersionCodes.Q) ? SpanAlign.Center : SpanAlign.Baseline;
            spannableString.SetSpan(new ImageSpan(drawable, alignment), 0, spannableString.Length(), 0);
            return spannableString;
        }

        private static global::Android.Widget.RemoteViews GetContentView(Context context, string callerName)
        {
            global::Android.Widget.RemoteViews remoteViews = new global::Android.Widget.RemoteViews(context.PackageName, 2131427489);
            remoteViews.SetTextViewText(2131231284, callerName);
            return remoteViews;
        }

        private bool IsNotificationVisible(Context context, Type activityType, int id)
        {
            Intent notificationIntent = new Intent(context, activityType);
            bool result;
            using (PendingIntent pendingIntent = PendingIntent.GetActivity(context, id, notificationIntent, PendingIntentFlags.NoCreate | PendingIntentFlags.Immutable))
            {
                result = (pendingIntent != null);
            }
            return result;
        }

        private static bool IsInNightMode()
        {
            return ((int)global::Android.Content.Res.Resources.System.Configuration.UiMode & 48) == 32;
        }

        /// <summary>
        /// SingleTop reuses the activity when it is already on top instead of stacking a copy. Tap
        /// and full-screen intents share request code 1 and differ only by action, which is enough
        /// for Android to keep them as separate PendingIntents.
        /// </summary>
        private static PendingIntent GetContentIntent(Context context, Type activity, bool isFullScreenNotification)
        {
            Intent contentIntent = new Intent(context, activity);
            contentIntent = contentIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.BroughtToFront);
            contentIntent.SetAction(isFullScreenNotification ? "ACTION_FULL_SCREEN" : "ACTION_SHOW_CALL_VIEW");
            return PendingIntent.GetActivity(context, 1, contentIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        /// <summary>
        /// Delegates channel setup to LocalNotifications, which also supplies the channel builders
        /// used by GetCallNotification.
        /// </summary>
        public override void InitCallNotificationChannels()
        {
            LocalNotifications.LocalNotifications.InitCallNotificationChannels();
        }
    }
}
