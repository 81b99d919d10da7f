// Stand-in for Firebase.Messaging: the phone's push token and the messaging service the "OS" starts when the token changes.
using System;

namespace Firebase.Messaging
{
	public abstract class FirebaseMessagingService : Android.App.Service
	{
		public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;
		public virtual void OnNewToken(string token) { }
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(System.Collections.Generic.IDictionary<string, string> data) { Data = data; }
		public System.Collections.Generic.IDictionary<string, string> Data { get; }
	}

	public class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		/// <summary>The device's push token (the host sets it or lets one be made).</summary>
		public static string Token { get; set; }
		public bool AutoInitEnabled { get; set; } = true;
		public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.FromResult<Java.Lang.Object>(new Java.Lang.String(Token ??= Guid.NewGuid().ToString("N"))));
		public Android.Gms.Tasks.Task DeleteToken() { Token = null; return new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.FromResult<Java.Lang.Object>(null)); }
	}
}
