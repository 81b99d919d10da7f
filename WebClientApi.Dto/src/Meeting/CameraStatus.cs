/*
 * Camera on/off state; Off is 0 and so the default.
 */
namespace WebClientApi.Dto.Meeting
{
    public enum CameraStatus
    {
        Off = 0,
        On,
    }
}
