namespace SoldeTor.Utility.ClientApiDtos
{
    /// <summary>
    /// Wire form of a contact in the full contact replies. Nothing reads its fields, so it
    /// declares none.
    /// </summary>
    public class ContactItem
    {
        public ContactItem()
        {
        }
    }
}
