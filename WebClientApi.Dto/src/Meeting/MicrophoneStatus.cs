/*
 * Microphone state; Off is 0 and default, and MutedByModerator is 2.
 */
namespace WebClientApi.Dto.Meeting
{
    public enum MicrophoneStatus
    {
        Off = 0,
        On,
        MutedByModerator
    }
}
