/*
 * Delegate type for the Changed event of INetworkReachability.
 */
namespace CALBEREL.SoldeTor.Net {
	public delegate void NetworkReachabilityEventHandler(object sender, NetworkReachabilityEventArgs e);
}
