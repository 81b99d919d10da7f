/*
 * Uploads one chat attachment per started intent with OkHttp and reports the outcome to the app
 * through MessagingCenter. OnCreate captures the client cookie value and base URI, and both the
 * upload and the later release command reuse them. UploadFile posts the file with chat id, Base64
 * message and mime type headers, then enqueues the call. The response callback turns the status
 * code into a progress state and error text, and on success caches the file under the server's
 * AttachmentId. Every outcome sends a progress message, asks the server to release the
 * conversation with retries, and then deletes the local file.
 */
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.DataBase.Chats;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Logging;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Square.OkHttp3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;

namespace CALBEREL.SoldeTor.Android.Net
{
    /// <summary>
    /// The service handles intents one at a time on the IntentService worker thread, but each
    /// upload finishes later on OkHttp's callback threads, after OnHandleIntent has already
    /// returned.
    /// </summary>
    [Service(Exported = false)]
    public class DataTransferUpload : IntentService
    {
        //--------------------------------------------------------------------------------------

        // all characters but letters will be removed
        static readonly Regex regexApplicationPath = new Regex("[^a-z]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// This one client serves the upload call and every release command sent by this service
        /// instance.
        /// </summary>
        OkHttpClient client;
        string clientIdentificatorCookieValue;
        string uriAbsoluteUri;

        //--------------------------------------------------------------------------------------

        public override void OnCreate()
        {
            base.OnCreate();

            //
            // init fields
            //

            client = new OkHttpClient();
            // Both values are read once, when the service is created, so later changes to
            // RequestInfo do not reach uploads handled by this instance. uriAbsoluteUri is used as
            // a plain prefix, and request paths are appended to it directly.
            clientIdentificatorCookieValue = RequestInfo.ClientIdentificatorCookie.Value;
            uriAbsoluteUri = RequestInfo.Uri.AbsoluteUri;
        }

        protected override void OnHandleIntent(Intent intent)
        {
            // Missing extras arrive as null. A null message or mime type is sent as an empty
            // header value.
            UploadFile(intent.GetStringExtra("ChatId"), intent.GetStringExtra("Id"), intent.GetStringExtra("Path"), intent.GetStringExtra("MimeType"), intent.GetStringExtra("Message"));
        }

        //-----------------------------------------------------------------------------------------

        private void Dispose(string path)
        {
            // Deletes the file after the upload, so the source path must be a copy the service can
            // remove. The client stays: it is shared by the service's later uploads and releases.
            try
            {
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
            catch { }
        }

        // releases the chat on the server side e.g. should no longer be monitored for changes
        private async void ReleaseConversation(string chatId, int retries)
        {
            // On any exception the method waits and calls itself with one retry fewer. The
            // recursive call is not awaited, so the failed call returns while the next attempt is
            // still running.
            try
            {
                // The request posts a SendCommand JSON body to the EventObserver service. Its
                // cookie carries the client id twice: as the identificator cookie, and as a
                // ConnectionId cookie keyed by the letters of the application path. For example,
                // "/Web-App2/" gives "webapp".
                LogUncategorized.Instance.Write(() => $"{nameof(DataTransferUpload)}.{nameof(ReleaseConversation)}: releasing conversation. chatId = [{chatId}], retries = [{retries}]");

                //
                // create command
                //

                string applicationPath = regexApplicationPath.Replace(RequestInfo.Uri.AbsolutePath, string.Empty).ToLower(); if (applicationPath.Length.Equals(0)) applicationPath = "root";

                // The application path is reduced to letters only; for example "/X-Phone/" becomes
                // "garvenix", and an empty result becomes "root".
                RequestBody requestBodyPost = RequestBody.Create(
                    MediaType.Parse("application/json"),
                    JsonConvert.SerializeObject(new
                    {
                        __type = "SendCommand",
                        language = "en-US",
                        subject = "SoldeTorEvents",
                        command = "ReleaseConversation",
                        arg0 = chatId
                    })
                );

                // create request
                Request request = new Request.Builder()
                    .Header("Accept", "application/json")
                    .Header("Accept-Language", "en-US")
                    .Header("Cookie", $"{Base.Net.COOKIE_NAME_CLIENTIDENTIFICATOR}={clientIdentificatorCookieValue}; CALBEREL_ServerPush=ConnectionId_{applicationPath}={clientIdentificatorCookieValue}")
                    .Url($"{uriAbsoluteUri}ServerPush.WebServices/EventObserver.asmx/SendCommand")
                    .Post(requestBodyPost)
                    .Build();

                // starting request
                await client.NewCall(request).ExecuteAsync();

                // The response is not inspected. Reaching this line counts as released, and only
                // an exception leads to the retry branch.
                LogUncategorized.Instance.Write(() => $"{nameof(DataTransferUpload)}.{nameof(ReleaseConversation)}: released conversation. chatId = [{chatId}], retries = [{retries}]");
            }
            catch (Exception ex)
            {
                LogUncategorized.Instance.Write(() => $"{nameof(DataTransferUpload)}.{nameof(ReleaseConversation)}: failed to release conversation. chatId = [{chatId}], retries = [{retries}]", ex);
                // Retries counts extra attempts. Starting with 3, attempts run with 3, 2, 1 and 0,
                // four in all, and a failure at 0 ends the chain.
                if (--retries >= 0)
                {
                    // The delay blocks the current thread before the next attempt starts.
                    Thread.Sleep(Base.Net.REQUEST_RETRY_DELAY);
                    ReleaseConversation(chatId, retries);
                }
            }
        }

        //-----------------------------------------------------------------------------------------

        private void UploadFile(string chatId, string id, string path, string mimeType, string message)
        {
            // An exception while building or enqueueing the request goes to the final catch, which
            // reports progress 0. Once the call is enqueued, one of the two callbacks reports the
            // outcome with progress 100.
            try
            {
                DataTransferUploadRequestBody requestBody = new DataTransferUploadRequestBody(id, path, mimeType);

                // create upload request
                Request request = new Request.Builder()
                    .Header("ChatId", chatId)
                    .Header("Cookie", $"{Base.Net.COOKIE_NAME_CLIENTIDENTIFICATOR}={clientIdentificatorCookieValue}")
                    .Header("Content-Disposition", $"attachment;filename=\"" + System.IO.Path.GetFileName(path) + "\"")
                    .Header("Message", (message ?? string.Empty).ConvertToBase64())
                    .Header("MimeType", mimeType ?? string.Empty)
                    .Url(uriAbsoluteUri + "api/chats/uploadattachment/" + id)
                    .Post(requestBody)
                    .Build();

                // enqueue request
                client.NewCall(request).Enqueue(
                    (callRequest, callResponse) =>
                    {
                        // The state starts as Completed and changes only for a non-200 response. A
                        // null response is therefore reported as Completed, with nothing stored.
                        DataTransferProgressStates progressState = DataTransferProgressStates.Completed;
                        string errorMessage = null;

                        if (callResponse != null)
                        {
                            int responseCode;
                            // Any code other than 200 is an error, including other 2xx codes. For
                            // example, 406 gives the unknown mime type text and 500 gives the size
                            // text with App.ModelIMAttachmentsMaxSize. A code such as 404 falls to
                            // default and becomes the generic text formatted with 404.
                            if ((responseCode = callResponse.Code()) != (int)HttpStatusCode.OK) // check for an error response
                            {
                                progressState = DataTransferProgressStates.Error;
                                switch (responseCode)
                                {
                                    case (int)HttpStatusCode.NotAcceptable: errorMessage = Texts.DataTransfer_ErrorUnknownMimeType; break;
                                    case (int)HttpStatusCode.LengthRequired: errorMessage = Texts.DataTransfer_ErrorUnknown; break;
                                    case (int)HttpStatusCode.InternalServerError: errorMessage = string.Format(Texts.DataTransfer_ErrorSize, App.ModelIMAttachmentsMaxSize); break;
                                    case (int)HttpStatusCode.ServiceUnavailable: errorMessage = Texts.DataTransfer_ErrorUnknown; break;
                                    default: errorMessage = string.Format(Texts.DataTransfer_Error, responseCode); break;
                                }
                            }

                            // store attachments
                            if (progressState == DataTransferProgressStates.Completed)
                            {
                                // Failures while caching the local copy are swallowed, so the
                                // upload is still reported as Completed.
                                try
                                {
                                    // get attachment file name
                                    string attachmentId;
                                    IList<string> headers;
                                    // Only the first AttachmentId value is used, and without that
                                    // header nothing is cached. The file is read here, before
                                    // Dispose deletes it at the end of this callback. It is saved
                                    // as a single page together with the mime type.
                                    if ((headers = callResponse.Headers("AttachmentId")) != null)
                                    {
                                        if ((attachmentId = headers.FirstOrDefault()) != null)
                                        {
                                            // store file
                                            Attachments.Instance.InsertOrUpdateAttachment(attachmentId, JsonConvert.SerializeObject(new { MimeType = mimeType, Pages = new List<byte[]> { System.IO.File.ReadAllBytes(path) } }));
                                        }
                                    }
                                }
                                catch { }
                            }
                        }

                        // send upload progress e.g. complete
                        MessagingCenter.Send(DataTransferManager.Instance, SoldeTor.Base.Messages.MESSAGE_UPLOADPROGRESS, new DataTransferMessageUploadProgress(id, 100, progressState, errorMessage));

                        // wait for ervers command queue is empty
                        Thread.Sleep(Base.Net.REQUEST_RELEASE_CONVERSATION_DELAY);

                        // release chat from server monitoring
                        ReleaseConversation(chatId, Base.Net.REQUEST_RETRIES);

                        // On each of the three outcome paths, deletion comes last: after the
                        // progress message and after the release has been started. This keeps the
                        // file present for the caching step above.
                        Dispose(path);
                    },
                    (callRequest, exception) =>
                    {
                        // If the formatted exception text is empty, the unknown error text is
                        // reported. Otherwise the text is placed into the generic error message.
                        string errorMessage = exception.Format(false);

                        // send upload progress e.g. error
                        MessagingCenter.Send(DataTransferManager.Instance, SoldeTor.Base.Messages.MESSAGE_UPLOADPROGRESS, new DataTransferMessageUploadProgress(id, 100, DataTransferProgressStates.Error, errorMessage.Equals(string.Empty) ? Texts.DataTransfer_ErrorUnknown : string.Format(Texts.DataTransfer_Error, errorMessage)));

                        // release chat from server monitoring
                        ReleaseConversation(chatId, Base.Net.REQUEST_RETRIES);

                        Dispose(path);
                    }
                );
            }
            catch (Exception ex)
            {
                // send upload progress e.g. failed
                MessagingCenter.Send(DataTransferManager.Instance, SoldeTor.Base.Messages.MESSAGE_UPLOADPROGRESS, new DataTransferMessageUploadProgress(id, 0, DataTransferProgressStates.Error, string.Format(Texts.DataTransfer_ErrorCreateUpload, ex.Format(false))));

                // release chat from server monitoring
                ReleaseConversation(chatId, Base.Net.REQUEST_RETRIES);

                Dispose(path);
            }
        }
    }
}
