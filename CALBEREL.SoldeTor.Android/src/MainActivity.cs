/*
 * Hosts the Xamarin.Forms app on Android as its single-task main activity and carries out the
 * platform work that shared code requests. OnCreate installs Android implementations into the
 * shared singletons, attaches event handlers and MessagingCenter subscriptions, and then loads the
 * App. Shared code asks for platform actions by sending messages, and the HandleMessage methods
 * serve them: mail, maps, dialer, browser, sharing, uploads, permission prompts and status bar
 * colors. When no activity can handle an intent, they usually show an alert instead. Launch and
 * new intents go through HandleIntent (shortcut tabs or push taps) and CheckSoftPhoneIntent (call
 * actions), while activity and permission results are passed on to PermissionManager, Device and
 * PendingRequests.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Android;
using CALBEREL.SoldeTor.Android.Classes.Environment;
using CALBEREL.SoldeTor.Android.Classes.Net;
using CALBEREL.SoldeTor.Android.Contacts;
using CALBEREL.SoldeTor.Android.Net;
using CALBEREL.SoldeTor.Android.PushNotifications;
using CALBEREL.SoldeTor.Android.Softphone2;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Meetings;
using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Model;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Services.Data;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Resources;
using CALBEREL.SoldeTor.UI.Views;
using SoldeTor.Softphone.Core.Engine;
using WebView = CALBEREL.SoldeTor.UI.Controls.WebView;
using AndroidX.Browser.CustomTabs;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Android
{
  // https://github.com/Xamarin/Essentials/issues/1170
  [Activity(LaunchMode = LaunchMode.SingleTask, Theme = "@style/Theme.Main", Icon = "@drawable/Icon", Label = "GarveNix",
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.FontScale, ScreenOrientation = ScreenOrientation.Portrait,
    ResizeableActivity = false, Exported = true)]
  [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, Label = "@string/copy", DataMimeTypes = new[] { "image/png", "image/jpeg", "image/bmp", "image/gif", "image/tiff" })]
  [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Xamarin.Forms.Shortcut.ShortcutContacts, Xamarin.Forms.Shortcut.ShortcutChats, Xamarin.Forms.Shortcut.ShortcutJournal, Xamarin.Forms.Shortcut.ShortcutMeetings, Xamarin.Forms.Shortcut.ShortcutAppointments })]
  public class MainActivity : FormsAppCompatActivity, IActivityResultProvider<int>, IActivityResultProvider<int, Intent, Intent>
  {
    #region Properties

    // Created in OnCreate and handed to LoadApplication; OnDestroy disposes it and sets it back to
    // null.
    private App app;

    // Reports no focused view unless App.ShouldEndEditing is set. Code that really needs the
    // focused view, such as HandleMessageHideKeyboard, reads base.CurrentFocus directly.
    public override global::Android.Views.View CurrentFocus => App.ShouldEndEditing ? base.CurrentFocus : null;
    // Last system font scale seen. OnCreate captures it, and AuthManager_OnAuthenticateSucceeded
    // compares it with the current value to detect a change while the app was away.
    private float fontScale;
    // BBS: https://stackoverflow.com/questions/58149819/back-button-for-xamarin-forms
    // BBS-1: https://forums.xamarin.com/discussion/comment/444586/#Comment_444586
    // BBS-2: https://forums.xamarin.com/discussion/comment/444734#Comment_444734
    // BBS-3: https://github.com/Xamarin/Xamarin.Forms/issues/9020#issuecomment-605310451
    // ==> Desired Back Button behavior:
    // Should send App in Background?
    // false: OS back button behavior (never backgrounds, only closes screens)
    // null: default Back button behavior
    // true: android back button behaviour(send in background instead of closing)
    // Failure report (Bug): https://github.com/Xamarin/Xamarin.Forms/issues/9934
    private const bool BackButtonShouldSendAppInBackground = false;

    // Reads the system font scale setting on every access and uses 1 as the default. Any exception
    // also yields 1, so the comparison against the stored fontScale never throws.
    private float FontScale
    {
      get
      {
          try
          {
              var result = global::Android.Provider.Settings.System.GetFloat(ContentResolver, global::Android.Provider.Settings.System.FontScale, 1);
              return result;
          }
          catch
          {
              return 1;
          }
      }
    }

    #endregion

    #region Methods

    // View intents come from the home-screen shortcuts built in InitShortcutInfos. Every other
    // intent is passed on as a possible push-notification tap with its extras; a null intent
    // passes null extras.
    private void HandleIntent(Intent intent)
    {
      if (intent?.Action == Intent.ActionView)
        HandleShortcutIntent(intent);
      else
        LocalNotifications.LocalNotifications.HandlePushTap(intent?.Extras);
    }

    // Turns the shortcut category on the intent into the tab to open. The first matching category
    // in this if-chain wins, so an intent with several categories picks the earliest one listed.
    private void HandleShortcutIntent(Intent intent)
    {
      var target = CALBEREL.SoldeTor.UI.Navigation.Tabs.None;
      if (intent.HasCategory(Xamarin.Forms.Shortcut.ShortcutContacts)) target = CALBEREL.SoldeTor.UI.Navigation.Tabs.Contacts;
      else if (intent.HasCategory(Xamarin.Forms.Shortcut.ShortcutChats)) target = CALBEREL.SoldeTor.UI.Navigation.Tabs.Chats;
      else if (intent.HasCategory(Xamarin.Forms.Shortcut.ShortcutJournal)) target = CALBEREL.SoldeTor.UI.Navigation.Tabs.Journal;
      else if (intent.HasCategory(Xamarin.Forms.Shortcut.ShortcutMeetings)) target = CALBEREL.SoldeTor.UI.Navigation.Tabs.Meetings;
      else if (intent.HasCategory(Xamarin.Forms.Shortcut.ShortcutAppointments)) target = CALBEREL.SoldeTor.UI.Navigation.Tabs.Appointments;
      // An unknown category or no category leaves the target at None, and the intent is ignored.
      if (target == CALBEREL.SoldeTor.UI.Navigation.Tabs.None) return;

      // When the main view is already showing, it pops to the root and then selects the tab on the
      // UI synchronization context. Otherwise the tab is stored in App.InitialTab instead of
      // navigating now.
      if (NavigationManager.Instance.CurrentViewTypeMain == ViewTypes.ViewMain) NavigationManager.Instance.PopToRootAsync().ContinueWith((t) => NavigationManager.Instance.SelectTab(target, null), TaskScheduler.FromCurrentSynchronizationContext());
      else App.InitialTab = target;
    }

    // Deletes the files in the external "logs" and "share" directories, the same directories that
    // HandleMessageLaunchEmailLog, HandleMessageShare and HandleMessageShareMeetingInfo write
    // into. A listing that faults is skipped through NotOnFaulted, and each failing delete is
    // ignored so the rest still go.
    private void HandleMessageCacheClear(Xamarin.Forms.Page sender)
    {
      new List<string> { "logs", "share" }.ForEach((x) =>
      {
        try { global::Android.App.Application.Context.GetExternalFilesDir(x).ListFilesAsync().ContinueWith((t) => { foreach (var y in t.Result) { try { y.Delete(); } catch { } } }, TaskContinuationOptions.NotOnFaulted); } catch { }
      });
    }

    // Runs on the main thread because it rebuilds the launcher shortcuts and the widget settings
    // from the changed feature set. Only when logout is true does it then show an alert and, after
    // it closes, open the connect view after the authenticate delay.
    private void HandleMessageFeaturesChanged(App sender, bool logout)
    {
      Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
      {
        try
        {
          InitShortcutInfos();
          await InitWidget();

          if (logout)
            await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertFeaturesChanged, Texts.OK).ContinueWith((t) => { NavigationManager.Instance.DisplayViewConnect(true, TimeSpan.FromMilliseconds(Base.UI.DELAY_AUTHENTICATE)); }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        catch (Exception exception)
        {
          LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageFeaturesChanged", exception);
        }
      });
    }

    private void HandleMessageHideKeyboard(INavigationManager sender)
    {
      try
      {
        // A missing input method service or no focused view means there is no keyboard to hide, so
        // the method returns quietly.
        var inputMethodManager = GetSystemService(InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;

        if (inputMethodManager == null || base.CurrentFocus == null)
          return;

        var windowToken = base.CurrentFocus.WindowToken;

        // The window token identifies which window's soft keyboard to close. Without a token,
        // nothing is hidden.
        if (windowToken != null)
          inputMethodManager.HideSoftInputFromWindow(windowToken, 0);
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageHideKeyboard", exception);
      }
    }

    // Hands the mail URI to whichever app handles a view intent for it. ActivityNotFoundException
    // only means no mail app is installed, so it is not logged but still produces the alert. The
    // outer catch exists because this is async void: an exception from the alert itself would
    // otherwise crash the process.
    private async void HandleMessageLaunchEmail(WebView sender, System.Uri uri)
    {
      try
      {
        try
        {
          StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));
        }
        catch (Exception exception)
        {
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchEmail", exception);

          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotSendEmail, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchEmail", exception);
      }
    }

    // Sends a zipped log by email in one of two ways. The preferred way writes the zip into the
    // external "logs" directory and attaches it through a FileProvider content URI. If any step of
    // that fails, it falls back to embedding the data as Base64 inside the mail text, shrinking
    // the log until the text extra is accepted.
    private async void HandleMessageLaunchEmailLog(Xamarin.Forms.Page sender, Tuple<byte[], string> zip)
    {
      try
      {
        var log = default(List<CALBEREL.SoldeTor.DataBase.Logging.Log>);
        var bytes = zip.Item1;
        var fileName = zip.Item2;
        try
        {
          // Fills the localized body template with device, app version and service version, in
          // that order of format arguments.
          var body = string.Format(Texts.LaunchEmailLog_Body, VersionInformation.Instance.Device, VersionInformation.Instance.Version, VersionInformation.Instance.ServiceVersion);

          var intent = new Intent(Intent.ActionSend);
          // The recipient list is a fixed single address passed as a string array, as the
          // ExtraEmail extra expects.
          intent.PutExtra(Intent.ExtraEmail, new[] { "support@company.example" });
          intent.PutExtra(Intent.ExtraSubject, Texts.LaunchEmailLog_Subject);

          // Set to true only after the file is written, the content URI is granted and the stream,
          // flag and text extras are all on the intent. Any earlier failure leaves it false and
          // selects the Base64 fallback.
          var success = false;


          try
          {
            var appFilesDir = global::Android.App.Application.Context.GetExternalFilesDir("logs").AbsolutePath;
            var filePath = System.IO.Path.Combine(appFilesDir, fileName);

            // A permission-type failure while writing triggers one storage permission request and
            // one retry. If the retry throws as well, the empty catch below lets the flow fall
            // back to embedding.
            try
            {
              File.WriteAllBytes(filePath, bytes);
            }
            catch (UnauthorizedAccessException)
            {
              await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Storage);
              File.WriteAllBytes(filePath, bytes);
            }
            catch (System.Security.SecurityException)
            {
              await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Storage);
              File.WriteAllBytes(filePath, bytes);
            }
            
            global::Android.Net.Uri uri = null;

            // The authority must equal the package name plus ".fileprovider", matching a
            // FileProvider declared with that authority. Otherwise GetUriForFile throws and the
            // fallback path is taken.
            uri = FileProvider.GetUriForFile(this, $"{PackageName}.fileprovider", new Java.IO.File(filePath));
            // Grants read access on the content URI; the GrantReadUriPermission flag on the intent
            // then extends that access to the receiving mail app.
            global::Android.App.Application.Context.GrantUriPermission(PackageName, uri, ActivityFlags.GrantReadUriPermission);

            intent.PutExtra(Intent.ExtraStream, uri);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            intent.PutExtra(Intent.ExtraText, body);
            success = true;
          }
          catch {
            
          }

          // Fallback path: the attachment could not be provided as a file, so the log travels
          // inside the text extra instead.
          if (!success)
          {
            log = null;
            // Collecting the log items is done on a background thread so the UI thread is not
            // blocked while the list is built.
            await Task.Run(() => { log = LogSender.GetLogItemsToSend(); });

            // Each pass rebuilds the text from body, a blank line and the Base64 data wrapped in
            // tags named after the file. The first pass uses the original zip; each failed pass
            // keeps the first half of the items and recompresses. With 1000 items, passes 2, 3 and
            // 4 embed 500, 250 and 125 items. If the fourth pass also fails, only the plain body
            // is sent.
            for (var i = 1; ; i++)
            {
              var attachmentText = new StringBuilder(body);
              attachmentText.AppendLine();
              attachmentText.AppendLine();
              attachmentText.Append($"<{fileName}>");
              var attachmentData = Convert.ToBase64String(bytes);
              attachmentText.Append(attachmentData);
              attachmentText.Append($"</{fileName}>");

              // A successful PutExtra ends the loop at once; an exception here counts as a failed
              // pass and leads to halving.
              try { intent.PutExtra(Intent.ExtraText, attachmentText.ToString()); break; }
              catch { }

              // After the fourth failed attempt, the mail is sent with the plain body and no log
              // data at all.
              if (i > 3) { intent.PutExtra(Intent.ExtraText, body); break; }

              // Integer halving through GetRange keeps items 0 to Count/2 - 1, so a list of 7
              // becomes 3. The bytes are recompressed from that shorter list.
              await Task.Run(() => { log = log.GetRange(0, log.Count / 2); bytes = LogSender.CompressLog(log); });
            }
          }

          // The message/rfc822 type is set last, after all extras, and narrows the candidate apps
          // to those that handle email messages. Request code 1 has no case in OnActivityResult;
          // it only reaches PendingRequests.Finish.
          intent.SetType("message/rfc822");
          StartActivityForResult(intent, 1);
        }
        catch (Exception exception)
        {
          // Any failure up to and including starting the mail app ends in the same alert; only
          // non-ActivityNotFound errors are logged first.
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchEmailLog", exception);
          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotSendEmail, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchEmailLog", exception);
      }
    }

    // Builds a geo URI from the query of the incoming URI, and System.Uri.Query keeps its leading
    // "?". An incoming query "?q=Main+St" therefore becomes "geo:0,0?q=Main+St". A URI without a
    // query yields plain "geo:0,0".
    private async void HandleMessageLaunchMaps(WebView sender, System.Uri uri)
    {
      try
      {
        try
        {
          StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("geo:0,0" + uri.Query)));
        }
        catch (Exception exception)
        {
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchMaps", exception);
          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShowLocation, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchMaps", exception);
      }
    }

    // Passes the full SMS URI, recipient and any parameters included, to a view intent so the
    // messaging app composes the message.
    private async void HandleMessageLaunchSms(WebView sender, System.Uri uri)
    {
      try
      {
        try
        {
          StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));
        }
        catch (Exception exception)
        {
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchSms", exception);
          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotSendTextMessage, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchSms", exception);
      }
    }

    // ActionDial only opens the dialer with the number filled in, so the user still places the
    // call and no call permission is needed. A missing dialer produces the alert.
    private async void HandleMessageLaunchTel(WebView sender, System.Uri uri)
    {
      try
      {
        try
        {
          StartActivity(new Intent(Intent.ActionDial, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));
        }
        catch (Exception exception)
        {
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchTel", exception);
          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotMakeCall, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageLaunchTel", exception);
      }
    }

    // Opens the system details page for this package. Request code 3 makes OnActivityResult
    // re-check the permission states when the user comes back, because they may have changed
    // there.
    private void HandleMessageOpenSettings(INavigationManager sender)
    {
      try
      {
        var intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
        intent.AddCategory(Intent.CategoryDefault);
        intent.SetData(global::Android.Net.Uri.FromParts("package", PackageName, null));
        StartActivityForResult(intent, 3);
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageOpenSettings", exception);
      }
    }

    // Prefers a Custom Tab: once the Custom Tabs service connects, the handler launches the URL.
    // If binding fails, a plain view intent opens the URL in the default browser.
    private async void HandleMessageOpenUrl(IJSBridge sender, string uri)
    {
      try
      {
        try
        {
          var customTabsActivityManager = new CustomTabsActivityManager(this);
          customTabsActivityManager.CustomTabsServiceConnected += (componentName, client) => customTabsActivityManager.LaunchUrl(uri);

          if (!customTabsActivityManager.BindService(null))
          {
            StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri)));
          }
        }
        catch (Exception exception)
        {
          if (!(exception is ActivityNotFoundException)) LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageOpenUrl", exception);
          // Shortens long URLs for the alert text: a 35-character URL shows its first 20
          // characters followed by "...". URLs of 20 characters or fewer are shown whole.
          if (uri.Length > 20) uri = $"{uri.Substring(0, 20)}...";
          await NavigationManager.Instance.DisplayAlert(Texts.App, string.Format(Texts.AlertCannotOpenUrl, uri), Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageOpenUrl", exception);
      }
    }

    // Registers for remote notifications only when Google Play services report Success. Otherwise
    // it logs the error and shows the system's error text, but only for user-resolvable errors on
    // devices whose manufacturer is not HUAWEI. The softphone permission check starts in both
    // cases.
    private async void HandleMessageRegisterForRemoteNotifications(App sender)
    {
      try
      {
        int connectionResult;
        if ((connectionResult = global::Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this)) == global::Android.Gms.Common.ConnectionResult.Success)
        {
          // The notification permission step comes before the channel is created and the token
          // registration is reported.
          await CheckNotificationSettings();
          LocalNotifications.LocalNotifications.CreateNotificationChannel("notifications", Texts.NotificationChannel_Name, Texts.NotificationChannel_Description, NotificationImportance.High);
          GarveNixFirebaseTokenRegistrationService.RegisteredForRemoteNotifications();
        }
        else
        {
          // The log line records manufacturer, brand and model next to the Play services error
          // string, with "NULL" when no string is available.
          LogPushNotifications.Instance.Write(() => string.Format($"{nameof(MainActivity)}.{nameof(HandleMessageRegisterForRemoteNotifications)}: {Texts.FailedToRegisterForRemoteNotifications}, {(global::Android.OS.Build.Manufacturer)}, {(global::Android.OS.Build.Brand)}, {(global::Android.OS.Build.Model)}", global::Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(connectionResult) ?? "NULL"));

          if (global::Android.OS.Build.Manufacturer?.Contains("HUAWEI", StringComparison.InvariantCultureIgnoreCase) != true)
          {
            if (global::Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(connectionResult))
            {
              await NavigationManager.Instance.DisplayAlert(Texts.App, global::Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(connectionResult), Texts.OK);
            }
          }
        }

        // Started on the thread pool and not awaited, so registration finishes without waiting for
        // the permission prompts. Its exceptions do not reach the catch below.
        Task.Run(CheckSoftphonePermissionsAsync);
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => $"{nameof(MainActivity)}.{nameof(HandleMessageRegisterForRemoteNotifications)}", exception);
      }
    }

    // Asks the system for notification permission only when three things hold: it is not granted,
    // the user accepts the app's own confirmation, and the settings flag is still set. The flag is
    // then cleared, so the system request happens at most once until the flag is set again.
    private async Task CheckNotificationSettings()
    {
      if (await PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Notifications) != PermissionStatus.Granted)
        if (await PermissionManager.Instance.ShowCustomConfirmation(GarveNixPermission.Notifications, false))
          if (Settings.Settings.ShouldDisplayPermissionSettingsDialogForNotifications)
          {
            await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Notifications);
            Settings.Settings.ShouldDisplayPermissionSettingsDialogForNotifications = false;
          }
    }

    // Checks availability off the UI thread (ConfigureAwait(false)) and stops early without
    // softphone. The permission prompts then run on the main thread because they show UI.
    private async Task CheckSoftphonePermissionsAsync()
    {
        var isSoftphoneAvailable = await CallService.Instance.GetIsSoftphoneAvailableAsync().ConfigureAwait(false);
        if (isSoftphoneAvailable is false)
        {
            LogSoftphone.Instance.Info2("Softphone Mobile is not available. Not checking Softphone permissions.");
            return;
        }
        LogSoftphone.Instance.Info2("Softphone Mobile is available. Checking Softphone permissions...");

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // All three permission checks start together and are awaited one by one, so the
            // prompts always appear in a fixed order: microphone, Bluetooth, background data.
            var microphonePermissionTask = PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Microphone);
            var bluetoothPermissionTask = PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Bluetooth);
            var ignoreBackgroundDataRestrictionsPermissionTask = PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.IgnoreBackgroundDataRestrictions);

            var microphonePermission = await microphonePermissionTask;
            LogSoftphone.Instance.Info2($"{nameof(GarveNixPermission.Microphone)} permission is {microphonePermission}");
            // The microphone prompt appears only while the permission is missing and the user has
            // not yet decided. If the confirmation is accepted, the system request runs and the
            // telephony device error text is refreshed.
            if (microphonePermission is not PermissionStatus.Granted && Settings.Settings.UserDecidedMicrophonePermissionForAndroid == false)
            {
                if (await PermissionManager.Instance.ShowCustomConfirmation(GarveNixPermission.Microphone, false))
                {
                    await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Microphone);
                    TelephonyDevices.TelephonyDeviceManager.Instance.UpdateErrorMsgIfNecessary(true);
                }

                // Set whether the user accepted or declined the confirmation, so the microphone
                // question is asked only once.
                Settings.Settings.UserDecidedMicrophonePermissionForAndroid = true;
            }

            var bluetoothPermission = await bluetoothPermissionTask;
            LogSoftphone.Instance.Info2($"{nameof(GarveNixPermission.Bluetooth)} permission is {bluetoothPermission}");
            // Bluetooth is prompted only on API level 31 and above. Like the microphone flag, the
            // decision flag is set either way.
            if (bluetoothPermission is not PermissionStatus.Granted && (int)global::Android.OS.Build.VERSION.SdkInt >= 31 /*S*/ && Settings.Settings.UserDecidedBluetoothPermissionForAndroid == false)
            {
                if (await PermissionManager.Instance.ShowCustomConfirmation(GarveNixPermission.Bluetooth, false))
                {
                    await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Bluetooth);
                }

                Settings.Settings.UserDecidedBluetoothPermissionForAndroid = true;
            }

            var ignoreBackgroundDataRestrictionsPermission = await ignoreBackgroundDataRestrictionsPermissionTask;
            LogSoftphone.Instance.Info2($"{nameof(GarveNixPermission.IgnoreBackgroundDataRestrictions)} permission is {ignoreBackgroundDataRestrictionsPermission}");
            // Background data restrictions follow a different rule. The flag is set only when the
            // user declines the confirmation. Accepting leads to the request but leaves the flag
            // false, so the question comes back on a later run if the permission is still not
            // granted.
            if (ignoreBackgroundDataRestrictionsPermission is not PermissionStatus.Granted && Settings.Settings.UserDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid == false)
            {
                if (await PermissionManager.Instance.ShowCustomConfirmation(GarveNixPermission.IgnoreBackgroundDataRestrictions, true))
                {
                    await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.IgnoreBackgroundDataRestrictions);
                }
                else
                {
                    Settings.Settings.UserDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid = true;
                }
            }
        });
    }

    // Clears the badge by cancelling every notification this app has shown. A missing service or
    // any error is ignored.
    private void HandleMessageResetApplicationIconBadge(IBadges sender)
    {
      try
      {
        var notificationManager = GetSystemService(NotificationService) as global::Android.App.NotificationManager;
        notificationManager?.CancelAll();
      }
      catch { }
    }

    private void HandleMessageSetApplicationIconBadge(IBadges sender, int value)
    {
    }

    // The pause command is sent on the thread pool so the caller never waits on it. Failures
    // inside the command reach the error callback and are logged there.
    private void HandleMessageSetClientStatePaused(App sender)
    {
      try
      {
        System.Threading.Tasks.Task.Run(() => EventController.Instance.SendCommand(MVCDefaultCommands.SetClientStatePaused, null, null, (System.Exception exception) => LogUncategorized.Instance.Write(() => "AppDelegate.HandleMessageSetClientStatePaused.SetClientStatePaused", exception)));
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageSetClientStatePaused", exception);
      }
    }

    // Translucent bar flags are removed and DrawsSystemBarBackgrounds is added because Android
    // applies the status and navigation bar colors only with that flag. Style values without a
    // case still change the flags but keep the current colors.
    private void HandleMessageSetStatusBarStyle(INavigationManager sender, StatusBarStyles statusBarStyle)
    {
      try
      {
        Window.ClearFlags(global::Android.Views.WindowManagerFlags.TranslucentNavigation);
        Window.ClearFlags(global::Android.Views.WindowManagerFlags.TranslucentStatus);
        Window.AddFlags(global::Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

        switch (statusBarStyle)
        {
          // Default gives the status bar the page background color, so it blends with the page
          // below it.
          case StatusBarStyles.Default:
            Window.SetNavigationBarColor(Colors.BarBackground.ToAndroid());
            Window.SetStatusBarColor(Colors.PageBackground.ToAndroid());
            break;
          // Localized paints both bars with the bar background color.
          case StatusBarStyles.Localized:
            Window.SetNavigationBarColor(Colors.BarBackground.ToAndroid());
            Window.SetStatusBarColor(Colors.BarBackground.ToAndroid());
            break;
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageSetStatusBarStyle", exception);
      }
    }

    // Turns a chat attachment into a platform share action. Audio, Contact and Location only
    // choose a chooser title; no intent is built for them, so nothing is launched. Only File
    // attachments copy, save or share. A failure shows the alert that matches the attachment type.
    private async void HandleMessageShare(Xamarin.Forms.Page sender, Tuple<ConversationChatMessageAttachmentTypes, ShareActions, string, byte[]> data)
    {
      try
      {
        var attachmentType = data.Item1;
        var shareAction = data.Item2;
        var mimeType = data.Item3;
        var bytes = data.Item4;

        try
        {
          Intent shareIntent = null;
          var title = default(string);

          switch (attachmentType)
          {
            case ConversationChatMessageAttachmentTypes.Audio:
              title = Texts.ShareAudio;
              break;

            case ConversationChatMessageAttachmentTypes.Contact:
              title = Texts.ShareContact;
              break;

            case ConversationChatMessageAttachmentTypes.File:
              {
                global::Android.Net.Uri fileUri = null;

                // Copy and Share need a file on disk, so the bytes are first written to the
                // external "share" directory. Save decodes the bytes directly and skips this step.
                if (shareAction == ShareActions.Copy || shareAction == ShareActions.Share)
                {
                  // The name and extension come only from the MIME type, so a later file of the
                  // same type overwrites the earlier one in the share directory.
                  var filePath = System.IO.Path.Combine(global::Android.App.Application.Context.GetExternalFilesDir("share").AbsolutePath, $"{mimeType.GetFilenameFromMimeType(false)}{mimeType.GetExtensionFromMimeType()}");
                  File.WriteAllBytes(filePath, bytes);
                  fileUri = global::Android.Net.Uri.FromFile(new Java.IO.File(filePath));
                  global::Android.App.Application.Context.GrantUriPermission(PackageName, fileUri, ActivityFlags.GrantReadUriPermission);
                }

                switch (shareAction)
                {
                  case ShareActions.Copy:
                    // Copy places a clip with an empty label, the attachment's MIME type and the
                    // file URI on the clipboard. If the clipboard service is missing, nothing
                    // happens.
                    if (GetSystemService(ClipboardService) is global::Android.Content.ClipboardManager clipboardManager)
                      clipboardManager.PrimaryClip = new ClipData(string.Empty, new[] { mimeType }, new ClipData.Item(fileUri));
                    break;

                  // Save decodes the bytes into a bitmap and stores it in the gallery. Below API
                  // 29 the legacy MediaStore call uses the name with its MIME extension; from 29
                  // on, the InsertImage helper stores it as PNG.
                  case ShareActions.Save:
                    var bitmap = global::Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                    string filename;

                    if ((int)global::Android.OS.Build.VERSION.SdkInt < 29 /*Q*/)
                    {
                        var fileTitle = mimeType.GetFilenameFromMimeType(false);
                        var extension = mimeType.GetExtensionFromMimeType();
                        filename = $"{fileTitle}{extension}";
                        filename = MediaStore.Images.Media.InsertImage(ContentResolver, bitmap, filename, string.Empty);
                    }
                    else
                    {
                        var fileTitle = mimeType.GetFilenameFromMimeType(false);
                        filename = InsertImage(ContentResolver, bitmap, fileTitle);
                    }

                    // Both paths return the new image's URI as a string, or null. Only a non-null
                    // result opens the image in a viewer.
                    if (filename != null)
                        StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(filename)));
                    break;

                  // Share sends the written file through a send intent with its MIME type and read
                  // permission, and the chooser below shows it.
                  case ShareActions.Share:
                    title = Texts.ShareImage;
                    shareIntent = new Intent(Intent.ActionSend);
                    shareIntent.PutExtra(Intent.ExtraStream, fileUri);
                    shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                    shareIntent.SetType(mimeType);
                    break;
                }

                break;
              }

            case ConversationChatMessageAttachmentTypes.Location:
              title = Texts.ShareLocation;
              break;
          }

          // Only the File Share branch fills shareIntent, so this is the only place a chooser
          // opens.
          if (shareIntent != null)
            StartActivity(Intent.CreateChooser(shareIntent, title));
        }
        catch (Exception exception)
        {
          LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageShare", exception);

          // The File case uses the image alert text because file attachments are handled as images
          // above.
          switch (attachmentType)
          {
            case ConversationChatMessageAttachmentTypes.Audio:
              await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShareAudio, Texts.OK);
              break;

            case ConversationChatMessageAttachmentTypes.Contact:
              await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShareContact, Texts.OK);
              break;

            case ConversationChatMessageAttachmentTypes.File:
              await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShareImage, Texts.OK);
              break;

            case ConversationChatMessageAttachmentTypes.Location:
              await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShareLocation, Texts.OK);
              break;
          }
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageShare", exception);
      }
    }

    // Inserts a MediaStore image row named title plus ".png" and then writes the bitmap into it as
    // PNG. Quality 100 has no effect on PNG because it is lossless. On API 29 and above, the row
    // goes into the Pictures relative path and is marked pending while it is written. Any
    // IOException deletes the row and is rethrown to the caller.
    private string InsertImage(global::Android.Content.ContentResolver resolver, global::Android.Graphics.Bitmap bitmap, string imageTitle)
    {
        var environtmentDirectoryPictures = global::Android.OS.Environment.DirectoryPictures;
        var imageDetails = new ContentValues();
        imageDetails.Put(MediaStore.MediaColumns.DisplayName, imageTitle + ".png");
        imageDetails.Put(MediaStore.MediaColumns.MimeType, "image/png");
        if ((int)global::Android.OS.Build.VERSION.SdkInt >= 29 /*Q*/)
        {
            imageDetails.Put(MediaStore.MediaColumns.RelativePath, environtmentDirectoryPictures);
            imageDetails.Put(MediaStore.MediaColumns.IsPending, 1);
        }
        var imageUri = resolver.Insert(MediaStore.Images.Media.ExternalContentUri, imageDetails);
        try
        {
            // A null URI means MediaStore refused the row. It is turned into an IOException so the
            // same cleanup path handles it.
            if (imageUri == null) throw new IOException("Failed to create new MediaStore record");
            var stream = resolver.OpenOutputStream(imageUri);
            if (stream == null) throw new IOException("Failed to get output stream.");

            if (!bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Png, 100, stream))
                throw new IOException("Failed to save bitmap.");

            // The content URI string is what HandleMessageShare opens in a viewer.
            return imageUri.ToString();
        }
        catch (IOException)
        {
            if (imageUri != null) resolver.Delete(imageUri, null, null);
            throw;
        }
        finally
        {
            // Clearing IsPending in finally makes the image visible to other apps once writing has
            // finished.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 29 /*Q*/)
            {
                imageDetails.Clear();
                imageDetails.Put(MediaStore.MediaColumns.IsPending, 0);
                resolver.Update(imageUri, imageDetails, null, null);
            }
        }
    }

    // Copy puts the meeting text on the clipboard as plain text. Share writes it to
    // meetinginfo.txt in the external "share" directory and sends that file through a chooser.
    // Every share overwrites the same file, and HandleMessageCacheClear deletes it along with the
    // rest of that directory.
    private async void HandleMessageShareMeetingInfo(IJSBridge sender, Tuple<ShareActions, string> data)
    {
      try
      {
        try
        {
          switch (data.Item1)
          {
            case ShareActions.Copy:
              if (GetSystemService(ClipboardService) is global::Android.Content.ClipboardManager clipboardManager)
                clipboardManager.PrimaryClip = new ClipData(string.Empty, new[] { "text/plain" }, new ClipData.Item(data.Item2));
              break;
            case ShareActions.Share:
              var tempFilePath = System.IO.Path.Combine(global::Android.App.Application.Context.GetExternalFilesDir("share").AbsolutePath, $"{"meetinginfo"}.txt");
              await File.WriteAllTextAsync(tempFilePath, data.Item2);
              var tempFilePathUri = global::Android.Net.Uri.FromFile(new Java.IO.File(tempFilePath));
              var intent = new Intent(Intent.ActionSend);
              intent.PutExtra(Intent.ExtraStream, tempFilePathUri);
              intent.SetFlags(ActivityFlags.GrantReadUriPermission);
              intent.SetType("text/plain");
              StartActivity(Intent.CreateChooser(intent, Texts.ShareMeetingInfo));
              break;
          }
        }
        catch (Exception exception)
        {
          LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageShareMeetingInfo", exception);
          await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertCannotShareMeetingInfo, Texts.OK);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.HandleMessageShareMeetingInfo", exception);
      }
    }

    // Writes the upload bytes to the personal folder and starts the DataTransferUpload service
    // with the chat id, upload id, path, MIME type and message as extras. On any failure it
    // releases the conversation, deletes the partly written file and sends an Error progress
    // message at 0 so the waiting UI learns that the upload never started.
    private void HandleMessageUpload(DataTransferManager sender, DataTransferMessageUpload messageUpload)
    {
      var path = default(string);

      try
      {
        // Uses the same MIME-based naming helpers as sharing, but with true instead of false for
        // the name.
        path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), $"{messageUpload.MimeType.GetFilenameFromMimeType(true)}{messageUpload.MimeType.GetExtensionFromMimeType()}");
        File.WriteAllBytes(path, messageUpload.Data);

        using (var intent = new Intent(this, typeof(DataTransferUpload)))
        {
          intent.PutExtra("ChatId", messageUpload.ChatId);
          intent.PutExtra("Id", messageUpload.Id);
          intent.PutExtra("Path", path);
          intent.PutExtra("MimeType", messageUpload.MimeType);
          intent.PutExtra("Message", messageUpload.Message);
          StartService(intent);
        }
      }
      catch (Exception exception)
      {
        EventController.Instance.SendCommand(Base.MVCDefaultCommands.ReleaseConversation, messageUpload.ChatId, null);

        try
        {
          // The path stays null if the failure happened before it was built, and File.Exists(null)
          // returns false, so the delete is skipped.
          if (File.Exists(path))
            File.Delete(path);
        }
        catch { }

        MessagingCenter.Send(sender, Base.Messages.MESSAGE_UPLOADPROGRESS, new DataTransferMessageUploadProgress(messageUpload.Id, 0, DataTransferProgressStates.Error, string.Format(Texts.DataTransfer_ErrorCreateUpload, exception.Format(false))));
      }
    }

    // Once the main page is shown, the current launch intent is checked again for a call action.
    // The returned task is not awaited.
    private void HandleMessageMainPageDisplayed(App sender)
    {
      LogUncategorized.Instance.Write(() => "HandleMessageMainPageDisplayed: Checking Intent...");
      CheckSoftPhoneIntent(this.Intent);
    }

    // Rebuilds the dynamic launcher shortcuts from the current features, and SetDynamicShortcuts
    // replaces the whole list. Contacts is always included. Chats needs the Chat feature, and
    // Journal needs any of CallJournal, Chat, Meetings or VoiceMail. From service 7.0, either
    // Appointments (8.1 and later) or Meetings (earlier) is added. Each shortcut reopens this
    // activity with a view action and its category for HandleShortcutIntent.
    private void InitShortcutInfos()
    {
      LogUncategorized.Instance.Write(() => $"MainActivity.InitShortcutInfos: Build.VERSION.SdkInt = [{(global::Android.OS.Build.VERSION.SdkInt)}]");

      try
      {
        using (var shortcutManager = GetSystemService(ShortcutService) as global::Android.Content.PM.ShortcutManager)
        {
          // GetSystemService returns null when the shortcut service is not present, and then no
          // shortcuts are published.
          if (shortcutManager == null) return;

          var intent = default(Intent);
          var shortCutInfos = new List<global::Android.Content.PM.ShortcutInfo>();

          intent = new Intent(this, typeof(MainActivity));
          intent.AddCategory(Xamarin.Forms.Shortcut.ShortcutContacts);
          intent.SetAction(Intent.ActionView);

          shortCutInfos.Add(new global::Android.Content.PM.ShortcutInfo.Builder(this, Xamarin.Forms.Shortcut.ShortcutContacts)
            .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.ShortcutContacts))
            .SetIntent(intent)
            .SetLongLabel(Texts.ViewMain_Tab_Contacts)
            .SetShortLabel(Texts.ViewMain_Tab_Contacts)
            .Build());

          if (App.ModelFeatures.Contains(ModelFeatures.Chat))
          {
            intent = new Intent(this, typeof(MainActivity));
            intent.AddCategory(Xamarin.Forms.Shortcut.ShortcutChats);
            intent.SetAction(Intent.ActionView);

            shortCutInfos.Add(new global::Android.Content.PM.ShortcutInfo.Builder(this, Xamarin.Forms.Shortcut.ShortcutChats)
              .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.ShortcutChats))
              .SetIntent(intent)
              .SetLongLabel(Texts.ViewMain_Tab_Chats)
              .SetShortLabel(Texts.ViewMain_Tab_Chats)
              .Build());
          }

          if (App.ModelFeatures.Contains(ModelFeatures.CallJournal) || App.ModelFeatures.Contains(ModelFeatures.Chat) || App.ModelFeatures.Contains(ModelFeatures.Meetings) || App.ModelFeatures.Contains(ModelFeatures.VoiceMail))
          {
            intent = new Intent(this, typeof(MainActivity));
            intent.AddCategory(Xamarin.Forms.Shortcut.ShortcutJournal);
            intent.SetAction(Intent.ActionView);

            shortCutInfos.Add(new global::Android.Content.PM.ShortcutInfo.Builder(this, Xamarin.Forms.Shortcut.ShortcutJournal)
              .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.ShortcutJournal))
              .SetIntent(intent)
              .SetLongLabel(Texts.ViewMain_Tab_JournalItems)
              .SetShortLabel(Texts.ViewMain_Tab_JournalItems)
              .Build());
          }

          // The two service-version checks make Appointments and Meetings mutually exclusive, and
          // below 7.0 neither is added.
          if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V7_0_0_0))
          {
            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V8_1_0_0))
            {
              intent = new Intent(this, typeof(MainActivity));
              intent.AddCategory(Xamarin.Forms.Shortcut.ShortcutAppointments);
              intent.SetAction(Intent.ActionView);

              shortCutInfos.Add(new global::Android.Content.PM.ShortcutInfo.Builder(this, Xamarin.Forms.Shortcut.ShortcutAppointments)
                .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.ShortcutAppointments))
                .SetIntent(intent)
                .SetLongLabel(Texts.ViewMain_Tab_Appointments)
                .SetShortLabel(Texts.ViewMain_Tab_Appointments)
                .Build());
            }
            else
            {
              intent = new Intent(this, typeof(MainActivity));
              intent.AddCategory(Xamarin.Forms.Shortcut.ShortcutMeetings);
              intent.SetAction(Intent.ActionView);

              shortCutInfos.Add(new global::Android.Content.PM.ShortcutInfo.Builder(this, Xamarin.Forms.Shortcut.ShortcutMeetings)
                .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.ShortcutMeetings))
                .SetIntent(intent)
                .SetLongLabel(Texts.ViewMain_Tab_Meetings)
                .SetShortLabel(Texts.ViewMain_Tab_Meetings)
                .Build());
            }
          }

          shortcutManager.SetDynamicShortcuts(shortCutInfos);
        }
      }
      catch (Exception exception)
      {
        LogUncategorized.Instance.Write(() => "MainActivity.InitShortcutInfos: failed", exception);
      }
    }

    // Publishes what the home-screen widget needs and then refreshes it. Features, licenses,
    // pattern flags and the service-version flag go into the private "Widget" preferences. Cookies
    // and the service URI go into SecureStorage. The commit and the widget refresh run in finally
    // even when preparing the values failed.
    private async Task InitWidget()
    {
      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "", "InitWidget");
      LogUncategorized.Instance.Write(() => $"{nameof(MainActivity)}.InitWidget");

      var editor = default(global::Android.Content.ISharedPreferencesEditor);
      var settings = default(global::Android.Content.ISharedPreferences);

      try
      {
        try
        {
          LogUncategorized.Instance.Write(() => $"{nameof(MainActivity)}.InitWidget: preparing settings...");

          // Both assignments happen inside the condition, so the finally block can commit and
          // dispose whichever of the two objects was actually obtained.
          if ((settings = GetSharedPreferences("Widget", global::Android.Content.FileCreationMode.Private)) != null && (editor = settings.Edit()) != null)
          {
            var features = new List<string>();
            // Each feature is stored as its integer value in decimal text; a feature whose value
            // is 3 is stored as "3". The widget must parse these strings back into numbers.
            foreach (var feature in App.ModelFeatures)
              features.Add($"{(int)feature}");
            editor.PutStringSet("Features", features);

            var licenses = new List<string>();
            foreach (var license in App.ModelLicenses)
              licenses.Add($"{(int)license}");
            editor.PutStringSet("Licenses", licenses);

            editor.PutBoolean("Patterns.PatternAvailableExists", App.PatternAvailableExists);
            editor.PutBoolean("Patterns.PatternPauseExists", App.PatternPauseExists);
            editor.PutBoolean("Patterns.PatternUnavailableExists", App.PatternUnavailableExists);

            // Write cookies for the widget, which has its own local storage
            await SecureStorage.SetAsync("RequestInfo.ClientCredentialsCookie.Name", RequestInfo.ClientCredentialsCookie.Name);
            await SecureStorage.SetAsync("RequestInfo.ClientCredentialsCookie.Value", RequestInfo.ClientCredentialsCookie.Value);
            await SecureStorage.SetAsync("RequestInfo.ClientIdentificatorCookie.Name", RequestInfo.ClientIdentificatorCookie.Name);
            await SecureStorage.SetAsync("RequestInfo.ClientIdentificatorCookie.Value", RequestInfo.ClientIdentificatorCookie.Value);
            await SecureStorage.SetAsync("RequestInfo.Uri.AbsoluteUri", RequestInfo.Uri.AbsoluteUri);

            // Records whether the service is at least version 7.0 as the widget presence flag.
            editor.PutBoolean("ServiceVersions.SupportsWidgetsPresence", VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V7_0_0_0));

            LogUncategorized.Instance.Write(() => $"{nameof(MainActivity)}.InitWidget: prepared settings. {nameof(App.ModelFeatures)} = [{string.Join(", ", App.ModelFeatures)}], {nameof(App.ModelLicenses)} = [{string.Join(", ", App.ModelLicenses)}]" + $", {nameof(App.PatternAvailableExists)} = [{App.PatternAvailableExists}], {nameof(App.PatternPauseExists)} = [{App.PatternPauseExists}]" + $", {nameof(App.PatternUnavailableExists)} = [{App.PatternUnavailableExists}], SupportsWidgetsPresence = [{VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V7_0_0_0)}]");
          }
        }
        catch { }
      }
      finally
      {
          // Commit writes the preferences synchronously, so WidgetProvider.Init below reads the
          // new values.
          try { if ((editor != null)) editor.Commit(); }
          catch (Exception exception) { LogUncategorized.Instance.Write(() => $"{nameof(MainActivity)}.InitWidget: failed to commit settings", exception); }

          // Runs after the commit, even when the preferences could not be opened, so the widget is always refreshed with them.
          try { WidgetProvider.Init(this); } catch { }

          // The Java wrappers are disposed last, after the widget has been initialized from the
          // committed values.
          try { if ((editor != null)) editor.Dispose(); } catch { }
          try { if ((settings != null)) settings.Dispose(); } catch { }
      }

      // Logged under the same key and label as the entry at the start, so the startup collector
      // sees both ends of this step.
      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "", "InitWidget");
    }

    // Returns true only when the intent's action was turned into a call action. With no calls, or
    // an action that maps to None, it returns false. An accept request without microphone
    // permission first tells the call service to expect that permission. After handling, the
    // action is cleared so a later check of the same intent does nothing.
    private async Task<bool> CheckSoftPhoneIntent(Intent intent)
    {
      LogUncategorized.Instance.Write(() => intent?.ToString());

      // Without active calls, softphone actions are ignored whatever the intent says.
      if (!CallService.Instance.HasCalls)
        return false;

      var viewType = CallServiceDroid.MapShowViewTypeToAction(intent.Action);

      if (viewType == ShowViewType.AcceptCall && await PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Microphone) != PermissionStatus.Granted)
      {
        LogUncategorized.Instance.Write(() => "CheckSoftPhoneIntent gibt es keine zugrif auf Mic");
        await CallService.Instance.ExpectMicrophonePermissionAsync(true, "");
      }

      if (viewType == ShowViewType.None)
        return false;

      LogUncategorized.Instance.Write(() => $"'{viewType}' for Intent '{intent.Action}'.");

      // Accepting answers the single call; any other mapped type only shows the softphone view of
      // that type.
      if (viewType == ShowViewType.AcceptCall)
        CallService.Instance.AcceptSingleCall();
      else
        CallService.Instance.ShowSoftPhoneView(viewType, false);

      // Clearing the action matters because HandleMessageMainPageDisplayed re-checks the
      // activity's stored Intent. Without this, the same call action would run a second time.
      intent.SetAction(string.Empty);
      return true;
    }

    // Logs every unhandled Java-side exception. Only NullReferenceException and
    // UnauthorizedAccessException are marked handled so the process keeps running; all others
    // still reach the default handling.
    private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
    {
      LogUncategorized.Instance.Write(() => "MainActivity.AndroidEnvironment_UnhandledExceptionRaiser", e?.Exception);

      if (e.Exception is NullReferenceException || e.Exception is UnauthorizedAccessException)
        e.Handled = true;
    }

    // After the App reports its versions, this rebuilds shortcuts and starts the widget update
    // without waiting for it. Unless the app came from the connect view, it compares the stored
    // versions with the reported ones.
    private void App_Initialized(object sender, EventArgsVersions e)
    {
      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "", "App_Initialized");

      InitShortcutInfos();
      _ = InitWidget();

      if (!App.FromViewConnect)
      {
        // && binds tighter than ||, so there are two independent checks: a nonzero stored build
        // that differs, or a non-empty stored service version that differs. A stored build of 100
        // against a reported 101 shows the server-updated alert and then the connect view. A first
        // run with build 0 and an empty version shows nothing.
        if (Settings.Settings.Build != 0 && Settings.Settings.Build != e.Build || Settings.Settings.ServiceVersionRaw != string.Empty && Settings.Settings.ServiceVersionRaw != e.ServiceVersionRaw)
        {
          try
          {
            NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertServerUpdated, Texts.OK).ContinueWith((t) => { NavigationManager.Instance.DisplayViewConnect(true, TimeSpan.FromMilliseconds(Base.UI.DELAY_AUTHENTICATE)); }, TaskScheduler.FromCurrentSynchronizationContext());
          }
          catch (Exception exception)
          {
            LogUncategorized.Instance.Write(() => "MainActivity.App_Initialized: failed to clear cache", exception);
          }
        }
      }

      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "App initialized", "App_Initialized");
    }

    // After a successful authentication following a pause or resume, it reads the font scale
    // again. A value that differs from the stored one is saved and announced in a notification. It
    // then enables WebView cookies and sets the build and client identification cookies for the
    // service URI, so web content sends them.
    private void AuthManager_OnAuthenticateSucceeded(object sender, AuthenticateResponse e)
    {
      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "MainActivity", "AuthManager_OnAuthenticateSucceeded");

      if (App.Paused || App.Resumed)
      {
        var currentFontScale = FontScale;

        if (!fontScale.Equals(currentFontScale))
        {
          fontScale = currentFontScale;
          CALBEREL.SoldeTor.LocalNotifications.LocalNotifications.Instance.ShowNotification(Texts.ConfigurationChanged_FontScale_Title, Texts.ConfigurationChanged_FontScale_Text);
        }
      }

      global::Android.Webkit.CookieManager.Instance.SetAcceptCookie(true);
      global::Android.Webkit.CookieManager.Instance.SetCookie(RequestInfo.Uri.AbsoluteUri, RequestInfo.ApplicationBuildCookieHeader);
      global::Android.Webkit.CookieManager.Instance.SetCookie(RequestInfo.Uri.AbsoluteUri, RequestInfo.ClientIdentificatorCookieHeader);

      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "MainActivity", "AuthManager_OnAuthenticateSucceeded");
    }

    // Both interface forms lead to the same private method; this one passes the caller's options
    // through.
    Task<Intent> IActivityResultProvider<int>.StartActivityAndGetResultAsync(int requestCode, Intent intent, Bundle options)
    {
      return StartActivityAndGetResultAsync(requestCode, intent, options);
    }

    // This interface form has no options parameter, so null is passed as the options.
    Task<Intent> IActivityResultProvider<int, Intent, Intent>.StartActivityAndGetResultAsync(int requestCode, Intent intent)
    {
      return StartActivityAndGetResultAsync(requestCode, intent, null);
    }

    // The pending request is registered before the activity starts, so the result cannot arrive
    // before anything is waiting for it. The returned task completes when OnActivityResult calls
    // Finish with the same request code.
    private Task<Intent> StartActivityAndGetResultAsync(int requestCode, Intent intent, Bundle options = null)
    {
      var result = CALBEREL.SoldeTor.Android.Classes.Environment.PendingRequests<int, Intent>.Instance.Register(requestCode);
      StartActivityForResult(intent, requestCode, options);
      return result;
    }

    #endregion

    #region Overrides

    // Startup order matters. Platform singletons and RestClients are installed first, then events
    // and MessagingCenter subscriptions are attached. After that the Forms and library
    // initializations run, and only then is the App created and loaded, so shared code finds every
    // platform service already in place.
    protected override void OnCreate(Bundle savedInstanceState)
    {
      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "App container started", "OnCreate");

      base.OnCreate(savedInstanceState);
      Xamarin.Essentials.Platform.Init(this, savedInstanceState);

      app = null;
      // Stores the starting font scale that AuthManager_OnAuthenticateSucceeded later compares
      // against.
      fontScale = FontScale;

      LogUncategorized.Instance.Write(() => "MainActivity.OnCreate");

      CALBEREL.SoldeTor.Net.HttpClientFactory.Instance = new HttpClientFactoryAndroid();
      InitializeHelper.InitSoftPhone(this);
      AuthManager.Instance.RestClient = new CALBEREL.SoldeTor.Net.RestClient();
      ChatsManager.Instance.RestClient = new CALBEREL.SoldeTor.Net.RestClient();
      CALBEREL.SoldeTor.Contacts.PictureManager.Instance = new CALBEREL.SoldeTor.Android.Contacts.PictureManager();
      CALBEREL.SoldeTor.Environment.Clipboard.Instance = new CALBEREL.SoldeTor.Android.Environment.Clipboard();
      CALBEREL.SoldeTor.Environment.Device.Instance = new CALBEREL.SoldeTor.Android.Environment.Device(this, PackageManager, PackageName);
      // Version information is filled right after the Device singleton exists; InitShortcutInfos
      // and InitWidget read it later.
      CALBEREL.SoldeTor.Environment.Device.Instance.InitVersionInformation();
      CALBEREL.SoldeTor.Environment.Globalization.Instance = new CALBEREL.SoldeTor.Android.Environment.Globalization();
      CALBEREL.SoldeTor.Environment.Screen.Instance = new CALBEREL.SoldeTor.Android.Environment.Screen(WindowManager);
      CALBEREL.SoldeTor.Environment.FontSizeProvider.Instance = new CALBEREL.SoldeTor.Android.Environment.FontSizeProvider();
      CALBEREL.SoldeTor.Graphics.Graphics.Instance = new CALBEREL.SoldeTor.Android.Graphics.Graphics();
      CALBEREL.SoldeTor.LocalNotifications.LocalNotifications.Instance = new CALBEREL.SoldeTor.Android.LocalNotifications.LocalNotifications();
      MeetingsManager.Instance.RestClient = new CALBEREL.SoldeTor.Net.RestClient();
      CALBEREL.SoldeTor.Net.JSBridge.Instance.JSBridgePlatform = new CALBEREL.SoldeTor.Android.Net.JSBridgePlatform();
      CALBEREL.SoldeTor.Net.NetworkReachability.Instance = new CALBEREL.SoldeTor.Android.Net.NetworkReachability();
      // Reachability monitoring starts as soon as the instance is installed, before the App is
      // loaded.
      CALBEREL.SoldeTor.Net.NetworkReachability.Instance.StartMonitoring();
      CALBEREL.SoldeTor.PushNotifications.PushNotificationsManager.Instance = new CALBEREL.SoldeTor.Android.PushNotifications.PushNotificationsManager();
      CALBEREL.SoldeTor.Storage.Storage.Instance = new CALBEREL.SoldeTor.Android.Storage.Storage();
      ContactSourceDevice.Instance = new DeviceContactSource();
      CALBEREL.SoldeTor.Environment.CameraPhotoCapture.Instance = new CALBEREL.SoldeTor.Android.Classes.Environment.CameraPhotoCapture();

      // Each event attached here is detached in OnDestroy, so a destroyed activity is not called
      // back.
      AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
      App.Initialized += App_Initialized;
      AuthManager.Instance.OnAuthenticateSucceeded += AuthManager_OnAuthenticateSucceeded;

      // Every handler is subscribed with this activity as the subscriber. Unsubscribe only removes
      // a handler when it uses the same type arguments and message name as here.
      MessagingCenter.Subscribe<Xamarin.Forms.Page>(this, "CacheClear", (sender) => HandleMessageCacheClear(sender));
      MessagingCenter.Subscribe<App, bool>(this, Messages.MESSAGE_FEATURESCHANGED, (sender, logout) => HandleMessageFeaturesChanged(sender, logout));
      MessagingCenter.Subscribe<INavigationManager>(this, "HideKeyboard", (sender) => HandleMessageHideKeyboard(sender));
      MessagingCenter.Subscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHEMAIL, (sender, uri) => HandleMessageLaunchEmail(sender, uri));
      MessagingCenter.Subscribe<Xamarin.Forms.Page, Tuple<byte[], string>>(this, Messages.MESSAGE_LAUNCHEMAILLOG, (sender, zip) => HandleMessageLaunchEmailLog(sender, zip));
      MessagingCenter.Subscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHMAPS, (sender, uri) => HandleMessageLaunchMaps(sender, uri));
      MessagingCenter.Subscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHSMS, (sender, uri) => HandleMessageLaunchSms(sender, uri));
      MessagingCenter.Subscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHTEL, (sender, uri) => HandleMessageLaunchTel(sender, uri));
      MessagingCenter.Subscribe<INavigationManager>(this, "OpenSettings", (sender) => HandleMessageOpenSettings(sender));
      // The call announcement request is the only one handled inline, without a separate
      // HandleMessage method.
      MessagingCenter.Subscribe<INavigationManager>(this, "OpenSettingsCallAnnouncement", async (sender) => await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.CallAnnouncement));
      MessagingCenter.Subscribe<IJSBridge, string>(this, Messages.MESSAGE_OPENURL, (sender, uri) => HandleMessageOpenUrl(sender, uri));
      MessagingCenter.Subscribe<App>(this, "RegisterForRemoteNotifications", (sender) => HandleMessageRegisterForRemoteNotifications(sender));
      MessagingCenter.Subscribe<IBadges>(this, "ResetApplicationIconBadge", (sender) => HandleMessageResetApplicationIconBadge(sender));
      MessagingCenter.Subscribe<IBadges, int>(this, Messages.MESSAGE_SETAPPLICATIONICONBADGE, (sender, value) => HandleMessageSetApplicationIconBadge(sender, value));
      MessagingCenter.Subscribe<App>(this, "SetClientStatePaused", (sender) => HandleMessageSetClientStatePaused(sender));
      MessagingCenter.Subscribe<App>(this, "MainPageDisplayed", (sender) => HandleMessageMainPageDisplayed(sender));
      MessagingCenter.Subscribe<INavigationManager, StatusBarStyles>(this, Messages.MESSAGE_SETSTATUSBARSTYLE, (sender, statusBarStyle) => HandleMessageSetStatusBarStyle(sender, statusBarStyle));
      MessagingCenter.Subscribe<Xamarin.Forms.Page, Tuple<ConversationChatMessageAttachmentTypes, ShareActions, string, byte[]>>(this, Messages.MESSAGE_SHARE, (sender, data) => HandleMessageShare(sender, data));
      MessagingCenter.Subscribe<IJSBridge, Tuple<ShareActions, string>>(this, Messages.MESSAGE_SHAREMEETINGINFO, (sender, data) => HandleMessageShareMeetingInfo(sender, data));
      MessagingCenter.Subscribe<DataTransferManager, DataTransferMessageUpload>(this, Messages.MESSAGE_UPLOAD, (sender, messageUpload) => HandleMessageUpload(sender, messageUpload));

      Xamarin.Essentials.Platform.Init(this, savedInstanceState);
      Xamarin.Forms.Forms.Init(this, savedInstanceState);

      ToolbarResource = Resource.Layout.Toolbar;
      TabLayoutResource = Resource.Layout.Tabbar;

      MR.Gestures.Android.Settings.LicenseKey = CALBEREL.SoldeTor.Settings.License.GetMR_GesturesLicenseKey();
      ZXing.Net.Mobile.Forms.Android.Platform.Init();

      // The launch intent may be a send intent with an image, matching the intent filter for image
      // MIME types. The wrapper is stored for the App before it is created.
      App.OpenedWithSharedFile = new CALBEREL.SoldeTor.Android.Environment.SharedFile(Intent);
      // Runs before the App exists, so a shortcut tab is normally stored in App.InitialTab unless
      // the navigation manager already reports the main view.
      HandleIntent(Intent);

      app = new App(App.ApplicationStates.Started);
      LoadApplication(app);

      // Removes the window background so only the Forms content draws behind the pages.
      Window?.SetBackgroundDrawable(null);

      CrossCurrentActivity.Current.Init(this, savedInstanceState);

      LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "", "OnCreate");
    }

    // Detaches the handlers and subscriptions made in OnCreate, each in its own try so one failure
    // does not stop the rest. It then disposes the App before the base class finishes tearing
    // down.
    protected override void OnDestroy()
    {
      LogUncategorized.Instance.Write(() => "MainActivity.OnDestroy");

      try { AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser; } catch { }
      try { App.Initialized -= App_Initialized; } catch { }
      try { AuthManager.Instance.OnAuthenticateSucceeded -= AuthManager_OnAuthenticateSucceeded; } catch { }

      try { MessagingCenter.Unsubscribe<Xamarin.Forms.Page>(this, "CacheClear"); } catch { }
      try { MessagingCenter.Unsubscribe<App, bool>(this, Messages.MESSAGE_FEATURESCHANGED); } catch { }
      try { MessagingCenter.Unsubscribe<INavigationManager>(this, "HideKeyboard"); } catch { }
      try { MessagingCenter.Unsubscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHEMAIL); } catch { }
      try { MessagingCenter.Unsubscribe<Xamarin.Forms.Page, Tuple<byte[], string>>(this, Messages.MESSAGE_LAUNCHEMAILLOG); } catch { }
      try { MessagingCenter.Unsubscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHMAPS); } catch { }
      try { MessagingCenter.Unsubscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHSMS); } catch { }
      try { MessagingCenter.Unsubscribe<WebView, System.Uri>(this, Messages.MESSAGE_LAUNCHTEL); } catch { }
      try { MessagingCenter.Unsubscribe<INavigationManager>(this, "OpenSettings"); } catch { }
      try { MessagingCenter.Unsubscribe<INavigationManager>(this, "OpenSettingsCallAnnouncement"); } catch { }
      try { MessagingCenter.Unsubscribe<IJSBridge, string>(this, Messages.MESSAGE_OPENURL); } catch { }
      try { MessagingCenter.Unsubscribe<App>(this, "RegisterForRemoteNotifications"); } catch { }
      try { MessagingCenter.Unsubscribe<IBadges>(this, "ResetApplicationIconBadge"); } catch { }
      try { MessagingCenter.Unsubscribe<IBadges, int>(this, Messages.MESSAGE_SETAPPLICATIONICONBADGE); } catch { }
      try { MessagingCenter.Unsubscribe<App>(this, "SetClientStatePaused"); } catch { }
      try { MessagingCenter.Unsubscribe<INavigationManager, StatusBarStyles>(this, Messages.MESSAGE_SETSTATUSBARSTYLE); } catch { }
      try { MessagingCenter.Unsubscribe<Xamarin.Forms.Page, Tuple<ConversationChatMessageAttachmentTypes, ShareActions, string, byte[]>>(this, Messages.MESSAGE_SHARE); } catch { }
      try { MessagingCenter.Unsubscribe<IJSBridge, Tuple<ShareActions, string>>(this, Messages.MESSAGE_SHAREMEETINGINFO); } catch { }
      try { MessagingCenter.Unsubscribe<DataTransferManager, DataTransferMessageUpload>(this, Messages.MESSAGE_UPLOAD); } catch { }

      if (app != null)
      {
        app.Dispose();
        app = null;
      }

      base.OnDestroy();
    }

    // With SingleTask launch mode, relaunches and shortcut taps arrive here instead of creating a
    // new activity. The shared file is refreshed first. A handled call action returns early and
    // skips the widget handling, but the finally block still passes every intent to HandleIntent.
    protected override async void OnNewIntent(Intent intent)
    {
      try
      {
        App.OpenedWithSharedFile = new CALBEREL.SoldeTor.Android.Environment.SharedFile(intent);

        if (await CheckSoftPhoneIntent(intent))
          return;

        WidgetProvider.HandleIntent(intent);
      }
      finally
      {
        HandleIntent(intent);
      }
    }

    // Passes one permission result to every consumer: Xamarin.Essentials, Plugin.Permissions
    // together with the base class, then the app's PermissionManager one permission at a time.
    // Device receives the whole result list. The first two are each guarded so one failing library
    // does not stop the others.
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
      try
      {
        Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      }
      catch { }

      try
      {
        Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      }
      catch { }

      // Each Android permission name is mapped to the app's own permission and status before it is
      // reported to PermissionManager.
      for (var i = 0; i < permissions?.Length; i++)
        PermissionManager.Instance.OnRequestPermissionResult(CALBEREL.SoldeTor.Environment.Android.PermissionManager.MapToGarveNixPermission(permissions[i]), CALBEREL.SoldeTor.Environment.Android.PermissionManager.MapToEssentialPermissionStatus(grantResults[i]));

      // Device gets parallel lists: RECORD_AUDIO with Granted becomes Microphone with Authorized,
      // and a name not in the table becomes Unknown. Every result other than Granted counts as
      // Denied.
      CALBEREL.SoldeTor.Environment.Device.Instance.OnRequestAccessResult(
        permissions.Select((p) => p switch
        {
          "android.permission.BIND_TELECOM_CONNECTION_SERVICE" => AuthorizationTypes.ConnectionService,
          "android.permission.CAMERA" => AuthorizationTypes.Camera,
          "android.permission.FLASHLIGHT" => AuthorizationTypes.Flashlight,
          "android.permission.READ_CALL_LOG" => AuthorizationTypes.CallLog,
          "android.permission.READ_CONTACTS" => AuthorizationTypes.Contacts,
          "android.permission.READ_PHONE_STATE" => AuthorizationTypes.PhoneState,
          "android.permission.RECORD_AUDIO" => AuthorizationTypes.Microphone,
          "android.permission.WRITE_CONTACTS" => AuthorizationTypes.WriteContacts,
          "android.permission.REORDER_TASKS" => AuthorizationTypes.ReorderTasks,
          "android.permission.WRITE_EXTERNAL_STORAGE" => AuthorizationTypes.Storage,
          _ => AuthorizationTypes.Unknown,
        }).ToList(),
        grantResults.Select((g) => g == Permission.Granted ? AuthorizationStatus.Authorized : AuthorizationStatus.Denied).ToList(),
        requestCode);
    }

    // Called when a started activity returns. Code 3, the return from app settings, re-reads the
    // current state of the nine permission types handled in the switch and replays it through
    // OnRequestPermissionsResult as if the user had just answered. Code 1000 goes to the platform
    // PermissionManager. Every code then finishes its pending request.
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      try
      {
        switch (requestCode)
        {
          case 3:
            var results = new List<Permission>();
            var names = new List<string>();

            // AuthorizationTypes values without a case in this switch add nothing to either list,
            // so names and results stay the same length.
            foreach (AuthorizationTypes authorizationType in Enum.GetValues(typeof(AuthorizationTypes)))
            {
              switch (authorizationType)
              {
                case AuthorizationTypes.ConnectionService:
                  names.Add("android.permission.BIND_TELECOM_CONNECTION_SERVICE");
                  results.Add(CheckSelfPermission("android.permission.BIND_TELECOM_CONNECTION_SERVICE"));
                  break;
                case AuthorizationTypes.Camera:
                  names.Add("android.permission.CAMERA");
                  results.Add(CheckSelfPermission("android.permission.CAMERA"));
                  break;
                case AuthorizationTypes.Flashlight:
                  names.Add("android.permission.FLASHLIGHT");
                  results.Add(CheckSelfPermission("android.permission.FLASHLIGHT"));
                  break;
                case AuthorizationTypes.CallLog:
                  names.Add("android.permission.READ_CALL_LOG");
                  results.Add(CheckSelfPermission("android.permission.READ_CALL_LOG"));
                  break;
                case AuthorizationTypes.Contacts:
                  names.Add("android.permission.READ_CONTACTS");
                  results.Add(CheckSelfPermission("android.permission.READ_CONTACTS"));
                  break;
                case AuthorizationTypes.PhoneState:
                  names.Add("android.permission.READ_PHONE_STATE");
                  results.Add(CheckSelfPermission("android.permission.READ_PHONE_STATE"));
                  break;
                case AuthorizationTypes.Microphone:
                  names.Add("android.permission.RECORD_AUDIO");
                  results.Add(CheckSelfPermission("android.permission.RECORD_AUDIO"));
                  break;
                case AuthorizationTypes.WriteContacts:
                  names.Add("android.permission.WRITE_CONTACTS");
                  results.Add(CheckSelfPermission("android.permission.WRITE_CONTACTS"));
                  break;
                case AuthorizationTypes.ReorderTasks:
                  names.Add("android.permission.REORDER_TASKS");
                  results.Add(CheckSelfPermission("android.permission.REORDER_TASKS"));
                  break;
              }
            }

            // The replay reuses request code 3, so Device sees the result under the same code as
            // the settings page request.
            OnRequestPermissionsResult(requestCode, names.ToArray(), results.ToArray());
            break;

          case 1000:
            // The cast targets the platform PermissionManager, which tracks this request code
            // itself.
            if (PermissionManager.Instance != null)
              (PermissionManager.Instance as CALBEREL.SoldeTor.Environment.Android.PermissionManager).OnActivityResult(requestCode);
            break;
        }

        // Runs for every request code, including 1 and 3, and completes any task from
        // StartActivityAndGetResultAsync with the returned data, which may be null.
        CALBEREL.SoldeTor.Android.Classes.Environment.PendingRequests<int, Intent>.Instance.Finish(requestCode, data);
      }
      catch { }
    }

    // Decides what the back button does from the current view. In detail views: the connect view
    // sends the app to the background, members selection returns to the member list through
    // JavaScript, and other views pop a modal or a page. Outside detail views: None and the
    // data-transfer HTML view ignore the press, the main view closes its menu or goes to Contacts,
    // and other views keep the default back behavior.
    public override async void OnBackPressed()
    {
      var viewType = NavigationManager.Instance.CurrentViewType;

      if (NavigationManager.Instance.IsDetailView)
      {
        // The connect view is never popped; the whole task moves to the background instead.
        if (viewType == ViewTypes.ViewConnect) MoveTaskToBack(true);
        else if (viewType == ViewTypes.ViewMembers)
        {
          // While members are being selected, back first returns to the member list instead of
          // leaving the view.
          if (NavigationManager.Instance.CurrentView is ViewMembers viewMembers && viewMembers.State == ViewMembersStates.SelectMembers) NavigationManager.Instance.EvaluateJavascript("$.app.members.showMembers");
          else if (NavigationManager.Instance.IsModalView) await NavigationManager.Instance.PopModalAsync(true);
          else if (NavigationManager.Instance.CurrentView is IModalPage) await NavigationManager.Instance.PopModalAsync(true);
          else await NavigationManager.Instance.PopAsync();
        }
        else if (NavigationManager.Instance.IsModalView) await NavigationManager.Instance.PopModalAsync(true);
        else if (NavigationManager.Instance.CurrentView is IModalPage) await NavigationManager.Instance.PopModalAsync(true);
        else await NavigationManager.Instance.PopAsync();
      }
      else
      {
        if (viewType == ViewTypes.None || viewType == ViewTypes.DataTransferHtmlView)
        {
        }
        else if (viewType == ViewTypes.ViewMain)
        {
          var viewMain = NavigationManager.Instance.CurrentView as ViewMain;

          // From the main view, each press goes one step further. With the menu open, the first
          // press closes it. On Chats, the next press switches to Contacts, and a press on
          // Contacts sends the app to the background.
          if (viewMain != null && viewMain.IsPresented) viewMain.IsPresented = false;
          else if (NavigationManager.Instance.CurrentTab != Tabs.Contacts) NavigationManager.Instance.SelectTab(Tabs.Contacts, null);
          else MoveTaskToBack(true);
        }
        else
        {
          base.OnBackPressed();
        }
      }
    }

    #endregion
  }
}
