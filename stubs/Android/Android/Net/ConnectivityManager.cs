// Stand-in for Android.Net's connectivity: the stand-in phone's network (Wi-Fi by default) that the host can switch on and off.
using System;
using System.Collections.Generic;

namespace Android.Net
{
	public enum TransportType { Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3, Vpn = 4 }
	public enum NetCapability { Mms = 0, Internet = 12, NotMetered = 11, Validated = 16 }
	public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

	public class Network : Java.Lang.Object
	{
		internal Network(TransportType transport) { Transport = transport; }
		internal TransportType Transport { get; }
		public override string ToString() => ((int)Transport + 100).ToString();
	}

	public class NetworkCapabilities : Java.Lang.Object
	{
		readonly Network network;
		internal NetworkCapabilities(Network network) { this.network = network; }
		public bool HasTransport(TransportType transportType) => network.Transport == transportType;
		/// <summary>
		/// Every capability except Mms reports true here, whatever the network, unlike Android,
		/// which answers from the network's real capabilities.
		/// </summary>
		public bool HasCapability(NetCapability capability) => capability != NetCapability.Mms;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(Network network) { Type = network.Transport == TransportType.Wifi ? ConnectivityType.Wifi : network.Transport == TransportType.Ethernet ? ConnectivityType.Ethernet : ConnectivityType.Mobile; }
		public bool IsConnected => true;
		public bool IsConnectedOrConnecting => true;
		public ConnectivityType Type { get; }
	}

	public class NetworkRequest : Java.Lang.Object
	{
		internal readonly List<NetCapability> capabilities = new List<NetCapability>();

		public class Builder : Java.Lang.Object
		{
			readonly NetworkRequest request = new NetworkRequest();
			public Builder AddCapability(NetCapability capability) { request.capabilities.Add(capability); return this; }
			/// <summary>
			/// The transport is ignored and never stored, unlike Android, where the request then
			/// matches only networks with that transport.
			/// </summary>
			public Builder AddTransportType(TransportType transportType) => this;
			public NetworkRequest Build() => request;
		}
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();
		Network active = new Network(TransportType.Wifi);

		public Network ActiveNetwork => active;
		public NetworkInfo ActiveNetworkInfo => active == null ? null : new NetworkInfo(active);
		public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(network);
		public Network[] GetAllNetworks() => active == null ? new Network[0] : new[] { active };
		public bool IsActiveNetworkMetered => active?.Transport == TransportType.Cellular;
		public bool BindProcessToNetwork(Network network) => true;

		public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback networkCallback)
		{
			lock (callbacks) callbacks.Add(networkCallback);
			// The request is never checked, so every callback hears about every network, unlike
			// Android, which calls back only for networks that match the request.
			if (active != null) Android.Host.AndroidHost.Post(() => networkCallback.OnAvailable(active));
		}

		public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback) => RegisterNetworkCallback(null, networkCallback);
		public void UnregisterNetworkCallback(NetworkCallback networkCallback) { lock (callbacks) callbacks.Remove(networkCallback); }

		/// <summary>The host switches the phone's network: null loses it, else the given transport becomes active.</summary>
		public void SetNetwork(TransportType? transport)
		{
			var lost = active;
			active = transport.HasValue ? new Network(transport.Value) : null;
			NetworkCallback[] targets;
			lock (callbacks) targets = callbacks.ToArray();
			foreach (var callback in targets)
			{
				if (lost != null) callback.OnLost(lost);
				if (active != null) callback.OnAvailable(active); else callback.OnUnavailable();
			}
		}

		public class NetworkCallback : Java.Lang.Object
		{
			public virtual void OnAvailable(Network network) { }
			public virtual void OnLost(Network network) { }
			public virtual void OnUnavailable() { }
			public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }
		}
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object
	{
		public SslError(int error, string url) { PrimaryError = error; Url = url; }
		public int PrimaryError { get; }
		public string Url { get; }
		public override string ToString() => $"primary error: {PrimaryError} url: {Url}";
	}
}
