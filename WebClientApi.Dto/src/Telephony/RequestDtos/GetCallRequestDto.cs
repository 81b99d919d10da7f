/*
 * Request for one call's details by Guid within a user's session.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class GetCallRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }
    }
}
