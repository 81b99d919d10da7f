/*
 * Wraps the Android system clipboard for the shared Clipboard base and works only with the first
 * item of the primary clip. Every property gets the ClipboardManager again through the private
 * getter, and does nothing or reports an empty result when that lookup fails. HasImages and
 * HasStrings swallow every exception and report false. The Image and String getters return null
 * when nothing matches but let exceptions through. Setting an image writes its bytes to a file and
 * puts that file's URI on the clipboard; setting text puts a plain-text clip.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using CALBEREL.SoldeTor.Environment;
using System;
using System.IO;

namespace CALBEREL.SoldeTor.Android.Environment
{
  /// <summary>
  /// Inject the Clipboard
  /// </summary>
  public class Clipboard : CALBEREL.SoldeTor.Environment.Clipboard
  {
    #region Private Properties

    /// <summary>
    /// Retrieves the clipboard manager
    /// </summary>
    private ClipboardManager ClipboardManager
    {
      get
      {
        // The service is looked up on each access and never cached; a result of any other type
        // gives null, which the callers treat as "no clipboard".
        if (Application.Context.GetSystemService(global::Android.Content.Context.ClipboardService) is ClipboardManager clipboardManager)
          return (clipboardManager);
        return (null);
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Does the clipboard contain an image?
    /// </summary>
    public override bool HasImages
    {
      get
      {
        try
        {
          // An image is assumed only if the first clip item has a URI that opens and decodes; any
          // failure means false.
          if (ClipboardManager is ClipboardManager clipboardManager)
          {
            ClipData clipData = null;
            if (clipboardManager.HasPrimaryClip)
            {
              if ((clipData = clipboardManager.PrimaryClip) != null)
              {
                // An item is read only when the clip holds at least one, so an empty clip falls
                // through to false.
                if (clipData.ItemCount > 0)
                {
                  ClipData.Item clipboardData = null;
                  if ((clipboardData = clipData.GetItemAt(0)) != null)
                  {
                    global::Android.Net.Uri uri = null;
                    if ((uri = clipboardData.Uri) != null)
                    {
                      try
                      {
                        // The image is fully decoded just to test whether it is one. A URI to
                        // content that is not a picture decodes to null and gives false, and an
                        // item that holds only text has no URI and also gives false.
                        using (Stream stream = Application.Context.ContentResolver.OpenInputStream(uri))
                        using (Bitmap bitmap = BitmapFactory.DecodeStream(stream))
                          return (bitmap != null);
                      }
                      catch { }
                    }
                  }
                }
              }
            }
          }
        }
        catch { }
        return (false);
      }
    }

    /// <summary>
    /// Does the clipboard contain a string?
    /// </summary>
    public override bool HasStrings
    {
      get
      {
        try
        {
          if (ClipboardManager is ClipboardManager clipboardManager)
          {
            ClipData clipData = null;
            ClipData.Item clipboardData = null;
            if (clipboardManager.HasPrimaryClip)
            {
              if ((clipData = clipboardManager.PrimaryClip) != null)
              {
                if (clipData.ItemCount > 0)
                {
                  // Only the first item's Text counts. For example, a clip whose text is three
                  // spaces gives false, and so does an item holding only a URI, whose Text is
                  // null.
                  if ((clipboardData = clipData.GetItemAt(0)) != null)
                    return (string.IsNullOrWhiteSpace(clipboardData.Text) == false);
                }
              }
            }
          }
        }
        catch { }
        return (false);
      }
    }

    /// <summary>
    /// Gets/sets the image in the clipboard
    /// </summary>
    public override Stream Image
    {
      get
      {
        if (ClipboardManager is ClipboardManager clipboardManager)
        {
          ClipData clipData = null;
          if (clipboardManager.HasPrimaryClip)
          {
            if ((clipData = clipboardManager.PrimaryClip) != null)
            {
              if (clipData.ItemCount > 0)
              {
                ClipData.Item clipboardData = null;
                if ((clipboardData = clipData.GetItemAt(0)) != null)
                {
                  global::Android.Net.Uri uri = null;
                  // Unlike HasImages, this does not check that the URI decodes as a picture, and
                  // an exception from OpenInputStream reaches the caller.
                  if ((uri = clipboardData.Uri) != null)
                  {
                    // The caller owns and must dispose the returned stream.
                    return (Application.Context.ContentResolver.OpenInputStream(uri));
                  }
                }
              }
            }
          }
        }
        return (null);
      }
      set
      {
        try
        {
          if (value != null)
          {
            if (ClipboardManager is ClipboardManager clipboardManager)
            {
              // Every set overwrites the same file in the app's external share directory.
              string pathname = System.IO.Path.Combine(Application.Context.GetExternalFilesDir("share").AbsolutePath, $"image.jpg");
              // Requires a seekable stream with a known length; a single Read may return fewer
              // bytes than requested.
              byte[] data = new byte[value.Length];
              value.Read(data, 0, data.Length);
              File.WriteAllBytes(pathname, data);
              // The saved file becomes a file URI, and read permission on it is granted to the
              // app's own package before the clip is set.
              Java.IO.File file = new Java.IO.File(pathname);
              global::Android.Net.Uri u = global::Android.Net.Uri.FromFile(file);
              Application.Context.GrantUriPermission(Application.Context.PackageName, u, ActivityFlags.GrantReadUriPermission);
              // The new clip has an empty label and replaces whatever was on the clipboard. A
              // failure at any step is swallowed, so the previous clip can stay while the file has
              // already been overwritten.
              clipboardManager.PrimaryClip = ClipData.NewUri(Application.Context.ContentResolver, string.Empty, u);
            }
          }
        }
        catch { }
      }
    }

    /// <summary>
    /// Gets/sets the string in the clipboard
    /// </summary>
    public override string String
    {
      get
      {
        if (ClipboardManager is ClipboardManager clipboardManager)
        {
          ClipData clipData = null;
          ClipData.Item clipboardData = null;
          if (clipboardManager.HasPrimaryClip)
          {
            if ((clipData = clipboardManager.PrimaryClip) != null)
            {
              if (clipData.ItemCount > 0)
              {
                // The first item's text is returned as it is, which is null for an item that holds
                // only a URI; HasStrings can be checked first when a non-blank string is needed.
                if ((clipboardData = clipData.GetItemAt(0)) != null)
                  return (clipboardData.Text);
              }
            }
          }
        }
        return (null);
      }
      set
      {
        try
        {
          // Null, empty or whitespace values leave the clipboard unchanged.
          if (string.IsNullOrWhiteSpace(value) == false)
          {
            // When no manager is available the value is silently dropped.
            if (ClipboardManager is ClipboardManager clipboardManager)
              clipboardManager.PrimaryClip = ClipData.NewPlainText(string.Empty, value);
          }
        }
        catch { }
      }
    }

    #endregion
  }
}
