namespace CALBEREL.SoldeTor.Localization
{
    /// <summary>
    /// Defines the level of messages
    /// </summary>
    public enum MessageLevel
    {
        /// <summary>
        /// Level of informational messages
        /// </summary>
        Info = 1,

        /// <summary>
        /// Level of warning messages
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Level of error messages
        /// </summary>
        Error = 3
    }
}
