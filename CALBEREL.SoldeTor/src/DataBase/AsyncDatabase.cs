/*
 * Gives asynchronous SQLite stores a connection that opens only on first use. The constructor
 * stores the path and defers creating the connection through a Lazy. No database file is opened
 * until a subclass reads Connection.
 */
using SQLite;
using System;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.DataBase
{
    public abstract class AsyncDataBase :
        IAsyncDisposable
    {
        // ---- Set / Get ----
        protected SQLiteAsyncConnection Connection { get => _connection.Value; }

        public string Path { get; }

        // ---- Members ----
        private readonly Lazy<SQLiteAsyncConnection> _connection;

        // ---- Constructors ----
        protected AsyncDataBase(string path)
        {
            Path = path;
            _connection = new Lazy<SQLiteAsyncConnection>(CreateConnection);
        }

        private SQLiteAsyncConnection CreateConnection()
        {
            return new SQLiteAsyncConnection(Path,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ProtectionNone,
                true);
        }

        // ---- IAsyncDisposable ----
        public virtual async ValueTask DisposeAsync()
        {
            // Checking IsValueCreated avoids opening a connection only to close it during
            // disposal.
            if (_connection.IsValueCreated)
                await _connection.Value.CloseAsync()
                    .ConfigureAwait(false);
        }
    }
}
