using System.Collections.Generic;
using FM.IceLink;

namespace CALBEREL.SoldeTor.Softphone2
{
    public interface ISdpConfigurator
    {
        /// <summary>
        /// Blocks all /32 (single) network IPs and re-inserts the IPs that are specified in the IpToUseDuringIceCandidateSearch and IpsToAdd lists.
        /// Blocks all /48 (single) IPv6 network addresses.
        /// </summary>
        /// <param name="sdp"> SDP that needs to be configured</param>
        /// <param name="ipVersions"> List of IP versions that needs to be considered for ICE connection candidates.</param>
        /// <param name="candidatesToBeFilteredOut">Candidates (IPs) to be filtered out. This overrides any IP defined for <see cref="IpToUseDuringIceCandidateSearch"/> or <see cref="IpsToAdd"/></param>
        void Configure(SessionDescription sdp, AddressType[] ipVersions, IEnumerable<string>? candidatesToBeFilteredOut = null);
    }
}
