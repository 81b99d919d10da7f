using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Telephony
{
	/// <summary>
	/// Represents a SQLite-Row for block telephone number in the database <see cref="DataBase"/>.
	/// </summary>
	public class BlockingEntry
	{
		/// <summary>
		/// The row id.
		/// </summary>
		[PrimaryKey, Unique, AutoIncrement, Column("_id")]
		public int Id { get; set; }

		/// <summary>
		/// The telephone number to block.
		/// </summary>
		[NotNull, Column("phone_number"), MaxLength(18)]
		public long Pattern { get; set; }
	}
}
