/*
 * Holds a constant support email address whose name ties it to logs.
 */
namespace CALBEREL.SoldeTor.Settings {
	public static class Support {
		public const string EmailForLogs = "support@vendor.example";
	}
}
