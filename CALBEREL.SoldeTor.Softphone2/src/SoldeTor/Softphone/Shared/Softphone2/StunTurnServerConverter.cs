using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FM.IceLink;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Turns the STUN/TURN servers the server hands out with a call into the ICE servers of a
    /// connection.
    /// </summary>
    public static class StunTurnServerConverter
    {
        /// <summary>
        /// Each URL of a STUN or TURN entry becomes one ICE server; TURN entries carry their user name
        /// and credential. A Xirsys entry names an account of an outside service from which the
        /// servers would first have to be fetched; it is skipped with a warning. A null list gives no
        /// servers.
        /// </summary>
        public static Task<IceServer[]> ToIceServers(IEnumerable<StunTurnServerDto> stunTurnServers)
        {
            var iceServers = new List<IceServer>();

            foreach (var server in stunTurnServers ?? Enumerable.Empty<StunTurnServerDto>())
            {
                if (server == null)
                {
                    continue;
                }

                if (server.ServerType == StunTurnServerType.Xirsys)
                {
                    LogSoftphone.Instance.Warn2($"STUN/TURN server {server.ServerName}: Xirsys servers are not supported, skipped");
                    continue;
                }

                foreach (var url in (server.Urls ?? new string[0]).Where(u => !string.IsNullOrWhiteSpace(u)))
                {
                    iceServers.Add(server.ServerType == StunTurnServerType.Stun
                        ? new IceServer(url)
                        : new IceServer(url, server.UserName, server.Credential));
                }
            }

            return Task.FromResult(iceServers.ToArray());
        }
    }
}
