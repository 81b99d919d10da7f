// Stand-in for Android.Text and Android.Text.Style: spannable text with its spans, the text paint, editables.
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Text
{
	[Flags]
	public enum SpanTypes { ExclusiveExclusive = 33, ExclusiveInclusive = 34, InclusiveExclusive = 17, InclusiveInclusive = 18 }

	[Flags]
	public enum InputTypes { ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288, TextVariationPassword = 128 }

	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
		public TextPaint(Android.Graphics.PaintFlags flags) : base(flags) { }
	}

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		protected readonly StringBuilder text = new StringBuilder();
		readonly List<(Java.Lang.Object span, int start, int end, SpanTypes flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();
		public SpannableString(string source) { text.Append(source); }
		public SpannableString(Java.Lang.ICharSequence source) { text.Append(source?.ToString()); }
		protected SpannableString() { }
		public int Length() => text.Length;
		public char CharAt(int index) => text[index];
		/// <summary>
		/// No bounds are checked, and setting the same span object again adds a second entry. The
		/// platform throws for a range outside the text, and it moves a span that is set again to
		/// its new range.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end, flags));
		public IReadOnlyList<(Java.Lang.Object span, int start, int end, SpanTypes flags)> Spans => spans;
		public override string ToString() => text.ToString();
	}

	public class SpannableStringBuilder : SpannableString, IEditable
	{
		public SpannableStringBuilder() { }
		public SpannableStringBuilder(string text) : base(text) { }
		public SpannableStringBuilder Append(string value) { text.Append(value); return this; }
		public SpannableStringBuilder Append(Java.Lang.ICharSequence value) { text.Append(value?.ToString()); return this; }
		public SpannableStringBuilder Append(char value) { text.Append(value); return this; }
		public void Clear() => text.Clear();
	}

	public interface IEditable : Java.Lang.ICharSequence
	{
		void Clear();
	}

	internal sealed class Editable : Java.Lang.Object, IEditable
	{
		readonly Android.Widget.TextView view;
		public Editable(Android.Widget.TextView view) { this.view = view; }
		public void Clear() => view.Text = string.Empty;
		public override string ToString() => view.Text;
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
		public IEditable Editable { get; }
	}
}

namespace Android.Text.Style
{
	public enum SpanAlign { Bottom = 0, Baseline = 1, Center = 2 }

	public class StyleSpan : Java.Lang.Object
	{
		public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
		public Android.Graphics.TypefaceStyle Style { get; }
	}

	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color.ToArgb(); }
		public ForegroundColorSpan(int color) { ForegroundColor = color; }
		public int ForegroundColor { get; }
	}

	public class ImageSpan : Java.Lang.Object
	{
		public ImageSpan(Android.Graphics.Drawables.Drawable drawable, SpanAlign verticalAlignment) { Drawable = drawable; VerticalAlignment = verticalAlignment; }
		public ImageSpan(Android.Graphics.Drawables.Drawable drawable) : this(drawable, SpanAlign.Bottom) { }
		public ImageSpan(Android.Content.Context context, Android.Graphics.Bitmap bitmap, SpanAlign verticalAlignment) : this(new Android.Graphics.Drawables.BitmapDrawable(bitmap), verticalAlignment) { }
		public Android.Graphics.Drawables.Drawable Drawable { get; }
		public SpanAlign VerticalAlignment { get; }
	}
}
