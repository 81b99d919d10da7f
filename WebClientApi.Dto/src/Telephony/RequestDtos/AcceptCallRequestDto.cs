/*
 * Request for a user's session to accept the call with the given Guid.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class AcceptCallRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }
    }
}
