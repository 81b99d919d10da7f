/*
 * Connection states for navigation and views: connected, connecting, or unknown.
 */
namespace CALBEREL.SoldeTor.Net {
	public enum ConnectionStates {
		Connected,
		Connecting,
		Unknown
	}
}
