using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.DataBase.Journal;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Journal;
using CALBEREL.SoldeTor.Net;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.Journal
{
	/// <summary>
	/// Takes care of server side caching for journal item data (the pages of a fax).
	/// </summary>
	public class JournalCache
	{
		/// <summary>
		/// Raised on the main thread with the journal item data, or with null when it could not be
		/// resolved.
		/// </summary>
		public event EventHandlerJournalItemData ResolvedJournalItemData;

		private static readonly JournalCache instance = new JournalCache();

		private JournalCache()
		{
		}

		public static JournalCache Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Deletes all cached journal item data.
		/// </summary>
		public void Invalidate()
		{
			JournalItems.Instance.Invalidate();
		}

		private void RaiseResolvedJournalItemData(string data)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var handler = ResolvedJournalItemData;
				if (handler != null)
				{
					foreach (EventHandlerJournalItemData subscriber in handler.GetInvocationList())
					{
						subscriber(this, new EventArgsJournalItemData(data));
					}
				}
			});
		}

		/// <summary>
		/// Tries to resolve journal item data and raises the <see cref="ResolvedJournalItemData"/> event once its done.
		/// </summary>
		public void ResolveJournalItemData(string id)
		{
			var data = JournalItems.Instance.GetData(id);

			if (data != null)
			{
				RaiseResolvedJournalItemData(data);
				return;
			}

			// Query at server for journal item data.
			EventController.Instance.SendCommand("ResolveJournalItemData", id, (result) =>
			{
				if (result.ResultType == ResultTypes.Success)
				{
					data = result.ResultData;
					JournalItems.Instance.InsertOrUpdateJournalItem(id, data);
					RaiseResolvedJournalItemData(data);
				}
				else
				{
					RaiseResolvedJournalItemData(null);
				}

			}, (exception) =>
			{
				LogUncategorized.Instance.Write(() => $"JournalCache.ResolveJournalItemData: failed to resolve journal item data. id = [{id}]", exception);
				RaiseResolvedJournalItemData(null);
			});
		}
	}
}
