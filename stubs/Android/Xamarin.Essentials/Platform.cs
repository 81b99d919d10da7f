// Stand-in for Xamarin.Essentials.Platform (Android half): the current activity and the app context, taken from the Android stand-in.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		static Activity initialized;

		public static void Init(Activity activity, Bundle bundle) => initialized = activity;

		/// <summary>The activity on top of the app's stack (else the last one that called Init).</summary>
		public static Activity CurrentActivity => global::Android.Host.AndroidHost.CurrentActivity ?? (initialized != null && !initialized.IsDestroyed ? initialized : null);

		public static Context AppContext => global::Android.App.Application.Context;

		/// <summary>Permission answers that reach the activity; this stand-in's Permissions get theirs without a prompt, so none is pending here.</summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}
}
