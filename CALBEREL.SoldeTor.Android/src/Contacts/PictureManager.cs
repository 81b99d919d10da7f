/*
 * Builds serialized contact pictures for the shared PictureManager by loading each requested
 * contact's photo from the device address book. Each id is handled on its own: its photo is loaded
 * synchronously at the shared picture size and JPEG quality 85, then stored under the native
 * source prefix. A failure for one id is logged and skipped, so the other ids are still processed.
 * A failure outside the loop, or disabled device contacts, returns whatever was collected up to
 * that point.
 */
using System;
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;

namespace CALBEREL.SoldeTor.Android.Contacts
{
    public class PictureManager : CALBEREL.SoldeTor.Contacts.PictureManager
    {
        /// <summary>
        /// Keys are the contacts' SourceIds ("Native-" plus the contact id); an empty result means
        /// contacts are turned off or nothing could be loaded.
        /// </summary>
        public override Dictionary<string, string> GetContactPictures(IEnumerable<string> contactIds)
        {
            Dictionary<string, string> pictures = new Dictionary<string, string>();

            try
            {
                Android.Contacts.DeviceContactSource contacts = new DeviceContactSource();
                // When device contacts are turned off, no photo is loaded and the empty dictionary
                // is returned.
                if (!contacts.DeviceContactsEnabled)
                {
                    return pictures;
                }
                foreach (var contactId in contactIds)
                {
                    try
                    {
                        // .Result blocks the calling thread until the photo task finishes; its
                        // exceptions arrive wrapped in an AggregateException and are caught by the
                        // inner handler.
                        byte[] picture = contacts.LoadContactPhotoFromDevice(contactId, Base.Contacts.PICTURE_SIZE, 85).Result;
                        string key = ContactSources.Native + "-" + contactId;
                        // A null picture, from missing permission or a contact without a photo, is
                        // passed to the serializer as well, and whatever it returns is stored.
                        string value = PictureSerializer.Serialize(picture, ImageFormat.Bytes);
                        // A duplicate id in contactIds makes Add throw; the inner catch logs it
                        // and the first entry stays.
                        pictures.Add(key, value);
                    }
                    catch (Exception exception)
                    {
                        LogUncategorized.Instance.Write(() => $"PictureManager.GetContactPictures failed to load picture for local contact '{contactId}'", exception);
                    }
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "PictureManager failed to GetContactPictures", exception);
            }

            return pictures;
        }
    }
}
