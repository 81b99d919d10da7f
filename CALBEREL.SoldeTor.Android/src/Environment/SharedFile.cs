/*
 * Describes a file shared into the app through an ACTION_SEND intent. The constructor takes the
 * URI of the first ClipData item as Path and marks image MIME types as Image. GetStream opens that
 * URI through the content resolver.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using CALBEREL.SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class SharedFile : CALBEREL.SoldeTor.Environment.SharedFile
    {
        public SharedFile(global::Android.Content.Intent intent)
        {
            // Other actions, a missing MIME type, or a missing clip URI leave Path null, so
            // GetStream returns null.
            if (intent != null && intent.Action == Intent.ActionSend && intent.Type != null)
            {
                ClipData clipData = intent.ClipData;
                if(clipData != null && clipData.ItemCount > 0)
                {
                    global::Android.Net.Uri uri = clipData.GetItemAt(0)?.Uri;
                    if(uri != null)
                    {
                        Path = uri.ToString();

                        // Type is set here only for image MIME types.
                        if (intent.Type.StartsWith("image/", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Type = SharedFileTypes.Image;
                        }
                    }
                }
            }
        }

        public override System.IO.Stream GetStream()
        {
            if (Path == null)
            {
                return null;
            }

            return Application.Context.ContentResolver.OpenInputStream(global::Android.Net.Uri.Parse(Path));
        }
    }
}
