/*
 * Property bag pairing a telephony device with an active flag.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class CallForwardingFollowMe
    {
        public CallForwardingFollowMe()
        {
        }

        public TelephonyDevice Device { get; set; }
        public bool IsActive { get; set; }
    }
}
