/*
 * Contact source for the device address book. It sets SyncInterval to one minute and gates both
 * contact loading and photo lookup on DeviceContactsEnabled, which needs the contact-search
 * setting on and device contact permission not denied. Subclasses implement only the raw device
 * reads. Each load is stamped with the current UTC time and an empty source name, so the base
 * class reuses it for a minute.
 */
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.Data
{
    public abstract class ContactSourceDevice : ContactSourceBase
    {
        /// <summary>
        /// Settable static reference; it stays null until some code assigns it.
        /// </summary>
        public static ContactSourceDevice Instance { get; set; }

        protected IDevice Device { get; }

        /// <summary>
        /// Only an explicit Denied disables reading; every other authorization status counts as
        /// enabled.
        /// </summary>
        public bool DeviceContactsEnabled => Settings.Settings.SearchContacts && Device.ReadContacts != AuthorizationStatus.Denied;

        public ContactSourceDevice(IServicesDependencyContainer dependencies, IDevice device = null) : base(dependencies, ContactLite.SourceType.Device)
        {
            SyncInterval = TimeSpan.FromMinutes(1);
            Device = device ?? Environment.Device.Instance;
        }

        protected abstract Task<IEnumerable<ContactLite>> LoadContactsFromDevice();

#pragma warning disable CC0091 // Use static method
        protected sealed override async Task<(CacheStatus cacheStatus, IEnumerable<ContactLite> contacts)> LoadContacts(bool forceReload)
#pragma warning restore CC0091 // Use static method
        {
            if (DeviceContactsEnabled)
            {
                IEnumerable<ContactLite> result = await LoadContactsFromDevice().ConfigureAwait(false);
                // The timestamp is taken after the device read, so the one-minute freshness window
                // starts when loading finishes.
                return (new CacheStatus(string.Empty, DateTime.UtcNow), result);
            }

            // When disabled, an empty list gets a fresh timestamp, so the base class treats it as
            // valid and does not check again until the minute passes.
            return (new CacheStatus(string.Empty, DateTime.UtcNow), Empty);
        }

        protected abstract Task<byte[]> LoadContactPhotoFromDevice(string id);

        public sealed override async Task<byte[]> GetContactPhoto(string id)
        {
            if (!DeviceContactsEnabled)
            {
                return null;
            }

            try
            {
                return await LoadContactPhotoFromDevice(id).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Dependencies.Log.Error2(e, $"Failed to get contact photo for user '{id}' (SourceType={SourceType})");
                // Photo errors are logged and become null, the same result callers get when device
                // contacts are disabled.
                return null;
            }
        }
    }
}
