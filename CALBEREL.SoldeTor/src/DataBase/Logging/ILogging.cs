using CALBEREL.SoldeTor.Logging;
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.DataBase.Logging
{
	/// <summary>
	/// Handles events that hand over a log item via <see cref="EventArgsLogItem"/>.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The event arguments holding the log item.</param>
	public delegate void EventHandlerLogItem(object sender, EventArgsLogItem e);

	/// <summary>
	/// Specifies the behaviour of logging database access.
	/// </summary>
	public interface ILogging : IDataBase
	{
		/// <summary>
		/// Triggered when a log item has been inserted.
		/// </summary>
		event EventHandlerLogItem InsertedLogItem;

		/// <summary>
		/// Gets all log items.
		/// </summary>
		List<Log> LogItems { get; }

		/// <summary>
		/// Indicates whether any log items exist.
		/// </summary>
		bool LogItemsExist { get; }

		/// <summary>
		/// Deletes all log items.
		/// </summary>
		void DeleteAllLogItems();

		/// <summary>
		/// Inserts a log item.
		/// </summary>
		/// <param name="source">Specifies the log source.</param>
		/// <param name="description">Specifies the log description.</param>
		/// <param name="logLevel">Specifies the log level.</param>
		void InsertLogItem(LogSources source, string description, string logLevel);

		/// <summary>
		/// Truncates the log items.
		/// </summary>
		void TruncateLogItems();
	}
}
