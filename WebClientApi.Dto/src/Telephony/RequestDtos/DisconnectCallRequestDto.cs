/*
 * Request for a user's session to disconnect the call given by Guid.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class DisconnectCallRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }
    }
}
