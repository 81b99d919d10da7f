/*
 * Moves the whole process between networks through ConnectivityManager. TryToChangeToOtherNetwork
 * binds the process to another network with Internet capability, ResetNetworkToDefault removes
 * that binding, and IsWifiNetworkActive reports whether the active network uses Wi-Fi.
 */
using System.Linq;
using Android.Content;
using Android.Net;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Android
{
    /// <summary>
    /// Switches the process between the phone's networks: binding it to another network than the
    /// active one (Wi-Fi or mobile) after a media failure, or back to the system default.
    /// </summary>
    public class NetworkManager : global::SoldeTor.Environment.Core.Environment.NetworkManager
    {
        public NetworkManager(ILogWithLevel log) : base(log)
        {
        }

        ConnectivityManager ConnectivityManager => global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;

        public override void TryToChangeToOtherNetwork()
        {
            var manager = ConnectivityManager;
            var active = manager?.ActiveNetwork;
            // Takes the first network, in the order GetAllNetworks returns them, that is not the
            // active one and has Internet capability. A missing manager also leads to the null
            // branch below.
            var other = manager?.GetAllNetworks().FirstOrDefault(n => !n.Equals(active) && manager.GetNetworkCapabilities(n)?.HasCapability(NetCapability.Internet) == true);
            if (other == null)
            {
                Log?.Info2("No other network");
                return;
            }
            Log?.Info2($"Bind process to network {other}");
            manager.BindProcessToNetwork(other);
        }

        public override void ResetNetworkToDefault()
        {
            Log?.Info2("Bind process to the default network");
            // Binding to null removes the process binding, so traffic follows the system default
            // again.
            ConnectivityManager?.BindProcessToNetwork(null);
        }

        public override bool IsWifiNetworkActive()
        {
            var manager = ConnectivityManager;
            var network = manager?.ActiveNetwork;
            return network != null && manager.GetNetworkCapabilities(network)?.HasTransport(TransportType.Wifi) == true;
        }
    }
}
