/*
 * Handles an activity launch carrying push notification extras: it reads the tab, message id and
 * message type, stores them in static App properties and logs them with the App state flags. It
 * then starts the splash or main activity depending on those flags and closes itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.UI.Navigation;
using Application = Android.App.Application;

namespace CALBEREL.SoldeTor.Android
{
    /// <summary>
    /// The listed configuration changes are handled without recreating the activity, so OnCreate
    /// does not run again on rotation or font scale changes.
    /// </summary>
    [Activity(Label = "GarveNix", Theme = "@style/Theme.PushNotifications", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true, ResizeableActivity = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.FontScale)]
    public class PushNotificationsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Show the activity over the lock screen and turn the screen on.
            Window?.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn);

            // Missing extras fall back to defaults (tab 4, empty message id, message type 0), each
            // cast to its enum.
            var initialTab = (Tabs)Intent.Extras.GetInt("Tab", 4);
            var messageId = Intent.Extras.GetString("MessageId", string.Empty);
            var messageType = (PNMessageTypes)Intent.Extras.GetInt("MessageType", 0);

            // These are assigned before either activity is started.
            App.InitialTab = initialTab;
            App.OpenedWithPushNotificationMessageId = messageId;
            App.OpenedWithPushNotificationMessageType = messageType;

            LogPushNotifications.Instance.Write(() =>
            {
                return
                    "PushNotificationsActivity.OnCreate: " +
                    $"initialTab = [{initialTab}], messageId = [{messageId}], messageType = [{messageType}], " +
                    $"App.Paused = [{App.Paused}], App.Resumed = [{App.Resumed}], App.Running = [{App.Running}].";
            });

            if (!App.Paused && !App.Resumed)
            {
                // app did not save paused/resumed state - so connection is broken and we need to restart process
                StartActivity(new Intent(Application.Context, typeof(SplashActivity)));
            }
            else
            {
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
            }

            // Closes this activity once the next one is launched.
            Finish();
        }
    }
}
