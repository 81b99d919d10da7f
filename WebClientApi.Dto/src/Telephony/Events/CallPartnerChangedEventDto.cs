/*
 * Telephony event reporting a call's new partner name and number; its EventName is the
 * CallPartnerChanged constant.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public class CallPartnerChangedEventDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.CALL_PARTNER_CHANGED;

        public Guid CallGuid { get; set; }

        public string PartnerName { get; set; }

        public string PartnerNumber { get; set; }
    }
}
