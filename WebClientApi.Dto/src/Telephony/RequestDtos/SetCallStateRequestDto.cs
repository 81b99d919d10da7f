/*
 * Request to set the state of one call within a user's session.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class SetCallStateRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }

        public CallState CallState { get; set; }
    }
}
