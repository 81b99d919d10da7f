/*
 * Wraps a contact database keyed by source type. Status and contact reads pass straight through to
 * the database. Saving replaces one source's contacts and its cache status under a one-permit
 * semaphore, so that concurrent saves through the same instance run their clear, insert and status
 * steps one whole save at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.DataBase.Contacts;
using SoldeTor.Utility.Server.Models;


namespace CALBEREL.SoldeTor.Services.Data
{
    public class ContactCache : IContactCache
    {
        public static readonly IContactCache Instance = new ContactCache();

        private readonly IContactItems _database;

        private readonly SemaphoreSlim _sema;

        public ContactCache() : this(new ContactItems()) { }

        public ContactCache(IContactItems database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            // A count of one makes this a mutex that, unlike lock, can be held across the awaits
            // in SaveContactsAsync.
            _sema = new SemaphoreSlim(1);
        }

        public Task<CacheStatus?> GetCacheStatusAsync(ContactLite.SourceType sourceType, CancellationToken ct = default(CancellationToken))
        {
            return _database.GetCacheStatusAsync(sourceType);
        }

        public Task<IEnumerable<ContactLite>> LoadContactsAsync(ContactLite.SourceType sourceType, CancellationToken ct)
        {
            return _database.GetAllAsync(sourceType);
        }

        public async Task SaveContactsAsync(ContactLite.SourceType sourceType, IEnumerable<ContactLite> contacts, CacheStatus cacheStatus, CancellationToken ct = default(CancellationToken))
        {
            // Cancellation applies only while waiting for the permit; once inside, the three steps
            // run until done or until the first exception.
            await _sema.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Clearing first means the inserted list replaces the source's previous contacts
                // rather than adding to them, and the status is written last, after the contacts
                // it describes.
                await _database.ClearAsync(sourceType).ConfigureAwait(false);
                await _database.InsertAsync(contacts).ConfigureAwait(false);
                await _database.SetCacheStatusAsync(sourceType, cacheStatus).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a failed clear, insert or status write still frees the
                // permit; otherwise every later save would wait forever.
                _sema.Release();
            }
        }
    }
}
