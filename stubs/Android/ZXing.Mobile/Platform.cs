// Stand-in for ZXing.Net.Mobile.Forms (not served): the Android platform start-up call.
namespace ZXing.Net.Mobile.Forms.Android
{
	public static class Platform
	{
		public static bool Initialized { get; private set; }

		public static void Init()
		{
			Initialized = true;
		}
	}
}
