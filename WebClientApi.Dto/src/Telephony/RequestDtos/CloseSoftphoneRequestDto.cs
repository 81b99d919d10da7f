/*
 * Request to close the softphone of a user's given session.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class CloseSoftphoneRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
