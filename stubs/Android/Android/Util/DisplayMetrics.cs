// Stand-in for Android.Util: the display metrics of the stand-in phone (a 1080x2340 screen at 2.625 density), TypedValue and Log.
using System;

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2340;
		public float Density { get; set; } = 2.625f;
		public float ScaledDensity { get; set; } = 2.625f;
		public int DensityDpi { get; set; } = 420;
		public float Xdpi { get; set; } = 420f;
		public float Ydpi { get; set; } = 420f;
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public static class TypedValue
	{
		/// <summary>
		/// An unknown unit gives the value back unchanged here, where the platform returns 0.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
		{
			ComplexUnitType.Px => value,
			ComplexUnitType.Dip => value * metrics.Density,
			ComplexUnitType.Sp => value * metrics.ScaledDensity,
			ComplexUnitType.Pt => value * metrics.Xdpi / 72f,
			ComplexUnitType.In => value * metrics.Xdpi,
			ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
			_ => value
		};
	}

	public static class Log
	{
		/// <summary>
		/// Each method returns 0, where the platform's Log returns the number of bytes written.
		/// </summary>
		public static int Debug(string tag, string msg) { System.Diagnostics.Debug.WriteLine($"D/{tag}: {msg}"); return 0; }
		public static int Info(string tag, string msg) { System.Diagnostics.Debug.WriteLine($"I/{tag}: {msg}"); return 0; }
		public static int Warn(string tag, string msg) { System.Diagnostics.Debug.WriteLine($"W/{tag}: {msg}"); return 0; }
		public static int Error(string tag, string msg) { System.Diagnostics.Debug.WriteLine($"E/{tag}: {msg}"); return 0; }
	}
}
