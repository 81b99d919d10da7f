// Stand-in for Android.Content.ClipData/ClipboardManager (one clipboard for the phone), ContentResolver and ContentValues.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Content
{
	/// <summary>
	/// Unlike Android, this stub does not read URI content: a URI item gives the URI's string, and
	/// an Intent item gives null. Android tries to read text from the URI and turns an Intent item
	/// into its URI form.
	/// </summary>
	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> items = new List<Item>();
		public ClipData(string label, string[] mimeTypes, Item item) { Description = new ClipDescription(label, mimeTypes); items.Add(item); }
		public ClipDescription Description { get; }
		public int ItemCount => items.Count;
		public Item GetItemAt(int index) => items[index];
		public void AddItem(Item item) => items.Add(item);
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));
		/// <summary>
		/// The resolver is ignored and the MIME type is always text/uri-list. Android asks the
		/// resolver for the content's types and falls back to text/uri-list only when it finds
		/// none.
		/// </summary>
		public static ClipData NewUri(ContentResolver resolver, string label, Android.Net.Uri uri) => new ClipData(label, new[] { "text/uri-list" }, new Item(uri));

		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public Item(Android.Net.Uri uri) { Uri = uri; }
			public Item(Intent intent) { Intent = intent; }
			public string Text { get; }
			public Android.Net.Uri Uri { get; }
			public Intent Intent { get; }
			public string CoerceToText(Context context) => Text ?? Uri?.ToString();
		}
	}

	public class ClipDescription : Java.Lang.Object
	{
		readonly string[] mimeTypes;
		public ClipDescription(string label, string[] mimeTypes) { Label = label; this.mimeTypes = mimeTypes ?? new string[0]; }
		public string Label { get; }
		public int MimeTypeCount => mimeTypes.Length;
		public string GetMimeType(int index) => mimeTypes[index];
		public bool HasMimeType(string mimeType) => mimeTypes.Any(m => m == mimeType || (mimeType.EndsWith("/*") && m.StartsWith(mimeType.Substring(0, mimeType.Length - 1))));
	}

	public class ClipboardManager : Java.Lang.Object
	{
		ClipData primaryClip;
		public ClipData PrimaryClip { get => primaryClip; set { primaryClip = value; PrimaryClipChanged?.Invoke(this, EventArgs.Empty); } }
		public bool HasPrimaryClip => primaryClip != null;
		public ClipDescription PrimaryClipDescription => primaryClip?.Description;
		public void ClearPrimaryClip() => PrimaryClip = null;
		public string Text { get => primaryClip?.GetItemAt(0)?.Text; set => PrimaryClip = ClipData.NewPlainText(string.Empty, value); }
		public event EventHandler PrimaryClipChanged;
	}

	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void Put(string key, string value) => values[key] = value;
		public void Put(string key, int value) => values[key] = value;
		public void Put(string key, long value) => values[key] = value;
		public void Put(string key, bool value) => values[key] = value;
		public void Clear() => values.Clear();
		public int Size() => values.Count;
		public string GetAsString(string key) => values.TryGetValue(key, out var v) ? v?.ToString() : null;
	}

	/// <summary>Serves file:// URIs from disk and content:// URIs from the stand-in's media store folder.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal readonly Dictionary<string, ContentValues> records = new Dictionary<string, ContentValues>();

		internal static string PathOf(Android.Net.Uri uri)
		{
			if (uri == null) return null;
			if (uri.Scheme == "file") return uri.Path;
			// The app's FileProvider hands out its own files (paths below its data folder).
			if (uri.Scheme == "content" && Android.Host.AndroidHost.Manifest.Authorities.Contains(uri.Authority)) return Path.Combine(Android.Host.AndroidHost.DataDirectory, (uri.Path ?? string.Empty).TrimStart('/'));
			if (uri.Scheme == "content") return Path.Combine(Android.Host.AndroidHost.DataDirectory, "content", uri.Authority ?? string.Empty, (uri.Path ?? string.Empty).TrimStart('/'));
			return null;
		}

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var path = PathOf(uri) ?? throw new Java.IO.IOException("No content provider: " + uri);
			return File.OpenRead(path);
		}

		public Stream OpenOutputStream(Android.Net.Uri uri)
		{
			var path = PathOf(uri) ?? throw new Java.IO.IOException("No content provider: " + uri);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Unbuffered, as a content provider's stream: what is written is in the file at once (others may read it).
			return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 0);
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			var name = values?.GetAsString("_display_name") ?? Guid.NewGuid().ToString("N");
			var uri = Android.Net.Uri.Parse(url.ToString().TrimEnd('/') + "/" + records.Count + "/" + Android.Net.Uri.Encode(name));
			var copy = new ContentValues();
			if (values != null) foreach (var v in values.values) copy.values[v.Key] = v.Value;
			lock (records) records[uri.ToString()] = copy;
			return uri;
		}

		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
		{
			lock (records)
			{
				// The where and selectionArgs arguments are ignored. The record is found by its
				// exact URI string alone, and existing keys are overwritten.
				if (uri == null || !records.TryGetValue(uri.ToString(), out var record)) return 0;
				foreach (var v in values.values) record.values[v.Key] = v.Value;
				return 1;
			}
		}

		public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
		{
			var path = PathOf(uri);
			if (path != null && File.Exists(path)) File.Delete(path);
			lock (records) return records.Remove(uri.ToString()) ? 1 : 0;
		}

		public string GetType(Android.Net.Uri uri) => records.TryGetValue(uri.ToString(), out var r) ? r.GetAsString("mime_type") : null;
	}
}
