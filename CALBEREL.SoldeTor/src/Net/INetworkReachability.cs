/*
 * Reports network reachability changes through the Changed event; StartMonitoring begins the
 * watching.
 */
namespace CALBEREL.SoldeTor.Net {
	public interface INetworkReachability {
		event NetworkReachabilityEventHandler Changed;
		void StartMonitoring();
	}
}
