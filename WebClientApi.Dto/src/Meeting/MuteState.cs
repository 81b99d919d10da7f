/*
 * Meeting mute flag; Off is 0, so unset values read as Off.
 */
namespace WebClientApi.Dto.Meeting
{
    public enum MuteState
    {
        Off = 0,
        On,
    }
}
