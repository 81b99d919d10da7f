// Stand-in for AndroidX.Core.App.NotificationCompat: builds the platform notification from the builder's settings.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public const string CategoryCall = "call";
		public const string CategoryMessage = "msg";
		public const string CategoryService = "service";
		public const int PriorityMax = 2;
		public const int PriorityHigh = 1;
		public const int PriorityDefault = 0;
		public const int PriorityLow = -1;
		public const int VisibilityPublic = 1;
		public const int VisibilityPrivate = 0;
		public const int DefaultAll = -1;

		public class Action : Java.Lang.Object
		{
			Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
			public int Icon { get; }
			public string Title { get; }
			public PendingIntent ActionIntent { get; }

			public class Builder : Java.Lang.Object
			{
				readonly int icon; readonly string title; readonly PendingIntent intent;
				public Builder(int icon, string title, PendingIntent intent) { this.icon = icon; this.title = title; this.intent = intent; }
				public Builder(int icon, Java.Lang.ICharSequence title, PendingIntent intent) : this(icon, title?.ToString(), intent) { }
				public Action Build() => new Action(icon, title, intent);
			}
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }
			public Builder(Context context) { }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentTitle(Java.Lang.ICharSequence title) { n.Title = title?.ToString(); return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetContentText(Java.Lang.ICharSequence text) { n.Text = text?.ToString(); return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { n.LargeIcon = icon; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetDeleteIntent(PendingIntent intent) { n.DeleteIntent = intent; return this; }
			/// <summary>
			/// highPriority is ignored here, while AndroidX sets the high-priority flag from it.
			/// </summary>
			public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { n.FullScreenIntent = intent; return this; }
			public Builder SetAutoCancel(bool autoCancel) { if (autoCancel) n.Flags |= NotificationFlags.AutoCancel; else n.Flags &= ~NotificationFlags.AutoCancel; return this; }
			public Builder SetOngoing(bool ongoing) { if (ongoing) n.Flags |= NotificationFlags.OngoingEvent; else n.Flags &= ~NotificationFlags.OngoingEvent; return this; }
			/// <summary>
			/// False leaves the flag as it was here, while AndroidX clears it.
			/// </summary>
			public Builder SetOnlyAlertOnce(bool onlyAlertOnce) { if (onlyAlertOnce) n.Flags |= NotificationFlags.OnlyAlertOnce; return this; }
			public Builder SetCategory(string category) { n.Category = category; return this; }
			public Builder SetPriority(int priority) { n.Priority = (NotificationPriority)priority; return this; }
			public Builder SetVisibility(int visibility) { n.Visibility = (NotificationVisibility)visibility; return this; }
			public Builder SetDefaults(int defaults) { n.Defaults = (NotificationDefaults)defaults; return this; }
			public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
			public Builder SetVibrate(long[] pattern) { n.Vibrate = pattern; return this; }
			public Builder SetNumber(int number) { n.Number = number; return this; }
			public Builder SetColor(int argb) { n.Color = argb; return this; }
			/// <summary>
			/// This setter and the style, when, show-when and chronometer setters below return the
			/// builder and keep nothing, whereas AndroidX stores each value on the notification.
			/// </summary>
			public Builder SetBadgeIconType(int icon) => this;
			public Builder SetStyle(Java.Lang.Object style) => this;
			public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
			public Builder SetWhen(long when) => this;
			public Builder SetShowWhen(bool show) => this;
			public Builder SetUsesChronometer(bool b) => this;
			public Builder SetExtras(Android.OS.Bundle extras) { n.Extras.PutAll(extras); return this; }
			public Builder AddAction(Action action) { n.Actions.Add(new Notification.Action(action.Icon, action.Title, action.ActionIntent)); return this; }
			public Builder AddAction(int icon, string title, PendingIntent intent) { n.Actions.Add(new Notification.Action(icon, title, intent)); return this; }
			/// <summary>
			/// Each call returns the same Notification, so later setter calls change notifications
			/// already built, while AndroidX builds a new one each time.
			/// </summary>
			public Notification Build() => n;
		}
	}
}
