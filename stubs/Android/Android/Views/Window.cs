// Stand-in for Android.Views.Window, the window manager, display, action modes and menus.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		DimBehind = 0x2, NotFocusable = 0x8, NotTouchModal = 0x20, KeepScreenOn = 0x80, Fullscreen = 0x400,
		ShowWhenLocked = 0x80000, DismissKeyguard = 0x400000, TurnScreenOn = 0x200000,
		TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000), Secure = 0x2000
	}

	public enum WindowManagerTypes { Application = 2, ApplicationPanel = 1000, SystemAlert = 2003, Phone = 2002, ApplicationOverlay = 2038 }

	public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }

	public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2 }

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Android.Graphics.Format format) : base(w, h) { Type = type; Flags = flags; Format = format; }
		public WindowManagerTypes Type { get; set; } = WindowManagerTypes.Application;
		public WindowManagerFlags Flags { get; set; }
		public Android.Graphics.Format Format { get; set; }
		public GravityFlags Gravity { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public float ScreenBrightness { get; set; } = -1f;
		public float DimAmount { get; set; }
		public SoftInput SoftInputMode { get; set; }
	}

	public class Display : Java.Lang.Object
	{
		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			var m = Android.Host.AndroidHost.Resources.DisplayMetrics;
			outMetrics.WidthPixels = m.WidthPixels; outMetrics.HeightPixels = m.HeightPixels; outMetrics.Density = m.Density; outMetrics.ScaledDensity = m.ScaledDensity; outMetrics.DensityDpi = m.DensityDpi; outMetrics.Xdpi = m.Xdpi; outMetrics.Ydpi = m.Ydpi;
		}
		/// <summary>
		/// The real metrics are the same as GetMetrics here. The platform's GetMetrics leaves out
		/// system decorations such as the navigation bar.
		/// </summary>
		public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => GetMetrics(outMetrics);
		/// <summary>
		/// Rotation is fixed at 0, where the platform reports the current screen rotation.
		/// </summary>
		public int Rotation => 0;
		public int DisplayId => 0;
	}

	public interface IViewManager
	{
		void AddView(View view, ViewGroup.LayoutParams @params);
		void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
		void RemoveView(View view);
	}

	public interface IWindowManager : IViewManager
	{
		Display DefaultDisplay { get; }
	}

	/// <summary>The window manager: windows the app adds outside its activities (overlays) are kept by the stand-in "OS".</summary>
	public class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
		public void AddView(View view, ViewGroup.LayoutParams @params)
		{
			if (@params is WindowManagerLayoutParams w && w.Type == WindowManagerTypes.ApplicationOverlay && !Android.Host.AndroidHost.CanDrawOverlays)
				throw new Android.App.WindowManagerBadTokenException("permission denied for window type 2038");
			view.LayoutParameters = @params;
			Android.Host.AndroidHost.AddOverlay(view);
		}
		/// <summary>
		/// A view that was never added is accepted here, where the platform throws
		/// IllegalArgumentException.
		/// </summary>
		public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) => view.LayoutParameters = @params;
		public void RemoveView(View view) => Android.Host.AndroidHost.RemoveOverlay(view);
	}

	public class Window : Java.Lang.Object
	{
		readonly DecorViewGroup decor;
		public Window(Context context) { Context = context; decor = new DecorViewGroup(context); }
		public Context Context { get; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public View DecorView => decor;
		public View CurrentFocus => decor.Focused;
		public IWindowManager WindowManager => Android.Host.AndroidHost.WindowManager;
		public int StatusBarColor { get; private set; }
		public int NavigationBarColor { get; private set; }
		public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }
		public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
		public void SetType(WindowManagerTypes type) => Attributes.Type = type;
		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color.ToArgb();
		public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color.ToArgb();
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => BackgroundDrawable = drawable;
		public void SetBackgroundDrawableResource(int resId) => BackgroundDrawable = new Android.Graphics.Drawables.ResourceDrawable(resId);
		public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
		public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
		public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;
		public void SetDimAmount(float amount) => Attributes.DimAmount = amount;
		public T FindViewById<T>(int id) where T : View => decor.FindViewById<T>(id);

		internal sealed class DecorViewGroup : Android.Widget.FrameLayout
		{
			/// <summary>
			/// The decor view itself carries the content id here. On the platform, that id belongs
			/// to a content frame nested inside the decor view.
			/// </summary>
			public DecorViewGroup(Context context) : base(context) { Id = Android.Resource.Id.Content; }
			public IBinderToken Token { get; } = new WindowTokenImpl();
			public View Focused { get; set; }
			sealed class WindowTokenImpl : Java.Lang.Object, IBinderToken { }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		public LayoutInflater(Context context) { Context = context; }
		public Context Context { get; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);
		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Android.Host.LayoutInflation.Inflate(Context, resource);
			// The root's layout params are never applied to the inflated view. The platform sets
			// them whenever a root is given, even when attachToRoot is false.
			if (root != null && attachToRoot) { root.AddView(view); return root; }
			return view;
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string TitleFormatted { get; }
		bool IsVisible { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetTitle(string title);
	}

	public interface IMenu
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		void RemoveItem(int id);
		void Clear();
	}

	/// <summary>A plain menu: the items a context menu or action mode shows.</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		readonly List<Item> items = new List<Item>();
		public int Size() => items.Count;
		public IMenuItem GetItem(int index) => items[index];
		public IMenuItem FindItem(int id) => items.Find(i => i.ItemId == id);
		/// <summary>
		/// The groupId and order are ignored, so items stay in insertion order rather than being
		/// sorted by order as on the platform.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new Item(itemId, title); items.Add(i); return i; }
		public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
		public void Clear() => items.Clear();

		sealed class Item : Java.Lang.Object, IMenuItem
		{
			public Item(int id, string title) { ItemId = id; TitleFormatted = title; }
			public int ItemId { get; }
			public string TitleFormatted { get; private set; }
			public bool IsVisible { get; private set; } = true;
			public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
			public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
		}
	}

	public class ActionMode : Java.Lang.Object
	{
		public ActionMode(ICallback callback) { Callback = callback; }
		internal ICallback Callback { get; }
		public IMenu Menu { get; } = new Menu();
		public void Finish() => Callback.OnDestroyActionMode(this);
		public void Invalidate() => Callback.OnPrepareActionMode(this, Menu);

		public interface ICallback
		{
			bool OnActionItemClicked(ActionMode mode, IMenuItem item);
			bool OnCreateActionMode(ActionMode mode, IMenu menu);
			void OnDestroyActionMode(ActionMode mode);
			bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}

	public class TextureView : View
	{
		public TextureView(Context context) : base(context) { }
		public Android.Graphics.SurfaceTexture SurfaceTexture { get; private set; }
		public bool IsAvailable => SurfaceTexture != null;
		public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;
		public event EventHandler<SurfaceTextureDestroyedEventArgs> SurfaceTextureDestroyed;
		public event EventHandler<SurfaceTextureSizeChangedEventArgs> SurfaceTextureSizeChanged;

		/// <summary>The host attaches the view to a screen surface.</summary>
		public void Attach(int width, int height) { SurfaceTexture = new Android.Graphics.SurfaceTexture(0); SurfaceTextureAvailable?.Invoke(this, new SurfaceTextureAvailableEventArgs(SurfaceTexture, width, height)); }
		public void Detach() { var s = SurfaceTexture; SurfaceTexture = null; if (s != null) SurfaceTextureDestroyed?.Invoke(this, new SurfaceTextureDestroyedEventArgs(s)); }

		public class SurfaceTextureAvailableEventArgs : EventArgs
		{
			public SurfaceTextureAvailableEventArgs(Android.Graphics.SurfaceTexture surface, int width, int height) { Surface = surface; Width = width; Height = height; }
			public Android.Graphics.SurfaceTexture Surface { get; }
			public int Width { get; }
			public int Height { get; }
		}

		public class SurfaceTextureDestroyedEventArgs : EventArgs
		{
			public SurfaceTextureDestroyedEventArgs(Android.Graphics.SurfaceTexture surface) { Surface = surface; }
			public Android.Graphics.SurfaceTexture Surface { get; }
			public bool Handled { get; set; } = true;
		}

		public class SurfaceTextureSizeChangedEventArgs : EventArgs
		{
			public SurfaceTextureSizeChangedEventArgs(Android.Graphics.SurfaceTexture surface, int width, int height) { Surface = surface; Width = width; Height = height; }
			public Android.Graphics.SurfaceTexture Surface { get; }
			public int Width { get; }
			public int Height { get; }
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

	[Flags]
	public enum ShowFlags { Implicit = 1, Forced = 2 }

	/// <summary>The soft keyboard: shown or hidden, as the stand-in's screen reports it.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsKeyboardShown { get; private set; }
		/// <summary>
		/// The window token and flags are ignored, so any call hides the keyboard and reports
		/// whether it was shown.
		/// </summary>
		public bool HideSoftInputFromWindow(Android.Views.IBinderToken windowToken, HideSoftInputFlags flags) { var was = IsKeyboardShown; IsKeyboardShown = false; return was; }
		public bool HideSoftInputFromWindow(Android.Views.IBinderToken windowToken, int flags) => HideSoftInputFromWindow(windowToken, (HideSoftInputFlags)flags);
		/// <summary>
		/// The keyboard is always shown and true is returned, even when the view has no focus, for
		/// which the platform returns false.
		/// </summary>
		public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
		public bool ShowSoftInput(Android.Views.View view, int flags) { IsKeyboardShown = true; return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsKeyboardShown = !IsKeyboardShown;
		public bool IsActive => true;
	}
}
