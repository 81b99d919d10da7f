/*
 * Holds the iOS status bar height, the counterpart of Android.HEIGHT_STATUSBAR.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class iOS
	{
		public const int HEIGHT_STATUSBAR = 20;
	}
}
