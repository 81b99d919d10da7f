// Stand-in "OS" of the phone: boots the app's process (main looper, manifest, resources), starts activities, services and receivers by intent, and keeps what the screen shows (dialogs, toasts, notifications, intents that leave the app, the phone's own settings, camera and gallery screens in front of the app).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Host
{
	public static class AndroidHost
	{
		static readonly object gate = new object();
		static readonly List<Activity> stack = new List<Activity>();
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		static readonly List<Dialog> dialogs = new List<Dialog>();
		static readonly List<Android.Views.View> overlays = new List<Android.Views.View>();
		static readonly List<string> toasts = new List<string>();
		static readonly List<Intent> externalIntents = new List<Intent>();
		static readonly List<(string kind, string text)> events = new List<(string, string)>();
		static readonly List<Exception> crashes = new List<Exception>();
		static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>();
		static readonly HashSet<string> granted = new HashSet<string>();
		static int serviceStartId;

		public static Assembly AppAssembly { get; private set; }
		public static string PackageName { get; private set; } = "com.soldetor.app";
		public static string VersionName { get; private set; } = "1.0";
		public static int VersionCode { get; private set; } = 1;
		public static string DataDirectory { get; private set; } = Path.Combine(Path.GetTempPath(), "soldetor-phone");
		public static string ResourcesDirectory { get; private set; }
		public static Manifest Manifest { get; private set; }
		public static Application Application { get; private set; }
		public static ApplicationInfo ApplicationInfo { get; private set; }
		public static PackageManager PackageManager { get; } = new PackageManager();
		public static ContentResolver ContentResolver { get; } = new ContentResolver();
		public static Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
		public static Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManagerImpl();
		public static NotificationManager NotificationManager => (NotificationManager)GetSystemService(Context.NotificationService);
		public static Java.Util.Concurrent.IExecutor MainExecutor { get; } = new LooperExecutor();
		public static bool IsBooted => Application != null;

		/// <summary>The answer a person gives to runtime permission prompts (default: allow).</summary>
		public static Func<string, bool> PermissionAnswer { get; set; } = _ => true;
		static bool canDrawOverlays;
		/// <summary>Whether the person allowed the app to display over other apps (kept with the granted permissions).</summary>
		public static bool CanDrawOverlays { get => canDrawOverlays; set { canDrawOverlays = value; KeepPermissions(); } }
		public static bool IgnoresBatteryOptimizations { get; set; }
		public static bool IsLocked { get; set; }
		/// <summary>Whether a person unlocks when the app asks to dismiss the lock screen (default: yes).</summary>
		public static bool UnlockAnswer { get; set; } = true;

		/// <summary>Raised (on the main thread) whenever the screen may have changed: an activity, dialog, toast or notification.</summary>
		public static event Action ScreenChanged;

		/// <summary>Boots the phone with the app: the main looper, the app's manifest (from appDirectory/AndroidManifest.xml or Properties/), its resources, the data folder.</summary>
		public static void Boot(Assembly app, string dataDirectory = null, string appDirectory = null)
		{
			lock (gate)
			{
				if (Application != null) return;
				AppAssembly = app;
				appDirectory ??= Path.GetDirectoryName(app.Location);
				if (dataDirectory != null) DataDirectory = dataDirectory;
				Directory.CreateDirectory(DataDirectory);
				ResourcesDirectory = Path.Combine(appDirectory, "Resources");
				var manifestPath = new[] { Path.Combine(appDirectory, "AndroidManifest.xml"), Path.Combine(appDirectory, "Properties", "AndroidManifest.xml") }.FirstOrDefault(File.Exists);
				Manifest = new Manifest(manifestPath, app);
				PackageName = Manifest.Package ?? PackageName;
				VersionName = Manifest.VersionName ?? VersionName;
				VersionCode = Manifest.VersionCode ?? VersionCode;
				foreach (var p in Manifest.Permissions.Where(p => !IsRuntimePermission(p))) granted.Add(p);
				if (File.Exists(PermissionsFile))
					foreach (var p in File.ReadAllLines(PermissionsFile)) if (p == Android.Provider.Settings.ActionManageOverlayPermission) canDrawOverlays = true; else granted.Add(p);
				ApplicationInfo = new ApplicationInfo { PackageName = PackageName, DataDir = DataDirectory };
				Xamarin.Essentials.FileSystem.AppDataDirectory = DataDirectory;
				// The app's LocalApplicationData (its SQLite files) is its private data folder, as on Android (.NET reads XDG_DATA_HOME on each call).
				System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDirectory);
				Xamarin.Essentials.AppInfo.PackageName = PackageName;
				AppResources.Load(app, ResourcesDirectory);
				Looper.StartMainLooper();
				Application = new Application();
				Run(() => Application.OnCreate());
			}
		}

		static readonly HashSet<string> runtimePermissions = new HashSet<string>
		{
			Android.Manifest.Permission.Camera, Android.Manifest.Permission.RecordAudio, Android.Manifest.Permission.ReadContacts, Android.Manifest.Permission.WriteContacts,
			Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.ReadCallLog, Android.Manifest.Permission.BluetoothConnect, Android.Manifest.Permission.PostNotifications,
			Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage, "android.permission.ACCESS_FINE_LOCATION",
		};

		public static bool IsRuntimePermission(string permission) => runtimePermissions.Contains(permission);

		#region Main thread

		public static void Post(Action action) => (Looper.MainLooper ?? throw new InvalidOperationException("The phone is not booted.")).Enqueue(action);

		/// <summary>Runs an action on the main thread and waits for it.</summary>
		public static void Run(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread) { action(); return; }
			new LooperSynchronizationContext(Looper.MainLooper).Send(_ => action(), null);
		}

		public static T Run<T>(Func<T> func)
		{
			var result = default(T);
			Run(() => { result = func(); });
			return result;
		}

		/// <summary>Starts an async action on the main thread and returns its task (awaits inside come back to the main thread).</summary>
		public static Task RunAsync(Func<Task> func)
		{
			var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(async () => { try { await func(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
			return tcs.Task;
		}

		/// <summary>Waits until the main thread has nothing due (then, what the screen shows is settled).</summary>
		public static bool WaitIdle(int timeoutMillis = 5000) => Looper.MainLooper.WaitIdle(timeoutMillis);

		sealed class LooperExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
		{
			public void Execute(Java.Lang.IRunnable command) => Post(command.Run);
		}

		#endregion

		#region Recording

		public static void Record(string kind, string text)
		{
			lock (events) events.Add((kind, text));
			RaiseScreenChanged();
		}

		static void RaiseScreenChanged()
		{
			var handler = ScreenChanged;
			if (handler != null && Looper.MainLooper != null) Post(() => handler());
		}

		/// <summary>Everything the phone recorded, in order: ("activity", …), ("intent", …), ("toast", …), ("dialog", …), ("notification", …), ("javascript", …), ("crash", …).</summary>
		public static IReadOnlyList<(string Kind, string Text)> Events { get { lock (events) return events.ToList(); } }
		public static IReadOnlyList<string> Toasts { get { lock (toasts) return toasts.ToList(); } }
		public static IReadOnlyList<Intent> ExternalIntents { get { lock (externalIntents) return externalIntents.ToList(); } }
		public static IReadOnlyList<Exception> Crashes { get { lock (crashes) return crashes.ToList(); } }
		public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }
		public static IReadOnlyList<Android.Views.View> Overlays { get { lock (overlays) return overlays.ToList(); } }

		internal static void ShowToast(string text) { lock (toasts) toasts.Add(text); Record("toast", text); }
		internal static void ShowDialog(Dialog dialog) { lock (dialogs) dialogs.Add(dialog); Record("dialog", dialog.Describe()); }
		internal static void HideDialog(Dialog dialog) { lock (dialogs) dialogs.Remove(dialog); RaiseScreenChanged(); }
		internal static void AddOverlay(Android.Views.View view) { lock (overlays) overlays.Add(view); Record("overlay", view.GetType().Name); }
		internal static void RemoveOverlay(Android.Views.View view) { lock (overlays) overlays.Remove(view); RaiseScreenChanged(); }
		internal static void Crashed(Exception e) { lock (crashes) crashes.Add(e); Record("crash", e.ToString()); }

		#endregion

		#region System services and permissions

		public static Java.Lang.Object GetSystemService(string name)
		{
			lock (systemServices)
			{
				if (systemServices.TryGetValue(name, out var s)) return s as Java.Lang.Object;
				object created = name switch
				{
					Context.NotificationService => new NotificationManager(),
					Context.ClipboardService => new ClipboardManager(),
					Context.ConnectivityService => new Android.Net.ConnectivityManager(),
					Context.ActivityService => new ActivityManager(),
					Context.KeyguardService => new KeyguardManager(),
					Context.PowerService => new PowerManager(),
					Context.VibratorService => new Vibrator(),
					Context.ShortcutService => new ShortcutManager(),
					Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
					Context.WindowService => WindowManager,
					Context.LayoutInflaterService => new Android.Views.LayoutInflater(Application),
					Context.TelephonyService => new Android.Telephony.TelephonyManager(),
					Context.AudioService => new Android.Media.AudioManager(),
					Context.TelecomService => new Android.Telecom.TelecomManager(),
					_ => null
				};
				if (created != null && name != Context.LayoutInflaterService) systemServices[name] = created;
				return created as Java.Lang.Object;
			}
		}

		public static Java.Lang.Object GetSystemService(Type type)
		{
			foreach (var name in new[] { Context.NotificationService, Context.ClipboardService, Context.ConnectivityService, Context.ActivityService, Context.KeyguardService, Context.PowerService, Context.VibratorService, Context.ShortcutService, Context.InputMethodService, Context.TelephonyService, Context.AudioService, Context.TelecomService })
				if (GetSystemService(name) is Java.Lang.Object o && type.IsInstanceOfType(o)) return o;
			return null;
		}

		public static Permission CheckPermission(string permission) { lock (granted) return granted.Contains(permission) || !IsRuntimePermission(permission) && Manifest?.Permissions.Contains(permission) != false ? Permission.Granted : Permission.Denied; }
		public static void Grant(string permission) { lock (granted) granted.Add(permission); KeepPermissions(); }
		public static void Revoke(string permission) { lock (granted) granted.Remove(permission); KeepPermissions(); }

		/// <summary>What the person granted the app stays until revoked, also across starts: a file in the phone's data folder (the overlay setting under its settings action).</summary>
		static string PermissionsFile => Path.Combine(DataDirectory, "granted-permissions");

		static void KeepPermissions()
		{
			if (!IsBooted) return;
			lock (granted) File.WriteAllLines(PermissionsFile, granted.Where(IsRuntimePermission).Concat(canDrawOverlays ? new[] { Android.Provider.Settings.ActionManageOverlayPermission } : new string[0]));
		}

		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			Record("permission-request", string.Join(",", permissions));
			// No prompt screen comes in front, so the requesting activity is not paused, while on
			// Android the permission dialog pauses and then resumes it.
			Post(() =>
			{
				var results = permissions.Select(p =>
				{
					if (CheckPermission(p) == Permission.Granted) return Permission.Granted;
					// A permission the manifest does not declare can still be granted here,
					// whereas Android denies runtime permissions that the manifest leaves out.
					if (PermissionAnswer(p)) { Grant(p); return Permission.Granted; }
					return Permission.Denied;
				}).ToArray();
				activity.OnRequestPermissionsResult(requestCode, permissions, results);
			});
		}

		internal static void RequestUnlock(KeyguardManager.KeyguardDismissCallback callback)
		{
			Post(() =>
			{
				if (!IsLocked) { callback?.OnDismissSucceeded(); return; }
				if (UnlockAnswer) { IsLocked = false; callback?.OnDismissSucceeded(); }
				else callback?.OnDismissCancelled();
			});
		}

		#endregion

		#region Activities

		public static Activity CurrentActivity { get { lock (stack) return stack.LastOrDefault(a => !a.IsFinishing); } }
		public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
		public static bool HasActivities { get { lock (stack) return stack.Count > 0; } }
		public static bool IsInForeground { get; private set; }

		public static Intent LauncherIntent()
		{
			var launcher = Manifest.Activities.FirstOrDefault(a => a.Attribute?.MainLauncher == true)?.Type ?? throw new InvalidOperationException("The app has no MainLauncher activity.");
			var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(new ComponentName(PackageName, launcher));
			intent.AddFlags(ActivityFlags.NewTask);
			return intent;
		}

		/// <summary>A person taps the app's icon on the home screen.</summary>
		public static void StartLauncher()
		{
			if (HasActivities && !IsInForeground) { Resume(); return; }
			StartActivity(Application, LauncherIntent(), null, null);
		}

		/// <summary>An intent from outside the app (share, shortcut, widget, notification): it starts the app's activity that takes it.</summary>
		public static void Deliver(Intent intent) => StartActivity(Application, intent.AddFlags(ActivityFlags.NewTask), null, null);

		/// <summary>The app's activity class that takes an intent (explicit component, else manifest filters), null when the intent leaves the app.</summary>
		public static ComponentName ResolveActivityComponent(Intent intent)
		{
			var type = ResolveActivity(intent);
			return type == null ? (IsAnsweredByPhone(intent) ? new ComponentName("android", intent.Action) : null) : new ComponentName(PackageName, type);
		}

		static Type ResolveActivity(Intent intent)
		{
			if (intent.Component != null)
				return Manifest.Activities.FirstOrDefault(a => a.Type.FullName == intent.Component.ClassName || a.Name == intent.Component.ClassName)?.Type;
			if (intent.Package != null && intent.Package != PackageName) return null;
			return Manifest.Activities.FirstOrDefault(a => a.Filters.Any(f => f.Matches(intent, true)))?.Type;
		}

		internal static void StartActivity(Context from, Intent intent, int? requestCode, Bundle options)
		{
			if (intent == null) throw new ArgumentNullException(nameof(intent));
			var target = ResolveActivity(intent);
			var caller = from as Activity;
			if (target == null)
			{
				if (intent.Component != null) throw new ActivityNotFoundException($"Unable to find explicit activity class {intent.Component.FlattenToShortString()}; have you declared this activity in your AndroidManifest.xml?");
				lock (externalIntents) externalIntents.Add(intent);
				Record("intent", intent.Action == Intent.ActionChooser ? $"chooser '{intent.GetStringExtra(Intent.ExtraTitle)}': {intent.GetParcelableExtra(Intent.ExtraIntent)}" : intent.ToString());
				// An intent that no activity of the app takes is recorded instead of opened,
				// whereas Android starts another app's activity or throws
				// ActivityNotFoundException when none matches.
				if (IsAnsweredByPhone(intent)) OpenPhoneScreen(intent, requestCode.HasValue && caller != null ? (result, data) => caller.PerformActivityResult(requestCode.Value, result, data) : null);
				return;
			}
			Post(() => Launch(target, new Intent(intent), caller, requestCode));
		}

		static void Launch(Type type, Intent intent, Activity caller, int? requestCode)
		{
			var info = Manifest.Activities.First(a => a.Type == type);
			var mode = info.Attribute?.LaunchMode ?? LaunchMode.Multiple;
			Activity existing;
			lock (stack) existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
			var top = CurrentActivity;
			// ClearTop reuses the existing instance through a new intent in every launch mode,
			// whereas Android finishes and recreates a standard-mode activity under
			// FLAG_ACTIVITY_CLEAR_TOP unless SingleTop is also set.
			var reuse = existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (existing == top && (mode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0)) || (intent.Flags & ActivityFlags.ClearTop) != 0);
			if (reuse)
			{
				List<Activity> above;
				lock (stack) above = stack.Skip(stack.IndexOf(existing) + 1).ToList();
				if (existing == top && IsInForeground) existing.IsResumed = false;
				if (existing == top && IsInForeground) existing.PerformPause();
				foreach (var a in above.AsEnumerable().Reverse()) Destroy(a);
				existing.PerformNewIntent(intent);
				ShowOnTop(existing, wasStopped: existing != top || !IsInForeground);
				Record("activity", $"{type.Name} (new intent {intent})");
				return;
			}

			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			if (requestCode.HasValue && caller != null) activity.ResultTarget = (caller, requestCode.Value);
			if (top != null && IsInForeground) { top.IsResumed = false; top.PerformPause(); }
			lock (stack) stack.Add(activity);
			Record("activity", $"{type.Name} ({intent})");
			activity.PerformCreate(null);
			if (activity.IsFinishing) { Destroy(activity); if (top != null && !top.IsFinishing && top == CurrentActivity) ShowOnTop(top, wasStopped: !IsInForeground); return; }
			activity.PerformStart();
			activity.PerformResume();
			activity.IsResumed = true;
			IsInForeground = true;
			if (top != null && !top.IsFinishing)
			{
				top.PerformStop();
				if (Manifest.Activities.FirstOrDefault(a => a.Type == top.GetType())?.Attribute?.NoHistory == true) { top.IsFinishing = true; Destroy(top); }
			}
			RaiseScreenChanged();
		}

		static void ShowOnTop(Activity activity, bool wasStopped)
		{
			if (wasStopped) { activity.PerformRestart(); activity.PerformStart(); }
			activity.PerformResume();
			activity.IsResumed = true;
			IsInForeground = true;
			RaiseScreenChanged();
		}

		static void Destroy(Activity activity)
		{
			if (activity.IsDestroyed) return;
			activity.IsFinishing = true;
			if (activity.IsResumed) { activity.IsResumed = false; activity.PerformPause(); activity.PerformStop(); }
			activity.PerformDestroy();
			activity.IsDestroyed = true;
			lock (stack) stack.Remove(activity);
			Record("activity-destroyed", activity.GetType().Name);
			if (activity.ResultTarget is (Activity caller, int code) && !caller.IsDestroyed)
				caller.PerformActivityResult(code, activity.ResultCode, activity.ResultData);
		}

		internal static void FinishActivity(Activity activity)
		{
			if (activity.IsFinishing) return;
			activity.IsFinishing = true;
			Post(() =>
			{
				var wasTop = activity.IsResumed;
				Destroy(activity);
				var next = CurrentActivity;
				if (next == null) { IsInForeground = false; RaiseScreenChanged(); return; }
				if (wasTop && IsInForeground && !next.IsResumed) ShowOnTop(next, wasStopped: true);
			});
		}

		/// <summary>A person presses Back.</summary>
		public static void Back()
		{
			Post(() =>
			{
				if (PhoneScreen != null) { LeavePhoneScreen(Result.Canceled, null); return; }
				Dialog dialog;
				lock (dialogs) dialog = dialogs.LastOrDefault();
				if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
				CurrentActivity?.OnBackPressed();
			});
		}

		/// <summary>A person presses Home: the app goes to the background.</summary>
		public static void Home()
		{
			Post(() =>
			{
				var top = CurrentActivity;
				if (top == null || !IsInForeground) return;
				IsInForeground = false;
				top.IsResumed = false;
				top.PerformPause();
				top.PerformStop();
				Record("home", top.GetType().Name);
			});
		}

		/// <summary>A person brings the app back (recent apps or its icon).</summary>
		public static void Resume()
		{
			Post(() =>
			{
				var top = CurrentActivity;
				if (top == null || IsInForeground) return;
				ShowOnTop(top, wasStopped: true);
				Record("resume", top.GetType().Name);
			});
		}

		/// <summary>The phone's own screen in front of the app (app-details or draw-over-apps settings, camera, gallery), as the intent that opened it; null when none.</summary>
		public static Intent PhoneScreen { get; private set; }
		static Action<Result, Intent> phoneScreenAnswer;

		public static bool IsAnsweredByPhone(Intent intent) => intent.Action == Android.Provider.Settings.ActionApplicationDetailsSettings || intent.Action == Android.Provider.Settings.ActionManageOverlayPermission || intent.Action == Android.Provider.MediaStore.ActionImageCapture
			|| intent.Action == Intent.ActionGetContent && intent.Type?.StartsWith("image/") == true;

		/// <summary>The phone's screen for the intent comes in front (the app's activity stops); the answer goes to the one who asked when the person leaves it.</summary>
		public static void OpenPhoneScreen(Intent intent, Action<Result, Intent> answer)
		{
			Post(() =>
			{
				if (PhoneScreen != null) LeavePhoneScreen(Result.Canceled, null);
				var top = CurrentActivity;
				if (top != null && IsInForeground) { IsInForeground = false; top.IsResumed = false; top.PerformPause(); top.PerformStop(); }
				PhoneScreen = intent;
				phoneScreenAnswer = answer;
				RaiseScreenChanged();
			});
		}

		/// <summary>The person leaves the phone's screen (Back cancels; a picked or taken picture is Ok): the answer is given and the app comes back in front.</summary>
		public static void ClosePhoneScreen(Result result, Intent data) => Post(() => LeavePhoneScreen(result, data));

		static void LeavePhoneScreen(Result result, Intent data)
		{
			if (PhoneScreen == null) return;
			var answer = phoneScreenAnswer;
			PhoneScreen = null;
			phoneScreenAnswer = null;
			answer?.Invoke(result, data);
			var top = CurrentActivity;
			if (top != null && !IsInForeground) ShowOnTop(top, wasStopped: true);
			RaiseScreenChanged();
		}

		/// <summary>Asks the phone's screen for the intent from outside an activity (the media pickers); the answer's data, null when cancelled.</summary>
		public static Task<Intent> AskPhone(Intent intent)
		{
			var answer = new TaskCompletionSource<Intent>(TaskCreationOptions.RunContinuationsAsynchronously);
			Record("intent", intent.ToString());
			OpenPhoneScreen(intent, (result, data) => answer.TrySetResult(result == Result.Ok ? data ?? new Intent() : null));
			return answer.Task;
		}

		public static void FinishAll() { foreach (var a in Activities.AsEnumerable().Reverse()) a.Finish(); }

		/// <summary>The process ends: everything stops (the host's "quit").</summary>
		public static void Quit() => Post(() => { foreach (var a in Activities.AsEnumerable().Reverse()) Destroy(a); IsInForeground = false; Record("quit", string.Empty); });

		#endregion

		#region Services and receivers

		public static IReadOnlyList<Service> RunningServices { get { lock (services) return services.Values.ToList(); } }

		internal static ComponentName StartService(Context from, Intent intent, bool foreground)
		{
			var info = intent.Component == null ? null : Manifest.Services.FirstOrDefault(s => s.Type.FullName == intent.Component.ClassName || s.Name == intent.Component.ClassName);
			// Android throws IllegalArgumentException with this message for an implicit service
			// intent, while this stub throws IllegalStateException.
			if (info == null) throw new Java.Lang.IllegalStateException("Service Intent must be explicit: " + intent);
			var copy = new Intent(intent);
			Post(() =>
			{
				Service service;
				lock (services)
				{
					if (!services.TryGetValue(info.Type, out service))
					{
						service = (Service)Activator.CreateInstance(info.Type, true);
						services[info.Type] = service;
						Record("service", info.Type.Name);
						service.OnCreate();
					}
				}
				// A single start id counter serves all services, while Android numbers start ids
				// per service.
				service.OnStartCommand(copy, StartCommandFlags.None, Interlocked.Increment(ref serviceStartId));
			});
			return new ComponentName(PackageName, info.Type);
		}

		internal static bool StopService(Intent intent)
		{
			var type = intent.Component == null ? null : Manifest.Services.FirstOrDefault(s => s.Type.FullName == intent.Component.ClassName)?.Type;
			Service service;
			lock (services) if (type == null || !services.TryGetValue(type, out service)) return false;
			StopService(service);
			return true;
		}

		internal static void StopService(Service service)
		{
			lock (services) if (!services.Remove(service.GetType())) return;
			Post(() => { service.StopForeground(StopForegroundFlags.Remove); service.OnDestroy(); Record("service-stopped", service.GetType().Name); });
		}

		/// <summary>
		/// Always returns null in this stub, while Android returns the current sticky broadcast
		/// that matches the filter, if there is one.
		/// </summary>
		internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (receivers) receivers.Add((receiver, filter)); return null; }
		/// <summary>
		/// Android throws IllegalArgumentException for a receiver that is not registered, while
		/// this stub throws IllegalStateException.
		/// </summary>
		internal static void UnregisterReceiver(BroadcastReceiver receiver) { lock (receivers) if (receivers.RemoveAll(r => r.receiver == receiver) == 0) throw new Java.Lang.IllegalStateException("Receiver not registered: " + receiver); }

		/// <summary>Sends a broadcast: to the explicit receiver, else to the manifest receivers and the registered ones whose filter matches. Ordered broadcasts stop when one aborts.</summary>
		public static void SendBroadcast(Context from, Intent intent, bool ordered)
		{
			var copy = new Intent(intent);
			Post(() =>
			{
				var targets = new List<BroadcastReceiver>();
				if (copy.Component != null)
				{
					var info = Manifest.Receivers.FirstOrDefault(r => r.Type.FullName == copy.Component.ClassName || r.Name == copy.Component.ClassName);
					if (info != null) targets.Add((BroadcastReceiver)Activator.CreateInstance(info.Type, true));
				}
				else
				{
					targets.AddRange(Manifest.Receivers.Where(r => r.Filters.Any(f => f.Matches(copy, false))).Select(r => (BroadcastReceiver)Activator.CreateInstance(r.Type, true)));
					lock (receivers) targets.AddRange(receivers.Where(r => r.filter.Matches(copy)).Select(r => r.receiver));
				}
				Record("broadcast", $"{copy} -> {targets.Count} receiver(s)");
				foreach (var receiver in targets)
				{
					receiver.ordered = ordered;
					receiver.aborted = false;
					receiver.OnReceive(Application, copy);
					if (ordered && receiver.aborted) break;
				}
			});
		}

		#endregion
	}
}
