// Stand-in for Android.OS: the device's build facts, process calls, power, vibration and binder types.
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Lollipop = 21, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34
	}

	public static class Build
	{
		/// <summary>The stand-in plays a phone of this make; the host may change these before boot.</summary>
		public static string Manufacturer { get; set; } = "SoldeTor";
		public static string Brand { get; set; } = "SoldeTor";
		public static string Model { get; set; } = "StandIn Phone";
		public static string User { get; set; } = "user";
		public static string Tags { get; set; } = "release-keys";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
			public static string Release { get; set; } = "13";
		}
	}

	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";
		public static string DirectoryDownloads => "Download";
	}

	public enum ThreadPriority { Default = 0, Audio = -16, UrgentAudio = -19, Background = 10 }

	public static class Process
	{
		[ThreadStatic] static int priority;
		public static int MyPid() => System.Environment.ProcessId;
		public static int MyTid() => System.Environment.CurrentManagedThreadId;
		/// <summary>
		/// Here and in both SetThreadPriority overloads, tid is ignored and the value is kept per
		/// calling thread, unlike Android, which reads or sets the thread with that id.
		/// </summary>
		public static int GetThreadPriority(int tid) => priority;
		public static void SetThreadPriority(ThreadPriority value) => priority = (int)value;
		public static void SetThreadPriority(int tid, ThreadPriority value) => priority = (int)value;
		public static void KillProcess(int pid) => Android.Host.AndroidHost.Quit();
	}

	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }

	[Flags]
	public enum WakeLockFlags { Partial = 1, Full = 26, ScreenBright = 10, AcquireCausesWakeup = 0x10000000 }

	public class PowerManager : Java.Lang.Object
	{
		public bool IsInteractive { get; set; } = true;
		public bool IsIgnoringBatteryOptimizations(string packageName) => Android.Host.AndroidHost.IgnoresBatteryOptimizations;
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

		public class WakeLock : Java.Lang.Object
		{
			int count;
			internal WakeLock(string tag) { Tag = tag; }
			public string Tag { get; }
			public bool IsHeld => count > 0;
			public void Acquire() => count++;
			/// <summary>
			/// The timeout is ignored, so the lock stays held until Release, unlike Android, which
			/// lets it go when the timeout ends.
			/// </summary>
			public void Acquire(long timeout) => count++;
			public void Release() { if (count > 0) count--; }
			/// <summary>
			/// Ignored here, unlike Android, where false lets one Release free the lock however
			/// many times it was acquired.
			/// </summary>
			public void SetReferenceCounted(bool value) { }
		}
	}

	public class VibrationEffect : Java.Lang.Object
	{
		public const int DefaultAmplitude = -1;
		VibrationEffect(long[] timings, int repeat) { Timings = timings; Repeat = repeat; }
		public long[] Timings { get; }
		public int Repeat { get; }
		public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(new[] { milliseconds }, -1);
		public static VibrationEffect CreateWaveform(long[] timings, int repeat) => new VibrationEffect(timings, repeat);
		public static VibrationEffect CreateWaveform(long[] timings, int[] amplitudes, int repeat) => new VibrationEffect(timings, repeat);
	}

	/// <summary>Records what the app asks the vibration motor to do.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public bool HasVibrator => true;
		public bool HasAmplitudeControl => true;
		public bool IsVibrating { get; private set; }
		public List<long[]> Patterns { get; } = new List<long[]>();
		public void Vibrate(long milliseconds) { Patterns.Add(new[] { milliseconds }); IsVibrating = true; }
		public void Vibrate(long[] pattern, int repeat) { Patterns.Add(pattern); IsVibrating = true; }
		public void Vibrate(VibrationEffect effect) { Patterns.Add(effect.Timings); IsVibrating = true; }
		public void Vibrate(VibrationEffect effect, Android.Media.AudioAttributes attributes) => Vibrate(effect);
		public void Cancel() => IsVibrating = false;
	}
}
