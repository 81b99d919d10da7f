// Stand-in for Xamarin.Essentials.AppInfo/DeviceInfo: the installed app's package and the phone's platform facts.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
	public static class AppInfo
	{
		static string packageName;

		/// <summary>The app's package name (the Android host sets it from the manifest at boot).</summary>
		public static string PackageName
		{
			get => packageName ?? (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
			set => packageName = value;
		}
	}

	/// <summary>
	/// Only Android, iOS and Unknown exist here, with no Create, while Xamarin.Essentials also
	/// names UWP, macOS, tvOS, watchOS and Tizen.
	/// </summary>
	public readonly struct DevicePlatform : IEquatable<DevicePlatform>
	{
		readonly string name;

		DevicePlatform(string name) { this.name = name; }

		public static DevicePlatform Android { get; } = new DevicePlatform("Android");
		public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
		public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

		public bool Equals(DevicePlatform other) => string.Equals(name, other.name);
		public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
		public override int GetHashCode() => name?.GetHashCode() ?? 0;
		public override string ToString() => name ?? string.Empty;
		public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
		public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
	}

	public static class DeviceInfo
	{
		public static DevicePlatform Platform => DevicePlatform.Android;

		public static string Model => global::Android.OS.Build.Model;

		public static string Manufacturer => global::Android.OS.Build.Manufacturer;

		public static Version Version => Version.TryParse(global::Android.OS.Build.VERSION.Release, out var version) ? version
			: int.TryParse(global::Android.OS.Build.VERSION.Release, out var major) ? new Version(major, 0) : new Version(0, 0);
	}
}
