/*
 * Supplies the device address book to the shared contact layer. Contacts are read through the
 * Xamarin.Contacts AddressBook after a runtime permission request and mapped to ContactLite
 * records. Contact photos are loaded as thumbnails, optionally scaled to a square and
 * JPEG-compressed into byte arrays. The base class calls the two protected overrides, while the
 * public photo overload lets callers choose size and quality. Photo loading checks the
 * ReadContacts status of the Device given to the base and never requests permission itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Services;
using CALBEREL.SoldeTor.Services.Data;
using Xamarin.Contacts;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Android.Contacts
{
    internal class DeviceContactSource : ContactSourceDevice
    {
        /// <summary>
        /// Builds a fresh ServicesDependencyContainer; the other constructor lets callers pass
        /// their own.
        /// </summary>
        public DeviceContactSource() : this(new ServicesDependencyContainer())
        {

        }

        /// <summary>
        /// The global Device.Instance, as set when this constructor runs, is what later photo
        /// permission checks use.
        /// </summary>
        public DeviceContactSource(IServicesDependencyContainer dependencies) : base(dependencies, CALBEREL.SoldeTor.Environment.Device.Instance)
        {

        }

        protected override async Task<IEnumerable<ContactLite>> LoadContactsFromDevice()
        {
            var addressBook = new AddressBook(Application.Context);
            // If the user refuses permission, the shared empty result is returned instead of an
            // exception.
            if (!(await addressBook.RequestPermission().ConfigureAwait(false)))
            {
                return ContactSourceBase.Empty;
            }
            // ToList reads and converts the whole address book here, before the method returns,
            // rather than lazily while the caller enumerates.
            return addressBook.AsEnumerable().Select(Convert).ToList();
        }

        protected override Task<byte[]> LoadContactPhotoFromDevice(string id)
        {
           // This is the path used by the base: the thumbnail keeps its own size and is compressed
           // at JPEG quality 85.
           return LoadContactPhotoFromDevice(id, null, 85);
        }

        public async Task<byte[]> LoadContactPhotoFromDevice(string id, int? size, int quality)
        {
            // Only an explicit Authorized status goes on; any other status yields null, the same
            // result as a contact without a photo.
            if (this.Device.ReadContacts != AuthorizationStatus.Authorized)
            {
                // Wir haben keine Berechtigung zur Kontaktsuche ...
                return null;
            }
            else
            {
                // Wir haben Berechtigung ...
                Contact contact = new AddressBook(Application.Context).Load(id);
                // The ?. covers a contact that could not be loaded, which leaves the bitmap null.
                Bitmap bitmap = contact?.GetThumbnail();
                if (bitmap != null && bitmap.ByteCount > 0)
                {
                    // ScaleBitmap may swap in a scaled copy and dispose the original, so
                    // compression and disposal below act on whichever bitmap the variable holds
                    // afterwards.
                    ScaleBitmap(ref bitmap, size);
                    var result = await GetBytesAsync(bitmap, quality).ConfigureAwait(false);
                    bitmap.Dispose();
                    return result;
                }
                else
                {
                    // Kontakt hat kein Bild ...
                    return null;
                }
            }
        }


        /// <summary>
        /// Maps a device contact to a ContactLite of the Device source type. HasPhoto is set true
        /// for each contact; whether a photo really exists shows only when the photo load returns
        /// bytes or null.
        /// </summary>
        public static ContactLite Convert(Contact contact)
        {
            ContactLite contactLite = new ContactLite(ContactLite.SourceType.Device, contact.Id)
            {
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                DisplayName = contact.DisplayName,
                HasPhoto = true
            };
            if (contact.Phones != null)
            {
                foreach (var phoneObj in contact.Phones)
                {
                    // Only the first number of each type is kept, except Other, which fills two
                    // slots. Later numbers and unlisted phone types are dropped. Example: Mobile
                    // A, Mobile B, Other C, Other D, Other E gives MobileNumber A, OtherNumber C
                    // and OtherNumber2 D.
                    switch (phoneObj.Type)
                    {
                        case PhoneType.Home:
                            if (contactLite.PrivateNumber == null) contactLite.PrivateNumber = phoneObj.Number;
                            break;
                        case PhoneType.Work:
                            if (contactLite.CompanyNumber == null) contactLite.CompanyNumber = phoneObj.Number;
                            break;
                        case PhoneType.Mobile:
                            if (contactLite.MobileNumber == null) contactLite.MobileNumber = phoneObj.Number;
                            break;
                        case PhoneType.Other:
                            if (contactLite.OtherNumber == null)
                            {
                                contactLite.OtherNumber = phoneObj.Number;
                            }
                            else if (contactLite.OtherNumber2 == null)
                            {
                                contactLite.OtherNumber2 = phoneObj.Number;
                            }
                            break;
                    }
                }
            }
            return contactLite;
        }

        /// <summary>
        /// Compresses into memory as JPEG at the given quality and returns the buffer's bytes; the
        /// bitmap is not disposed here, and the caller keeps ownership.
        /// </summary>
        public static async Task<byte[]> GetBytesAsync(Bitmap bitmap, int quality)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, quality, ms).ConfigureAwait(false);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Scales to a size-by-size square without keeping the aspect ratio, so a 96x64 thumbnail
        /// with size 120 becomes 120x120. A null size leaves the bitmap untouched. The parameter is
        /// passed by ref so the caller's variable points at the scaled copy once the original is
        /// disposed.
        /// </summary>
        public static void ScaleBitmap(ref Bitmap bitmap, int? size)
        {
            if (bitmap != null && size != null)
            {
                var scaled = Bitmap.CreateScaledBitmap(bitmap, (int)size, (int)size, false);
                // If scaling returns null, the original bitmap is kept and is not disposed.
                if (scaled != null)
                {
                    bitmap.Dispose();
                    bitmap = scaled;
                }
            }
        }
    }
}
