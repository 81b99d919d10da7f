// Stand-in for Android.Views.View/ViewGroup: a view tree the app builds or inflates, with the events a person's touches raise.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, Left = 3, Top = 48, Right = 5, Bottom = 80, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Start = 8388611, End = 8388613 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

	public enum Keycode { Back = 4, Home = 3, Enter = 66, Del = 67 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(int action, Keycode code) { Action = action; KeyCode = code; }
		public int Action { get; }
		public Keycode KeyCode { get; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		/// <summary>
		/// X equals RawX and Y equals RawY here. On the platform, the raw coordinates are
		/// screen-relative, while X and Y are relative to the view.
		/// </summary>
		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; RawX = X = x; RawY = Y = y; }
		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked => Action;
		public float X { get; }
		public float Y { get; }
		public float RawX { get; }
		public float RawY { get; }
		public float GetX() => X;
		public float GetY() => Y;
		public long EventTime { get; } = Environment.TickCount64;
		/// <summary>
		/// The downTime, eventTime and metaState arguments are ignored, so EventTime is the moment
		/// of the call.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
	}

	public class View : Java.Lang.Object
	{
		static int nextGeneratedId = 0x00100000;
		ViewStates visibility;
		readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();

		public View(Context context) { Context = context; }
		/// <summary>
		/// The attribute set is ignored here, unlike the platform, which reads the view's XML
		/// attributes from it.
		/// </summary>
		public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

		public Context Context { get; }
		public int Id { get; set; } = -1;
		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId);
		public ViewStates Visibility { get => visibility; set => visibility = value; }
		public virtual bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Selected { get; set; }
		public bool IsFocused { get; private set; }
		/// <summary>
		/// A view with no parent counts as shown here. On the platform, a detached view reports
		/// false.
		/// </summary>
		public bool IsShown => visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
		public bool IsAttachedToWindow => RootView is Window.DecorViewGroup;
		public float Alpha { get; set; } = 1f;
		public float Elevation { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public void SetX(float x) => X = x;
		public void SetY(float y) => Y = y;
		public bool VerticalScrollBarEnabled { get; set; } = true;
		public bool HorizontalScrollBarEnabled { get; set; } = true;
		public string ContentDescription { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public Android.Graphics.Drawables.Drawable Background { get; set; }
		public int BackgroundColor { get; private set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewGroup Parent { get; internal set; }
		public View RootView => Parent?.RootView ?? this;
		public IBinderToken WindowToken => RootView is Window.DecorViewGroup d ? d.Token : null;
		public int Width { get; set; }
		public int Height { get; set; }
		public int MeasuredWidth => Width;
		public int MeasuredHeight => Height;
		public int Left { get; set; }
		public int Top { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public bool ClipToOutline { get; set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public Android.Views.Animations.ViewPropertyAnimator Animate() => new Android.Views.Animations.ViewPropertyAnimator(this);

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		IOnClickListener clickListener;
		IOnLongClickListener longClickListener;
		IOnTouchListener touchListener;
		public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
		public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; LongClickable = true; }
		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

		/// <summary>A tap on the view, as a person's finger makes it.</summary>
		public virtual bool PerformClick()
		{
			// A disabled view returns false here without calling anything, where the platform's
			// performClick still calls the click listener.
			if (!Enabled) return false;
			var handled = false;
			if (clickListener != null) { clickListener.OnClick(this); handled = true; }
			if (Click != null) { Click(this, EventArgs.Empty); handled = true; }
			return handled;
		}

		public virtual bool PerformLongClick()
		{
			if (longClickListener != null && longClickListener.OnLongClick(this)) return true;
			if (LongClick == null) return false;
			var args = new LongClickEventArgs(true);
			LongClick(this, args);
			return args.Handled;
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && touchListener.OnTouch(this, e)) return true;
			if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
			return OnTouchEvent(e);
		}

		/// <summary>
		/// This always returns false here. On the platform, a clickable view consumes the touch and
		/// performs its click on Up.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public void Layout(int l, int t, int r, int b)
		{
			var old = (Left, Top, Left + Width, Top + Height);
			Left = l; Top = t; Width = r - l; Height = b - t;
			LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, old.Left, old.Top, old.Item3, old.Item4));
		}

		public void SetBackgroundColor(Android.Graphics.Color color) { BackgroundColor = color.ToArgb(); Background = new Android.Graphics.Drawables.ColorDrawable(color); }
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => Background = d;
		public void SetBackground(Android.Graphics.Drawables.Drawable d) => Background = d;
		public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Host.AndroidHost.Resources;
		public void SetBackgroundResource(int resid) => Background = new Android.Graphics.Drawables.ResourceDrawable(resid);
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);
		public void SetClipToOutline(bool clip) => ClipToOutline = clip;
		public void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
		public Java.Lang.Object GetTag(int key) => tags.TryGetValue(key, out var t) ? t : null;
		/// <summary>
		/// Only Left and Top are summed up the parent chain, so translation and scroll offsets are
		/// ignored, unlike the platform.
		/// </summary>
		public void GetLocationOnScreen(int[] outLocation) { var x = 0; var y = 0; for (var v = this; v != null; v = v.Parent) { x += v.Left; y += v.Top; } outLocation[0] = x; outLocation[1] = y; }
		public void GetLocationInWindow(int[] outLocation) => GetLocationOnScreen(outLocation);
		public virtual void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		/// <summary>
		/// This always succeeds, even for a view that is not focusable, and the previously focused
		/// view keeps IsFocused true. The platform refuses unfocusable views and clears the old
		/// focus.
		/// </summary>
		public bool RequestFocus() { SetFocus(true); return true; }
		public void ClearFocus() => SetFocus(false);
		void SetFocus(bool focused) { if (IsFocused == focused) return; IsFocused = focused; if (RootView is Window.DecorViewGroup d) d.Focused = focused ? this : (d.Focused == this ? null : d.Focused); FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focused)); }
		public void Invalidate() { }
		public void RequestLayout() { }
		/// <summary>
		/// Measuring does nothing, so MeasuredWidth and MeasuredHeight only repeat Width and
		/// Height.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
		public bool Post(Action action) { new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis); return true; }
		public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => true;

		/// <summary>
		/// A view whose Id is still -1 matches a lookup for -1 here, where the platform returns
		/// null for that id.
		/// </summary>
		public virtual View FindViewById(int id) => id == Id ? this : null;
		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		/// <summary>
		/// A null tag matches the first view that has no tag, where the platform returns null.
		/// </summary>
		public View FindViewWithTag(Java.Lang.Object tag) => Equals(Tag, tag) ? this : (this as ViewGroup)?.Children.Select(c => c.FindViewWithTag(tag)).FirstOrDefault(v => v != null);

		/// <summary>This view and all views under it, depth first.</summary>
		public IEnumerable<View> Descendants() { yield return this; if (this is ViewGroup g) foreach (var c in g.Children) foreach (var d in c.Descendants()) yield return d; }

		public interface IOnClickListener { void OnClick(View v); }
		public interface IOnLongClickListener { bool OnLongClick(View v); }
		public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; }
			public bool Handled { get; set; }
			public bool HasFocus { get; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{ Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
			public int Left { get; }
			public int Top { get; }
			public int Right { get; }
			public int Bottom { get; }
			public int OldLeft { get; }
			public int OldTop { get; }
			public int OldRight { get; }
			public int OldBottom { get; }
		}
	}

	public enum FeedbackConstants { LongPress = 0, VirtualKey = 1, KeyboardTap = 3 }

	public interface IBinderToken { }

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
		public int ChildCount => children.Count;
		public IReadOnlyList<View> Children => children;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		public virtual void AddView(View child) => AddView(child, -1);
		public virtual void AddView(View child, int index)
		{
			// A child that already has a parent is moved here. The platform throws
			// IllegalStateException and requires removeView first.
			child.Parent?.RemoveView(child);
			// An index past the end appends the child here, where the platform throws
			// IndexOutOfBoundsException.
			if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
			child.Parent = this;
		}
		public virtual void AddView(View child, LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child); }
		public virtual void AddView(View child, int width, int height) { child.LayoutParameters = new LayoutParams(width, height); AddView(child); }
		public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
		public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
		public int IndexOfChild(View child) => children.IndexOf(child);
		public bool ClipChildren { get; set; } = true;

		public override View FindViewById(int id)
		{
			if (id == Id) return this;
			foreach (var child in children)
			{
				var found = child.FindViewById(id);
				if (found != null) return found;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public const int FillParent = -1;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}
}

namespace Android.Views.Animations
{
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;
		internal ViewPropertyAnimator(View view) { this.view = view; }
		/// <summary>
		/// Values are set at once, and SetDuration and Start do nothing, so nothing animates over
		/// time as it does on the platform.
		/// </summary>
		public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
		public ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
		public ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public void Start() { }
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }
}
