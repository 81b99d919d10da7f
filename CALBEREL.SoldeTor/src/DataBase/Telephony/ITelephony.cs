using System.Collections.Generic;

namespace CALBEREL.SoldeTor.DataBase.Telephony
{
	/// <summary>
	/// Specifies the behaviour of telephony database access.
	/// </summary>
	public interface ITelephony : IDataBase
	{
		/// <summary>
		/// Gets the blocking entries.
		/// </summary>
		IEnumerator<BlockingEntry> BlockingEntries { get; }

		/// <summary>
		/// Gets the identification entries.
		/// </summary>
		IEnumerator<IdentificationEntry> IdentificationEntries { get; }

		/// <summary>
		/// Gets the identification entry for the given phone number.
		/// </summary>
		/// <param name="phoneNumber">Specifies the phone number.</param>
		/// <returns>Returns the found entry.</returns>
		IdentificationEntry GetIdentificationEntry(long phoneNumber);

		/// <summary>
		/// Adds or updates identification entries.
		/// </summary>
		/// <param name="callAnnouncement">Specifies the call announcement.</param>
		/// <param name="callAnnouncementPhoneNumbers">Specifies the phone numbers.</param>
		/// <param name="callAnnouncementTimeStamp">Specifies the timestamp.</param>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		bool InsertOrUpdateIdentificationEntries(string callAnnouncement, long[] callAnnouncementPhoneNumbers, long callAnnouncementTimeStamp);

		/// <summary>
		/// Adds or updates identification entries.
		/// </summary>
		/// <param name="callAnnouncement">Specifies the call announcement.</param>
		/// <param name="callAnnouncementPhoneNumbers">Specifies the phone numbers.</param>
		/// <param name="callAnnouncementTimeStamp">Specifies the timestamp.</param>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		bool InsertOrUpdateIdentificationEntries(string callAnnouncement, string callAnnouncementPhoneNumbers, long callAnnouncementTimeStamp);

		/// <summary>
		/// Deletes all identification entries.
		/// </summary>
		void TruncateIdentificationEntries();

		/// <summary>
		/// Replaces the blocking entries by the given phone numbers.
		/// </summary>
		/// <param name="phoneNumbers">Specifies the phone numbers to block.</param>
		void UpdateBlockingEntries(long[] phoneNumbers);
	}
}
