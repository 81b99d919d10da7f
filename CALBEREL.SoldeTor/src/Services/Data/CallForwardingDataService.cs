/*
 * Holds call-forwarding state in plain settable properties with no logic: the active telephony
 * device, current and recent forwarding lists, and follow-me on and off settings, reachable
 * through the static Instance.
 */
using System.Collections.Generic;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    public class CallForwardingDataService : ICallForwardingDataService
    {
        public static readonly ICallForwardingDataService Instance = new CallForwardingDataService();

        public TelephonyDevice ActiveTelephonyDevice { get; set; }

        public List<CallForwarding> CallForwardings { get; set; }
        public List<CallForwarding> RecentCallForwardings { get; set; }

        public CallForwardingFollowMe CallForwardingFollowMeOn { get; set; }
        public CallForwardingFollowMe CallForwardingFollowMeOff { get; set; }
    }
}
