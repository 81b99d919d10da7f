/*
 * Event reporting a call removed from a session; here the call Guid is a string.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public class CallRemovedEventDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.CALL_REMOVED;

        public string CallGuid { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
