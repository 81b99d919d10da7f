/*
 * Acknowledges an SDP event for a user's call by event Guid, with IsError and Error to report a
 * failure.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class ConfirmSdpReceievedRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid CallGuid { get; set; }

        public Guid EventGuid { get; set; }

        public bool IsError { get; set; }

        public string Error { get; set; }
    }
}
