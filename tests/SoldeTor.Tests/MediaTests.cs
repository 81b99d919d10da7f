/*
 * Checks which ICE candidates the SDP configurators keep when filtering by allowed IP versions, by
 * an explicit exclusion list and by named server. Each call parses the same seven-candidate offer
 * afresh, lets the configurator rewrite it in place, and reads back the remaining candidate
 * addresses in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.NativeDependencyInjection;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Shared.Softphone2;
using SoldeTor.Utility.Server.Models;
using FM.IceLink;
using Xunit;
using RemoteMedia = CALBEREL.SoldeTor.Softphone2.RemoteMedia;

namespace SoldeTor.Tests
{
	public class MediaTests
	{
		private const string Sdp =
			"v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n" +
			"m=audio 9 UDP/TLS/RTP/SAVPF 111 0\r\nc=IN IP4 0.0.0.0\r\na=rtpmap:111 opus/48000/2\r\na=rtpmap:0 PCMU/8000\r\n" +
			"a=candidate:1 1 udp 2122260223 2001:db8::5 50000 typ host\r\n" +
			"a=candidate:2 1 udp 2122194687 192.168.1.20 50001 typ host\r\n" +
			"a=candidate:3 1 udp 2122129151 192.0.0.4 50002 typ host\r\n" +
			"a=candidate:4 1 udp 2122063615 fe80::1 50003 typ host\r\n" +
			"a=candidate:5 1 udp 2121998079 10.20.30.40 50004 typ host\r\n" +
			"a=candidate:6 1 udp 2121932543 127.0.0.1 50005 typ host\r\n" +
			"a=candidate:7 1 udp 1686052607 203.0.113.9 50006 typ srflx raddr 192.168.1.20 rport 50001\r\n";

		/// <summary>
		/// LogSoftphone is process-wide, so it is initialised only if no earlier test already did.
		/// </summary>
		static MediaTests()
		{
			if (LogSoftphone.Instance == null)
			{
				LogSoftphone.Init(new TestLogOutput());
			}
		}

		/// <summary>
		/// The fifth space-separated token of a candidate line is its connection address.
		/// </summary>
		private static string[] Candidates(SessionDescription sdp) =>
			sdp.SerializeSdp().Split("\r\n").Where(l => l.StartsWith("a=candidate:")).Select(l => l.Split(' ')[4]).ToArray();

		private static string[] Configure(ISdpConfigurator configurator, AddressType[] ipVersions, params string[] filteredOut)
		{
			// A fresh parse each time, so one assertion's filtering cannot affect the next.
			var sdp = Sdp.DeserializeSdp(true);
			configurator.Configure(sdp, ipVersions, filteredOut);
			return Candidates(sdp);
		}

		[Fact]
		public void SdpConfiguratorKeepsAllowedIpVersionsAndDropsSpecialAndListedAddresses()
		{
			var container = new TestNativeContainer();
			var configurator = container.CreateSdpConfigurator();

			// IPv4 only keeps candidates 2, 5, 6 and 7; candidate 3, in the special range the test
			// names, is dropped.
			Assert.Equal(new[] { "192.168.1.20", "10.20.30.40", "127.0.0.1", "203.0.113.9" }, Configure(configurator, new[] { AddressType.IPV4 }));
			// IPv6 only keeps candidate 1; candidate 4, the fe-prefixed address, is dropped.
			Assert.Equal(new[] { "2001:db8::5" }, Configure(configurator, new[] { AddressType.IPV6 }));
			// IPv4 before IPv6, whatever the order in the offer; 192.0.0.x and fe.. are dropped.
			Assert.Equal(new[] { "192.168.1.20", "127.0.0.1", "203.0.113.9", "2001:db8::5" },
				Configure(configurator, new[] { AddressType.IPV6, AddressType.IPV4 }, "10.20.30.40"));
			// With no allowed IP version, every candidate is removed.
			Assert.Empty(Configure(configurator, new AddressType[0]));
		}

		[Fact]
		public void NamedServerConfiguratorKeepsOneDiversionCandidate()
		{
			var container = new TestNativeContainer();

			// With NamedServer.Unknown, the two listed addresses (candidates 5 and 6) are removed,
			// leaving 2 and 7.
			Assert.Equal(new[] { "192.168.1.20", "203.0.113.9" },
				Configure(container.CreateSdpConfigurator(NamedServer.Unknown), new[] { AddressType.IPV4 }, "10.20.30.40", "127.0.0.1"));
			// With NamedServer.Jade, the same exclusion list still yields candidate 5, appended
			// after the others.
			Assert.Equal(new[] { "192.168.1.20", "203.0.113.9", "10.20.30.40" },
				Configure(container.CreateSdpConfigurator(NamedServer.Jade), new[] { AddressType.IPV4 }, "10.20.30.40", "127.0.0.1"));
		}

		private class TestLogOutput : ILogSoftphoneOutput
		{
			public bool Enabled => false;
			public void Write(string description, string logLevel) { }
			public void Error(string description, Exception ex, string logLevel) { }
		}

		/// <summary>
		/// Replaces only the network helper, so the configurators run without querying the
		/// machine's interfaces.
		/// </summary>
		private class TestNativeContainer : NativeDependencyContainer
		{
			public TestNativeContainer() : base(new DependencyContainer()) { }

			public override INetworkHelper CreateNetworkHelper(NamedServer customServer = default) => new LoopbackNetworkHelper();
		}

		private class LoopbackNetworkHelper : INetworkHelper
		{
			public void LogNetworkInterfaces() { }
			/// <summary>
			/// Always returns the one loopback address, whatever address types are asked for.
			/// </summary>
			public IEnumerable<string> DetermineWifiIps(AddressType[] addressTypes) => new[] { "127.0.0.1" };
		}
	}
}
