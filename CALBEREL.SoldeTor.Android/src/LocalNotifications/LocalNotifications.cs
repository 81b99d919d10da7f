/*
 * Builds and posts the app's Android notifications and manages the channels they use. A channel id
 * is always the package name, a dot and a suffix: either an id the caller passes ("notifications"
 * for general pushes) or one of three per-type names for ringing calls, call control and messages.
 * Android lets the person change most settings of an existing channel, and the app cannot
 * overwrite them. InitCallNotificationChannels therefore compares each call channel with the
 * settings this class creates, and deletes and recreates it when they differ. ShowNotification
 * filters pushes by message type and packs their custom data into intent extras for MainActivity.
 * HandlePushTap reads the same keys back from extras to navigate.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Android.Media;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CALBEREL.SoldeTor.LocalNotifications;
using Android.Graphics;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.Atlas.PushNotifications.Client;
using Vibrator = Android.OS.Vibrator;

namespace CALBEREL.SoldeTor.Android.LocalNotifications
{
	class LocalNotifications : SoldeTor.LocalNotifications.LocalNotifications
	{
		#region Constants

		/// <summary>
		/// Suffixes for the per-type channels; the full id is the package name, a dot and this
		/// value.
		/// </summary>
		private const string CHANNEL_CALL = "Call";
		private const string CHANNEL_CALL_CONTROL = "CallControl";
		private const string CHANNEL_MESSAGES = "Messages";

		#endregion

		#region Methods

		/// <summary>
		/// Channel creation failures are only logged, so a builder is still returned even if its
		/// channel does not exist.
		/// </summary>
		public static NotificationCompat.Builder CreateNotificationBuilder(string id)
		{
			try
			{
				// create the notification channel on API 26+
				CreateNotificationChannel(id, Localization.Texts.NotificationChannel_Name, Localization.Texts.NotificationChannel_Description, NotificationImportance.High);
			}
			catch (Exception ex)
			{
				LogPushNotifications.Instance.Write(() => $"Error in CreateNotificationChannel: {ex}");
			}

			// Built the same way as in CreateNotificationChannel(string, ...), so the builder
			// points at the channel that was just created or found.
			string channelId = global::Android.App.Application.Context.PackageName + "." + id;

			var builder = new NotificationCompat.Builder(global::Android.App.Application.Context, channelId);

			return builder;
		}

		internal static NotificationCompat.Builder CreateCallNotificationBuilder(NotificationType notificationType)
		{
			// The channel is created on first use; if no NotificationManager is available the id
			// is empty.
			string channelId = CreateNotificationChannel(notificationType);
			var builder = new NotificationCompat.Builder(global::Android.App.Application.Context, channelId);

			return builder;
		}

		/// <summary>
		/// Resets the call channels to the app's settings when the user has changed them in system
		/// settings.
		/// </summary>
		internal static void InitCallNotificationChannels()
		{
			try
			{
				if (!(global::Android.App.Application.Context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager))
				{
					return;
				}

				// Only the two call channels are checked here; the messages channel and the
				// general "notifications" channel keep whatever settings they have.
				InitNotificationChannel(notificationManager, NotificationType.RingingCall);
				InitNotificationChannel(notificationManager, NotificationType.ControlCall);
			}
			catch
			{
				// ignore
			}
		}

		private static void InitNotificationChannel(NotificationManager notificationManager, NotificationType notificationType)
		{
			var channelId = global::Android.App.Application.Context.PackageName + "." + GetChannelId(notificationType);
			var notificationChannel = notificationManager.GetNotificationChannel(channelId);
			// A channel that does not exist yet is simply created with the current settings, so
			// there is nothing to compare.
			if (notificationChannel == null)
			{
				CreateNotificationChannel(notificationType);

				return;
			}

			switch (notificationType)
			{
				case NotificationType.RingingCall:
					if (!CheckIsUserRingingCallChannelChanged(notificationChannel))
					{
						return;
					}

					break;
				case NotificationType.ControlCall:
					if (!CheckIsUserControlCallChannelChanged(notificationChannel))
					{
						return;
					}

					break;
				// Any other type goes straight to delete-and-recreate;
				// InitCallNotificationChannels passes only the two call types.
				default:
					break;
			}

			// Channel has changed by user, recreate it
			notificationManager.DeleteNotificationChannel(channelId);
			CreateNotificationChannel(notificationType);
		}

		private static bool CheckIsUserRingingCallChannelChanged(NotificationChannel notificationChannel)
		{
			// Must match the settings CreateNotificationChannel(NotificationType) applies to the
			// ringing channel, or the channel is recreated on every init.
			return notificationChannel.Sound != null
			       || notificationChannel.Importance != NotificationImportance.High
			       || notificationChannel.ShouldVibrate()
			       || notificationChannel.LockscreenVisibility != NotificationVisibility.Public;
		}

		private static bool CheckIsUserControlCallChannelChanged(NotificationChannel notificationChannel)
		{
			// The control channel counts as changed only when it has a sound or an importance
			// other than Low; vibration and lock-screen visibility are not compared.
			return notificationChannel.Sound != null
			       || notificationChannel.Importance != NotificationImportance.Low;
		}

		/// <summary>
		/// Used by CreateNotificationBuilder for the general channel. An existing channel is
		/// returned untouched in effect, and a new one gets vibration enabled, unlike the call
		/// channels.
		/// </summary>
		internal static void CreateNotificationChannel(string id, string name, string description, NotificationImportance importance)
		{
			if (!(global::Android.App.Application.Context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager))
			{
				return;
			}

			var channelId = global::Android.App.Application.Context.PackageName + "." + id;

			var notificationChannel = notificationManager.GetNotificationChannel(channelId);
			if (notificationChannel != null)
			{
				// For existing channels only lockscreen visibility is touched, and this object is
				// never passed back to the manager.
				notificationChannel.LockscreenVisibility = NotificationVisibility.Public;

				return;
			}

			notificationChannel = new NotificationChannel(channelId,
			                                              name,
			                                              importance)
			{
				Description = description
			};
			notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
			notificationChannel.EnableVibration(true);

			notificationManager.CreateNotificationChannel(notificationChannel);
		}

		/// <summary>
		/// Returns the full channel id for the type and creates the channel the first time. An
		/// existing channel is returned as it is, whatever its settings, which is why
		/// InitNotificationChannel checks them first.
		/// </summary>
		private static string CreateNotificationChannel(NotificationType notificationType)
		{
			if (!(global::Android.App.Application.Context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager))
			{
				// An empty channel id here yields a builder whose notifications the platform will
				// not post on API 26 and above.
				return string.Empty;
			}

			var channelId = global::Android.App.Application.Context.PackageName + "." + GetChannelId(notificationType);
			var notificationChannel = notificationManager.GetNotificationChannel(channelId);
			if (notificationChannel != null)
			{
				return channelId;
			}

			notificationChannel = new NotificationChannel(channelId,
			                                              GetChannelName(notificationType),
			                                              GetImportance(notificationType))
			{
				Description = GetChannelDescription(notificationType)
			};
			notificationChannel.EnableVibration(false);
			notificationChannel.SetShowBadge(false);
			// Lights are on for the ringing and messages channels and off for call control.
			notificationChannel.EnableLights(notificationType != NotificationType.ControlCall);
			notificationChannel.LockscreenVisibility = NotificationVisibility.Public;

			// No sound: ringing audio for calls is presumably handled elsewhere, and a channel
			// sound would play on top of it.
			if (notificationType == NotificationType.ControlCall || notificationType == NotificationType.RingingCall)
			{
				// Together with EnableVibration(false) above, the call channels start silent and
				// without vibration, which is exactly what CheckIsUserRingingCallChannelChanged
				// expects. The messages channel keeps the platform's default sound.
				notificationChannel.SetSound(null, null);
			}

			notificationManager.CreateNotificationChannel(notificationChannel);

			return channelId;
		}

		private static string GetChannelId(NotificationType notificationType)
		{
			switch (notificationType)
			{
				case NotificationType.RingingCall:
					return CHANNEL_CALL;
				case NotificationType.ControlCall:
					return CHANNEL_CALL_CONTROL;
				case NotificationType.Messages:
					return CHANNEL_MESSAGES;
				// Only the three known types have channels; any other value throws.
				default:
					throw new ArgumentException();
			}
		}

		private static string GetChannelName(NotificationType notificationType)
		{
			switch (notificationType)
			{
				case NotificationType.RingingCall:
					return Localization.Texts.CallNotificationChannel_Name;
				case NotificationType.ControlCall:
					return Localization.Texts.CallControlNotificationChannel_Name;
				case NotificationType.Messages:
					return Localization.Texts.NotificationChannel_Name;
				default:
					throw new ArgumentException();
			}
		}

		private static string GetChannelDescription(NotificationType notificationType)
		{
			switch (notificationType)
			{
				case NotificationType.RingingCall:
					return Localization.Texts.CallNotificationChannel_Description;
				case NotificationType.ControlCall:
					return Localization.Texts.CallControlNotificationChannel_Description;
				case NotificationType.Messages:
					return Localization.Texts.NotificationChannel_Description;
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// On Android, High importance lets a ringing-call notification show as a heads-up, and Low
		/// shows the control notification without sound or a pop-up.
		/// </summary>
		private static NotificationImportance GetImportance(NotificationType notificationType)
		{
			switch (notificationType)
			{
				case NotificationType.RingingCall:
					return NotificationImportance.High;
				case NotificationType.ControlCall:
					return NotificationImportance.Low;
				case NotificationType.Messages:
					return NotificationImportance.Default;
				default:
					throw new ArgumentException();
			}
		}

		#endregion

		#region LocalNotifications Overrides

		public override void PlayDefaultSound()
		{
			try
			{
				// Playback is best effort: any failure while getting or playing the default
				// notification ringtone is swallowed.
				var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
				var ringtone = RingtoneManager.GetRingtone(global::Android.App.Application.Context, soundUri);
				ringtone.Play();
			}
			catch
			{ }
		}

		public override void ShowNotification(string title, string text)
		{
			ShowNotification(title, text, null);
		}

		public override void ShowNotification(string title, string text, Dictionary<string, string> customData)
		{
			// Pushes whose MessageType is filtered out are dropped before anything is built.
			if (customData?.ContainsKey("MessageType") == true && !ShouldShowPush(customData["MessageType"]))
			{
				return;
			}

			// Logs the current stack trace so that the push log shows which code path raised each
			// notification.
			LogPushNotifications.Instance.Write(() => $"LocalNotification.ShowNotification: {System.Environment.StackTrace}");

			var context = global::Android.App.Application.Context;

			Bundle bundle = ToBundle(customData);

			// The custom data travels as string extras. TargetTab, MessageType and EntityId are
			// the keys HandlePushTap reads back.
			Intent resultIntent = new Intent(context, typeof(MainActivity));
			resultIntent.PutExtras(bundle);

			// ClearTop with a OneShot, CancelCurrent PendingIntent means each new notification
			// replaces the tap target of the previous one.
			resultIntent.AddFlags(ActivityFlags.ClearTop);

			// Build Notification:

			NotificationCompat.Builder builder = LocalNotifications.CreateNotificationBuilder("notifications");
			if (builder == null)
			{
				return;
			}

			using (builder)
			{
				builder
					.SetAutoCancel(true)
					.SetContentIntent(PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable))
					.SetContentText(text)
					.SetContentTitle(title)
					.SetSmallIcon(Resource.Drawable.garvenix_notification) // small icon
					.SetVisibility((int)NotificationVisibility.Public)
					.SetCategory(Notification.CategoryMessage);

				if ((int)global::Android.OS.Build.VERSION.SdkInt < 31)
				{
					// On Android 12+ setting large icon brakes customization of small icon!
					builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Mipmap.icon)); // large icon
				}
				else
				{
					// On Android 12+ setting color can help to customize small icon:
					builder.SetColor(ContextCompat.GetColor(global::Android.App.Application.Context, Resource.Color.white));
				}

				// The notification is built before the NotificationManager is fetched; if no
				// manager is available, nothing is shown and nothing is logged.
				var notification = builder.Build();

				// Show Notification:
				using (var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager)
				{
					if (notificationManager == null)
					{
						return;
					}

					// Fixed id 16: every notification replaces the previous one instead of
					// stacking.
					notificationManager.Notify(16, notification);
				}
			}
		}

		internal static void HandlePushTap(Bundle extras)
		{
			if (extras == null)
			{
				return;
			}

			try
			{
				// A missing or Connector target tab means no navigation. A non-numeric value
				// throws and is ignored.
				var targetTab = extras.ContainsKey("TargetTab") ? (Tabs)int.Parse(extras.GetString("TargetTab")) : Tabs.Connector;
				if (targetTab == Tabs.Connector)
				{
					return;
				}

				// MessageType holds the numeric flag value, so "8" parses to Voicemail. A missing
				// key gives Undefined, which is the same value as Unknown.
				var messageType = extras.ContainsKey("MessageType") ? (PNMessageTypes)int.Parse(extras.GetString("MessageType")) : PNMessageTypes.Undefined;
				// For example, extras with TargetTab "3", MessageType "1" and no EntityId lead to
				// NavigateToView((Tabs)3, Call, null).
				var entityId = extras.ContainsKey("EntityId") ? extras.GetString("EntityId") : null;
				App.NavigateToView(targetTab, messageType, entityId);
			}
			catch
			{ }
		}

		private Bundle ToBundle(Dictionary<string, string> data)
		{
			Bundle bundle = new Bundle();

			if (data == null)
			{
				return bundle;
			}

			// Every pair becomes a string extra under its own key, so the receiving activity sees
			// exactly the push's custom data.
			data.ForEach(kvp => bundle.PutString(kvp.Key, kvp.Value));

			return bundle;
		}

		public override void Vibrate()
		{
			try
			{
				using (var vibrator = Xamarin.Essentials.Platform.AppContext.GetSystemService(Context.VibratorService) as Vibrator)
				{
					if (vibrator == null || vibrator.HasVibrator == false)
					{
						return;
					}

					// A single 500 ms pulse at the default amplitude. A device without a vibrator,
					// or any error, returns silently.
					vibrator.Vibrate(VibrationEffect.CreateOneShot(500, VibrationEffect.DefaultAmplitude));
				}
			}
			catch
			{ }
		}

		#endregion
	}
}
