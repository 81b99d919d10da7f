/*
 * Keeps the Firebase push token in private shared preferences under "SubscriptionId" and registers
 * it with the server through PushNotificationsManager. OnHandleIntent receives a new token in the
 * "Token" extra, stores it, then starts registration. Registration runs only when
 * App.Authenticated is true. It uses the stored token if one exists; otherwise it requests one
 * from FirebaseMessaging, stores it and registers it. Failures at each step are logged and not
 * rethrown.
 */
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using CALBEREL.SoldeTor.Android.PushNotifications;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.Settings;
using System;
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Firebase.Messaging;
using Android.Runtime;
using Application = Android.App.Application;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    [Service(Exported = false)]
    public class GarveNixFirebaseTokenRegistrationService : IntentService
    {

        /// <summary>
        /// This static cache is written by RegisteredForRemoteNotifications. The SubscriptionId
        /// property never reads it, because its getter declares a local of the same name.
        /// </summary>
        private static string subscriptionId = null;

        /// <summary>
        /// The name passed to IntentService is used to name its worker thread.
        /// </summary>
        public GarveNixFirebaseTokenRegistrationService()
            : base(nameof(GarveNixFirebaseTokenRegistrationService)) { }

        private static string SubscriptionId
        {
            get
            {
                // The token is read fresh from preferences on every access. A missing key and a
                // failed read both yield null. The log shows only whether a value exists, never
                // the token itself.
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.get: retrieving push notification token");

                ISharedPreferences prefs = null;
                string subscriptionId = null;

                try
                {
                    prefs = Application.Context.GetSharedPreferences("PushNotifications", FileCreationMode.Private);
                    subscriptionId = prefs.GetString("SubscriptionId", null);
                }
                catch (Exception ex)
                {
                    LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.get: failed to retrieve push notification token", ex);
                }
                finally
                {
                    try
                    {
                        if (prefs != null)
                            prefs.Dispose();
                    }
                    catch { }
                }

                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.get: retrieved push notification token [{(subscriptionId == null ? "NULL" : "***")}]");
                return subscriptionId;
            }
            set
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.set: storing push notification token [{(value == null ? "NULL" : "***")}]");

                ISharedPreferencesEditor editor = null;
                ISharedPreferences prefs = null;

                try
                {
                    // get/create shared preferences
                    prefs = Application.Context.GetSharedPreferences("PushNotifications", FileCreationMode.Private);
                    editor = prefs.Edit();

                    // store subscription ID
                    editor.PutString("SubscriptionId", value);
                }
                catch (Exception ex)
                {
                    LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.set: failed to store push notification token [{(value == null ? "NULL" : "***")}]", ex);
                }
                finally
                {
                    try
                    {
                        if (editor != null)
                        {
                            // Commit runs in finally, so it happens whenever the editor was
                            // created, even if PutString threw. Commit writes synchronously.
                            editor.Commit();
                            LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.set: stored push notification token [{(value == null ? "NULL" : "***")}]");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(SubscriptionId)}.set: failed to commit push notification token [{(value == null ? "NULL" : "***")}]", ex);
                    }

                    // Each Dispose has its own try, so a failure on the editor does not stop the
                    // preferences object from being disposed.
                    try
                    {
                        if (editor != null)
                            editor.Dispose();
                    }
                    catch { }

                    try
                    {
                        if (prefs != null)
                            prefs.Dispose();
                    }
                    catch { }
                }
            }
        }

        //-----------------------------------------------------

        //
        // registers device at the server - keeps progress running
        //
        public static async void RegisteredForRemoteNotifications()
        {
            //
            // if already logged on to the server, the push token is available in settings
            //

            if (App.Authenticated)
            {
                //
                // request push token
                //

                subscriptionId = SubscriptionId;
                // A stored non-empty token is registered, and the method returns whether or not
                // that succeeds. Only a missing or empty token leads to a Firebase request.
                if (!string.IsNullOrEmpty(subscriptionId))
                {
                    try
                    {
                        await PushNotificationsManager.Instance.RegisteredForRemoteNotifications(subscriptionId);
                    }
                    catch (Exception ex)
                    {
                        LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(RegisteredForRemoteNotifications)}. Device token registration failed. {ex}");
                    }
                    return;
                }
                else
                    LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(RegisteredForRemoteNotifications)}. Missing device token");

                //
                // request Android token (jwt content)
                //

                try
                {
                    // The task result is converted with ToString. A null result gives a null
                    // token, which is still stored and registered.
                    subscriptionId = (await FirebaseMessaging.Instance.GetToken())?.ToString();
                    LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(RegisteredForRemoteNotifications)}. Device token requested successfully");
                    // Storing before registering keeps the new token even if the server call below
                    // fails.
                    SubscriptionId = subscriptionId;
                    await PushNotificationsManager.Instance.RegisteredForRemoteNotifications(subscriptionId);
                }
                catch (Exception ex)
                {
                    LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(RegisteredForRemoteNotifications)}. Device token request failed. {ex}");
                }
            }
        }

        //-----------------------------------------------------

        //
        // processes given intent 
        //
        protected override void OnHandleIntent(Intent intent)
        {
            // This runs on the IntentService worker thread for each intent sent by
            // GarveNixFirebaseMessagingService.OnNewToken. A missing extra gives null, which is
            // passed on unchanged.
            try
            {
                //
                // process intent
                //

                // this are the broadcasted information on new token
                string newtoken = intent.GetStringExtra("Token");

                // notify mobile device registration complete
                DeviceTokenUpdated(newtoken);
            }
            catch (Exception ex)
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(OnHandleIntent)}: {string.Format(Texts.FailedToRegisterForRemoteNotifications, "Token")}", ex);
            }
        }

        //
        // stores new device token
        //
        protected void DeviceTokenUpdated(string newToken)
        {
            // The token is stored first because RegisteredForRemoteNotifications reads it back
            // from preferences. With App.Authenticated true, that method then registers this
            // token; otherwise the token is only kept. The call is not awaited, and registration
            // errors are logged inside that method rather than here.
            try
            {
                //
                // request server to register Android communication on our side.
                //

                // store token
                SubscriptionId = newToken;

                // register on server sice
                RegisteredForRemoteNotifications();
            }
            catch (Exception ex)
            {
                LogPushNotifications.Instance.Write(() => $"{nameof(GarveNixFirebaseTokenRegistrationService)}.{nameof(DeviceTokenUpdated)}: {string.Format(Texts.FailedToRegisterForRemoteNotifications, "Token")}", ex);
            }
        }
    }
}
