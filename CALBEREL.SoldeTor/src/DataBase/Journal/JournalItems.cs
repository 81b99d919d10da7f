/*
 * Keeps journal data strings by id in one SQLite file, shared through a single static instance.
 * Every operation catches and logs its own exceptions, so a failure shows up as a null result or
 * as no change rather than as an error.
 */
using System;
using System.Linq;
using CALBEREL.SoldeTor.Logging;


namespace CALBEREL.SoldeTor.DataBase.Journal
{
	public class JournalItems : DataBase, IJournalItems
	{
		/// <summary>
		/// Built when the type is first used, on JournalItems.db in the local application data
		/// folder.
		/// </summary>
		private static readonly IJournalItems instance =
			new JournalItems(
					System.IO.Path.Combine(
						System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
						"JournalItems.db"
					)
				);

		private JournalItems(string path)
			: base(path)
		{
			try
			{
				// When no columns are reported, the table is missing and is created. An existing
				// table is left as it is.
				if (Connection.GetTableInfo(nameof(JournalItem)).Count.Equals(0))
					Connection.CreateTable<JournalItem>();
			}
			catch(Exception exception)
			{
				LogUncategorized.Instance.Write
				(
					() => "JournalItems: failed to init database",
					exception
				);
			}
		}

		public static IJournalItems Instance => instance;

		public string GetData(string id)
		{
			try
			{
				JournalItem journalItem;
				if ((journalItem = Connection.Table<JournalItem>().Where(j => j.Id.Equals(id)).FirstOrDefault()) != null)
					return journalItem.Data;
			}
			catch(Exception exception)
			{
				LogUncategorized.Instance.Write
				(
					() => $"{nameof(JournalItems)}.{nameof(GetData)}: failed to get journal item data. id = [{id}]",
					exception
				);
			}
			// Reached both when no item has the id and when the query failed.
			return null;
		}

		public void InsertOrUpdateJournalItem(string id, string data)
		{
			try
			{
				// Every write stamps the item with the current UTC time.
				Connection.InsertOrReplace(new JournalItem { Id = id, Data = data, TimeStamp = DateTime.UtcNow });
			}
			catch(Exception exception)
			{
				LogUncategorized.Instance.Write
				(
					() => $"{nameof(JournalItems)}.{nameof(InsertOrUpdateJournalItem)}: failed to insert or update journal item data. id = [{id}]",
					exception
				);
			}
		}

		public void Invalidate()
		{
			try
			{
				Connection.DeleteAll<JournalItem>();
			}
			catch(Exception exception)
			{
				LogUncategorized.Instance.Write
				(
					() => $"{nameof(JournalItems)}.{nameof(Invalidate)}: failed to invalidate journal item data",
					exception
				);
			}
		}
	}
}
