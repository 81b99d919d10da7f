/*
 * Launcher entry point, shown with the splash theme. It passes the launch intent's extras to
 * WidgetProvider.HandleIntent, starts MainActivity and then finishes. NoHistory keeps it off the
 * back stack.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using CALBEREL.SoldeTor.LocalNotifications;
using CALBEREL.SoldeTor.Logging;
using Square.OkHttp3;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Android
{
	[Activity(ConfigurationChanges = global::Android.Content.PM.ConfigChanges.FontScale | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, Exported = true, NoHistory = true, ResizeableActivity = false,
		Label = "GarveNix", 
		MainLauncher = true,
		ScreenOrientation = ScreenOrientation.Portrait,
		Theme = "@style/Theme.Splash")]
	[IntentFilter(new[] { global::Android.Content.Intent.ActionMain }, Categories = new[] { global::Android.Content.Intent.CategoryLauncher })]
	public class SplashActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState) 
		{
			base.OnCreate(savedInstanceState);

			Window?.AddFlags(WindowManagerFlags.TranslucentStatus);

			// Runs before MainActivity is started, so the initial tab and view from a widget tap
			// are already set.
			WidgetProvider.HandleIntent(Intent);

			StartActivity(new Intent(global::Android.App.Application.Context, typeof(MainActivity)));
			Finish();
		}
	}
}
