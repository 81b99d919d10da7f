/*
 * Call states; Unknown is 0 and the default, and the others run 1 through 10.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum CallState
    {
        Unknown = 0,
        Dialing,
        Signalling,
        Connected,
        OnHold,
        Idle,
        New,
        Busy,
        Dialtone,
        Disconnected,
        Failed
    }
}
