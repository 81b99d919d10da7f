/*
 * Acknowledges a ping by its event Guid for a user session, adding client info text.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class ConfirmPingReceivedRequestDto
    {
        public Guid EventGuid { get; set; }

        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public string ClientInfo { get; set; }
    }
}
