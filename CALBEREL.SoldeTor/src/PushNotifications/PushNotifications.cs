/*
 * Models an incoming push notification, fills its call-announcement fields from either a string
 * dictionary or a JSON object using the same keys, and turns it into a call signalling DTO.
 * PushNotificationsManager is the shared base for platform-specific managers. Its Register,
 * SetMessageTypes and Unregister methods each send a REST request through the inherited
 * RestClient, and the subclass chooses the platform. UnregisterDirtySubscriptions separately
 * removes the subscriptions stored with a logged-out user's credentials, and clears those
 * credentials only after both removals have completed.
 */
namespace CALBEREL.SoldeTor.PushNotifications
{
    using Atlas.PushNotifications.Client;
    using Base;
    using global::SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
    using global::SoldeTor.Utility.API;
    using global::SoldeTor.Utility.Server;
    using Logging;
    using Newtonsoft.Json;
    using Settings;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using IO = System.IO;

    public class PushNotification 
    {
        /// <summary>
        /// Shortened form of Alert for logging. An alert of four or more characters that is not all
        /// whitespace yields its first three, so "Hello" logs as "Hel". Shorter, blank or null
        /// alerts are returned unchanged.
        /// </summary>
        public string AlertToLog
        {

            get
            {
                if (!string.IsNullOrWhiteSpace(Alert) && Alert.Length >= 4)
                {
                    return Alert.Substring(0, 3);
                }
                return Alert;
            }
        }

        /// <summary>
        /// String fields default to empty and the call id defaults to Guid.Empty, so any field
        /// whose key is absent from the parsed extras keeps these values.
        /// </summary>
        public string Alert { get; set; } = string.Empty;
        public string Badge { get; set; } = string.Empty;

        public string CallAnnouncement { get; set; } = string.Empty;

        public string CallerNumber { get; set; } = string.Empty;

        public string CallAnnouncementPhoneNumbers { get; set; } = string.Empty;

        public long CallAnnouncementTimeStamp { get; set; } = 0;

        public Guid CallAnnouncementCallId { get; set; } = Guid.Empty;

        public string MessageId { get; set; } = string.Empty;
        public PNMessageTypes MessageType { get; set; }
        public string Sound { get; set; } = string.Empty;

        /// <summary>
        /// Copies only the keys that are present into the matching properties. Absent keys leave
        /// earlier values untouched, and a null dictionary changes nothing.
        /// </summary>
        public void ParseExtras(Dictionary<string, string> dataDict)
        {
            if (dataDict == null)
            {
                return;
            }

            if (dataDict.ContainsKey("MessageExtras.CallAnnouncement"))
                CallAnnouncement = dataDict["MessageExtras.CallAnnouncement"];

            if (dataDict.ContainsKey("MessageExtras.CallAnnouncement.PhoneNumbers"))
                CallAnnouncementPhoneNumbers = dataDict["MessageExtras.CallAnnouncement.PhoneNumbers"];

            if (dataDict.ContainsKey("MessageExtras.CallAnnouncement.TimeStamp"))
            {
                // A timestamp that does not parse as a long, such as "12.5" or an empty string,
                // leaves the previous value in place.
                var res = long.TryParse(dataDict["MessageExtras.CallAnnouncement.TimeStamp"], out long timeStampRet);
                if (res == true)
                {
                    CallAnnouncementTimeStamp = timeStampRet;
                }
            }

            // The call id key repeats the MessageExtras prefix, and the JSON overload matches the
            // same key. A value that is not a GUID is ignored.
            if (dataDict.ContainsKey("MessageExtras.MessageExtras.CallAnnouncement.CallId"))
            {
                if (Guid.TryParse(dataDict["MessageExtras.MessageExtras.CallAnnouncement.CallId"], out Guid res))
                    CallAnnouncementCallId = res;
            }

            if (dataDict.ContainsKey("MessageExtras.Id"))
                MessageId = dataDict["MessageExtras.Id"];

            if (dataDict.ContainsKey("MessageExtras.CallNumber"))
                CallerNumber = dataDict["MessageExtras.CallNumber"];

            // Enum.TryParse accepts either a member name or a numeric string. An unparsable value
            // keeps the current MessageType.
            if (dataDict.ContainsKey("MessageType") && dataDict["MessageType"] != null)
            {
                if (Enum.TryParse(dataDict["MessageType"], out PNMessageTypes result))
                {
                    MessageType = result;
                }

            }
        }

