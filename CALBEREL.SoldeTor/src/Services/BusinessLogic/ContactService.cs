/*
 * Merges contacts from several contact sources behind one service and tracks presence for one
 * selected contact through the API client. Contact lookups and updates go to every source at once,
 * while a photo comes from the first source of the requested type. Presence calls use
 * SelectedContact together with the subscription id stored by SubscribePresence, so subscribing
 * has to come before unsubscribing.
 */
namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Data;
    using global::SoldeTor.Utility.API;
    using global::SoldeTor.Utility.Server;
    using global::SoldeTor.Utility.Server.Models;
    using Xamarin.Forms;

    internal class ContactService : IContactService
    {
        private readonly IServicesDependencyContainer _dependencies;

        public static readonly ContactService Instance;
        private readonly IContactSource[] _contactSources;
        private IApiClient _apiClient => _dependencies.ApiClient;

        static ContactService()
        {
            // The shared instance queries the ContactSourceGarveNix source before the device
            // source, and GetContacts keeps that order in its results.
            Instance = new ContactService(new ServicesDependencyContainer(), ContactSourceGarveNix.Instance, ContactSourceDevice.Instance);
        }

        /// <summary>
        /// Rejects a null container, a null array or any null source, so the other methods can call
        /// every source without checks. An empty array is allowed.
        /// </summary>
        public ContactService(IServicesDependencyContainer dependencies, params IContactSource[] contactSources)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _contactSources = contactSources ?? throw new ArgumentNullException(nameof(contactSources));
            if (_contactSources.Contains(null)) throw new ArgumentException("Contact sources contains null value", nameof(contactSources));
        }


        /// <summary>
        /// Task.WhenAll keeps the sources' order, so results are flattened source by source. If any
        /// source fails, the whole call fails.
        /// </summary>
        public async Task<IEnumerable<ContactLite>> GetContacts(string searchTerm = null)
        {
            return (await Task.WhenAll(_contactSources.Select(s => s.GetContacts(searchTerm)))
                    .ConfigureAwait(false))
                .SelectMany(r => r);
        }
        /// <summary>
        /// Returns true only if every source reports success. With no sources, All yields true.
        /// </summary>
        public async Task<bool> UpdateContacts()
        {
            return (await Task.WhenAll(_contactSources.Select(s => s.UpdateContacts()))
                    .ConfigureAwait(false))
               .All(success => success);
        }

        /// <summary>
        /// Returns null when no source has the requested type or that source has no photo. The
        /// stream factory creates a new MemoryStream over the same bytes each time the image is
        /// loaded.
        /// </summary>
        public async Task<ImageSource> GetContactPhoto(ContactLite.SourceType sourceType, string id)
        {
            var contactSource = _contactSources.FirstOrDefault(s => s.SourceType == sourceType);
            if (contactSource != null)
            {
                var imageData = await contactSource.GetContactPhoto(id).ConfigureAwait(false);
                if (imageData != null)
                    return ImageSource.FromStream(() => new MemoryStream(imageData));
            }

            return null;
        }

        /// <summary>
        /// Returns null without calling the API when no contact is selected. Otherwise it stores
        /// the returned subscription id for UnsubscribePresence.
        /// </summary>
        public async Task<PresenceItem> SubscribePresence()
        {
            if (SelectedContact != null)
            {
                try
                {
                    var ev = await _apiClient.SubscribePresenceAsync(SelectedContact);
                    SelectedContactSubscriptionId = ev.SubscriptionId;
                    return ev.PresenceItem;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return null;
        }
        public async Task<bool> UnsubscribePresence()
        {
            // An id of 0 is treated as no subscription and gives false without an API call.
            if (SelectedContact != null && SelectedContactSubscriptionId > 0)
            {
                try
                {
                    return await _apiClient.UnsubscribePresenceAsync(SelectedContactSubscriptionId);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return false;
        }

        public ContactLite SelectedContact { get; set; }

        public ulong SelectedContactSubscriptionId { get; set; }
    }
}
