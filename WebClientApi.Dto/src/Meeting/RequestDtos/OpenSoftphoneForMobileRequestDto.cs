/*
 * Request to open a mobile softphone for a user's session.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class OpenSoftphoneForMobileRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }
    }
}
