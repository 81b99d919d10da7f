/*
 * Reply returning the Guid of a session.
 */
using System;

namespace WebClientApi.Dto.User
{
    public class SessionGuidResponseDto
    {
        public Guid SessionGuid { get; set; }
    }
}
