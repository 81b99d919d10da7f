/*
 * WebRTC session lifecycle states; New is 0 and so the default.
 */
namespace WebClientApi.Dto.WebRtcSession
{
    public enum WebRtcSessionState
    {
        New = 0,
        Connecting,
        Connected,
        Failed,
        Disconnected,
    }
}
