/*
 * Request for a user's session to dial the given number.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class DialRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public string Number { get; set; }
    }
}
