namespace CALBEREL.SoldeTor.UI.ViewItems
{
    /// <summary>
    /// Item for contactList
    /// </summary>
    public class ViewItemContact : ViewItemBase
    {
        /// <summary>
        /// Gets or sets the title suffix.
        /// </summary>
        public string TitleSuffix { get; set; }
        /// <summary>
        /// Gets or sets the info view visibility.
        /// </summary>
        public bool IsInfoViewVisible { get; set; }
        /// <summary>
        /// Gets or sets the custom number visiblity.
        /// </summary>
        public bool IsCustomNumberVisible { get; set; }
        /// <summary>
        /// Title for information view.
        /// </summary>
        public string InfoTitle { get; set; }
    }
}
