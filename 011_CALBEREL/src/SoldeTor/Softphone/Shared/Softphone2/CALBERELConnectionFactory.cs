using System;
using SoldeTor.Utility.Server.Helpers;
using VALMEBEX.IceLink;
using SoldeTor.Utility.Server.Models;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Connection factory
    /// </summary>
    public class CALBERELConnectionFactory : IC4BConnectionFactory
    {
        /// <summary>
        /// Included in log lines so server entries can be matched to a call.
        /// </summary>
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

        private void LogIceServer(IceServer s)
        {
            // Logs only the URL of each STUN/TURN server, tagged with the call id.
            _logger.Info2($"CallId:{_callId} STUN/TURN Server: {s.Url}");
        }
    }
}
