/*
 * Base class for contact sources that keeps an in-memory contact list and a cache status and
 * reloads them lazily. GetContacts first calls UpdateContactsIfNecessary, which does a non-forced
 * load when nothing has been loaded yet and a forced load when the status is older than
 * SyncInterval, and then filters the list by the search term. Subclasses supply LoadContacts and
 * GetContactPhoto. The private UpdateContacts replaces the list and status only after a successful
 * load, so if a load throws, the previous list and status stay in place.
 */
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    public abstract class ContactSourceBase : IContactSource
    {
        protected ContactSourceBase(IServicesDependencyContainer dependencies, ContactLite.SourceType sourceType)
        {
            Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            SourceType = sourceType;
        }
        /// <summary>
        /// Shared empty sequence used as the initial list and as the fallback when a load returns
        /// null contacts.
        /// </summary>
        public static readonly IEnumerable<ContactLite> Empty = Enumerable.Empty<ContactLite>();

        public ContactLite.SourceType SourceType { get; }
        /// <summary>
        /// Left at its default of zero, no past timestamp is younger than the interval, so every
        /// GetContacts call would force a reload.
        /// </summary>
        public TimeSpan SyncInterval { get; set; }
        /// <summary>
        /// Null until the first load completes; UpdateContactsIfNecessary uses null to choose a
        /// non-forced first load.
        /// </summary>
        public CacheStatus? CacheStatus { get; private set; }
        protected IServicesDependencyContainer Dependencies { get; }

        private IEnumerable<ContactLite> _contacts = Empty;

        public abstract Task<byte[]> GetContactPhoto(string id);

        public async Task<IEnumerable<ContactLite>> GetContacts(string searchTerm = null)
        {
            await UpdateContactsIfNecessary().ConfigureAwait(false);

            return SearchContacts(searchTerm);
        }
        /// <summary>
        /// Always forces a reload, whatever the current status says.
        /// </summary>
        public Task<bool> UpdateContacts()
        {
            Dependencies.Log.Info2($"Update contacts (SourceType={SourceType}) by external request." );
            return UpdateContacts(forceReload: true);
        }

        private IEnumerable<ContactLite> SearchContacts(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return _contacts;
            }

            var filter = new ContactSearch(searchTerm);
            return filter.Filter(_contacts);
        }

        protected bool IsCacheStatusValid(CacheStatus? cacheStatus)
        {
            if (cacheStatus == null)
            {
                return false;
            }

            return IsCacheStatusValid(cacheStatus.Value);
        }

        protected virtual bool IsCacheStatusValid(CacheStatus cacheStatus)
        {
            // Example: with SyncInterval one minute, a timestamp 30 seconds old gives 30s < 60s
            // and is valid; at 90 seconds old it is invalid and the next GetContacts forces a
            // reload.
            return DateTime.UtcNow - cacheStatus.TimeStamp < SyncInterval;
        }

        protected abstract Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContacts(bool forceReload);

        protected Task<bool> UpdateContactsIfNecessary()
        {
            if (CacheStatus == null)
            {
                Dependencies.Log.Info2($"Load contacts (SourceType={SourceType}).");
                return UpdateContacts(forceReload: false);
            }
            if (!IsCacheStatusValid(CacheStatus))
            {
                Dependencies.Log.Info2($"Contacts are outdated (SourceType={SourceType}, TimeStamp='{CacheStatus?.TimeStamp}' (UTC)). Trying to update.");
                return UpdateContacts(forceReload: true);
            }

            // The status is present and fresh, so no load happens and the existing list is
            // searched.
            return Task.FromResult(result: true);
        }

        private async Task<bool> UpdateContacts(bool forceReload)
        {
            try
            {
                (CacheStatus cacheStatus, IEnumerable<ContactLite> contacts) = await LoadContacts(forceReload).ConfigureAwait(false);
                // Null contacts become Empty, so SearchContacts and filtering never enumerate
                // null.
                _contacts = contacts ?? Empty;
                CacheStatus = cacheStatus;

                // The list is already replaced here; the result only reports whether the new
                // status is fresh, so a source returning an old timestamp yields false.
                return IsCacheStatusValid(cacheStatus);
            }
            catch (Exception e)
            {
                // Errors are logged and turned into false; GetContacts then searches whatever list
                // was there before.
                Dependencies.Log.Error2(e);
                return false;
            }
        }
    }
}
