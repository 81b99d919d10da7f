/*
 * Declares a journal item event delegate and bulk calls that mark chat, fax and voice entries as
 * not new or as read.
 */
using CALBEREL.SoldeTor.Mvc.Dto.Journal;

namespace CALBEREL.SoldeTor.Journal {
	public delegate void EventHandlerJournalItemData(object sender, EventArgsJournalItemData e);

	public interface IJournalManager {
		void SetAllChatEntriesToNotNew();
		void SetAllChatEntriesToRead();
		void SetAllFaxAndVoiceEntriesToNotNew();
		void SetAllFaxAndVoiceEntriesToRead();
	}
}
