using System;
using SQLite;

// ReSharper disable InconsistentNaming

namespace CALBEREL.SoldeTor.DataBase.Pictures
{
  /// <summary>
  /// Picture of a contact.
  /// </summary>
  public class Picture
  {
    /// <summary>
    /// Primary key (user id) of the picture.
    /// </summary>
    [PrimaryKey]
    public string Id { get; set; }

    /// <summary>
    /// Picture data encoded as base64 string.
    /// </summary>
    public string Data { get; set; }

    /// <summary>
    /// Last changed time stamp of the picture.
    /// </summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// Hash over the picture data.
    /// </summary>
    public string Hash { get; set; }
  }
}
