/*
 * Telephony event reporting a new mute state, named by the MuteStateChanged constant.
 */
namespace WebClientApi.Dto.Telephony.Events
{
    public class MuteStateChangedDto : TelephonyEventDtoBase
    {       
        public override string EventName => TelephonyEventNames.MUTE_STATE_CHANGED;

        public MuteState MuteState { get; set; }
    }
}
