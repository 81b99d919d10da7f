namespace WebClientApi.Dto.Telephony
{
    public enum SoftphoneState
    {
        /// <summary>
        /// OutOfService is zero, so an unset state reads as unavailable.
        /// </summary>
        OutOfService = 0,
        InService
    }
}
