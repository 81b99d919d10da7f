/*
 * Call accept failure reasons, numbered from 1; 0 matches no member.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum AcceptFailure
    {
        Failed = 1,
        SoftphoneNotInitialized,
        SoftphoneNotInService,
        CallAlreadyAccepted
    }
}
