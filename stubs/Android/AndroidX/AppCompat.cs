// Stand-in for AndroidX (AppCompat, Core, Fragment, Browser, SwipeRefreshLayout): the compat classes the app calls, over the stand-in platform.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity
	{
		AndroidX.Fragment.App.FragmentManager supportFragmentManager;
		public AndroidX.Fragment.App.FragmentManager SupportFragmentManager => supportFragmentManager ??= new AndroidX.Fragment.App.FragmentManager(this);
	}
}

namespace AndroidX.Fragment.App
{
	public class FragmentManager : Java.Lang.Object
	{
		internal FragmentManager(Activity activity) { Activity = activity; }
		internal Activity Activity { get; }
		public bool IsDestroyed => Activity.IsDestroyed;
		/// <summary>
		/// Always false in this stub, while AndroidX reports true once the activity has saved its
		/// state.
		/// </summary>
		public bool IsStateSaved => false;
	}

	public class Fragment : Java.Lang.Object
	{
		public Activity Activity { get; internal set; }
		public Context Context => Activity;
		public bool IsAdded { get; internal set; }
		public string Tag { get; internal set; }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
	}

	/// <summary>A fragment that shows a dialog: Show creates it (OnCreateDialog, OnCreateView) and puts it on the screen; its dismissal reaches OnDismiss.</summary>
	public class DialogFragment : Fragment, IDialogInterface
	{
		public Android.App.Dialog Dialog { get; private set; }
		public bool Cancelable { get; set; } = true;

		public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);
		public virtual void OnDismiss(IDialogInterface dialog) { IsAdded = false; }
		public virtual void OnCancel(IDialogInterface dialog) { }

		public void Show(FragmentManager manager, string tag)
		{
			// Runs at once in this stub, while AndroidX commits the showing transaction
			// asynchronously.
			Activity = manager.Activity;
			Tag = tag;
			IsAdded = true;
			Dialog = OnCreateDialog(null);
			// The returned view is discarded here, while AndroidX sets it as the dialog's content.
			OnCreateView(new LayoutInflater(Activity), null, null);
			Dialog.DismissEvent += (s, e) => OnDismiss(this);
			Dialog.CancelEvent += (s, e) => OnCancel(this);
			Dialog.Show();
		}

		public void Dismiss() { if (Dialog?.IsShowing == true) Dialog.Dismiss(); else if (IsAdded) OnDismiss(this); }
		public void DismissAllowingStateLoss() => Dismiss();
		void IDialogInterface.Cancel() => Dialog?.Cancel();
		void IDialogInterface.Dismiss() => Dismiss();
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
		public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id);
		public static int GetColor2(Context context, int id) => context.Resources.GetColor(id).ToArgb();
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
		public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
		public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => context.MainExecutor;
	}

	/// <summary>Content URIs for the app's files, under an authority declared in the manifest.</summary>
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			if (!Android.Host.AndroidHost.Manifest.Authorities.Contains(authority))
				throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
			var dataDir = System.IO.Path.GetFullPath(Android.Host.AndroidHost.DataDirectory);
			// Any file under the data folder maps, by its path relative to that folder, whereas
			// AndroidX maps only files under the roots declared in the provider's paths resource.
			if (!file.AbsolutePath.StartsWith(dataDir)) throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
			var relative = file.AbsolutePath.Substring(dataDir.Length).TrimStart('/');
			return Android.Net.Uri.Parse("content://" + authority + "/" + relative);
		}
	}
}

namespace Java.Lang
{
	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}
}

namespace AndroidX.Browser.CustomTabs
{
	/// <summary>Opens URLs in a custom tab: the stand-in has no browser service to bind, so BindService reports false and the app falls back to a VIEW intent.</summary>
	public class CustomTabsActivityManager : Java.Lang.Object
	{
		public CustomTabsActivityManager(Activity activity) { Activity = activity; }
		public Activity Activity { get; }
		public event Action<ComponentName, Java.Lang.Object> CustomTabsServiceConnected;
		public bool BindService(string packageName) => false;
		public void LaunchUrl(string url) => Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : Android.Widget.FrameLayout
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public bool Refreshing { get; set; }
		public int[] ColorScheme { get; private set; }
		public event EventHandler Refresh;
		public void SetColorSchemeColors(params int[] colors) => ColorScheme = colors;
		/// <summary>A person pulls the list down.</summary>
		public void PullToRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
	}
}
