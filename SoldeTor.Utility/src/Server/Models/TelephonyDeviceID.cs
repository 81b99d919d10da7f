/*
 * Device identifier made of a VirtualLineId string and an int Type.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class TelephonyDeviceId
    {
        public TelephonyDeviceId()
        {
        }

        public string VirtualLineId { get; set; }

        public int Type { get; set; }
    }
}
