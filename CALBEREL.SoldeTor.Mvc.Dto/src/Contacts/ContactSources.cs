namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    /// <summary>
    /// Contacts is 0, so an unset value reads as Contacts. Contact's constructor sets User instead.
    /// </summary>
    public enum ContactSources
    {
        Contacts,
        User,
        VDir,

        Unknown,

        /// <summary>
        /// The device address book.
        /// </summary>
        Native,

        // Older names of the same values.
        PhoneBook = Native,
        Uncategorized = Unknown
    }
}
