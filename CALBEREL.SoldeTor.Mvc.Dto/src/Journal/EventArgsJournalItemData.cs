using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Journal
{
	/// <summary>
	/// Specifies user defined <see cref="EventArgs"/> that return the data of a journal item.
	/// </summary>
	public class EventArgsJournalItemData : EventArgs
	{
		public EventArgsJournalItemData(string data)
		{
			Data = data;
		}

		/// <summary>
		/// The journal item data (a JSON array of pages), or null when it could not be resolved.
		/// </summary>
		public string Data { get; private set; }
	}
}
