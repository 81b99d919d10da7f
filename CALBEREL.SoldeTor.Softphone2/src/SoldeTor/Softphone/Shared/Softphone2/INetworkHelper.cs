using System.Collections.Generic;
using FM.IceLink;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Provides helper methods for network scanning, expecially when used in conjunction with ICE.
    /// </summary>
    public interface INetworkHelper
    {
        void LogNetworkInterfaces();
        /// <summary>
        /// Returns the Wi-Fi IPs limited to the requested address types.
        /// </summary>
        IEnumerable<string> DetermineWifiIps(AddressType[] addressTypes);
    }
}
