using CALBEREL.SoldeTor.Services.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.DataBase.Contacts
{
	/// <summary>
	/// Specifies the behaviour of contact items database access.
	/// </summary>
	public interface IContactItems : IAsyncDisposable
	{
		/// <summary>
		/// Gets the contact for the given id.
		/// </summary>
		/// <param name="id">Specifies the id to look for.</param>
		/// <returns>Returns the found contact or <see langword="null"/>.</returns>
		Task<ContactLite> GetAsync(string id);

		/// <summary>
		/// Gets all contacts of the given source type.
		/// </summary>
		/// <param name="sourceType">Specifies the source type.</param>
		/// <returns>Returns the found contacts.</returns>
		Task<IEnumerable<ContactLite>> GetAllAsync(ContactLite.SourceType sourceType);

		/// <summary>
		/// Inserts the given contacts.
		/// </summary>
		/// <param name="contacts">Specifies the contacts to insert.</param>
		Task InsertAsync(IEnumerable<ContactLite> contacts);

		/// <summary>
		/// Deletes all contacts of the given source type.
		/// </summary>
		/// <param name="sourceType">Specifies the source type.</param>
		/// <returns>Returns the number of deleted rows.</returns>
		Task<int> ClearAsync(ContactLite.SourceType sourceType);

		/// <summary>
		/// Gets the cache status of the given source type.
		/// </summary>
		/// <param name="sourceType">Specifies the source type.</param>
		/// <returns>Returns the cache status or <see langword="null"/> if none is stored.</returns>
		Task<CacheStatus?> GetCacheStatusAsync(ContactLite.SourceType sourceType);

		/// <summary>
		/// Sets the cache status of the given source type.
		/// </summary>
		/// <param name="sourceType">Specifies the source type.</param>
		/// <param name="cacheStatus">Specifies the cache status to store.</param>
		Task SetCacheStatusAsync(ContactLite.SourceType sourceType, CacheStatus cacheStatus);
	}
}