        /// <summary>
        /// Reads the JSON token by token instead of deserializing it, setting a property for each
        /// recognised property name and skipping every other token. Because every token is visited,
        /// a matching name inside a nested object is also picked up.
        /// </summary>
        public void ParseExtras(string jsonStr)
        {
            var reader = new JsonTextReader(new IO.StringReader(jsonStr));

            // Consumes the first token, expected to be the start of the outer object, so the loop
            // begins at its first property.
            reader.Read();


            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    var propertyName = reader.Value as string;
                    // Each case calls a ReadAs method that moves the reader onto the property's
                    // value, so the next loop iteration continues past that value.
                    switch (propertyName)
                    {
                        case "MessageExtras.CallAnnouncement":
                            {
                                CallAnnouncement = reader.ReadAsString();
                                break;
                            }
                        case "MessageExtras.CallAnnouncement.PhoneNumbers":
                            {
                                CallAnnouncementPhoneNumbers = reader.ReadAsString();
                                break;
                            }
                        case "MessageExtras.CallAnnouncement.TimeStamp":
                            {
                                // Unlike the dictionary overload, a null value sets the timestamp
                                // to 0. A fractional number is truncated toward zero, so 1234.9
                                // becomes 1234.
                                CallAnnouncementTimeStamp = (long)(reader.ReadAsDouble() ?? 0);
                                break;
                            }
                        case "MessageExtras.MessageExtras.CallAnnouncement.CallId":
                            {
                                if (Guid.TryParse(reader.ReadAsString(), out Guid res))
                                {
                                    CallAnnouncementCallId = res;
                                }
                                break;
                            }
                        case "MessageExtras.Id":
                            {
                                MessageId = reader.ReadAsString();
                                break;
                            }
                        case "MessageExtras.CallNumber":
                            {
                                CallerNumber = reader.ReadAsString();
                                break;
                            }
                        case "MessageType":
                            {
                                // An unrecognised or null type string leaves MessageType as it
                                // was.
                                if (Enum.TryParse(reader.ReadAsString(), out PNMessageTypes result))
                                {
                                    MessageType = result;
                                }
                                break;
                            }
                    }
                }
            }
        }


    }

    public static class PushNotificationExtensions
    {
        /// <summary>
        /// Builds the DTO from the call id and caller number, then adds the first and last name
        /// from CallAnnouncement, which is read as a JSON object of string values. The "Name" key
        /// maps to LastName.
        /// </summary>
        public static CallSignallingPushDto ToCallPushNotification(this PushNotification push)
        {
            var ret = new CallSignallingPushDto()
            {
                CallId = push.CallAnnouncementCallId,
                CallerNumber = push.CallerNumber
            };

            if (!string.IsNullOrEmpty(push.CallAnnouncement))
            {
                // Any failure to deserialize or read the announcement is swallowed. FirstName and
                // LastName then stay unset, while the id and number are still returned.
                try
                {
                    Dictionary<string, string> callAnnouncement = JsonConvert.DeserializeObject<Dictionary<string, string>>(push.CallAnnouncement);

                    if (callAnnouncement.ContainsKey("FirstName"))
                    {
                        ret.FirstName = callAnnouncement["FirstName"];
                    }

                    if (callAnnouncement.ContainsKey("Name"))
                    {
                        ret.LastName = callAnnouncement["Name"];
                    }
                }
                catch
                {

                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Subclasses supply the platform and handle delivery of device tokens. The static Instance is
    /// settable and holds whichever manager the application assigns.
    /// </summary>
    public abstract class PushNotificationsManager : CALBEREL.SoldeTor.Net.RestManager, IPushNotificationsManager
    {
        public static IPushNotificationsManager Instance { get; set; }

        /// <summary>
        /// The platform the subscriptions of this device are registered for.
        /// </summary>
        protected abstract PNPlatforms GetPlatform();

        /// <summary>
        /// The platform hands over a new or stored device token.
        /// </summary>
        public abstract System.Threading.Tasks.Task RegisteredForRemoteNotifications(string newToken);

        /// <summary>
        /// These two overloads route through GetPlatform, so callers need not know the platform.
        /// SetMessageTypes has no such overload and always takes the platform explicitly.
        /// </summary>
        public void Register(string subscriptionId, PNMessageTypes messageTypes, Action onRegisterSucceeded = null, Action<Exception> onRegisterFailed = null) => Register(GetPlatform(), subscriptionId, messageTypes, onRegisterSucceeded, onRegisterFailed);

        public void Unregister(string subscriptionId, Action onUnregisterSucceeded = null, Action<Exception> onUnregisterFailed = null) => Unregister(GetPlatform(), subscriptionId, onUnregisterSucceeded, onUnregisterFailed);

        /// <summary>
        /// Builds the route from the api name and the platform value's string form, so api
        /// "unregister" gives "api/pushnotifications/unregister/" followed by that string. Only
        /// exceptions thrown synchronously by Execute are caught here. They are logged, then
        /// rethrown if no failure callback was given; otherwise they are passed to the callback on
        /// the main thread.
        /// </summary>
        private void Call(string api, string apiMethod, PNPlatforms platform, object body, Action onCallSucceeded, Action<Exception> onCallFailed)
        {
            try
            {
                RestClient.Execute(string.Format("api/pushnotifications/{0}/{1}", api, platform), apiMethod, body, onCallSucceeded, onCallFailed);
            }
            catch (Exception exception)
            {
                LogPushNotifications.Instance.Write(() => $"PushNotificationsManager.Call: {string.Format(Localization.Texts.FailedToManageRemoteNotifications, api)}", exception);

                if (onCallFailed == null)
                {
                    throw;
                }

                Device.BeginInvokeOnMainThread(() => onCallFailed(exception));
            }
        }

        public void Register(PNPlatforms platform, string subscriptionId, PNMessageTypes messageTypes, Action onRegisterSucceeded = null, Action<Exception> onRegisterFailed = null)
        {
            // The body carries the message types as an integer and the current UTC time as
            // timeArmed. SetMessageTypes sends the same shape to a different route.
            Call("register", "PUT", platform, new { subscriptionId, messageTypes = (int)messageTypes, timeArmed = DateTime.UtcNow}, onRegisterSucceeded, onRegisterFailed);
        }

        public void SetMessageTypes(PNPlatforms platform, string subscriptionId, PNMessageTypes messageTypes, Action onSetMessageTypesSucceeded = null, Action<Exception> onSetMessageTypesFailed = null)
        {
            Call("setmessagetypes", "PUT", platform, new { subscriptionId, messageTypes = (int)messageTypes, timeArmed = DateTime.UtcNow }, onSetMessageTypesSucceeded, onSetMessageTypesFailed);
        }

        public void Unregister(PNPlatforms platform, string subscriptionId, Action onUnregisterSucceeded = null, Action<Exception> onUnregisterFailed = null)
        {
            // Only the subscription id is sent, and the DELETE request carries it as a body.
            Call("unregister", "DELETE", platform, new { subscriptionId }, onUnregisterSucceeded, onUnregisterFailed);
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it, and any failure ends in the catch below,
        /// which only logs. Nothing happens when no logged-out credential is stored.
        /// </summary>
        public async void UnregisterDirtySubscriptions()
        {
            try
            {
                LogPushNotifications.Instance.Write(() => $"PushNotificationsManager.UnregisterDirtySubscriptions: Starting");

                var loggedOutCredentials = CALBEREL.SoldeTor.Settings.Settings.LoggedOutUserCredential;
                if (loggedOutCredentials == UserCredential.Empty || loggedOutCredentials == null) return;

                // The foreground and background subscriptions are removed one after the other.
                // Each removal uses the stored user's own service URL, name, password and device
                // GUID rather than the current user's.
                if (!string.IsNullOrEmpty(loggedOutCredentials.PushNotificationsSubscriptionId))
                {
                    await ServerCommunicationManagement.Instance.ApiClient.UnregisterPushSubscriptionApi(loggedOutCredentials.ServiceUrl, CALBEREL.SoldeTor.Environment.Core.HttpClientHandlerFactory.Instance, loggedOutCredentials.PushNotificationsSubscriptionId, loggedOutCredentials.UserName, loggedOutCredentials.Password, loggedOutCredentials.DeviceGuid.ToString());
                    LogPushNotifications.Instance.Write(() => $"Unregistered {loggedOutCredentials.PushNotificationsSubscriptionId}");
                }

                if (!string.IsNullOrEmpty(loggedOutCredentials.PushNotificationsBackgroundSubscriptionId))
                {
                    await ServerCommunicationManagement.Instance.ApiClient.UnregisterPushSubscriptionApi(loggedOutCredentials.ServiceUrl, CALBEREL.SoldeTor.Environment.Core.HttpClientHandlerFactory.Instance, loggedOutCredentials.PushNotificationsBackgroundSubscriptionId, loggedOutCredentials.UserName, loggedOutCredentials.Password, loggedOutCredentials.DeviceGuid.ToString());
                    LogPushNotifications.Instance.Write(() => $"unregistered BackgroundSubscriptionId {loggedOutCredentials.PushNotificationsBackgroundSubscriptionId}");
                }


                LogPushNotifications.Instance.Write(() => $"PushNotificationsManager.UnregisterDirtySubscriptions: Finished");
                // Reached only when both removals succeeded or were skipped because their ids were
                // empty. If either removal throws, the credential stays stored and the next call
                // runs both removals again.
                await CALBEREL.SoldeTor.Settings.Settings.ClearLoggedOutUserCredential();

            }
            catch (Exception exception)
            {
                LogPushNotifications.Instance.Write(() => $"PushNotificationsManager.UnregisterDirtySubscriptions: Failed. ", exception);
            }
        }
    }
}
