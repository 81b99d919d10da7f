/*
 * Telephony mute flag, separate from the Meeting MuteState but with identical values.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum MuteState
    {
        Off = 0,
        On
    }
}
