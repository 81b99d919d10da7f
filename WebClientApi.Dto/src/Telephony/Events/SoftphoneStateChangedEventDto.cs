/*
 * Telephony event reporting a softphone's new state for one session of the user.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public class SoftphoneStateChangedEventDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.SOFTPHONE_STATE_CHANGED;
        
        public SoftphoneState SoftphoneState { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
