// Stand-in for Android.Content.PM: the package manager of the one installed app, permissions, manifest enums and shortcuts.
using System;
using System.Collections.Generic;

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, Keyboard = 0x10, Locale = 0x4, ScreenSize = 0x400, SmallestScreenSize = 0x800, ScreenLayout = 0x100, UiMode = 0x200, FontScale = 0x40000000, Density = 0x1000 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

	[Flags]
	public enum ForegroundService { TypeNone = 0, TypeDataSync = 1, TypeMediaPlayback = 2, TypePhoneCall = 4, TypeMicrophone = 128, PhoneCall = 4, Microphone = 128 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string DataDir { get; set; }
		public int TargetSdkVersion { get; set; } = 33;
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public long LongVersionCode { get; set; }
		public ApplicationInfo ApplicationInfo { get; set; }
	}

	[Flags]
	public enum PackageInfoFlags { MetaData = 0x80, Activities = 1 }

	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraAny = "android.hardware.camera.any";
		public const string FeatureTelephony = "android.hardware.telephony";
		public const string FeatureMicrophone = "android.hardware.microphone";
		public const string FeatureConnectionService = "android.software.connectionservice";

		/// <summary>Features the stand-in phone has; the host may change the set.</summary>
		public HashSet<string> Features { get; } = new HashSet<string> { FeatureCamera, FeatureCameraAny, FeatureTelephony, FeatureMicrophone, FeatureConnectionService };

		public bool HasSystemFeature(string name) => Features.Contains(name);

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			// Any package but the app's own throws here, even one installed on a real phone, and
			// the flags are ignored, so no activities or metadata are filled in.
			if (packageName != Android.Host.AndroidHost.PackageName) throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = packageName, VersionName = Android.Host.AndroidHost.VersionName, VersionCode = Android.Host.AndroidHost.VersionCode, LongVersionCode = Android.Host.AndroidHost.VersionCode, ApplicationInfo = Android.Host.AndroidHost.ApplicationInfo };
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);

		/// <summary>
		/// The package name is ignored and the app's launcher intent is always returned, while
		/// Android returns null for a package with no launcher activity.
		/// </summary>
		public Intent GetLaunchIntentForPackage(string packageName) => Android.Host.AndroidHost.LauncherIntent();

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}
	}

	public class ShortcutInfo : Java.Lang.Object
	{
		ShortcutInfo() { }
		public string Id { get; private set; }
		public string ShortLabel { get; private set; }
		public string LongLabel { get; private set; }
		public Intent Intent { get; private set; }
		public Android.Graphics.Drawables.Icon Icon { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly ShortcutInfo info = new ShortcutInfo();
			public Builder(Context context, string id) { info.Id = id; }
			public Builder SetShortLabel(string label) { info.ShortLabel = label; return this; }
			public Builder SetLongLabel(string label) { info.LongLabel = label; return this; }
			public Builder SetIntent(Intent intent) { info.Intent = intent; return this; }
			public Builder SetIcon(Android.Graphics.Drawables.Icon icon) { info.Icon = icon; return this; }
			public ShortcutInfo Build() => info;
		}
	}

	/// <summary>Keeps the app's dynamic shortcuts, as the launcher would show them.</summary>
	public class ShortcutManager : Java.Lang.Object
	{
		readonly List<ShortcutInfo> dynamic = new List<ShortcutInfo>();
		public IList<ShortcutInfo> DynamicShortcuts { get { lock (dynamic) return dynamic.ToArray(); } }
		/// <summary>
		/// Always replaces the list and returns true here, while Android throws when the list
		/// exceeds the maximum count and returns false when calls are rate-limited.
		/// </summary>
		public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList) { lock (dynamic) { dynamic.Clear(); dynamic.AddRange(shortcutInfoList); } return true; }
		public void RemoveAllDynamicShortcuts() { lock (dynamic) dynamic.Clear(); }
		public int MaxShortcutCountPerActivity => 5;
	}
}
