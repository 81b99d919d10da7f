/*
 * Severity levels for log entries, numbered 0 to 2 from Information to Error.
 */
namespace CALBEREL.SoldeTor.Logging {
	public enum LogLevels {
		Information,
		Warning,
		Error
	}
}
