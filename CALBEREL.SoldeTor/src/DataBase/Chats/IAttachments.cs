using CALBEREL.SoldeTor.DataBase;

namespace CALBEREL.SoldeTor.DataBase.Chats
{
	/// <summary>
	/// Specifies the behaviour of attachments database access.
	/// </summary>
	public interface IAttachments : IDataBase
	{
		#region IAttachments members

		/// <summary>
		/// Specifies method to get attachment data for the given id.
		/// </summary>
		/// <param name="id">Specifies the id to get the attachment from.</param>
		/// <returns>Returns the found base64 encoded attachment data for the requested id or <see langword="null"/> if no matching data is available.</returns>
		string GetData(string id);

		/// <summary>
		/// Adds the entry with the given data or updates it if an entry with the given id already exits.
		/// </summary>
		/// <param name="id">Specifies the id to use or update.</param>
		/// <param name="data">Specifies data to add or update (encoded as base64 string).</param>
		void InsertOrUpdateAttachment(string id, string data);

		/// <summary>
		/// Invalidates all rows in the attachment table.
		/// </summary>
		void Invalidate();

		/// <summary>
		/// Deletes all rows received from server.
		/// </summary>
		void TruncateAttachments();

		#endregion
	}
}
