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
        SoftPhone = 0
    }
}
