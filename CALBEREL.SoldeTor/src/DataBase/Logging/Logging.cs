using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.DataBase.Logging
{
	/// <summary>
	/// Singleton over the local log table. Every member catches its own failures, so logging never
	/// fails the caller.
	/// </summary>
	public class Logging : DataBase, ILogging
	{
		private static readonly ILogging instance;

		static Logging()
		{
			instance = new Logging(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Logging.db"));
		}

		private Logging(string path)
			: base(path)
		{
			try
			{
				// The table is created only when SQLite reports no columns for it, so an existing
				// table and its rows are kept.
				if (Connection.GetTableInfo(nameof(Log)).Count.Equals(0))
					Connection.CreateTable<Log>();
			}
			catch
			{
			}
		}

		public static ILogging Instance => instance;

		public event EventHandlerLogItem InsertedLogItem;

		/// <summary>
		/// Newest first; an empty list when the query fails.
		/// </summary>
		public List<Log> LogItems
		{
			get
			{
				try
				{
					return Connection.Table<Log>().OrderByDescending(l => l.Id).ToList();
				}
				catch
				{
					return new List<Log>();
				}
			}
		}

		public bool LogItemsExist
		{
			get
			{
				try
				{
					return Connection.Table<Log>().Count() > 0;
				}
				catch
				{
					return false;
				}
			}
		}

		public void DeleteAllLogItems()
		{
			try
			{
				Connection.DeleteAll<Log>();
			}
			catch
			{
			}
		}

		public void InsertLogItem(LogSources source, string description, string logLevel)
		{
			try
			{
				var log = new Log { TimeStamp = DateTime.UtcNow, Source = source, Description = description, LogLevel = logLevel };
				Connection.Insert(log);
				InsertedLogItem?.Invoke(this, new EventArgsLogItem(log));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Deletes the rows older than <see cref="Base.Logging.MAX_AGE"/>.
		/// </summary>
		public void TruncateLogItems()
		{
			try
			{
				Connection.Execute($"DELETE FROM \"{nameof(Log)}\" WHERE \"{nameof(Log.TimeStamp)}\" < ?", DateTime.UtcNow.Subtract(Base.Logging.MAX_AGE).Ticks);
			}
			catch
			{
			}
		}
	}
}
