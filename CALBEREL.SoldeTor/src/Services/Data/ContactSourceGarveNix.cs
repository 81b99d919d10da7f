using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using JetBrains.Annotations;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    /// <summary>
    /// Is responsible for obtaining remote contacts in lite mode and provision of image data (avatars) for them.
    /// This class is only used internally by <see cref="ContactManagementService"/>.
    /// </summary>
    [UsedImplicitly]
    internal sealed class ContactSourceGarveNix : ContactSourceWithCache
    {
        /// <summary>
        /// Shared instance used by the service layer.
        /// </summary>
        public static readonly ContactSourceGarveNix Instance = new ContactSourceGarveNix(new ServicesDependencyContainer());

        /// <summary>The id of the current user on the server.</summary>
        public override string SourceName => Dependencies.ServerCommunication.UserId.ToString();

        public ContactSourceGarveNix(IServicesDependencyContainer dependencies)
            : base(dependencies, ContactLite.SourceType.GarveNix)
        {
            SyncInterval = TimeSpan.FromHours(24);    // the contacts on the server will be updated on a daily basis
        }

        #region Overrides

        protected sealed override async Task<(CacheStatus, IEnumerable<ContactLite>)> LoadContactsFromSource(
            CancellationToken ct = default)
        {
            Dependencies.Log.Info2($"Trying to load contacts from GarveNix server (SourceType={SourceType})");

            // The timestamp is taken before the request, so the cache status never claims data
            // newer than what the server returned.
            var timestamp = DateTime.UtcNow;
            var contacts = await Dependencies.ApiClient.GetContactListLiteAsync().ConfigureAwait(false);
            var status = new CacheStatus(SourceName, timestamp);

            Dependencies.Log.Info2($"Contacts loaded from GarveNix server (SourceType={SourceType}): " +
                $"{contacts.Count()} Contacts, TimeStamp='{timestamp}' (UTC).");

            // Clearing the cached self contact on every list load makes the next GetSelfContact
            // fetch it again, so it is refreshed at the same rate as the contact list.
            _selfContact = null;
            return (status, contacts);
        }

        /// <summary>
        /// Returns null rather than throwing when the avatar cannot be obtained, so one failing
        /// photo does not break contact loading.
        /// </summary>
        public override async Task<byte[]> GetContactPhoto(string id)
        {
            try
            {
                var avatar = await Dependencies.AvatarProvider.GetAvatarAsync(id,
                    acceptableCacheAge: _acceptableContactPhotoAge).ConfigureAwait(false);

                return avatar.Image;
            }
            catch (Exception ex)
            {
                Dependencies.Log.Error2(ex, $"Failed to get contact photo for user '{id}' (SourceType={SourceType})");
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Waits a random time within the given span and then updates the contacts if necessary.
        /// </summary>
        internal async Task<bool> UpdateContactsIfNecessary(TimeSpan timeSpan)
        {
            // The delay is drawn uniformly from zero up to timeSpan, so clients started together
            // do not all hit the server at once. timeSpan must stay under about 24.8 days, since
            // Convert.ToInt32 throws OverflowException beyond Int32.MaxValue milliseconds; a zero
            // span gives no delay.
            var randomIntervalToBeRealised =
                TimeSpan.FromMilliseconds(new Random().Next(Convert.ToInt32(timeSpan.TotalMilliseconds)));

            Dependencies.Log.Info2($"GarveNix contact list update scheduled in '{randomIntervalToBeRealised}'");

            await Task.Delay(randomIntervalToBeRealised).ConfigureAwait(false);
            return await UpdateContactsIfNecessary().ConfigureAwait(false);
        }

        public Task<ContactLite> GetContactByUserGuid(Guid userOrContactGuid)
        {
            return Dependencies.ApiClient.GetContactItemLiteAsync(userOrContactGuid);
        }

        private ContactLite _selfContact;
        public async Task<ContactLite> GetSelfContact()
        {
            // Not synchronized: concurrent first calls may each query the server, and the last
            // result wins.
            if (_selfContact == null)
            {
                _selfContact = await Dependencies.ApiClient.GetContactItemLiteAsync(Dependencies.ServerCommunication.UserId).ConfigureAwait(false);
            }

            return _selfContact;
        }

        #region Privates

        /// <summary>
        /// If the requested picture is not available and needs to fetched from the network,
        /// there is a grace time, in which we may use the previous picture without blocking.
        /// </summary>
        private readonly TimeSpan _acceptableContactPhotoAge = TimeSpan.FromMinutes(10);

        #endregion
    }

    public readonly struct CacheStatus
    {
        public readonly string SourceName;
        public readonly DateTime TimeStamp;

        public CacheStatus(string name, DateTime timestamp)
        {
            SourceName = name;
            TimeStamp = timestamp;
        }
    }
}
