/*
 * Pushes contact pictures to the web page, answering at once from the local picture store when a
 * stored copy is fresh enough and batching the rest for a lookup. One instance, built by the
 * static constructor, owns an event queue. ResolveContactPicture reads the id's prefix, checks the
 * stored picture's age against CACHE_TIME_PICTURES, and either pushes the picture or queues an id.
 * Each released batch is split by the Native prefix: those ids are read from PictureManager, the
 * rest go to the server in one command, and every returned picture is stored and pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CALBEREL.Atlas.Web.ServerPush.Base;

using CALBEREL.SoldeTor.DataBase.Pictures;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;

using Newtonsoft.Json;

namespace CALBEREL.SoldeTor.Contacts
{
    public class PictureCache : IDisposable
    {
        #region fields

        private static readonly PictureCache instance;

        #endregion

        #region constructors

        static PictureCache()
        {
            instance = new PictureCache();
        }

        private PictureCache()
        {
            disposed = false;

            // Ids enqueued close together reach eventQueue_OnDequeueEvents as one list, so lookups
            // are batched rather than made one per contact.
            eventQueue = new EventQueue<string>() { EventCollectionTime = 250 };

            eventQueue.OnDequeueEvents += eventQueue_OnDequeueEvents;
        }

        #endregion

        #region public interface

        #region Dispose

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first, so the queue is
            // disposed once.
            if (!disposed)
            {
                disposed = true;

                eventQueue.Dispose();
            }
        }

        #endregion

        #region Instance

        public static PictureCache Instance
        {
            get { return instance; }
        }

        #endregion

        #region InvalidateAsync

        public Task InvalidateAsync()
        {
            return Pictures.Instance.InvalidateAllPicturesAsync();
        }

        #endregion

        #region InvalidateSelfAsync

        public Task InvalidateSelfAsync()
        {
            return Pictures.Instance.InvalidateSelfPictureAsync();
        }

        #endregion

        #region ResolveContactPicture

        public void ResolveContactPicture(string sourceId)
        {
            // Runs on the thread pool and returns before any lookup is done; results reach the
            // page later through ResolvedContactPicture.
            Task.Run(async () =>
            {
                var type = ContactSources.Uncategorized;
                
                // Only the text before the first '-' is parsed, e.g. "Contacts-63-P" gives
                // "Contacts"; a prefix that is not a ContactSources name is only logged.
                if (Enum.TryParse(sourceId.Split('-')[0], out type))
                {
                    Picture picture = null;

                    if (type == ContactSources.PhoneBook)
                    {
                        picture = await Pictures.Instance.GetPictureAsync(sourceId).ConfigureAwait(false);

                        // A stored picture is used while its age in seconds is at most
                        // CACHE_TIME_PICTURES; a missing or older one is queued for a new lookup.
                        if (picture != null && DateTime.UtcNow.Subtract(picture.TimeStamp).TotalSeconds <= Base.Contacts.CACHE_TIME_PICTURES)
                        {
                            ResolvedContactPicture(picture.Id, picture.Data);
                        }
                        else
                        {
                            // The id keeps its prefix when queued, and the dequeue handler routes
                            // ids by that prefix.
                            eventQueue.Enqueue(sourceId, true);
                        }
                    }
                    else // EX: sourceId = [Contacts-63-P]
                    {
                        // Drops the first segment, so "Contacts-63-P" becomes "63-P", which serves
                        // both as the store key and as the id queued for the server.
                        var reducedSourceId = string.Join("-", sourceId.Split('-').Skip(1));

                        picture = await Pictures.Instance.GetPictureAsync(reducedSourceId).ConfigureAwait(false);

                        if (picture != null && DateTime.UtcNow.Subtract(picture.TimeStamp).TotalSeconds <= Base.Contacts.CACHE_TIME_PICTURES)
                        {
                            ResolvedContactPicture(picture.Id, picture.Data);
                        }
                        else
                        {
                            eventQueue.Enqueue(reducedSourceId, true);
                        }
                    }
                }
                else
                {
                    ((ILog)LogUncategorized.Instance).Write(() => string.Format("PictureCache.ResolveContactPicture; tried to resolve contact from unknown source. sourceId = [{0}]", sourceId));
                }
            });
        }

        private void ResolvedContactPicture(string id, string picture)
        {
            // The id and picture data are serialized as one JSON payload and passed as the single
            // argument to the page's $.app.resolvedContactPicture function.
            NavigationManager.Instance.EvaluateJavascript("$.app.resolvedContactPicture", new[] { JsonConvert.SerializeObject(new ContactPicturePayload<string, string>(id, picture)) });
        }

        #endregion

        #region UpdateContactPicture

        public void UpdateContactPicture(string id, string picture)
        {
            // The store write is started but not awaited, so this returns before it completes.
            Pictures.Instance.InsertOrUpdatePictureAsync(id, picture);
        }

        #endregion

        #endregion

        #region private helpers

        private EventQueue<string> eventQueue;

        private void eventQueue_OnDequeueEvents(List<string> eventDatas)
        {
            // Phone-book ids (queued whole, e.g. "Native-12") are resolved from the device address
            // book after their first segment is removed; every other id is sent to the server in
            // one batch.
            var phoneBookSourceIds = eventDatas.Where(e => e.StartsWith(ContactSources.Native + "-")).Select(e => string.Join("-", e.Split('-').Skip(1))).ToList();
            // These ids go to the server unchanged, with any prefix still attached.
            var serverSideSourceIds = eventDatas.Where(e => !e.StartsWith(ContactSources.Native + "-")).ToList();

            if (phoneBookSourceIds.Any())
            {
                // Each returned key/value pair is an id and its picture data; each pair is stored,
                // then pushed to the page.
                var pictures = PictureManager.Instance.GetContactPictures(phoneBookSourceIds);

                foreach (var picture in pictures)
                {
                    Pictures.Instance.InsertOrUpdatePictureAsync(picture.Key, picture.Value);

                    ResolvedContactPicture(picture.Key, picture.Value);
                }
            }

            if (serverSideSourceIds.Any())
            {
                // The success callback runs when the server replies; a null ResultData pushes
                // nothing, otherwise the reply is read as an id-to-picture map. A failure is
                // logged with the whole batch of ids.
                EventController.Instance.SendCommand("ResolveContactPicture", JsonConvert.SerializeObject(serverSideSourceIds), (Result result) =>
                {
                    if (result.ResultData != null)
                    {
                        var serverPictures = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultData);

                        foreach (var picture in serverPictures)
                        {
                            Pictures.Instance.InsertOrUpdatePictureAsync(picture.Key, picture.Value);

                            ResolvedContactPicture(picture.Key, picture.Value);
                        }
                    }
                }, (Exception exception) =>
                {
                    ((ILog)LogUncategorized.Instance).Write(() => string.Format("PictureCache.eventQueue_OnDequeueEvents: resolving contact pictures failed. eventDatas = [{0}]", string.Join(", ", eventDatas)), exception);
                });
            }
        }

        #endregion
    }
}
