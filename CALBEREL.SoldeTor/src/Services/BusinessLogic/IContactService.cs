/*
 * Contact operations: search with an optional term, refresh, photo lookup by source and id as an
 * ImageSource, and presence subscribe and unsubscribe.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;


namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    public interface IContactService
    {
        Task<IEnumerable<ContactLite>> GetContacts(string searchTerm = null);
        Task<bool> UpdateContacts();
        Task<Xamarin.Forms.ImageSource> GetContactPhoto(ContactLite.SourceType sourceType, string id);
        Task<PresenceItem> SubscribePresence();
        Task<bool> UnsubscribePresence();
    }

}
