/*
 * Builds an IceLink Connection from local and remote media and address types. It takes optional
 * STUN/TURN servers, and defaults to full trickle and Wi-Fi-only addresses.
 */
using FM.IceLink;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    public interface IC4BConnectionFactory
    {
        Connection CreateConnection(
            LocalMedia localMedia,
            RemoteMedia remoteMedia,
            AddressType[] addressTypes,
            IceServer[]? stunTurnServers = null,
            TrickleIcePolicy tricklePolicy = TrickleIcePolicy.FullTrickle,
            bool useWifiIpOnly = true);
    }
}
