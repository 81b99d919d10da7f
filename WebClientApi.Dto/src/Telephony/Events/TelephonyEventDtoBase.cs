/*
 * Root of telephony events; concrete subclasses must supply EventName, and all share UserGuid.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public abstract class TelephonyEventDtoBase
    {
        public abstract string EventName { get; }

        public Guid UserGuid { get; set; }
    }
}
