/*
 * Supplies the Android parts of push registration to the shared PushNotificationsManager base: the
 * platform value, a RestClient, token handling and the set of message types to subscribe to. When
 * a new token arrives, RegisteredForRemoteNotifications first unregisters a different stored token
 * and registers the new one from that success callback. It stores the new token as the
 * subscription id once registration succeeds. GetMessageTypes combines the user's enabled types
 * with extra types that depend on the service version and softphone use.
 */
using System;
using Android.App.Job;
using CALBEREL.SoldeTor.PushNotifications;
using Xamarin.Essentials;
using Xamarin.Forms;
using CALBEREL.Atlas.PushNotifications.Client;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using CALBEREL.SoldeTor.UI.Controls;
using System.Threading.Tasks;
using Java.Util.Concurrent.Atomic;
using CALBEREL.SoldeTor.Android.Telephony;
using CALBEREL.SoldeTor.DataBase.Telephony;
using CALBEREL.SoldeTor.Android.Environment;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Android.LocalNotifications;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    public class PushNotificationsManager : CALBEREL.SoldeTor.PushNotifications.PushNotificationsManager
    {
        public PushNotificationsManager() : base()
        {
            RestClient = new RestClient();
        }

        protected override PNPlatforms GetPlatform() 
        {
            return PNPlatforms.ANDROID;
        }

        /// <summary>
        /// A blank token does nothing. The returned task is already complete and does not track the
        /// register or unregister callbacks.
        /// </summary>
        public override Task RegisteredForRemoteNotifications(string newToken)
        {
            LogPushNotifications.Instance.Write(() => $"AppDelegate.RegisteredForRemoteNotifications: subscriptionId = [{newToken}]");

            if (string.IsNullOrWhiteSpace(newToken))
                return Task.CompletedTask;

            Action register = () =>
            {
                // Registration waits until a web-app user name is stored; the token check repeats
                // the outer guard.
                if (string.IsNullOrEmpty(Settings.Settings.WebAppCredentialUserName) ||
                    string.IsNullOrEmpty(newToken))
                    return;

                var messageTypes = GetMessageTypes();
                Register(newToken, messageTypes, () =>
                        {
                            // Only a successful registration stores the token, so the next call
                            // compares against it and skips unregistering.
                            Settings.Settings.PushNotificationsSubscriptionId = newToken;
                        },
                        (Exception exception) =>
                        {
                            LogPushNotifications.Instance.Write(() => $"GarveNixFirebaseTokenRegistrationService.RegisteredForRemoteNotifications: {string.Format(Texts.FailedToRegisterForRemoteNotifications, "Register")}", exception);
                        });
            };

            var oldSubscriptionId = Settings.Settings.PushNotificationsSubscriptionId;
            // Example: with stored token "A" and new token "B", A is unregistered and then B
            // registered. With "B" or nothing stored, B is registered directly.
            if (string.IsNullOrEmpty(oldSubscriptionId) || oldSubscriptionId == newToken)
            {
                register();
                return Task.CompletedTask;
            }

            // If unregistering the old token fails, only the failure is logged and the new token
            // is not registered.
            Unregister(oldSubscriptionId, 
                () =>
                {
                    register();
                },
                (Exception exception) =>
                {
                    LogPushNotifications.Instance.Write(() => $"GarveNixFirebaseTokenRegistrationService.RegisteredForRemoteNotifications: {string.Format(Texts.FailedToRegisterForRemoteNotifications, "Unregister")}", exception);
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Combines flags with OR. The enabled types gain ConsolidatedCallAnnouncement on services
        /// of 6.0.5 or later and SofphoneCallAnnouncement when the softphone is used, and both
        /// message handlers have branches for these types.
        /// </summary>
        static PNMessageTypes GetMessageTypes()
        {
            var messageTypes = Settings.Settings.GetEnabledPushMessageTypes();

            if (CALBEREL.SoldeTor.Environment.VersionInformation.Instance.CheckServiceVersion(ServiceVersions.V6_0_5))
                messageTypes = messageTypes |= PNMessageTypes.ConsolidatedCallAnnouncement;

            if (CALBEREL.SoldeTor.Environment.VersionInformation.Instance.UseSoftphone())
                messageTypes = messageTypes |= PNMessageTypes.SofphoneCallAnnouncement;

            return messageTypes;
        }
    }
}
