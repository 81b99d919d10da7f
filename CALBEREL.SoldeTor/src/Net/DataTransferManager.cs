/*
 * Starts a chat file upload in two steps: it first asks the server, through EventController, to
 * lock the conversation, and only after that command succeeds does it publish the upload request
 * on Xamarin.Forms MessagingCenter for a subscriber to carry out. DataTransferManager is a
 * process-wide singleton built in its static constructor. The two message classes are immutable
 * payloads: one describes what to upload, and the other reports progress for an upload identified
 * by Id.
 */
namespace CALBEREL.SoldeTor.Net
{
    using System;
    using Atlas.Web.ServerPush.Base;
    using Localization;
    using Base;
    using UI.Navigation;
    using Xamarin.Forms;

    public class DataTransferManager
    {
        private static readonly DataTransferManager instance;

        static DataTransferManager()
        {
            instance = new DataTransferManager();
        }

        private DataTransferManager() { }

        public static DataTransferManager Instance => instance;

        /// <summary>
        /// The data array is handed to the message as it is. If the lock command fails, an alert is
        /// shown and nothing is published. An omitted message is sent as an empty string, not as
        /// the null that the message class defaults to.
        /// </summary>
        public void Upload(string chatId, string id, byte[] data, string mimeType, string message = "")
        {
            EventController.Instance.SendCommand("LockConversation", chatId, (Result result) =>
            {
                // To receive this, a subscriber must register with DataTransferManager as the
                // sender type and DataTransferMessageUpload as the argument type.
                MessagingCenter.Send(this, Messages.MESSAGE_UPLOAD, new DataTransferMessageUpload(chatId, id, data, mimeType, message));
            },
            async (exception) =>
            {
                await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.DataTransfer_ErrorCouldNotStart, Texts.OK);
            });
        }
    }

    public class DataTransferMessageUpload
    {
        public DataTransferMessageUpload(string chatId, string id, byte[] data, string mimeType, string message = null)
        {
            ChatId = chatId;
            Id = id;
            Data = data;
            MimeType = mimeType;
            Message = message;
        }

        public string ChatId { get; private set; }
        public string Id { get; private set; }
        public byte[] Data { get; private set; }
        public string Message { get; private set; }
        public string MimeType { get; private set; }
    }

    public class DataTransferMessageUploadProgress
    {
        public DataTransferMessageUploadProgress(string id, double progress, DataTransferProgressStates progressState, string progressStateMessage = null)
        {
            Id = id;
            Progress = progress;
            ProgressState = progressState;
            ProgressStateMessage = progressStateMessage;
        }

        public string Id { get; private set; }
        public double Progress { get; private set; }
        public DataTransferProgressStates ProgressState { get; private set; }
        public string ProgressStateMessage { get; private set; }
    }
}
