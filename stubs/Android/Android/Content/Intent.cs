// Stand-in for Android.Content.Intent, IntentFilter and ComponentName: messages that start activities, services and receivers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		FromBackground = 0x4,
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		BroughtToFront = 0x00400000,
		ReorderToFront = 0x00020000,
		NoAnimation = 0x00010000,
		ClearTask = 0x00008000,
		ExcludeFromRecents = 0x00800000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionHeadsetPlug = "android.intent.action.HEADSET_PLUG";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly HashSet<string> categories = new HashSet<string>();
		Bundle extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		/// <summary>
		/// A null context falls back to the host's package name here, while Android's constructor
		/// reads the context's package and throws on null.
		/// </summary>
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext?.PackageName ?? Android.Host.AndroidHost.PackageName, type); }
		public Intent(Context packageContext, Java.Lang.Class cls) : this(packageContext, cls.Type) { }
		public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) : this(packageContext, type) { Action = action; Data = uri; }
		public Intent(Intent other)
		{
			Action = other.Action; Data = other.Data; Type = other.Type; Component = other.Component; Flags = other.Flags; ClipData = other.ClipData;
			foreach (var c in other.categories) categories.Add(c);
			if (other.extras != null) extras = new Bundle(other.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public string Package { get; set; }
		public ComponentName Component { get; set; }
		public ActivityFlags Flags { get; set; }
		public ClipData ClipData { get; set; }
		public ICollection<string> Categories => categories.Count == 0 ? null : categories.ToList();
		public Bundle Extras => extras == null ? null : new Bundle(extras);
		public bool HasExtra(string name) => extras?.ContainsKey(name) == true;

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext.PackageName, type); return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { categories.Add(category); return this; }
		public bool HasCategory(string category) => categories.Contains(category);

		Bundle Ex => extras ??= new Bundle();
		public Intent PutExtra(string name, string value) { Ex.PutString(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { Ex.PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, int value) { Ex.PutInt(name, value); return this; }
		public Intent PutExtra(string name, int[] value) { Ex.PutObject(name, value); return this; }
		public int[] GetIntArrayExtra(string name) => extras?.GetObject(name) as int[];
		public Intent PutExtra(string name, long value) { Ex.PutLong(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Ex.PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, double value) { Ex.PutDouble(name, value); return this; }
		public Intent PutExtra(string name, Bundle value) { Ex.PutBundle(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { Ex.PutObject(name, value); return this; }
		public Intent PutExtras(Bundle bundle) { Ex.PutAll(bundle); return this; }
		public Intent PutExtras(Intent src) { if (src.extras != null) Ex.PutAll(src.extras); return this; }
		public Intent ReplaceExtras(Bundle bundle) { extras = bundle == null ? null : new Bundle(bundle); return this; }
		public void RemoveExtra(string name) => extras?.Remove(name);
		public string GetStringExtra(string name) => extras?.GetString(name);
		public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
		public T GetParcelableExtra<T>(string name) where T : class => extras?.GetObject(name) as T;
		public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetObject(name) as Java.Lang.Object;
		public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);

		/// <summary>The app's component that would take this intent, or null when it leaves the app.</summary>
		public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => Android.Host.AndroidHost.ResolveActivityComponent(this);

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Ex.PutObject(ExtraIntent, target);
			chooser.Ex.PutString(ExtraTitle, title);
			return chooser;
		}

		public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null) parts.Add("act=" + Action);
			if (categories.Count > 0) parts.Add("cat=[" + string.Join(",", categories) + "]");
			if (Data != null) parts.Add("dat=" + Data);
			if (Type != null) parts.Add("typ=" + Type);
			if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
			if (Component != null) parts.Add("cmp=" + Component.FlattenToShortString());
			if (extras != null) parts.Add("(has extras)");
			return "Intent { " + string.Join(" ", parts) + " }";
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string>();
		readonly List<string> categories = new List<string>();
		public IntentFilter() { }
		public IntentFilter(string action) { actions.Add(action); }
		public void AddAction(string action) => actions.Add(action);
		public void AddCategory(string category) => categories.Add(category);
		public int Priority { get; set; }
		public IReadOnlyList<string> Actions => actions;
		/// <summary>
		/// Every filter category must be on the intent and data and MIME type are not checked here;
		/// Android instead requires each of the intent's categories to be in the filter and matches
		/// data and type as well. For example, a filter with no categories matches an intent with
		/// category LAUNCHER here, as it does on Android, but a filter with category DEFAULT does
		/// not match an intent that has no categories here.
		/// </summary>
		public bool Matches(Intent intent) => intent.Action != null && actions.Contains(intent.Action) && categories.All(intent.HasCategory);
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
		public ComponentName(Context context, Type type) : this(context?.PackageName ?? Android.Host.AndroidHost.PackageName, type) { }
		public ComponentName(Context context, Java.Lang.Class cls) : this(context, cls.Type) { }
		public ComponentName(Context context, string className) : this(context?.PackageName ?? Android.Host.AndroidHost.PackageName, className) { }
		internal ComponentName(string packageName, Type type) { PackageName = packageName; ClassName = type.FullName; Type = type; }
		public string PackageName { get; }
		public string ClassName { get; }
		/// <summary>
		/// Returns the full class name here, while Android drops the package prefix, giving ".Foo"
		/// for class "pkg.Foo" in package "pkg".
		/// </summary>
		public string ShortClassName => ClassName;
		internal Type Type { get; }
		/// <summary>
		/// Uses the full class name here, while Android writes the short form, giving "pkg/.Foo".
		/// </summary>
		public string FlattenToShortString() => PackageName + "/" + ClassName;
		public string FlattenToString() => PackageName + "/" + ClassName;
		public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
		public override int GetHashCode() => (PackageName + "/" + ClassName).GetHashCode();
		public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		internal bool ordered, aborted;
		public abstract void OnReceive(Context context, Intent intent);
		public bool IsOrderedBroadcast => ordered;
		public void AbortBroadcast() { if (ordered) aborted = true; }
		public void InvokeAbortBroadcast() => AbortBroadcast();
		public bool AbortBroadcast2 => aborted;
		public void ClearAbortBroadcast() => aborted = false;
		public int ResultCode { get; set; }
		public PendingResult GoAsync() => new PendingResult();

		public sealed class PendingResult : Java.Lang.Object
		{
			/// <summary>
			/// Does nothing here, while Android's Finish ends the broadcast and, for an ordered
			/// one, lets the next receiver run.
			/// </summary>
			public void Finish() { }
		}
	}

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
}
