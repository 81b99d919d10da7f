namespace CALBEREL.SoldeTor.DataBase.Journal
{
	/// <summary>
	/// Specifies the behaviour of journal items database access.
	/// </summary>
	public interface IJournalItems : IDataBase
	{
		/// <summary>
		/// Gets the journal item data for the given id.
		/// </summary>
		/// <param name="id">Specifies the id of the journal item.</param>
		/// <returns>Returns the base64 encoded data or <see langword="null"/> if no matching data is available.</returns>
		string GetData(string id);

		/// <summary>
		/// Adds the entry with the given data or updates it if an entry with the given id already exits.
		/// </summary>
		/// <param name="id">Specifies the id to use or update.</param>
		/// <param name="data">Specifies data to add or update (encoded as base64 string).</param>
		void InsertOrUpdateJournalItem(string id, string data);

		/// <summary>
		/// Invalidates all journal rows.
		/// </summary>
		void Invalidate();
	}
}
