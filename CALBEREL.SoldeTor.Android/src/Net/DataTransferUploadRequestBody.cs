using System.IO;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Net;
using Java.IO;
using Java.Lang;
using Square.OkHttp3;
using Square.OkIO;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Android.Net
{
  /// <summary>
  /// Streams a local file as an OkHttp request body and reports upload progress through the
  /// messaging center after every chunk written.
  /// </summary>
  public class DataTransferUploadRequestBody : RequestBody
  {
    #region Private Constants

    /// <summary>
    /// Upper bound in bytes for one read from the file into the sink buffer, so progress is
    /// reported at most every 32 KiB.
    /// </summary>
    private const long CHUNK_SIZE = 32768L;
    private long contentLength;
    private string id;
    private string mimeType;
    private string path;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="id">the data transfer id/token</param>
    /// <param name="path">the absolute data path</param>
    /// <param name="mimeType">the data mime type</param>
    public DataTransferUploadRequestBody(string id, string path, string mimeType)
    {
      // The length is taken once at construction; progress fractions are relative to this value
      // even if the file changes later.
      using (var file = new global::Java.IO.File(path))
        contentLength = file.Length();
      this.id = id;
      this.path = path;
      this.mimeType = mimeType;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Query the request body's total content length
    /// </summary>
    /// <returns>the content length</returns>
    public override long ContentLength()
    {
      return contentLength;
    }

    /// <summary>
    /// Query the request body's content type
    /// </summary>
    /// <returns>the media type</returns>
    public override MediaType ContentType()
    {
      return MediaType.Parse(mimeType);
    }

    /// <summary>
    /// Writes the request body to the given sink
    /// </summary>
    /// <param name="sink">the writable sink</param>
    public override void WriteTo(IBufferedSink sink)
    {
      using (var file = new global::Java.IO.File(path))
      using (var source = Square.OkIO.OkIO.Source(file))
      {
        long size = 0L;
        long bytesWritten = 0L;
        // Read returns -1 at end of file; each pass moves up to CHUNK_SIZE bytes straight into the
        // sink's buffer.
        while ((size = source.Read(sink.GetBuffer(), CHUNK_SIZE)) != -1)
        {
          bytesWritten += size;
          // Flushing per chunk lets the reported progress follow bytes handed to the connection
          // rather than bytes sitting in the buffer.
          sink.Flush();
          // Progress is a fraction, e.g. 65536 of 131072 bytes gives 0.5; an empty file divides by
          // zero and yields NaN.
          MessagingCenter.Send(DataTransferManager.Instance, CALBEREL.SoldeTor.Base.Messages.MESSAGE_UPLOADPROGRESS,
            new DataTransferMessageUploadProgress(id, bytesWritten / (float)contentLength, DataTransferProgressStates.Running));
        }
      }
    }

    #endregion
  }
}
