/*
 * Ping event carrying an event Guid, server info text and an array of session Guids.
 */
using System;

namespace WebClientApi.Dto.Telephony.Events
{
    public class PingDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.PING;

        public Guid EventGuid { get; set; }
        
        public string ServerInfo { get; set; }

        public Guid[] SessionGuids { get; set; }
    }
}
