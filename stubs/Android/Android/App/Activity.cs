// Stand-in for Android.App.Activity: an activity whose lifecycle the stand-in "OS" (Android.Host.AndroidHost) drives on the main looper.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Activity : ContextThemeWrapper
	{
		Intent intent;
		View contentView;
		internal Window window;

		public Activity() { }

		public virtual Intent Intent { get => intent; set => intent = value; }
		public Window Window => window ??= new Window(this);
		public IWindowManager WindowManager => Window.WindowManager;
		public virtual View CurrentFocus => Window.CurrentFocus;
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get; internal set; }
		public bool IsResumed { get; internal set; }
		public string LocalClassName => GetType().FullName?.StartsWith(PackageName + ".") == true ? GetType().FullName.Substring(PackageName.Length + 1) : GetType().FullName;
		public ComponentName ComponentName => new ComponentName(PackageName, GetType());
		public string Title { get; set; }
		public Activity Parent => null;
		public Application Application => Android.Host.AndroidHost.Application;
		public int TaskId => 1;
		internal Result ResultCode { get; private set; } = Result.Canceled;
		internal Intent ResultData { get; private set; }
		internal (Activity caller, int requestCode)? ResultTarget { get; set; }
		internal View ContentView => contentView;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnUserLeaveHint() { }
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

		// The host calls the lifecycle through these.
		internal void PerformCreate(Bundle state) => OnCreate(state);
		internal void PerformStart() => OnStart();
		internal void PerformRestart() => OnRestart();
		internal void PerformResume() { OnResume(); OnPostResume(); }
		internal void PerformPause() => OnPause();
		internal void PerformStop() => OnStop();
		internal void PerformDestroy() => OnDestroy();
		internal void PerformNewIntent(Intent i) => OnNewIntent(i);
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
		public virtual void SetContentView(View view) { contentView = view; var decor = (ViewGroup)Window.DecorView; decor.RemoveAllViews(); if (view != null) decor.AddView(view); }
		/// <summary>
		/// The layout parameters are ignored in this stub.
		/// </summary>
		public virtual void SetContentView(View view, ViewGroup.LayoutParams layoutParams) => SetContentView(view);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		public View FindViewById(int id) => Window.DecorView.FindViewById(id);

		public virtual void Finish() => Android.Host.AndroidHost.FinishActivity(this);
		/// <summary>
		/// In this stub both only finish this activity, whereas Android also finishes the other
		/// activities of the task or of the same affinity.
		/// </summary>
		public void FinishAndRemoveTask() => Finish();
		public void FinishAffinity() => Finish();
		public void SetResult(Result resultCode) { ResultCode = resultCode; }
		public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
		public virtual void StartActivityForResult(Intent intent, int requestCode) => Android.Host.AndroidHost.StartActivity(this, intent, requestCode, null);
		public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Android.Host.AndroidHost.StartActivity(this, intent, requestCode, options);
		/// <summary>
		/// nonRoot is ignored and true is always returned. Android returns false when nonRoot is
		/// false and this is not the task's root activity.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot) { Android.Host.AndroidHost.Home(); return true; }
		public void RunOnUiThread(Action action) { if (Looper.MainLooper.IsCurrentThread) action(); else new Handler(Looper.MainLooper).Post(action); }
		public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);
		public void RequestPermissions(string[] permissions, int requestCode) => Android.Host.AndroidHost.RequestPermissions(this, permissions, requestCode);
		/// <summary>
		/// Always false in this stub, whereas Android returns true after the user has denied the
		/// permission without choosing not to be asked again.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => false;
		/// <summary>
		/// In both methods the argument is ignored and the flag is always added, while Android
		/// turns the behaviour off when it is passed false.
		/// </summary>
		public void SetShowWhenLocked(bool showWhenLocked) => Window.AddFlags(WindowManagerFlags.ShowWhenLocked);
		public void SetTurnScreenOn(bool turnScreenOn) => Window.AddFlags(WindowManagerFlags.TurnScreenOn);
		/// <summary>
		/// Always true here, and the feature is ignored. Android reports whether the feature could
		/// be turned on.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }
		public ScreenOrientation RequestedOrientation { get; set; }
		public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
		FragmentManager fragmentManager;
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal FragmentManager(Activity activity) { Activity = activity; }
		internal Activity Activity { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public bool Exported { get; set; }
		public bool NoHistory { get; set; }
		public bool ResizeableActivity { get; set; }
		public bool ExcludeFromRecents { get; set; }
		public bool ShowWhenLocked { get; set; }
		public bool TurnScreenOn { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public string Name { get; set; }
		public string TaskAffinity { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string DataMimeType { get; set; }
		public string[] DataMimeTypes { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public int Priority { get; set; }
		public bool AutoVerify { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; } = true;
		public string Permission { get; set; }
		public ForegroundService ForegroundServiceType { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }
		public string Name { get; }
		public string Value { get; set; }
		public string Resource { get; set; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class UsesPermissionAttribute : Attribute
	{
		public UsesPermissionAttribute() { }
		public UsesPermissionAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	public class Application : ContextWrapper
	{
		/// <summary>The application context of the running app (set when the host boots).</summary>
		public static Context Context => Android.Host.AndroidHost.Application;
		public virtual void OnCreate() { }
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		public ContextThemeWrapper() { }
		public ContextThemeWrapper(Android.Content.Context context, int themeResId) : base(context) { SetTheme(themeResId); }
	}
}
