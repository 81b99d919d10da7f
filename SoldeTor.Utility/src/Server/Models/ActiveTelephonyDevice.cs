/*
 * Property bag grouping a telephony device with two call forwarding entries, its arrows data and a
 * lookup result.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class ActiveTelephonyDevice
    {
        public CallForwarding CallForwardingFirst { get; set; }
        public CallForwarding CallForwardingSecond { get; set; }
        public TelephonyDevice Device { get; set; }
        public TelephonyDeviceArrows DeviceArrows { get; set; }
        public GetTelephonyDeviceResult Result { get; set; }
    }
}
