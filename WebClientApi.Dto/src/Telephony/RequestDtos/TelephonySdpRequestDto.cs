/*
 * Sends SDP data for a call in reply to an event Guid, with IsError and Error to report a failure
 * instead.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class TelephonySdpRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid CallGuid { get; set; }

        public Guid EventGuid { get; set; }

        public string SdpData { get; set; }

        public bool IsError { get; set; }

        public string Error { get; set; }
    }
}
