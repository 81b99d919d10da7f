/*
 * Describes a telephony device by its TelephonyDeviceId, device type, display name and display
 * number.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class TelephonyDevice
    {
        public TelephonyDevice()
        {
        }

        public TelephonyDeviceId DeviceId { get; set; }

        public TelephonyDeviceType DeviceType { get; set; }

        public string DisplayName { get; set; }

        public string DisplayNumber { get; set; }
    }
}
