/*
 * Internal contract for one contact source, tagged by SourceType, that searches, refreshes and
 * returns contact photos as raw bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    interface IContactSource
    {
        ContactLite.SourceType SourceType { get; }
        Task<IEnumerable<ContactLite>> GetContacts(string searchTerm = null);
        Task<bool> UpdateContacts();
        Task<byte[]> GetContactPhoto(string id);
    }
}
