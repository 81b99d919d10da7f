// Stand-in for Xamarin.Essentials.DeviceDisplay and Vibration: the phone's screen metrics and vibrator, from the Android stand-in.
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
	/// <summary>
	/// Holds only width, height and density; Xamarin.Essentials' DisplayInfo also has Orientation,
	/// Rotation and RefreshRate.
	/// </summary>
	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		public double Width { get; }
		public double Height { get; }
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo
		{
			get
			{
				var metrics = global::Android.Host.AndroidHost.Resources.DisplayMetrics;
				return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
			}
		}
	}

	public static class Vibration
	{
		static Vibrator Vibrator => global::Android.Host.AndroidHost.GetSystemService(Context.VibratorService) as Vibrator;

		public static void Vibrate() => Vibrator?.Vibrate(500);

		public static void Cancel() => Vibrator?.Cancel();
	}
}
