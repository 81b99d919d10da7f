/*
 * Request to open a softphone for the given user and session.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class OpenSoftphoneRequestDto
    {
        public Guid UserGuid { get; set; }
        
        public Guid SessionGuid { get; set; }
    }
}
