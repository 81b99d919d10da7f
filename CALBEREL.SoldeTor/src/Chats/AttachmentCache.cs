using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.DataBase.Chats;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Chats
{
	/// <summary>
	/// Takes care of server side caching for attachment data.
	/// </summary>
	public class AttachmentCache
	{
		/// <summary>
		/// Raised on the main thread with the attachment data, or with null when it could not be
		/// resolved.
		/// </summary>
		public event EventHandlerAttachmentData ResolvedAttachmentData;

		private static readonly AttachmentCache instance = new AttachmentCache();

		private AttachmentCache()
		{
		}

		public static AttachmentCache Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Keep in mind that database records may still exist. You can manually savely delete all records by calling this method.
		/// Otherwise the records (with valid timestamp) will be removed eventually.
		/// </summary>
		public void Invalidate()
		{
			Attachments.Instance.Invalidate();
		}

		/// <summary>
		/// Thread safe raise the <see cref="ResolvedAttachmentData"/> event.
		/// </summary>
		private void RaiseResolvedAttachmentData(string data)
		{
			// Marshals to the main thread so subscribers can update the UI directly.
			Device.BeginInvokeOnMainThread(() =>
			{
				var handler = ResolvedAttachmentData;
				if (handler != null)
				{
					// Each subscriber gets its own event args instance.
					foreach (EventHandlerAttachmentData subscriber in handler.GetInvocationList())
					{
						subscriber(this, new EventArgsAttachmentData(data));
					}
				}
			});
		}

		/// <summary>
		/// Tries to resole attachment data and raises the <see cref="ResolvedAttachmentData"/> event once its done.
		/// </summary>
		public void ResolveAttachmentData(string id)
		{
			// A null from the local store means a cache miss; a non-null value is returned without
			// asking the server.
			var data = Attachments.Instance.GetData(id);

			if (data != null)
			{
				// We already have the attachment cached, so returns it.
				RaiseResolvedAttachmentData(data);
				return;
			}

			// Query at server for attachment data.
			EventController.Instance.SendCommand("ResolveAttachmentData", id, (result) =>
			{
				if (result.ResultType == ResultTypes.Success)
				{
					data = result.ResultData;
					// A successful server result is stored before it is raised, so later requests
					// for the same id are served locally.
					Attachments.Instance.InsertOrUpdateAttachment(id, data);
					RaiseResolvedAttachmentData(data);
				}
				else
				{
					RaiseResolvedAttachmentData(null);
				}

			}, (exception) =>
			{
				LogUncategorized.Instance.Write(() => $"AttachmentCache.ResolveAttachmentData: failed to resolve attachment data. id = [{id}]", exception);
				RaiseResolvedAttachmentData(null);
			});
		}
	}
}
