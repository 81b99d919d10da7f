/*
 * Reason attached to a WebRTC session state change; None is 0, so an unset reason reads as None,
 * and the other thirteen values run 1 through 13.
 */
namespace WebClientApi.Dto.WebRtcSession
{
    public enum WebRtcSessionStateReason
    {
        None = 0,
        ConnectFailed,
        ConnectTimeout,
        ConnectCanceled,
        TargetInvalid,
        TargetClosed,
        TargetDenied,
        ServiceDisconnected,
        ServiceFailed,
        ServiceDisposed,
        SessionDisposed,
        SessionDisconnected,
        MediaFailedOrDisconnected,
        OwnerInvalid,
    }
}
