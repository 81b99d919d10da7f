// Stand-in for Android.Content.Context and ContextWrapper: every call is served by the stand-in "OS" (Android.Host.AndroidHost).
using System;
using System.IO;
using Android.Host;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, Append = 32768, MultiProcess = 4 }

	[Flags]
	public enum ReceiverFlags { None = 0, Exported = 2, NotExported = 4 }

	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string AlarmService = "alarm";
		public const string AudioService = "audio";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string KeyguardService = "keyguard";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string ShortcutService = "shortcut";
		public const string TelecomService = "telecom";
		public const string TelephonyService = "phone";
		public const string VibratorService = "vibrator";
		public const string VibratorManagerService = "vibrator_manager";
		public const string WindowService = "window";
		public const string BluetoothService = "bluetooth";
		public const string JobSchedulerService = "jobscheduler";

		public virtual string PackageName => AndroidHost.PackageName;
		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual Android.Content.PM.PackageManager PackageManager => AndroidHost.PackageManager;
		public virtual ContentResolver ContentResolver => AndroidHost.ContentResolver;
		public virtual Android.Content.Res.Resources Resources => AndroidHost.Resources;
		public virtual Android.OS.Looper MainLooper => Android.OS.Looper.MainLooper;
		public virtual Java.Util.Concurrent.IExecutor MainExecutor => AndroidHost.MainExecutor;
		public virtual Java.IO.File FilesDir => Dir(AndroidHost.DataDirectory, "files");
		public virtual Java.IO.File CacheDir => Dir(AndroidHost.DataDirectory, "cache");
		public virtual Java.IO.File ExternalCacheDir => Dir(AndroidHost.DataDirectory, "external", "cache");
		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo => AndroidHost.ApplicationInfo;
		/// <summary>
		/// Always null here, even after SetTheme, while Android returns the context's theme object.
		/// </summary>
		public virtual Android.Content.Res.Resources.Theme Theme => null;

		static Java.IO.File Dir(params string[] parts)
		{
			var path = Path.Combine(parts);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public virtual Java.IO.File GetExternalFilesDir(string type) => type == null ? Dir(AndroidHost.DataDirectory, "external", "files") : Dir(AndroidHost.DataDirectory, "external", "files", type);
		public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Dir(AndroidHost.DataDirectory, "app_" + name);

		public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);
		public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass) => AndroidHost.GetSystemService(serviceClass.Type);

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

		public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => AndroidHost.CheckPermission(permission);
		public virtual Android.Content.PM.Permission CheckCallingOrSelfPermission(string permission) => AndroidHost.CheckPermission(permission);

		public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent, null, null);
		public virtual void StartActivity(Intent intent, Android.OS.Bundle options) => AndroidHost.StartActivity(this, intent, null, options);
		public virtual ComponentName StartService(Intent service) => AndroidHost.StartService(this, service, false);
		public virtual ComponentName StartForegroundService(Intent service) => AndroidHost.StartService(this, service, true);
		public virtual bool StopService(Intent service) => AndroidHost.StopService(service);
		public virtual void SendBroadcast(Intent intent) => AndroidHost.SendBroadcast(this, intent, false);
		/// <summary>
		/// The receiver permission is ignored here, while Android delivers only to receivers whose
		/// app holds that permission.
		/// </summary>
		public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission) => AndroidHost.SendBroadcast(this, intent, true);
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidHost.RegisterReceiver(receiver, filter);
		/// <summary>
		/// The flags are ignored here, while Android uses Exported or NotExported to decide whether
		/// other apps may send to the receiver.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags) => AndroidHost.RegisterReceiver(receiver, filter);
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.UnregisterReceiver(receiver);
		/// <summary>
		/// Does nothing here, while Android grants the package access to the URI.
		/// </summary>
		public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }

		public virtual string GetString(int resId) => AndroidHost.Resources.GetString(resId);
		/// <summary>
		/// Uses .NET composite formatting ({0}) here, while Android formats with Java specifiers
		/// such as %s or %1$d, so a resource written for Android does not fill in its arguments.
		/// </summary>
		public virtual string GetString(int resId, params Java.Lang.Object[] formatArgs) => string.Format(AndroidHost.Resources.GetString(resId), formatArgs);
		public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(AndroidHost.Resources.GetString(resId));
		public string GetTextFormatted(int resId) => AndroidHost.Resources.GetString(resId);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => AndroidHost.Resources.GetDrawable(id);
		public Android.Graphics.Color GetColor(int id) => AndroidHost.Resources.GetColor(id);
		public void SetTheme(int resId) { ThemeId = resId; }
		public int ThemeId { get; private set; }
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		/// <summary>
		/// The base context is only stored; calls still go to the host, while Android's
		/// ContextWrapper forwards them to the base context.
		/// </summary>
		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
		public Context BaseContext { get; }
	}
}

namespace Java.Lang
{
	public interface ICharSequence { }
}
