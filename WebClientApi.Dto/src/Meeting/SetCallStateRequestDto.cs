/*
 * Request to set one call's state within a user's session, all parties identified by Guid.
 */
using System;

using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.Meeting
{
    public class SetCallStateRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid CallGuid { get; set; }

        public CallState CallState { get; set; }
    }
}
