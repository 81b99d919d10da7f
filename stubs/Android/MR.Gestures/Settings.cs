// Stand-in for the MR.Gestures library (not served): the Android settings class the app assigns its key to; the stand-in checks no licence.
namespace MR.Gestures.Android
{
	public static class Settings
	{
		public static string LicenseKey { get; set; }
	}
}
