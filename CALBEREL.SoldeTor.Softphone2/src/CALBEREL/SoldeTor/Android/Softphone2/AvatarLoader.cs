/*
 * Turns avatar data from an IAvatarProvider into Android bitmaps for one contact at a time.
 * Request records the wanted id, clears old data and asks the provider. The provider's
 * AvatarResolved event stores data for that id and, when the image bytes hash differently from the
 * last ones, decodes them asynchronously and then raises AvatarBitmapAvailable. GetAvatarBitmap
 * hands over the cached bitmap and empties the cache, or decodes a fresh one from the stored data.
 * Dispose unsubscribes and disposes any cached bitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Services;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    internal sealed class AvatarLoader : IDisposable
    {
        private readonly IAvatarProvider _avatarProvider;
        private readonly ILogWithLevel _log;
        /// <summary>
        /// Hash of the last decoded image bytes, 0 when none. Request does not clear it, so a new
        /// contact's image with an equal hash skips the async decode and the event; GetAvatarBitmap
        /// still decodes it from _avatar.
        /// </summary>
        private int _lastHash;

        private string _requestedContactId = string.Empty;
        private AvatarData _avatar;

        private Bitmap _avatarBitmap;

        public AvatarLoader(IAvatarProvider avatarProvider, ILogWithLevel log)
        {
            _avatarProvider = avatarProvider ?? throw new ArgumentNullException(nameof(avatarProvider));
            _log = log ?? throw new ArgumentNullException(nameof(log));

            _avatarProvider.AvatarResolved += OnAvatarResolved;
        }

        public event EventHandler<string> AvatarBitmapAvailable;

        public void Request(string contactId)
        {
            // Repeating the same id, compared case-sensitively, changes nothing.
            if (string.Equals(contactId, _requestedContactId)) return;

            _requestedContactId = contactId;
            _avatar = AvatarData.Empty;
            SetBitmap(null);

            // A null or empty id clears the state without asking the provider.
            if (!string.IsNullOrEmpty(contactId))
                _avatarProvider.Request(contactId);
        }

        public Bitmap GetAvatarBitmap()
        {
            // The caller takes ownership of the returned bitmap; the next call decodes a new one.
            return Interlocked.Exchange(ref _avatarBitmap, null) ?? DecodeBitmap(_avatar);
        }

        #region Private Members

        private void OnAvatarResolved(object sender, AvatarData avatar)
        {
            // Results for any contact other than the current one are ignored, comparing ids
            // case-insensitively.
            if (!string.Equals(avatar.Id, _requestedContactId, StringComparison.InvariantCultureIgnoreCase))
                return;

            _avatar = avatar;

            if (avatar.Image is { Length: > 0 })
            {
                // Structural hash over the byte contents, so equal images in different arrays
                // match.
                var hash = ((IStructuralEquatable)avatar.Image).GetHashCode(EqualityComparer<byte>.Default);
                if (hash == _lastHash) return;
                _lastHash = hash;

                DecodeBitmapAsync(avatar)
                    .ContinueWith(_ => AvatarBitmapAvailable?.Invoke(this, avatar.Id));
            }
            else
            {
                _lastHash = 0;
            }
        }

        private void SetBitmap(Bitmap bmp) =>
            Interlocked.Exchange(ref _avatarBitmap, bmp)?.Dispose();

        private async Task DecodeBitmapAsync(AvatarData avatar)
        {
            try
            {
                var imageBytes = avatar.Image;
                
                if (imageBytes is not { Length: > 0 }) return;

                var bitmap = await BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length).ConfigureAwait(false);

                // The requested contact may have changed during decoding; a stale bitmap is
                // disposed instead of cached.
                if (!string.Equals(avatar.Id, _requestedContactId, StringComparison.InvariantCultureIgnoreCase))
                {
                    bitmap?.Dispose();
                    return;
                }

                SetBitmap(bitmap);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private Bitmap DecodeBitmap(AvatarData avatar)
        {
            try
            {
                var imageBytes = avatar.Image;
                
                // Synchronous decode; the caller owns the result, and decode errors are logged and
                // give null.
                return imageBytes is { Length: > 0 }
                    ? BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length)
                    : null;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return null;
        }

        public void Dispose()
        {
            _avatarProvider.AvatarResolved -= OnAvatarResolved;
            SetBitmap(null);
        }

        #endregion
    }
}
