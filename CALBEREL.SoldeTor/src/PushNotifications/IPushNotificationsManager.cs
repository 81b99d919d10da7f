/*
 * Declares the push registration contract on top of IRestManager: register, change message types
 * and unregister per platform and subscription id, each reporting back through a success or
 * failure callback.
 */
using System;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.SoldeTor.Net;

namespace CALBEREL.SoldeTor.PushNotifications {
	/// <summary>
	/// Registers the device for push messages.
	/// </summary>
	public interface IPushNotificationsManager : IRestManager {
		void Register(PNPlatforms platform, string subscriptionId, PNMessageTypes messageTypes, Action onRegisterSucceeded, Action<Exception> onRegisterFailed);
		void SetMessageTypes(PNPlatforms platform, string subscriptionId, PNMessageTypes messageTypes, Action onSetMessageTypesSucceeded, Action<Exception> onSetMessageTypesFailed);
		void Unregister(PNPlatforms platform, string subscriptionId, Action onUnregisterSucceeded, Action<Exception> onUnregisterFailed);
		/// <summary>
		/// Removes subscriptions that are marked dirty.
		/// </summary>
		void UnregisterDirtySubscriptions();
		/// <summary>
		/// Unlike the callback methods above, this returns a Task, so the caller awaits the
		/// handling of a new device token.
		/// </summary>
		System.Threading.Tasks.Task RegisteredForRemoteNotifications(string newToken);
	}
}
