/*
 * Categories that tag a log entry with the area it came from.
 */
namespace CALBEREL.SoldeTor.Logging {
	public enum LogSources {
		Login,
		NetworkReachability,
		PushNotifications,
		ServerEvents,
		Uncategorized,
		Unknown,
		Softphone
	}
}
