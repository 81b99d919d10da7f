// Stand-in for Android.Widget: the widgets the app's layouts and renderers use, holding their state; toasts go to the stand-in "OS".
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
		public Orientation Orientation { get; set; }
		/// <summary>
		/// Gravity is ignored in this stub, while Android's LinearLayout keeps it and uses it to
		/// place its children.
		/// </summary>
		public void SetGravity(GravityFlags gravity) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			/// <summary>
			/// Rules are dropped in this stub, both here and in the overload below, while Android's
			/// RelativeLayout.LayoutParams stores them for layout.
			/// </summary>
			public void AddRule(LayoutRules verb) { }
			public void AddRule(LayoutRules verb, int subject) { }
		}
	}

	public enum LayoutRules { AlignParentTop = 10, AlignParentBottom = 12, CenterInParent = 13, Below = 3, Above = 2 }

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
		public bool Indeterminate { get; set; }
	}

	public enum TextViewBufferType { Normal = 0, Spannable = 1, Editable = 2 }

	public class TextView : View
	{
		string text = string.Empty;
		public TextView(Context context) : base(context) { }
		public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

		/// <summary>
		/// Null becomes empty text as on Android, but the event fires only when the text differs
		/// and carries a null editable, while Android calls its text watchers on every SetText.
		/// </summary>
		public virtual string Text { get => text; set { var old = text; text = value ?? string.Empty; if (old != text) AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(null)); } }
		public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(text); set => Text = value?.ToString(); }
		public string Hint { get; set; }
		public float TextSize { get; set; } = 14f;
		public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
		public int CurrentHintTextColor { get; private set; }
		public Android.Graphics.Typeface Typeface { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		public int MinLines { get; private set; }
		public bool AllCaps { get; private set; }
		public GravityFlags Gravity { get; set; }
		public Android.Graphics.PaintFlags PaintFlags { get; set; }
		public Android.Text.InputTypes InputType { get; set; }
		public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();
		/// <summary>
		/// Counts only the parts between newlines, so a wrapped line counts once, whereas Android
		/// counts laid-out lines and gives 0 before layout.
		/// </summary>
		public int LineCount => string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;
		public ActionMode.ICallback CustomInsertionActionModeCallback { get; set; }
		public ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }
		public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

		public void SetText(string value, TextViewBufferType type) => Text = value;
		public void SetText(string value, BufferType type) => Text = value;
		public enum BufferType { Normal, Spannable, Editable }
		public void SetText(Java.Lang.ICharSequence value, TextViewBufferType type) => Text = value?.ToString();
		public void SetText(int resId) => Text = Context.GetString(resId);
		public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color.ToArgb();
		public void SetTextColor(Android.Content.Res.ColorStateList colors) => CurrentTextColor = colors.DefaultColor;
		public void SetHintTextColor(Android.Graphics.Color color) => CurrentHintTextColor = color.ToArgb();
		/// <summary>
		/// The unit is ignored and the raw size kept, while Android converts the size to pixels and
		/// TextSize reads back pixels.
		/// </summary>
		public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetMinLines(int minLines) => MinLines = minLines;
		public void SetLines(int lines) { MaxLines = lines; MinLines = lines; }
		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
		public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
		/// <summary>
		/// The style is ignored in this stub, while Android applies it to the typeface,
		/// synthesizing bold or italic when the typeface lacks them.
		/// </summary>
		public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) => Typeface = tf;
		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
		public void Append(string more) => Text = text + more;
		public override string ToString() => $"{GetType().Name}({text})";
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; }
		public EditText(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }
		/// <summary>
		/// An index past the end is clamped to the text length here, and a negative one is kept,
		/// whereas Android throws IndexOutOfBoundsException.
		/// </summary>
		public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Min(index, Text.Length); }
		public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
		public Android.Text.IEditable EditableText => new Android.Text.Editable(this);

		/// <summary>The "paste" item of the text's context menu, as a person long-presses and pastes.</summary>
		public bool OnTextContextMenuItem(int id)
		{
			if (id != Android.Resource.Id.Paste) return false;
			var clip = (Android.Host.AndroidHost.GetSystemService(Context.ClipboardService) as ClipboardManager)?.PrimaryClip;
			if (clip?.ItemCount > 0 && clip.GetItemAt(0).Text is string s) { Text = Text.Substring(0, SelectionStart) + s + Text.Substring(SelectionEnd); SetSelection(SelectionStart + s.Length); }
			return true;
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		public bool Checked { get; set; }
		public void Toggle() => Checked = !Checked;
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
		public int ImageResource { get; private set; }
		public Android.Graphics.Bitmap ImageBitmap { get; private set; }
		public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
		public Android.Graphics.ColorFilter ColorFilter { get; private set; }
		public ScaleType ScaleType { get; set; }
		public void SetImageResource(int resId) { ImageResource = resId; ImageBitmap = null; Drawable = new Android.Graphics.Drawables.ResourceDrawable(resId); }
		public void SetImageBitmap(Android.Graphics.Bitmap bm) { ImageBitmap = bm; ImageResource = 0; Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(bm); }
		public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; ImageBitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap; }
		public void SetColorFilter(Android.Graphics.Color color) => ColorFilter = new Android.Graphics.PorterDuffColorFilter(color, Android.Graphics.PorterDuff.Mode.SrcAtop);
		public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) => ColorFilter = new Android.Graphics.PorterDuffColorFilter(color, mode);
		public void SetColorFilter(Android.Graphics.ColorFilter cf) => ColorFilter = cf;
		public void ClearColorFilter() => ColorFilter = null;
	}

	public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitXy }

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; Focusable = true; }
		public ImageButton(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
	}

	public class AbsListView : ViewGroup
	{
		public AbsListView(Context context) : base(context) { }
		public bool FastScrollEnabled { get; set; }
		public bool SmoothScrollbarEnabled { get; set; }
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public Android.Graphics.Drawables.Drawable Divider { get; set; }
		public int DividerHeight { get; set; }
		public Android.Graphics.Drawables.Drawable Selector { get; set; }
		public void SetSelector(Android.Graphics.Drawables.Drawable selector) => Selector = selector;
		public void SetSelector(int resId) => Selector = new Android.Graphics.Drawables.ResourceDrawable(resId);
		public void SetSelection(int position) { }
		public IListAdapter Adapter { get; set; }
	}

	public interface IListAdapter { int Count { get; } }

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>A toast: when shown, the stand-in "OS" records its text.</summary>
	public class Toast : Java.Lang.Object
	{
		Toast(Context context, string text, ToastLength duration) { Context = context; Text = text; Duration = duration; }
		public Context Context { get; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.GetString(resId), duration);
		public void SetText(string text) => Text = text;
		public void Show() => Android.Host.AndroidHost.ShowToast(Text);
		/// <summary>
		/// Does nothing in this stub, so the toast stays among the recorded toasts, while Android
		/// hides a toast that is showing.
		/// </summary>
		public void Cancel() { }
	}
}

namespace Android.Content.Res
{
	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The state sets are ignored and DefaultColor is always the first color, while Android
		/// prefers the color paired with an empty state set when there is one.
		/// </summary>
		public ColorStateList(int[][] states, int[] colors) { Colors = colors; }
		public int[] Colors { get; }
		public int DefaultColor => Colors.Length > 0 ? Colors[0] : 0;
		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
	}
}
