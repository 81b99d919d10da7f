/*
 * Disconnect failure reasons; values 1 to 3 match DialFailure's numbering.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum DisconnectFailure
    {
        Failed = 1,
        SoftphoneNotInitialized,
        SoftphoneNotInService
    }
}
