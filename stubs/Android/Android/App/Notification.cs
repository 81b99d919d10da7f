// Stand-in for Android.App notifications and pending intents: posted notifications are kept by the stand-in "OS" so the screen and tests can show and tap them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
	public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }
	public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }
	[Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }
	[Flags] public enum NotificationFlags { AutoCancel = 16, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, ForegroundService = 64 }

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

	/// <summary>A built notification: what the notification shade shows, and what a tap or an action does.</summary>
	public class Notification : Java.Lang.Object
	{
		public const string CategoryMessage = "msg";
		public const string CategoryCall = "call";
		public const string CategoryService = "service";

		public string ChannelId { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string Category { get; set; }
		public int SmallIcon { get; set; }
		public Android.Graphics.Bitmap LargeIcon { get; set; }
		public int Number { get; set; }
		public int Color { get; set; }
		public NotificationPriority Priority { get; set; }
		public NotificationVisibility Visibility { get; set; }
		public NotificationDefaults Defaults { get; set; }
		public NotificationFlags Flags { get; set; }
		public Android.Net.Uri Sound { get; set; }
		public long[] Vibrate { get; set; }
		public PendingIntent ContentIntent { get; set; }
		public PendingIntent DeleteIntent { get; set; }
		public PendingIntent FullScreenIntent { get; set; }
		public Bundle Extras { get; } = new Bundle();
		public IList<Action> Actions { get; } = new List<Action>();

		public class Action : Java.Lang.Object
		{
			public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
			public int Icon { get; }
			public string Title { get; }
			public PendingIntent ActionIntent { get; }
		}

		public override string ToString() => $"Notification[{ChannelId}] {Title}: {Text}" + (Actions.Count > 0 ? " [" + string.Join("|", Actions.Select(a => a.Title)) + "]" : string.Empty);
	}

	public class NotificationChannel : Java.Lang.Object
	{
		bool vibration, lights, badge = true;
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; set; }
		public string Description { get; set; }
		public NotificationImportance Importance { get; set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
		public Android.Net.Uri Sound { get; private set; } = Android.Net.Uri.Parse("content://settings/system/notification_sound");
		public Android.Media.AudioAttributes AudioAttributes { get; private set; }
		/// <summary>
		/// Always null in this stub, and the pattern given to SetVibrationPattern is not kept.
		/// </summary>
		public long[] GetVibrationPattern() => null;
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { Sound = sound; AudioAttributes = audioAttributes; }
		public void EnableVibration(bool vibration) => this.vibration = vibration;
		public void EnableLights(bool lights) => this.lights = lights;
		public void SetShowBadge(bool showBadge) => badge = showBadge;
		public void SetVibrationPattern(long[] pattern) => vibration = pattern != null;
		public bool ShouldVibrate() => vibration;
		public bool ShouldShowLights() => lights;
		public bool CanShowBadge() => badge;
	}

	/// <summary>The phone's notification shade: channels and the notifications posted under an id (and tag).</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		readonly List<(string tag, int id, Notification notification)> posted = new List<(string, int, Notification)>();

		/// <summary>
		/// Both are fixed values here, not the user's settings as on Android.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
		public NotificationImportance Importance => NotificationImportance.Default;

		/// <summary>
		/// An id that already exists leaves the stored channel untouched, while Android updates its
		/// name and description and can lower its importance.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) if (!channels.ContainsKey(channel.Id)) channels[channel.Id] = channel; }
		public NotificationChannel GetNotificationChannel(string channelId) { lock (channels) return channels.TryGetValue(channelId, out var c) ? c : null; }
		public void DeleteNotificationChannel(string channelId) { lock (channels) channels.Remove(channelId); }
		public IList<NotificationChannel> NotificationChannels { get { lock (channels) return channels.Values.ToList(); } }

		public void Notify(int id, Notification notification) => Notify(null, id, notification);
		public void Notify(string tag, int id, Notification notification)
		{
			lock (posted)
			{
				posted.RemoveAll(p => p.tag == tag && p.id == id);
				posted.Add((tag, id, notification));
			}
			Android.Host.AndroidHost.Record("notification", $"#{id} {notification}");
		}

		public void Cancel(int id) => Cancel(null, id);
		public void Cancel(string tag, int id) { lock (posted) posted.RemoveAll(p => p.tag == tag && p.id == id); }
		public void CancelAll() { lock (posted) posted.Clear(); }

		/// <summary>The notifications now in the shade, oldest first.</summary>
		public IReadOnlyList<(string Tag, int Id, Notification Notification)> Posted { get { lock (posted) return posted.ToList(); } }
		public StatusBarNotification[] GetActiveNotifications() { lock (posted) return posted.Select(p => new StatusBarNotification(p.tag, p.id, p.notification)).ToArray(); }

		/// <summary>The user taps a posted notification: its content intent is sent, and an auto-cancel one leaves the shade.</summary>
		public void Tap(int id, string tag = null, int action = -1)
		{
			Notification n;
			lock (posted) n = posted.FirstOrDefault(p => p.id == id && p.tag == tag).notification;
			if (n == null) throw new InvalidOperationException($"No notification #{id} is posted.");
			var target = action < 0 ? n.ContentIntent : n.Actions[action].ActionIntent;
			if (action < 0 && (n.Flags & NotificationFlags.AutoCancel) != 0) Cancel(tag, id);
			target?.Send();
		}
	}

	public class StatusBarNotification : Java.Lang.Object
	{
		internal StatusBarNotification(string tag, int id, Notification notification) { Tag = tag; Id = id; Notification = notification; }
		public string Tag { get; }
		public int Id { get; }
		public Notification Notification { get; }
	}

	/// <summary>An intent the "OS" sends later on the app's behalf (activity, service or broadcast).</summary>
	public class PendingIntent : Java.Lang.Object
	{
		enum Kind { Activity, Service, ForegroundService, Broadcast }
		readonly Kind kind;
		readonly Context context;
		PendingIntent(Kind kind, Context context, int requestCode, Intent intent) { this.kind = kind; this.context = context; RequestCode = requestCode; Intent = intent; }
		public int RequestCode { get; }
		public Intent Intent { get; }
		public string CreatorPackage => Android.Host.AndroidHost.PackageName;
		/// <summary>
		/// The flags are ignored and a new object is made on every call. So NoCreate never yields
		/// null and UpdateCurrent never changes an existing pending intent, unlike on Android.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, context, requestCode, intent);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Bundle options) => GetActivity(context, requestCode, intent, flags);
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Service, context, requestCode, intent);
		public static PendingIntent GetForegroundService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.ForegroundService, context, requestCode, intent);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, context, requestCode, intent);
		/// <summary>
		/// Does nothing in this stub. On Android, a cancelled pending intent can no longer be sent.
		/// </summary>
		public void Cancel() { }

		public void Send()
		{
			var intent = new Intent(Intent);
			switch (kind)
			{
				case Kind.Activity: intent.AddFlags(ActivityFlags.NewTask); context.StartActivity(intent); break;
				case Kind.Service: context.StartService(intent); break;
				case Kind.ForegroundService: context.StartForegroundService(intent); break;
				case Kind.Broadcast: context.SendBroadcast(intent); break;
			}
		}

		public override string ToString() => $"PendingIntent{{{kind}: {Intent}}}";
	}
}
