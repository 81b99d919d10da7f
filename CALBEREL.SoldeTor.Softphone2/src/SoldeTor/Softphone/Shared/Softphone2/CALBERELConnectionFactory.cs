/*
 * Builds IceLink connections for one call. Each connection gets a single audio stream from the
 * given local and remote media, the controlling role, and the requested address types and trickle
 * policy. STUN/TURN servers and Wi-Fi-only local addresses are added optionally. The call id and
 * server stored at construction only tag log lines.
 */
using System;
using System.Linq;
using FM.IceLink;
using SoldeTor.Utility.Server.Models;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Connection factory
    /// </summary>
    public class CALBERELConnectionFactory : IC4BConnectionFactory
    {
        private Guid _callId;
        private INetworkHelper _networkHelper;
        private NamedServer _customServer;
        private ILogWithLevel _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callId"></param>
        /// <param name="customServer"></param>
        /// <param name="networkHelper"></param>
        /// <param name="logger"></param>
        public CALBERELConnectionFactory(Guid callId,
            NamedServer customServer, INetworkHelper networkHelper, ILogWithLevel logger)
        {
            _callId = callId;
            _networkHelper = networkHelper;
            _customServer = customServer;
            _logger = logger;
        }

        /// <summary>
        /// Builds a controlling connection with one audio stream between the given media. With
        /// useWifiIpOnly the candidates are gathered on the Wi-Fi addresses only; when none can be
        /// found the library chooses the addresses itself.
        /// </summary>
        public Connection CreateConnection(
            LocalMedia localMedia,
            RemoteMedia remoteMedia,
            AddressType[] addressTypes,
            IceServer[]? stunTurnServers = null,
            TrickleIcePolicy tricklePolicy = TrickleIcePolicy.FullTrickle,
            bool useWifiIpOnly = true)
        {
            // A null addressTypes is logged as empty, but it is still handed to the connection
            // unchanged.
            _logger.Info2($"CallId:{_callId} Creating connection, server:{_customServer}, addressTypes:{string.Join(",", addressTypes ?? new AddressType[0])}, useWifiIpOnly:{useWifiIpOnly}");

            var audioStream = new AudioStream(localMedia, remoteMedia);
            // The controlling subclass fixes the ICE role and tie-breaker, so every connection
            // from this factory acts as the controlling side.
            var connection = new CALBERELConnectionControlling(new Stream[] { audioStream })
            {
                AddressTypes = addressTypes,
                TrickleIcePolicy = tricklePolicy
            };

            // Without servers, IceServers is left unset on the connection.
            if (stunTurnServers != null)
            {
                foreach (var server in stunTurnServers)
                {
                    LogIceServer(server);
                }

                connection.IceServers = stunTurnServers;
            }

            if (useWifiIpOnly)
            {
                _networkHelper.LogNetworkInterfaces();
                // Wi-Fi addresses are looked up for the same address types; the Length comparison
                // is false for a null result, so both null and empty results skip the assignment.
                var wifiIps = _networkHelper.DetermineWifiIps(addressTypes)?.ToArray();
                if (wifiIps?.Length > 0)
                {
                    _logger.Info2($"CallId:{_callId} Local addresses: {string.Join(",", wifiIps)}");
                    connection.LocalAddresses = wifiIps;
                }
            }

            return connection;
        }

        private void LogIceServer(IceServer s)
        {
            // Only the server URL is logged.
            _logger.Info2($"CallId:{_callId} STUN/TURN Server: {s.Url}");
        }
    }
}
