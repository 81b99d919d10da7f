/*
 * Carries new SDP data to renegotiate one call in a user's session.
 */
using System;

namespace WebClientApi.Dto.Telephony
{
    public class StartSdpRenegotiationDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }

        public string SdpData { get; set; }
    }
}
