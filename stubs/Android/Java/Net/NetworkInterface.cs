// Stand-in for Java.Net: the machine's network interfaces, read through System.Net.NetworkInformation.
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Java.Net
{
	public class NetworkInterface : Java.Lang.Object
	{
		readonly System.Net.NetworkInformation.NetworkInterface nic;
		NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic) { this.nic = nic; }
		/// <summary>
		/// Same as Name in this stub. Java can return a separate human-readable name, as it does on
		/// Windows.
		/// </summary>
		public string DisplayName => nic.Name;
		public string Name => nic.Name;
		public bool IsUp => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up;
		public bool IsLoopback => nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback;
		public IList<InterfaceAddress> InterfaceAddresses =>
			nic.GetIPProperties().UnicastAddresses.Select(a => new InterfaceAddress(InetAddress.From(a.Address), (short)a.PrefixLength)).ToList();
		public static Java.Util.IEnumeration NetworkInterfaces =>
			new Java.Util.ListEnumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => (Java.Lang.Object)new NetworkInterface(n)).ToList());
	}

	public class InterfaceAddress : Java.Lang.Object
	{
		internal InterfaceAddress(InetAddress address, short prefix) { Address = address; NetworkPrefixLength = prefix; }
		public InetAddress Address { get; }
		public short NetworkPrefixLength { get; }
	}

	public class InetAddress : Java.Lang.Object
	{
		protected readonly System.Net.IPAddress address;
		protected InetAddress(System.Net.IPAddress address) { this.address = address; }
		public string HostAddress => address.ToString();
		internal static InetAddress From(System.Net.IPAddress a) => a.AddressFamily == AddressFamily.InterNetworkV6 ? new Inet6Address(a) : new Inet4Address(a);
	}

	public sealed class Inet4Address : InetAddress
	{
		internal Inet4Address(System.Net.IPAddress a) : base(a) { }
	}

	public sealed class Inet6Address : InetAddress
	{
		internal Inet6Address(System.Net.IPAddress a) : base(a) { }
	}

	public class UnknownHostException : Java.IO.IOException
	{
		public UnknownHostException() { }
		public UnknownHostException(string message) : base(message) { }
	}
}
