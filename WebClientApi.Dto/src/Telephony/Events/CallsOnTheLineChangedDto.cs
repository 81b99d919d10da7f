/*
 * Event carrying an array of CallDto for the calls on a user's line.
 */
using WebClientApi.Dto.Telephony.ReplyDtos;

namespace WebClientApi.Dto.Telephony.Events
{
    public class CallsOnTheLineChangedDto : TelephonyEventDtoBase
    {
        public override string EventName => TelephonyEventNames.CALL_ON_THE_LINE_CHANGED;

        public CallDto[] Calls { get; set; }
    }
}
