/*
 * Lists the views a contact can be requested in, with implicit values 0 to 3, where Unknown is 3.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    public enum ContactViews
    {
        Contact,
        JournalItem,
        Presence,

        Unknown
    }
}
