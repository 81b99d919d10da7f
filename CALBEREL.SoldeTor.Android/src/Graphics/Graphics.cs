/*
 * Android versions of the shared picture and text measuring helpers, built on BitmapFactory and
 * TextPaint. The picture methods decode the incoming stream and log any exception through the
 * uncategorized logger. On failure they return Size.Zero or null instead of throwing.
 */
using Android.Graphics;
using Android.Text;
using CALBEREL.SoldeTor.Environment;
using System;
using System.IO;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Android.Graphics
{
	public class Graphics : SoldeTor.Graphics.Graphics
	{
		public override Size GetPictureSize(Stream stream)
		{
			try
			{
				// If decoding fails, DecodeStream returns null, so reading ByteCount throws; the
				// catch then logs it and the method returns Size.Zero.
				using (Bitmap bitMapPicture = BitmapFactory.DecodeStream(stream))
				{
					if (bitMapPicture.ByteCount > 0)
					{
						return new Size(bitMapPicture.Width, bitMapPicture.Height);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.LogUncategorized.Instance.Write(() => "Graphics.GetPictureSize", ex);
			}
			finally
			{
				// Runs on every path, failures included, so the caller can read a seekable stream
				// again from the start.
				if (stream != null && stream.CanSeek)
				{
					// Reset position, otherwise we would need to wait for data:
					stream.Position = 0;
				}
			}

			return Size.Zero;
		}

		public override double MeasureTextHeight(string text, double width, double fontSize)
		{
			if (text == null)
			{
				return 0;
			}

			using (TextPaint textPaint = new TextPaint(PaintFlags.EmbeddedBitmapText | PaintFlags.DevKernText | PaintFlags.AntiAlias))
			{
				textPaint.Density = (float)Screen.Instance.Scale;
				textPaint.TextSize = (float)(fontSize * Screen.Instance.Scale);
				textPaint.SetTypeface(Typeface.DefaultFromStyle(TypefaceStyle.Normal));

				int offset = 0;
				int length = text.Length;
				// The count starts at the number of newline characters, and each BreakText pass
				// below adds one wrapped line.
				int lines = text.Split('\n').Length - 1;
				float widthInPx = (float)(width * Screen.Instance.Scale);

				while (offset < length)
				{
					// BreakText returns 0 when the width is narrower than one glyph; at least one
					// character is then taken per line so offset always advances.
					offset += Math.Max(textPaint.BreakText(text, offset, length, true, widthInPx, null), 1);
					lines++;
				}

				// The line count is multiplied by the unscaled font size, so the height is in the
				// same units as width and fontSize; for example, 3 lines at size 14 give 42.
				return lines * fontSize;
			}
		}

		/// <summary>
		/// The input stream is copied and then always disposed, so the caller must use the returned
		/// stream; null means the copy or the decode failed.
		/// </summary>
		public override Stream ResizePicture(Stream stream, int maxSize = 1280, int quality = 80)
		{
			MemoryStream memoryStream = new MemoryStream();

			try
			{
				stream.CopyTo(memoryStream);

				memoryStream.Position = 0;

				using (Bitmap bitMapPicture = BitmapFactory.DecodeStream(memoryStream))
				{
					// Only a picture with a side above maxSize is re-encoded as JPEG; for example,
					// a 1000×800 picture with maxSize 1280 is returned byte for byte in its
					// original format.
					if (bitMapPicture.ByteCount > 0 && (bitMapPicture.Width > maxSize || bitMapPicture.Height > maxSize))
					{
						// Resize image:
						memoryStream.Dispose();

						GetResizeDimensions(bitMapPicture.Width, bitMapPicture.Height, maxSize, out int width, out int height);

						using (Bitmap resizedBitMapPicture = Bitmap.CreateScaledBitmap(bitMapPicture, width, height, false))
						{
							MemoryStream ms = new MemoryStream();

							resizedBitMapPicture.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);

							ms.Position = 0;

							return ms;
						}
					}
					else
					{
						memoryStream.Position = 0;

						return memoryStream;
					}
				}
			}
			catch (Exception ex)
			{
				Logging.LogUncategorized.Instance.Write(() => "Graphics.ResizePicture", ex);
			}
			finally
			{
				stream.Dispose();
			}

			return null;
		}
	}
}
