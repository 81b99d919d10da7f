using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.DataBase.Pictures;
using CALBEREL.SoldeTor.Logging;
using JetBrains.Annotations;
using SoldeTor.Softphone.Core.Services;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    /// <summary>
    ///   Optimized for GUI use. This class allows you to request an avatar (in form of a byte array)
    ///   for a particular contact without the to wait for a server response. The avatar is obtained
    ///   from the data base, which is initialized on the first call. If the avatar has changed on
    ///   the server (usually because the user changed it), then the new image is queried from the
    ///   server and an event is raised to signal the change. 
    /// </summary>
    [PublicAPI]
    public class AvatarService : IAvatarProvider
    {
        private readonly IApiClient _apiClient;
        private readonly ILogWithLevel _log;
        private readonly IPictures _cache;
        private readonly IPictureSerializer _pictureSerializer;

        private EventHandler<AvatarData> _AvatarResolvedEvent;

        private const ImageFormat ServerImageFormat = ImageFormat.jpeg;

        private readonly ConcurrentDictionary<string, byte> _pendingRequests = new();

        public static AvatarService Instance { get; } =
            new(ServerCommunicationManagement.Instance.ApiClient, Pictures.Instance,
                new PictureSerializer(), new LogAdapterWithLevel(LogUncategorized.Instance));

        public AvatarService(IApiClient apiClient, IPictures cache, IPictureSerializer pictureSerializer,
                             ILogWithLevel log)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _pictureSerializer = pictureSerializer ?? throw new ArgumentNullException(nameof(pictureSerializer));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        #region IAvatarProvider

        event EventHandler<AvatarData> IAvatarProvider.AvatarResolved
        {
            add => _AvatarResolvedEvent += value;
            remove => _AvatarResolvedEvent -= value;
        }

        void IAvatarProvider.Request(string contactId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // This method should be very fast, so we don't create an actual task here
            // to ensure that as little as possible is executed on the caller's thread.
            // (Also so you can call this method without using await.) The code that
            // is make ready requests however, should and does run asynchronously.
            if (_pendingRequests.TryAdd(contactId, default))
            {
                Task.Run(async () =>
                {
                    _log.Info2($"Starting new avatar request for contactId '{contactId}'");
                    try
                    {
                        await LoadAvatarAsync(contactId, avatar =>
                        {
                            // The entry is removed before raising the event so that a handler that
                            // calls Request again starts a fresh load instead of being dropped as
                            // a duplicate.
                            if (_pendingRequests.TryRemove(avatar.Id, out _))
                                _log.Info2($"Removed avatar request for contactId '{avatar.Id}' from pending requests");

                            _log.Info2($"Invoking AvatarResolved event for contactId '{avatar.Id}'");
                            _AvatarResolvedEvent?.Invoke(this, avatar);
                        }, acceptableCacheAge: s_defaultAcceptableCacheAge).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log.Error2(ex);
                    }
                    finally
                    {
                        // Also removes the entry when loading threw or never invoked the callback;
                        // otherwise the id would stay pending and further requests for it would be
                        // ignored.
                        if (_pendingRequests.TryRemove(contactId, out _))
                            _log.Info2($"Removed avatar request for contactId '{contactId}' from pending requests");
                    }
                });
            }
        }

        #endregion

        #region Public methods

        private static readonly TimeSpan s_defaultAcceptableCacheAge = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Same as <see cref="LoadAvatarAsync"/> but returns the avatar instead of passing it to a callback.
        /// </summary>
        /// <returns>The contact's avatar if one was found, otherwise null.</returns>
        [CanBeNull]
        public async Task<AvatarData> GetAvatarAsync(string contactId, bool fromCacheOnly = false,
                                                     TimeSpan? acceptableCacheAge = null, CancellationToken ct = default)
        {
            // Stays null when nothing was found; with two callbacks, the later server result
            // overwrites the cached one.
            AvatarData result = default;
            await LoadAvatarAsync(contactId, avatar => result = avatar, fromCacheOnly,
                acceptableCacheAge, ct).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Loads the avatar for the specified user.
        /// </summary>
        /// <param name="id">the id of the user for which the avatar is to be loaded.</param>
        /// <param name="avatarLoadedCallback">the callback to invoke after the avatar is (successfully!) loaded</param>
        /// <param name="fromCacheOnly">
        /// Should the avatar be loaded from the cache only?
        /// If set to false and the avatar is not found in the cache, or if there is a different
        /// version on the server, then the server will also be queried afterwards.
        /// </param>
        /// <param name="acceptableCacheAge">
        /// Should a different version on the server exist, the version in the cache will be returned
        /// instead if it is not older than the specified age, or if the server cannot be reached.
        /// </param>
        /// <param name="ct"></param>
        /// <returns>
        /// The result of the avatar request.
        /// </returns>
        /// <remarks>
        /// <paramref name="avatarLoadedCallback"/> will be invoked after the avatar was loaded from the cache as well as
        /// after a newer version of the avatar was fetched from the server.
        /// </remarks>
        public async Task<LoadStatus_t> LoadAvatarAsync(string id, Action<AvatarData> avatarLoadedCallback = default,
                                                        bool fromCacheOnly = false, TimeSpan? acceptableCacheAge = null,
                                                        CancellationToken ct = default)
        {
            var status = LoadStatus_t.None;
            Picture picture = null;

            try
            {
                //
                // Try to load avatar from cache
                //
                try
                {
                    // @NOTE: ConfigureAwait is used to prevent a potential deadlock on Xamarin.iOS

                    _log.Info2($"Load Avatar from cache (id:'{id}')");
                    status |= LoadStatus_t.TriedFetchFromCache;
                    picture = await _cache.GetPictureAsync(id).ConfigureAwait(false);

                    if (picture == null)
                    {
                        status |= LoadStatus_t.NotFoundInCache;
                        _log.Info2($"Avatar not found in cache (id:'{id}')");
                    }
                    else
                    {
                        status |= LoadStatus_t.FoundInCache;
                        _log.Info2($"Avatar found in cache (id:'{id}', hash:'{picture?.Hash}', " +
                                   $"HasPicture={!String.IsNullOrEmpty(picture.Data)}, " +
                                   $"TimeStamp='{picture.TimeStamp}' (UTC))");
                    }
                }
                catch (Exception ex)
                {
                    status |= LoadStatus_t.FailedFetchFromCache;
                    _log.Error2(ex);
                }

                //
                // Return what we have so far
                //
                if (status.HasFlag(LoadStatus_t.FoundInCache))
                {
                    // The cached picture is delivered before any server round trip, so callers may
                    // get the callback twice: once with the cached image and once with a newer
                    // one.
                    OnPictureLoaded(id, picture, avatarLoadedCallback);
                }

                //
                // Check, if we are done get in case we don't want to, or don't need to, query the server
                //
                if (fromCacheOnly)
                    return status;

                // A cached picture younger than acceptableCacheAge ends the call without
                // contacting the server. A null age makes the comparison false, so the server is
                // always queried; for example, with 10 minutes a picture cached 4 minutes ago is
                // served as is.
                if (picture != null && DateTime.UtcNow - picture.TimeStamp is { } span &&
                    span <= acceptableCacheAge)
                    return status;

                // Cancellation is only observed here, after the cache step, so a cached picture
                // has already been delivered when cancellation throws.
                ct.ThrowIfCancellationRequested();

                //
                // Fetch avatar from server
                //
                try
                {
                    _log.Info2($"Load Avatar from server (id:'{id}', hash:'{picture?.Hash}')");
                    status |= LoadStatus_t.TriedFetchFromServer;
                    var result = await _apiClient.GetAvatarAsync(id, picture?.Hash).ConfigureAwait(false);
                    _log.Info2($"Received reply from server (id:'{id}', hash:'{picture?.Hash}'): " +
                               $"Result='{result.Result}', ImageData='{result.ImageData?.Length ?? 0}' bytes");

                    switch (result.Result)
                    {
                        case GetAvatarResult.Result_t.Success:
                        // "No photo" is taken as a new (empty) picture only when nothing was cached
                        // or the cached entry holds image data. A cached empty entry (no picture)
                        // with "no photo" falls to the next case and is only confirmed.
                        case GetAvatarResult.Result_t.HasNoPhoto
                          when picture == null || !String.IsNullOrEmpty(picture.Data):
                        {
                            status |= LoadStatus_t.FetchedNewFromServer;
                            picture = new Picture
                            {
                                Id = id,
                                Data = result.ImageData == null
                                    ? String.Empty
                                    : _pictureSerializer.Serialize(result.ImageData, ServerImageFormat),
                                TimeStamp = DateTime.UtcNow
                            };
                            PersistToCache(picture);
                            OnPictureLoaded(id, picture, avatarLoadedCallback);
                            break;
                        }
                        case GetAvatarResult.Result_t.HasNoPhoto
                          when String.IsNullOrEmpty(picture.Data):
                        case GetAvatarResult.Result_t.IsUpToDate:
                            status |= LoadStatus_t.NoNewerVersionOnServer;
                            ConfirmCachedPicture(id);
                            break;
                        case GetAvatarResult.Result_t.NotFound:
                            status |= LoadStatus_t.NotFoundOnServer;
                            // The cached copy is deleted only when one was actually found, so a
                            // contact removed on the server loses its stale avatar.
                            if (status.HasFlag(LoadStatus_t.FoundInCache))
                                DeleteFromCache(id);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    status |= LoadStatus_t.FailedFetchFromServer;
                    _log.Error2(ex);
                }
            }
            finally
            {
                _log.Info2($"Loading avatar '{id}' finished: {status}");
            }

            return status;
        }

        #endregion

        #region Privates

        private void OnPictureLoaded(string id, Picture picture, Action<AvatarData> avatarLoadedCallback)
        {
            byte[] image = null;
            var imageFormat = ImageFormat.none;
            if (!String.IsNullOrEmpty(picture?.Data))
            {
                image = _pictureSerializer.Deserialize(picture.Data, out imageFormat);
            }

            _log.Info2(
                $"Id='{id}', Size='{image?.Length}' bytes, TimeStamp='{picture?.TimeStamp}' (UTC), ImageFormat='{imageFormat}'");

            // protect synchronization context
            try
            {
                avatarLoadedCallback?.Invoke(new AvatarData(id, image));
            }
            catch (Exception e)
            {
                _log.Error2(e);
            }
        }

        private void DeleteFromCache(string id)
        {
            try
            {
                _log.Info2($"Id='{id}'");
                // The returned task is not awaited, so the try block only catches synchronous
                // failures; asynchronous errors are not logged here.
                _cache.DeletePictureAsync(id);
            }
            catch (Exception e)
            {
                _log.Error2(e);
            }
        }

        private void PersistToCache(Picture picture)
        {
            try
            {
                _log.Info2($"Id='{picture.Id}', HasPicture={!String.IsNullOrEmpty(picture.Data)}");
                _cache.InsertOrUpdatePictureAsync(picture.Id, picture.Data);
            }
            catch (Exception e)
            {
                _log.Error2(e);
            }
        }

        private void ConfirmCachedPicture(string id)
        {
            try
            {
                _log.Info2($"Id='{id}'");
                _cache.ConfirmPictureAsync(id);
            }
            catch (Exception e)
            {
                _log.Error2(e);
            }
        }

        /// <summary>
        /// Flags accumulate through a load, so one status can record both the cache and server
        /// outcome, e.g. TriedFetchFromCache | FoundInCache | TriedFetchFromServer |
        /// NoNewerVersionOnServer.
        /// </summary>
        [Flags]
        public enum LoadStatus_t
        {
            None                    = 0b_0000_0000_0000_0000,
            TriedFetchFromCache     = 0b_0000_0000_0000_0001,
            FoundInCache            = 0b_0000_0000_0000_0010,
            NotFoundInCache         = 0b_0000_0000_0000_0100,
            FailedFetchFromCache    = 0b_0000_0000_1000_0000,
            TriedFetchFromServer    = 0b_0000_0001_0000_0000,
            FetchedNewFromServer    = 0b_0000_0010_0000_0000,
            NotFoundOnServer        = 0b_0000_0100_0000_0000,
            NoNewerVersionOnServer  = 0b_0000_1000_0000_0000,
            FailedFetchFromServer   = 0b_1000_0000_0000_0000
        }

        #endregion
    }
}
