namespace CALBEREL.SoldeTor.Localization
{
    /// <summary>
    /// Defines the source of error messages
    /// </summary>
    public enum MessageSource
    {
        /// <summary>
        /// Messages from Client
        /// </summary>
        SoftPhone = 0,

        /// <summary>
        /// The app's own messages: the same source as SoftPhone.
        /// </summary>
        App = SoftPhone
    }
}
