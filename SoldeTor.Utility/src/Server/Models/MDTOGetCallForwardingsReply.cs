/*
 * Reply with current and recent call forwarding lists plus two CallForwardingFollowMe values, one
 * for the On setting and one for the Off setting.
 */
using System.Collections.Generic;

namespace SoldeTor.Utility.Server.Models
{
    public class MDTOGetCallForwardingsReply
    {
        public List<CallForwarding> CallForwardings { get; set; }

        public List<CallForwarding> RecentCallForwardings { get; set; }

        public CallForwardingFollowMe CallForwardingFollowMeOn { get; set; }

        public CallForwardingFollowMe CallForwardingFollowMeOff { get; set; }
    }
}
