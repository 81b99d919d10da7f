/*
 * Keep-alive request for the softphone of a user's session.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class KeepSoftphoneAliveRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
