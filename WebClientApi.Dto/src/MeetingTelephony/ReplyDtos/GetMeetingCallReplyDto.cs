/*
 * Reply giving a meeting call's current call and mute states.
 */
using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.MeetingTelephony.ReplyDtos
{
    public class GetMeetingCallReplyDto
    {
        public CallState CallState { get; set; }
    
        public MuteState MuteState { get; set; }
    }
}
