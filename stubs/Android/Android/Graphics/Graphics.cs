// Stand-in for Android.Graphics: colours, bitmaps decoded and encoded with Skia (as Android's own are), typefaces and paint flags.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint argb;
		public Color(int argb) { this.argb = unchecked((uint)argb); }
		public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
		public Color(byte r, byte g, byte b, byte a) { argb = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }
		public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b) { }
		public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }
		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb() => unchecked((int)argb);
		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Green => new Color(unchecked((int)0xFF00FF00));
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color DarkGray => new Color(unchecked((int)0xFF444444));
		public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
		/// <summary>
		/// This stub reads only hex digits, with or without the '#'. Colour names that Android
		/// accepts, such as "red", make Convert throw a FormatException here, and six digits get
		/// full alpha added.
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			var s = colorString.TrimStart('#');
			var v = Convert.ToUInt32(s, 16);
			if (s.Length == 6) v |= 0xFF000000;
			return new Color(unchecked((int)v));
		}
		public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
		public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
		public static implicit operator int(Color c) => c.ToArgb();
		public override string ToString() => "#" + argb.ToString("X8");
	}

	public enum Format { Opaque = -1, Translucent = -3, Transparent = -2 }

	[Flags]
	public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32, LinearText = 64, SubpixelText = 128, DevKernText = 256, EmbeddedBitmapText = 1024 }

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		Typeface(TypefaceStyle style, string family) { Style = style; Family = family; }
		public TypefaceStyle Style { get; }
		public string Family { get; }
		public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
		public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal, "sans-serif");
		public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold, "sans-serif");
		public static Typeface DefaultFromStyle(TypefaceStyle style) => new Typeface(style, "sans-serif");
		public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(style, familyName);
		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(style, family?.Family ?? "sans-serif");
	}

	public class Paint : Java.Lang.Object
	{
		public Paint() { }
		public Paint(PaintFlags flags) { Flags = flags; }
		public PaintFlags Flags { get; set; }
		public float TextSize { get; set; } = 12f;
		public float Density { get; set; } = 1f;
		public Color Color { get; set; }
		public Typeface Typeface { get; private set; } = Typeface.Default;
		public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }

		/// <summary>Width of the text, measured with Skia's default font at this size.</summary>
		public float MeasureText(string text)
		{
			using var font = new SKFont(SKTypeface.Default, TextSize);
			return font.MeasureText(text ?? string.Empty);
		}

		/// <summary>How many characters of text[start..end] fit into maxWidth (forward only).</summary>
		public int BreakText(string text, int start, int end, bool measureForwards, float maxWidth, float[] measuredWidth)
		{
			using var font = new SKFont(SKTypeface.Default, TextSize);
			var count = 0;
			var width = 0f;
			for (var i = start; i < end; i++)
			{
				var w = font.MeasureText(text.Substring(start, i - start + 1));
				if (w > maxWidth) break;
				width = w;
				count++;
			}
			// When not even the first character fits, this stub still counts one character and
			// reports its width, where Android returns 0.
			if (count == 0 && end > start) { count = 1; width = font.MeasureText(text.Substring(start, 1)); }
			if (measuredWidth != null && measuredWidth.Length > 0) measuredWidth[0] = width;
			return count;
		}
	}

	public class ColorFilter : Java.Lang.Object { }

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
		public Color Color { get; }
		public PorterDuff.Mode Mode { get; }
	}

	public static class PorterDuff
	{
		public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		public SurfaceTexture(int texName) { }
		public void SetDefaultBufferSize(int width, int height) { }
		public void Release() { }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}

	/// <summary>A decoded image held as a Skia bitmap.</summary>
	public class Bitmap : Java.Lang.Object
	{
		internal readonly SKBitmap sk;
		internal Bitmap(SKBitmap sk) { this.sk = sk; }
		public int Width => sk.Width;
		public int Height => sk.Height;
		public int ByteCount => sk.ByteCount;
		public int RowBytes => sk.RowBytes;
		public bool IsRecycled { get; private set; }
		/// <summary>
		/// Recycle only sets the flag: the Skia pixels stay and GetPixel keeps working. On Android,
		/// reading a recycled bitmap throws.
		/// </summary>
		public void Recycle() { IsRecycled = true; }
		public int GetPixel(int x, int y) => unchecked((int)(uint)sk.GetPixel(x, y));
		protected override void Dispose(bool disposing) { if (disposing) sk.Dispose(); }

		public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

		public sealed class Config
		{
			Config(SKColorType type) { ColorType = type; }
			internal SKColorType ColorType { get; }
			public static readonly Config Argb8888 = new Config(SKColorType.Rgba8888);
			public static readonly Config Rgb565 = new Config(SKColorType.Rgb565);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			var f = format switch { CompressFormat.Png => SKEncodedImageFormat.Png, CompressFormat.Webp => SKEncodedImageFormat.Webp, _ => SKEncodedImageFormat.Jpeg };
			return sk.Encode(stream, f, quality);
		}

		public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height, config.ColorType, SKAlphaType.Premul));

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var info = new SKImageInfo(dstWidth, dstHeight, src.sk.ColorType, src.sk.AlphaType);
			var scaled = src.sk.Resize(info, filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest));
			return scaled == null ? null : new Bitmap(scaled);
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; } = 1;
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		static Bitmap Decode(byte[] data, Options opts)
		{
			if (data == null || data.Length == 0) return null;
			// As on the phone, data that decodes as no picture gives null.
			using var codec = SKCodec.Create(new MemoryStream(data));
			if (codec == null) return null;
			if (opts != null)
			{
				opts.OutWidth = codec.Info.Width;
				opts.OutHeight = codec.Info.Height;
				opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
				if (opts.InJustDecodeBounds) return null;
			}
			var bitmap = SKBitmap.Decode(codec);
			if (bitmap == null) return null;
			// InSampleSize divides width and height as given, with a floor of 1 pixel. For
			// example, 3 on a 640x480 image gives 213x160. Android first rounds the value down to
			// a power of 2.
			if (opts != null && opts.InSampleSize > 1)
			{
				var scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, bitmap.Width / opts.InSampleSize), Math.Max(1, bitmap.Height / opts.InSampleSize)), new SKSamplingOptions(SKFilterMode.Linear));
				bitmap.Dispose();
				bitmap = scaled;
			}
			return new Bitmap(bitmap);
		}

		static byte[] ReadAll(Stream stream)
		{
			if (stream == null) return null;
			using var ms = new MemoryStream();
			stream.CopyTo(ms);
			return ms.ToArray();
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(offset == 0 && length == data?.Length ? data : data?[offset..(offset + length)], null);
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) => Decode(data?[offset..(offset + length)], opts);
		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.Run(() => DecodeByteArray(data, offset, length));
		public static Bitmap DecodeStream(Stream stream) => Decode(ReadAll(stream), null);
		/// <summary>
		/// outPadding is left untouched here, whereas Android writes the image's padding into it.
		/// </summary>
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => Decode(ReadAll(stream), opts);
		public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));
		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), null) : null;
		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
		{
			using var stream = Android.Host.AppResources.OpenDrawable(id);
			return stream == null ? null : DecodeStream(stream);
		}
	}
}
