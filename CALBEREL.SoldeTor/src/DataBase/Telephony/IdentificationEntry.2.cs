using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using SQLite;
using System;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.DataBase.Telephony
{
	/// <summary>
	/// Represents a SQLite-Row for identifying incoming calls in the database <see cref="DataBase"/>.
	/// Annotated fields are used for automated 'CreateTable'.
	/// </summary>
	public class IdentificationEntry
	{
		/// <summary>
		/// The row id.
		/// </summary>
		[PrimaryKey, Unique, AutoIncrement, Column("_id")]
		public Int64 Id { get; set; }

		/// <summary>
		/// The message displayed to caller while waiting for pick up.
		/// </summary>
		[Column("call_announcement"), MaxLength(128)]
		public string CallAnnouncement { get; set; }

		/// <summary>
		/// The telephone numbers 
		/// </summary>
		[Column("call_announcement_phone_numbers"), MaxLength(18)]
		public string CallAnnouncementPhoneNumbers { get; set; }

		/// <summary>
		/// Timestamp the datasource of this entry was updated the last time.
		/// </summary>
		[Column("call_announcement_timestamp"), MaxLength(10)]
		public long CallAnnouncementTimeStamp { get; set; }

		/// <summary>
		/// Creates <see cref="IdentificationEntry"/>.
		/// </summary>
		public IdentificationEntry()
		{
			// Empty strings rather than null keep the text columns non-null for rows created
			// without values.
			CallAnnouncement = string.Empty;
			// The MaxLength(18) on this column fits a single number, while the overload taking
			// long[] suggests several numbers may be stored in this string.
			CallAnnouncementPhoneNumbers = string.Empty;
			// CallAnnouncementTimeStamp gets the timestamp in UTC time.
			// From Server Api ModelApi, the timestamp comes as UTC milliseconds,
			// and will convert back to DateTime with ToLocalTime the right value.
			CallAnnouncementTimeStamp = DateTime.UtcNow.ToUniversalTime().UnixTimeStampFromDateTimeMilliseconds();
		}
	}

}
