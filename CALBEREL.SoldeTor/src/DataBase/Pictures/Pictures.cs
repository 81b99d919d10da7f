/*
 * Keeps contact pictures in a SQLite file named Pictures.db under the local application data
 * folder, reached through one static instance. Every data method first awaits
 * CreateTablesIfNotExistAsync, so the Picture table is created lazily on first use, and then runs
 * one asynchronous query on the shared Connection. Failures do not reach callers: each method logs
 * the exception and returns null or false instead. The _tablesCreated flag and the semaphore are
 * the shared state; once the flag is true, creation is skipped without locking.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Logging;
using SQLite;

// ReSharper disable InconsistentNaming

namespace CALBEREL.SoldeTor.DataBase.Pictures
{
  /// <summary>
  /// Represents the sqlite database for pictures.
  /// </summary>
  public class Pictures : AsyncDataBase, IPictures
  {
    private const           string      DbFileName = "Pictures.db";
    private readonly        ILogWithLevel _log;
    /// <summary>
    /// Serializes table creation so that concurrent first calls do not run CreateTableAsync at the
    /// same time.
    /// </summary>
    private readonly SemaphoreSlim      _tableCreateSema = new SemaphoreSlim(1);


    static Pictures()
    {
      Instance = new Pictures(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), DbFileName), new LogAdapterWithLevel(LogUncategorized.Instance));
    }


    /// <summary>
    /// Becomes true only after CreateTableAsync succeeds and is never reset; LogDbSizeAsync also
    /// reads it so it does not count rows of a table that may not exist.
    /// </summary>
    private bool _tablesCreated;


    /// <summary>
    /// Initializes a new instance of the <see cref="Pictures"/> class.
    /// </summary>
    /// <param name="path">Database file path.</param>
    private Pictures(string path, ILogWithLevel log) : base(path)
    {
      _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    public static IPictures Instance { get; }


    /// <summary>
    /// Gets a picture by the specified id.
    /// </summary>
    /// <param name="id">Picture id.</param>
    public async Task<Picture> GetPictureAsync(string id)
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        // FindAsync looks the row up by primary key and yields null when no row matches, so
        // callers get null both for a missing picture and for a failure.
        var picture = await Connection.FindAsync<Picture>(id).ConfigureAwait(false);
        return picture;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to get picture id = [{id}]");
      }

      return null;
    }

    /// <summary>
    /// Inserts or updates the specified picture <paramref name="data"/>.
    /// </summary>
    /// <param name="id">Picture id.</param>
    /// <param name="data">Image data.</param>
    public async Task<bool> InsertOrUpdatePictureAsync(string id, string data)
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        // The hash is recomputed from the data on every write and the time stamp is set to the
        // current UTC time, so a replaced row keeps nothing from the previous one.
        var item = new Picture
        {
          Id = id,
          Data = data,
          Hash = PictureSerializer.ComputeHash(data),
          TimeStamp = DateTime.UtcNow
        };

        return (await Connection.InsertOrReplaceAsync(item).ConfigureAwait(false)) > 0;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to insert or update picture. id = [{id}], data = [{data}]");
      }

      return false;
    }

    /// <summary>
    /// Invalidates all pictures.
    /// </summary>
    public async Task<bool> InvalidateAllPicturesAsync()
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        await Connection.DeleteAllAsync<Picture>().ConfigureAwait(false);
        return true;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to invalidate all pictures");
      }

      return false;
    }

    /// <summary>
    /// Invalidates the own picture.
    /// </summary>
    public async Task<bool> InvalidateSelfPictureAsync()
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        // Deletes the row whose key is the string "0"; the delete count is ignored, so true is
        // returned even when no such row existed.
        await Connection.DeleteAsync<Picture>("0").ConfigureAwait(false);
        return true;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to invalidate own picture");
      }

      return false;
    }

    /// <summary>
    /// Deletes the picture of the specified id.
    /// </summary>
    /// <param name="id">Picture id to delete.</param>
    public async Task<bool> DeletePictureAsync(string id)
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        await Connection.DeleteAsync<Picture>(id).ConfigureAwait(false);
        return true;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to invalidate picture Id='{id}'");
      }

      return false;
    }

    public async Task<bool> ConfirmPictureAsync(string id)
    {
      try
      {
        await CreateTablesIfNotExistAsync().ConfigureAwait(false);

        // Only the time stamp is refreshed, while Data and Hash stay as they are; exactly one
        // affected row counts as success, so an unknown id gives false.
        var rowAffected = await Connection.ExecuteAsync("UPDATE Picture SET TimeStamp=? WHERE Id=?", DateTime.UtcNow, id).ConfigureAwait(false);
        return rowAffected == 1;
      }
      catch (Exception ex)
      {
        _log.Error2(ex, $"Failed to validate picture Id='{id}'");
      }

      return false;
    }

    public async Task LogDbSizeAsync()
    {
      try
      {
        var dbname = Connection.DatabasePath;

        // The size is logged before the flag check, even when the table does not exist yet; e.g.
        // 2,500,000 bytes prints as 2.50 MB.
        long fileSize = new System.IO.FileInfo(dbname).Length;
        _log.Info2($"Pictures database file size is {fileSize / 1000000.0:F2} MB ({dbname})");

        if (!_tablesCreated)
        {
          return;
        }

        int entryCount = await Connection.Table<Picture>().CountAsync().ConfigureAwait(false);
        _log.Info2($"Picture database contains {entryCount} entries");
      }
      catch (Exception ex)
      {
        _log.Error2(ex, "");
      }
    }


    /// <summary>
    /// The flag is checked once without the lock as a fast path and again in the loop under the
    /// semaphore, so a caller that waited behind a successful creator returns without creating
    /// again.
    /// </summary>
    private async ValueTask CreateTablesIfNotExistAsync()
    {
      if (_tablesCreated)
      {
        return;
      }

      await _tableCreateSema.WaitAsync().ConfigureAwait(false);

      try
      {
        int retry = 0;

        while (!_tablesCreated)
        {
          try
          {
            var createPictureResult = await Connection.CreateTableAsync<Picture>().ConfigureAwait(false);
            _log.Info2($"Create table {nameof(Picture)}: {createPictureResult}");

            _tablesCreated = true;
          }
          catch (Exception ex)
          {
            _log.Error2(ex, "");

            // After a failed create the table is dropped so the retry starts from no table; drop
            // errors are only logged.
            try
            {
              await Connection.DropTableAsync<Picture>().ConfigureAwait(false);
            }
            catch (Exception ex2)
            {
              _log.Error2(ex2, "");
            }

            // At most two create attempts run: the first failure sets retry to 1, the second
            // rethrows to the calling method, which logs it and returns null or false; a later
            // call starts over because the flag is still false.
            if (retry >= 1)
              throw;

            retry++;
          }
        }
      }
      finally
      {
        _tableCreateSema.Release();
      }
    }

    public override ValueTask DisposeAsync()
    {
      _tableCreateSema.Dispose();
      return base.DisposeAsync();
    }
  }
}
