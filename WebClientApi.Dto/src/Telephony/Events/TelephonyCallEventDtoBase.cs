/*
 * Abstract base adding event, call and session Guids to telephony events about a single call.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public abstract class TelephonyCallEventDtoBase : TelephonyEventDtoBase
    {
        public Guid EventGuid { get; set; }

        public Guid CallGuid { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
