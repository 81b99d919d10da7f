using System;
using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Logging
{
	/// <summary>
	/// One row of the log table.
	/// </summary>
	public class Log
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Set in UTC when the row is inserted. Truncating orders rows by this value.
		/// </summary>
		public DateTime TimeStamp { get; set; }

		public CALBEREL.SoldeTor.Logging.LogSources Source { get; set; }

		public string Description { get; set; }

		public string LogLevel { get; set; }
	}
}
