/*
 * Converts raw image bytes to and from data-URI strings shaped
 * "data:image/<format>;base64,<payload>", and hashes image bytes as a Base64 MD5 digest. The
 * interface members forward to public static methods, so callers can use either. Hashing a
 * data-URI string first decodes it, so the digest depends only on the image bytes, not on how the
 * format text is written.
 */
using System;
using System.Security.Cryptography;

namespace CALBEREL.SoldeTor.Contacts
{
	public class PictureSerializer : IPictureSerializer
	{
		private const string Preamble = "data:image/";
		private const string MarkerTag = ";base64,";

		byte[] IPictureSerializer.Deserialize(string imgData, out ImageFormat format)
		{
			return Deserialize(imgData, out format);
		}

		string IPictureSerializer.Serialize(byte[] data, ImageFormat format)
		{
			return Serialize(data, format);
		}

		string IPictureSerializer.ComputeHash(byte[] data)
		{
			return ComputeHash(data);
		}

		string IPictureSerializer.ComputeHash(string imgData)
		{
			return ComputeHash(imgData);
		}

		/// <summary>
		/// Takes the WebAPI-style encoding (<c>data:image/png;base64,iVBORw0KGgo...</c>)
		/// and returns the image type as well as the raw image contents.
		/// See https://apidock.com/rails/ActionView/Helpers/AssetTagHelper/image_data_uri for reference.
		/// </summary>
		public static byte[] Deserialize(string imgData, out ImageFormat format)
		{
			format = ImageFormat.none;

			if (string.IsNullOrWhiteSpace(imgData))
			{
				return null;
			}

			if (!imgData.StartsWith(Preamble, StringComparison.InvariantCulture))
			{
				return null;
			}

			var markerIndex = imgData.IndexOf(MarkerTag, StringComparison.Ordinal);
			if (markerIndex < 0)
			{
				return null;
			}

			// The format is the text between the preamble and the first marker; the payload is
			// everything after that marker.
			var strFormat = imgData.Substring(Preamble.Length, markerIndex - Preamble.Length);
			var strData = imgData.Substring(markerIndex + MarkerTag.Length);

			// Parsing ignores case, and an unknown format returns null; a malformed payload makes
			// Convert.FromBase64String throw FormatException.
			if (!Enum.TryParse(strFormat, true, out format))
			{
				return null;
			}

			return Convert.FromBase64String(strData);
		}

		/// <summary>
		/// Encodes the image raw contents with its format into the WebAPI style (<c>data:image/png;base64,iVBORw0KGgo...</c>).
		/// See https://apidock.com/rails/ActionView/Helpers/AssetTagHelper/image_data_uri for reference.
		/// </summary>
		public static string Serialize(byte[] data, ImageFormat format)
		{
			if (data == null || data.Length == 0)
			{
				return string.Empty;
			}

			var sb = new System.Text.StringBuilder();
			sb.Append(Preamble);
			// The enum value is written by its name, which Deserialize parses back.
			sb.Append(format);
			sb.Append(MarkerTag);
			sb.Append(Convert.ToBase64String(data));

			return sb.ToString();
		}
		public static string ComputeHash(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return string.Empty;
			}

			using var md5 = MD5.Create();
			return Convert.ToBase64String(md5.ComputeHash(data));
		}

		public static string ComputeHash(string imgData)
		{
			if (string.IsNullOrEmpty(imgData))
			{
				return string.Empty;
			}

			// A string that fails to decode gives null bytes here, and so an empty hash.
			return ComputeHash(Deserialize(imgData, out _));
		}
	}
}
