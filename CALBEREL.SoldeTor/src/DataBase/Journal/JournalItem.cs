using System;
using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Journal
{
	public class JournalItem
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Data { get; set; }
		/// <summary>
		/// Set in UTC on every write.
		/// </summary>
		public DateTime TimeStamp { get; set; }
	}
}
