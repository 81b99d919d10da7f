/*
 * Plain data record for one telephony device, keyed by a TelephonyDeviceId and reused by the
 * device and call-forwarding replies.
 */
using System;

namespace SoldeTor.Utility.ClientApiDtos
{
    public class TelephonyDevice
    {
        public TelephonyDevice()
        {}


        #region Public properties

        
        public TelephonyDeviceId DeviceId { get; set; }
        public TelephonyDeviceType DeviceType { get; set; }
        public String DisplayName { get; set; }
        public String DisplayNumber { get; set; }

        #endregion
    }
}
