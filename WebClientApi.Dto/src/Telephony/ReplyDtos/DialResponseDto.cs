/*
 * Reply to a dial request returning the new call's Guid.
 */
using System;

namespace WebClientApi.Dto.Telephony.ReplyDtos
{
    public class DialResponseDto
    {
        public Guid CallGuid { get; set; }
    }
}
