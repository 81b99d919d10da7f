/*
 * Groups Android constants: request codes for activities started for a result, a status bar
 * height, and package and project identifiers.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class Android
	{
		public const int ACTIVITY_REQUESTCODE_EMAIL = 1;
		public const int ACTIVITY_REQUESTCODE_MANAGEOVERLAYPERMISSION = 2;
		public const int ACTIVITY_REQUESTCODE_OPENSETTINGS = 3;
		public const int HEIGHT_STATUSBAR = 24;

		public const string PACKAGE_NAME = "com.calberel.mxphoneconnect";
		public const string PROJECT_ID = "YOUR_PROJECT_ID";
	}
}
