// Stand-in for Android.App.Dialog/AlertDialog, ActivityManager and KeyguardManager; shown dialogs are kept by the stand-in "OS".
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		Window window;
		public Dialog(Context context) { Context = context; }
		public Dialog(Context context, int themeResId) : this(context) { ThemeResId = themeResId; }
		public Context Context { get; }
		public int ThemeResId { get; }
		public Window Window => window ??= new Window(Context);
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public View ContentView { get; private set; }
		public string Title { get; set; }
		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;

		public void SetCancelable(bool flag) => Cancelable = flag;
		/// <summary>
		/// Ignored in this stub. On Android, setting it cancels the dialog when the user touches
		/// outside it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void SetTitle(string title) => Title = title;
		public virtual void SetContentView(View view) => ContentView = view;
		public virtual void SetContentView(int layoutResID) => ContentView = new LayoutInflater(Context).Inflate(layoutResID, null);
		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

		public virtual void Show()
		{
			if (IsShowing) return;
			if ((Window.Attributes.Type == WindowManagerTypes.ApplicationOverlay) && !Android.Host.AndroidHost.CanDrawOverlays)
				throw new WindowManagerBadTokenException("permission denied for window type " + (int)WindowManagerTypes.ApplicationOverlay);
			IsShowing = true;
			Android.Host.AndroidHost.ShowDialog(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			Android.Host.AndroidHost.HideDialog(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel() { CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
		/// <summary>
		/// Dismisses the dialog here and raises DismissEvent, whereas Android only hides the window
		/// and raises no dismiss.
		/// </summary>
		public void Hide() => Dismiss();
		public virtual string Describe() => $"Dialog {Title}";
	}

	public class AlertDialog : Dialog
	{
		internal readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
		protected AlertDialog(Context context) : base(context) { }
		protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
		public string Message { get; private set; }
		public int IconId { get; private set; }
		public IReadOnlyList<string> ButtonTexts => buttons.ConvertAll(b => b.text);

		/// <summary>The user taps a button of the dialog by its text.</summary>
		public void Tap(string buttonText)
		{
			var button = buttons.Find(b => b.text == buttonText);
			if (button.text == null) throw new InvalidOperationException($"The dialog has no button '{buttonText}'.");
			button.handler?.Invoke(this, new DialogClickEventArgs(button.which));
			Dismiss();
		}

		public override string Describe() => $"AlertDialog '{Title}': {Message} [{string.Join("|", ButtonTexts)}]";

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;
			public Builder(Context context) { dialog = new AlertDialog(context); }
			public Builder(Context context, int themeResId) { dialog = new AlertDialog(context, themeResId); }
			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetTitle(int titleId) { dialog.Title = dialog.Context.GetString(titleId); return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetIcon(int iconId) { dialog.IconId = iconId; return this; }
			public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
			public Builder SetView(View view) { dialog.SetContentView(view); return this; }
			public Builder SetView(int layoutResId) { dialog.SetContentView(layoutResId); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((-1, text, handler)); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((-2, text, handler)); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((-3, text, handler)); return this; }
			/// <summary>
			/// Only a TextView's text is kept, as the title. Android shows the given view itself.
			/// </summary>
			public Builder SetCustomTitle(View customTitleView) { dialog.Title = (customTitleView as Android.Widget.TextView)?.Text ?? dialog.Title; return this; }
			/// <summary>A list of choices: each item is a button whose index is reported as Which.</summary>
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { for (var i = 0; i < items.Length; i++) dialog.buttons.Add((i, items[i], handler)); return this; }
			/// <summary>
			/// Returns the single dialog this builder made, so calling Create twice gives the same
			/// object. Android builds a new dialog on each call.
			/// </summary>
			public AlertDialog Create() => dialog;
			public AlertDialog Show() { dialog.Show(); return dialog; }
		}
	}

	public class WindowManagerBadTokenException : Java.Lang.RuntimeException
	{
		public WindowManagerBadTokenException(string message) : base(message) { }
	}

	public enum Importance { Foreground = 100, ForegroundService = 125, Visible = 200, Service = 300, Cached = 400, Gone = 1000 }

	[Flags]
	public enum MoveTaskFlags { WithHomeIntent = 1, NoUserAction = 2 }

	public class ActivityManager : Java.Lang.Object
	{
		public static void GetMyMemoryState(RunningAppProcessInfo outState) => outState.Importance = Android.Host.AndroidHost.IsInForeground ? Importance.Foreground : Importance.Cached;
		public IList<AppTask> AppTasks => Android.Host.AndroidHost.HasActivities ? new List<AppTask> { new AppTask() } : new List<AppTask>();
		public void MoveTaskToFront(int taskId, MoveTaskFlags flags) => Android.Host.AndroidHost.Resume();
		/// <summary>
		/// Fixed at false here rather than read from the device.
		/// </summary>
		public bool IsLowRamDevice => false;

		public class RunningAppProcessInfo : Java.Lang.Object
		{
			public Importance Importance { get; set; }
		}

		public class AppTask : Java.Lang.Object
		{
			public RecentTaskInfo TaskInfo { get; } = new RecentTaskInfo();
			public void MoveToFront() => Android.Host.AndroidHost.Resume();
			public void FinishAndRemoveTask() => Android.Host.AndroidHost.FinishAll();
		}

		public class RecentTaskInfo : Java.Lang.Object
		{
			public int TaskId => 1;
			public int Id => 1;
			public ComponentName BaseActivity => Android.Host.AndroidHost.CurrentActivity?.ComponentName;
			public ComponentName TopActivity => Android.Host.AndroidHost.CurrentActivity?.ComponentName;
		}
	}

	/// <summary>The lock screen of the stand-in phone: the host locks and unlocks it.</summary>
	public class KeyguardManager : Java.Lang.Object
	{
		public bool IsKeyguardLocked => Android.Host.AndroidHost.IsLocked;
		public bool IsDeviceLocked => Android.Host.AndroidHost.IsLocked;
		/// <summary>
		/// Follows the lock state in this stub, while Android reports whether a PIN, pattern or
		/// password is set, whether or not the device is locked.
		/// </summary>
		public bool IsKeyguardSecure => Android.Host.AndroidHost.IsLocked;
		public bool InKeyguardRestrictedInputMode() => Android.Host.AndroidHost.IsLocked;

		/// <summary>
		/// The activity argument is not used by this stub.
		/// </summary>
		public void RequestDismissKeyguard(Activity activity, KeyguardDismissCallback callback) => Android.Host.AndroidHost.RequestUnlock(callback);

		public abstract class KeyguardDismissCallback : Java.Lang.Object
		{
			public virtual void OnDismissSucceeded() { }
			public virtual void OnDismissCancelled() { }
			public virtual void OnDismissError() { }
		}
	}
}
