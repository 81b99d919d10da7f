/*
 * Telephony event reporting the new state of the call with the given Guid.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public class CallStateChangedEventDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.CALL_STATE_CHANGED;

        public Guid CallGuid { get; set; }

        public CallState State { get; set; }
    }
}
