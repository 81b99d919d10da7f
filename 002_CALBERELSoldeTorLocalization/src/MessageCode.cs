namespace CALBEREL.SoldeTor.Localization
{
    /// <summary>
    /// Defines the codes of the messages displayed to the user.
    /// </summary>
    [System.Flags]
    public enum MessageCode
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        NoError = 0,

        /// <summary>
        /// A proper connection could not be established.
        /// </summary>
        PoorConnection = 1,
        /// <summary>
        /// Each code is a distinct power of two, so several can be combined with bitwise OR in one
        /// value; a new code must take the next unused bit (65536), or combined values become
        /// ambiguous.
        /// </summary>
        CallRejected = 2,
        CallCannotConnect = 4,
        ConnectionLost = 8,
        PoorSignallingConnection = 16,
        ApiError = 32,
        NoAnswer = 64,
        GeneralError = 128,
        NoMicrophone = 256,
        ConsultationFailed = 512,
        SoftphoneNotFound = 1024,
        SoftphoneNotInService = 2048,
        CallNotFound = 4096,
        InvalidCallStateCapability = 8192,
        InvalidDestinationNumber = 16384,
        /// <summary>
        /// The highest code; the sixteen bits set together give 65535.
        /// </summary>
        OutboundCallFailed = 32768,
    }
}
