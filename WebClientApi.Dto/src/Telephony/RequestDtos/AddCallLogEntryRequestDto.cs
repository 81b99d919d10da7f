/*
 * Request adding one text log entry to the call given by Guid.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class AddCallLogEntryRequestDto
    {
        public Guid CallGuid { get; set; }

        public string LogEntry { get; set; }
    }
}
