/*
 * Holds a synchronous SQLite connection to the file at Path. The constructor opens it right away,
 * and the Connection getter creates a new one only if the field is null.
 */
using SQLite;

namespace CALBEREL.SoldeTor.DataBase
{
    public class DataBase : IDataBase
    {
        #region Set/Get
        public SQLiteConnection Connection
        {
            get { return _connection ?? (_connection = SetConnection()); }
        }

        public string Path { get; }
        #endregion

        #region Variables
        private SQLiteConnection _connection;
        #endregion

        #region Creator
        public DataBase(string path)
        {
            Path = path;
            _connection = SetConnection();
        }
        #endregion

        #region Method
        private SQLiteConnection SetConnection()
        {
            // ReadWrite with Create makes the file if it is missing, and FullMutex serializes use
            // across threads. The final true makes sqlite-net store DateTime values as ticks.
            return new SQLiteConnection(this.Path,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ProtectionNone,
                true);
        }
        #endregion
    }
}
