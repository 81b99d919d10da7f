/*
 * Property bag with the same five property names and types as ActiveTelephonyDevice: result,
 * device, two call forwardings and arrows data.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class GetActiveTelephonyDeviceReplyDto
    {
        public GetTelephonyDeviceResult Result { get; set; }
        public TelephonyDevice Device { get; set; }
        public CallForwarding CallForwardingFirst { get; set; }
        public CallForwarding CallForwardingSecond { get; set; }
        public TelephonyDeviceArrows DeviceArrows { get; set; }
    }
}
