/*
 * Contact source backed by the persistent contact cache from the dependency container. A
 * non-forced load reads the cache first and uses it if its status carries this SourceName and is
 * within SyncInterval; otherwise, or after a cache read error, it loads from the source and writes
 * the result back. If that source load fails, cached contacts stored under this SourceName are
 * returned even when stale, and only when there are none does the error reach the base class. A
 * forced load skips the cache read and goes straight to the source, with no cached fallback.
 */
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    internal abstract class ContactSourceWithCache : ContactSourceBase
    {
        public abstract string SourceName { get; }

        protected ContactSourceWithCache(IServicesDependencyContainer dependencies, ContactLite.SourceType sourceType) : base(dependencies, sourceType) { }

        protected abstract Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContactsFromSource(CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// The name is checked first, so a cached entry written under a different source name is
        /// never valid, however recent its timestamp.
        /// </summary>
        protected override bool IsCacheStatusValid(CacheStatus cacheStatus)
        {
            if (!string.Equals(cacheStatus.SourceName, SourceName))
            {
                return false;
            }

            return base.IsCacheStatusValid(cacheStatus);
        }

        protected sealed override Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContacts(bool forceReload)
        {
            if (!forceReload)
            {
                return LoadContactsFromCacheOrSource();
            }
            else
            {
                return LoadContactsFromSourceAndSaveToCache();
            }
        }

        private async Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContactsFromCacheOrSource()
        {
            (CacheStatus? cacheStatus, IEnumerable<ContactLite> contacts) fromCache = (null, null);
            try
            {
                fromCache = await LoadFromCacheAsync().ConfigureAwait(false);
                if (IsCacheStatusValid(fromCache.cacheStatus))
                {
                    Dependencies.Log.Info2($"Cached data is still valid. Using contacts from cache (SourceType={SourceType}, TimeStamp='{fromCache.cacheStatus?.TimeStamp}' (UTC))." );
                    // The overload taking a nullable status returns false for null, so reaching
                    // this line means the status has a value.
                    return (fromCache.cacheStatus.Value, fromCache.contacts);
                }
            }
            catch (Exception e)
            {
                Dependencies.Log.Error2(e, $"Failed to load contacts from cache (SourceType={SourceType})");
            }

            // Reached both when the cached status is stale or from another source and when the
            // cache read threw.
            Dependencies.Log.Info2($"Cached contacts are out of date or failed to load. Trying to load contacts directly from source (SourceType={SourceType}).");
            try
            {
                return await LoadContactsFromSourceAndSaveToCache().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Dependencies.Log.Error2(e, $"Failed to load contacts from source (SourceType={SourceType}).");

                // The fallback ignores age: only a matching source name and a non-null list are
                // needed.
                if (string.Equals(fromCache.cacheStatus?.SourceName, SourceName) && fromCache.contacts != null)
                {
                    Dependencies.Log.Info2($"Using contacts from cache instead (SourceType={SourceType}).");
                    return (fromCache.cacheStatus.Value, fromCache.contacts);
                }

                Dependencies.Log.Warn2($"Failed to load contacts (SourceType={SourceType}).");
                // Rethrown to the base class, which logs it, returns false and keeps its previous
                // in-memory list.
                throw;
            }
        }

        private async Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContactsFromSourceAndSaveToCache()
        {
            (CacheStatus cacheStatus, IEnumerable<ContactLite> contacts) = await LoadContactsFromSource().ConfigureAwait(false);
            // The save task is not awaited, so the caller gets the contacts without waiting for
            // the write. SaveToCacheAsync catches its own errors, so a failed write shows only in
            // the log.
            SaveToCacheAsync(contacts, cacheStatus);

            return (cacheStatus, contacts);
        }

        private async Task<(CacheStatus? cacheStatus, IEnumerable<ContactLite> contacts)> LoadFromCacheAsync(CancellationToken ct = default(CancellationToken))
        {
            try
            {
                Dependencies.Log.Info2($"Trying to load contacts from cache (SourceType={SourceType})");
                CacheStatus? cacheStatus = await Dependencies.ContactCache.GetCacheStatusAsync(SourceType, ct).ConfigureAwait(false);
                IEnumerable<ContactLite> contacts = await Dependencies.ContactCache.LoadContactsAsync(SourceType, ct).ConfigureAwait(false);

                // Count() enumerates the loaded sequence once just to log its size.
                Dependencies.Log.Info2($"Contacts loaded from cache (SourceType={SourceType}): {contacts.Count()} Contacts, TimeStamp='{cacheStatus?.TimeStamp}' (UTC).");

                return (cacheStatus, contacts);
            }
            catch (Exception e)
            {
                Dependencies.Log.Error2(e);
                // Rethrown after logging, so LoadContactsFromCacheOrSource logs it again and moves
                // on to the source.
                throw;
            }
        }

        /// <summary>
        /// Exceptions never leave this method; the bool reports success, and the one caller shown
        /// discards it.
        /// </summary>
        private async Task<bool> SaveToCacheAsync(IEnumerable<ContactLite> contacts, CacheStatus cacheStatus, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                Dependencies.Log.Info2($"Trying to persist contacts to cache (SourceType={SourceType})");
                await Dependencies.ContactCache.SaveContactsAsync(SourceType, contacts, cacheStatus, ct).ConfigureAwait(false);
                Dependencies.Log.Info2($"Contacts persisted to cache (SourceType={SourceType}): {contacts.Count()} Contacts, TimeStamp='{cacheStatus.TimeStamp}' (UTC).");
                return true;
            }
            catch (Exception e)
            {
                Dependencies.Log.Error2(e);
                return false;
            }
        }
    }
}
