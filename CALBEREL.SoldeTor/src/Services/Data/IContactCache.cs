/*
 * Per-source contact cache: contacts and a CacheStatus are saved and loaded by
 * ContactLite.SourceType. Because the status is nullable, it may come back as null, and every call
 * accepts an optional cancellation token.
 */
using CALBEREL.SoldeTor.Storage;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    public interface IContactCache
    {
        Task<IEnumerable<ContactLite>> LoadContactsAsync(ContactLite.SourceType sourceType, CancellationToken ct = default);
        Task<CacheStatus?> GetCacheStatusAsync(ContactLite.SourceType sourceType, CancellationToken ct = default);
        Task SaveContactsAsync(ContactLite.SourceType sourceType, IEnumerable<ContactLite> contacts, CacheStatus cacheStatus, CancellationToken ct = default);
    }
}
