/*
 * Stores cached contacts and a cache status per source in a SQLite file through an async
 * connection. Every public method first awaits CreateTablesIfNotExistAsync, which creates both
 * tables once per instance, so callers need no setup step. Contacts are read and cleared by source
 * type and written in batches inside one transaction. Cache status is kept as one row per source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.DataBase.Contacts.Tables;
using CALBEREL.SoldeTor.Services.Data;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.DataBase.Contacts
{
	/// <summary>
	/// Represents the sqlite database for cached lite contacts and their cache status per source type.
	/// </summary>
	public class ContactItems : AsyncDataBase, IContactItems
	{
		private const string DbFileName = "Contacts.db";

		/// <summary>
		/// Serializes table creation so concurrent first calls do not run CreateTable at the same time.
		/// </summary>
		private readonly SemaphoreSlim _tableCreateSema = new SemaphoreSlim(1);

		/// <summary>
		/// Set only after creation succeeds, so a failed creation is tried again on the next call.
		/// </summary>
		private bool _tablesCreated;

		/// <summary>
		/// Uses Contacts.db in the local application data folder.
		/// </summary>
		public ContactItems()
			: this(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), DbFileName))
		{
		}

		public ContactItems(string path) : base(path)
		{
		}

		public async Task<ContactLite> GetAsync(string id)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			var item = await Connection.FindAsync<ContactItem>(id).ConfigureAwait(false);
			return item?.ToContactLite();
		}

		public async Task<IEnumerable<ContactLite>> GetAllAsync(ContactLite.SourceType sourceType)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			var items = await Connection.Table<ContactItem>().Where(c => c.Source == sourceType).ToListAsync().ConfigureAwait(false);
			// Rows are converted and copied into a list, so a source with no rows gives an empty
			// list rather than null.
			return items.Select(c => c.ToContactLite()).ToList();
		}

		public async Task InsertAsync(IEnumerable<ContactLite> contacts)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			// InsertOrReplace, because the id is the primary key and a contact may come twice.
			var items = contacts.Select(ContactItem.From).ToList();
			// Inside one transaction the batch is written as a whole, and an exception in any row
			// rolls the whole batch back.
			await Connection.RunInTransactionAsync(connection =>
			{
				foreach (var item in items)
					connection.InsertOrReplace(item);
			}).ConfigureAwait(false);
		}

		public async Task<int> ClearAsync(ContactLite.SourceType sourceType)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			// Returns the number of rows deleted. Rows from other sources are untouched.
			return await Connection.Table<ContactItem>().DeleteAsync(c => c.Source == sourceType).ConfigureAwait(false);
		}

		public async Task<CacheStatus?> GetCacheStatusAsync(ContactLite.SourceType sourceType)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			var item = await Connection.FindAsync<CacheStatusItem>(sourceType).ConfigureAwait(false);
			// Null when no status has been stored for this source.
			return item?.ToCacheStatus();
		}

		public async Task SetCacheStatusAsync(ContactLite.SourceType sourceType, CacheStatus cacheStatus)
		{
			await CreateTablesIfNotExistAsync().ConfigureAwait(false);

			await Connection.InsertOrReplaceAsync(new CacheStatusItem { Source = sourceType, SourceName = cacheStatus.SourceName, TimeStamp = cacheStatus.TimeStamp }).ConfigureAwait(false);
		}

		private async ValueTask CreateTablesIfNotExistAsync()
		{
			// Fast path without the semaphore. The check is repeated inside it, so a caller that
			// had to wait does not create the tables again.
			if (_tablesCreated)
			{
				return;
			}

			await _tableCreateSema.WaitAsync().ConfigureAwait(false);

			try
			{
				if (!_tablesCreated)
				{
					await Connection.CreateTablesAsync<ContactItem, CacheStatusItem>().ConfigureAwait(false);
					_tablesCreated = true;
				}
			}
			finally
			{
				_tableCreateSema.Release();
			}
		}

		public override ValueTask DisposeAsync()
		{
			// The semaphore is disposed first, and disposal then passes to the base class.
			_tableCreateSema.Dispose();
			return base.DisposeAsync();
		}
	}
}
