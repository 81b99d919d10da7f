using SQLite;

namespace CALBEREL.SoldeTor.DataBase
{
	/// <summary>
	/// Specifies the access to the local database.
	/// </summary>
	public interface IDataBase
	{
		/// <summary>
		/// Gets the database connection.
		/// </summary>
		SQLiteConnection Connection { get; }

		/// <summary>
		/// Gets the path of the database file.
		/// </summary>
		string Path { get; }
	}
}
