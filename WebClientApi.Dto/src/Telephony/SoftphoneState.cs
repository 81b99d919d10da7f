namespace WebClientApi.Dto.Telephony
{
    public enum SoftphoneState
    {
        /// <summary>
        /// OutOfService is zero, so an unset state reads as unavailable.
        /// </summary>
        OutOfService = 0,
        InService,
        /// <summary>
        /// No softphone has been opened yet; a local starting value, not sent by the server.
        /// </summary>
        NotCreated,
        SpLineOutOfService = OutOfService,
        SpLineInService = InService
    }
}
