/*
 * Adds string helpers for UTF-8 Base64 round trips and for naming files from a MIME type. Both
 * MIME helpers look the type up in one shared table that maps it to a file extension and a base
 * file name. Unknown types fall back to ".att" and "file".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CALBEREL.SoldeTor.Base.ExtensionMethods
{
	public static class ExtensionMethodsString
	{
		/// <summary>
		/// Keys compare case-insensitively under the current culture, so "IMAGE/PNG" finds the
		/// "image/png" entry. Item1 is the extension with its leading dot, and Item2 is the base
		/// name. Several types share values; for example, both vCard types give ".vcf" and
		/// "contact".
		/// </summary>
		private static Dictionary<string, Tuple<string, string>> mimeTypes = new Dictionary<string, Tuple<string, string>>(StringComparer.CurrentCultureIgnoreCase)
		{
			{ "application/geo+json", new Tuple<string, string>(".geojson", "location") },
			{ "application/msword", new Tuple<string, string>(".doc", "document") },
			{ "application/vnd.ms-excel", new Tuple<string, string>(".xls", "document") },
			{ "application/vnd.ms-powerpoint", new Tuple<string, string>(".ppt", "document") },
			{ "application/vnd.openxmlformats-officedocument.wordprocessingml.document", new Tuple<string, string>(".docx", "document") },
			{ "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", new Tuple<string, string>(".xlsx", "document") },
			{ "application/vnd.openxmlformats-officedocument.presentationml.presentation", new Tuple<string, string>(".pptx", "document") },
			{ "application/pdf", new Tuple<string, string>(".pdf", "document") },
			{ "application/x-7z-compressed", new Tuple<string, string>(".7z", "archive") },
			{ "application/java-archive", new Tuple<string, string>(".jar", "archive") },
			{ "application/x-compress", new Tuple<string, string>(".z", "archive") },
			{ "application/x-compressed", new Tuple<string, string>(".tgz", "archive") },
			{ "application/x-gtar", new Tuple<string, string>(".gtar", "archive") },
			{ "application/x-gzip", new Tuple<string, string>(".gz", "archive") },
			{ "application/x-rar-compressed", new Tuple<string, string>(".rar", "archive") },
			{ "application/x-stuffit", new Tuple<string, string>(".sit", "archive") },
			{ "application/x-tar", new Tuple<string, string>(".tar", "archive") },
			{ "application/zip", new Tuple<string, string>(".zip", "archive") },
			{ "audio/mpeg", new Tuple<string, string>(".mp3", "voicemail") },
			{ "audio/mpeg3", new Tuple<string, string>(".mp3", "voicemail") },
			{ "image/bmp", new Tuple<string, string>(".bmp", "image") },
			{ "image/gif", new Tuple<string, string>(".gif", "image") },
			{ "image/jpeg", new Tuple<string, string>(".jpg", "image") },
			{ "image/png", new Tuple<string, string>(".png", "image") },
			{ "image/tiff", new Tuple<string, string>(".tif", "image") },
			{ "text/vcard", new Tuple<string, string>(".vcf", "contact") },
			{ "text/x-vcard", new Tuple<string, string>(".vcf", "contact") }
		};

		/// <summary>
		/// Decodes the Base64 text to bytes and reads them as UTF-8. Text that is not valid Base64
		/// makes Convert.FromBase64String throw FormatException.
		/// </summary>
		public static string ConvertFromBase64(this string value)
		{
			var bytes = Convert.FromBase64String(value);

			return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reverses ConvertFromBase64: takes the UTF-8 bytes and encodes them as Base64, so "hi"
		/// becomes "aGk=".
		/// </summary>
		public static string ConvertToBase64(this string value)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
		}

		/// <summary>
		/// Returns the extension with its dot, such as ".pdf" for application/pdf, and ".att" for
		/// any type not in the table. A null value makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public static string GetExtensionFromMimeType(this string value)
		{
			if (mimeTypes.ContainsKey(value))
			{
				return mimeTypes[value].Item1;
			}
			else
			{
				return ".att";
			}
		}

		/// <summary>
		/// Builds a base name with no extension; the extension comes separately from
		/// GetExtensionFromMimeType.
		/// </summary>
		public static string GetFilenameFromMimeType(this string value, bool attachTimestamp = false)
		{
			string result = null;

			if (mimeTypes.ContainsKey(value))
			{
				result = mimeTypes[value].Item2;
			}
			else
			{
				result = "file";
			}

			if (attachTimestamp)
			{
				// Appends local time down to milliseconds with hyphens, so image/png gives
				// "image_" followed by the date and time. Two calls in the same millisecond give
				// the same name.
				result += "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
			}

			return result;
		}
	}
}
