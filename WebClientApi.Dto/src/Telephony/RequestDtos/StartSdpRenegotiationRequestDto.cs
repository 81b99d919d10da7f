/*
 * Request to renegotiate a call's media by sending new SDP data for a user's session.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class StartSdpRenegotiationRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }

        public string SdpData { get; set; }
    }
}
