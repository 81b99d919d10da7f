/*
 * Performs the one-time wiring of the Android softphone: it fills the static Instance slots of the
 * device, logging, HTTP, server, call, audio, network, permission and view-model services with
 * their Android implementations. Later steps read Instances set by earlier ones, so the order
 * matters. A lock and a flag make repeated calls no-ops once a run has completed.
 */
using Android.Content;
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.Services;

namespace CALBEREL.SoldeTor.Android
{
	internal static class InitializeHelper
	{
		/// <summary>
		/// Guards both the flag check and the whole setup, so concurrent callers wait and then
		/// return early.
		/// </summary>
		static readonly object _lock = new object();

		static bool _isSoftPhoneInitialized;

		/// <summary>
		/// The context supplies the package manager and package name for the device; later calls
		/// ignore their context.
		/// </summary>
		public static void InitSoftPhone(Context context)
		{
			lock (_lock)
			{
				if (_isSoftPhoneInitialized)
				{
					return;
				}

				// Set first because version information and the services below depend on it.
				SoldeTor.Environment.Device.Instance = new SoldeTor.Android.Environment.Device(context, context.PackageManager, context.PackageName);

				SoldeTor.Environment.Device.Instance.InitVersionInformation();

				// Logging is initialised before any service that takes LogSoftphone.Instance.
				LogSoftphone.Init(new ClientLogSoftphoneOutput());

				SoldeTor.Environment.Core.HttpClientHandlerFactory.Instance = new global::SoldeTor.Environment.Android.HttpClientHandlerFactory(LogSoftphone.Instance);

				global::SoldeTor.Utility.Server.ServerCommunicationManagement.Init(new Settings.UserCredentialStorageHelper(LogSoftphone.Instance), Settings.Settings.DeviceGuid, LogSoftphone.Instance, Settings.StorageManagement.Instance, SoldeTor.Environment.VersionInformation.Instance);

				SoftphoneHelper.Instance = new ClientSoftphoneHelper();
				CallNotificationManager.Instance = new Classes.PushNotifications.CallNotificationBuilder(LogSoftphone.Instance);

				CallService.Instance = new Softphone2.CallServiceDroid();

				AvatarProvider.Instance = SoldeTor.Services.BusinessLogic.AvatarService.Instance;

				global::SoldeTor.Environment.Core.Environment.AppManager.Instance = new global::SoldeTor.Environment.Android.AppManager();
				// Must stay the Android Audio type: the ConnectionServiceEnabler constructed next
				// casts Audio.Instance to it.
				SoldeTor.Environment.Core.Audio.Instance = new SoldeTor.Environment.Android.Audio(LogSoftphone.Instance);
				global::SoldeTor.Environment.Core.Environment.NetworkManager.Instance = new global::SoldeTor.Environment.Android.NetworkManager(LogSoftphone.Instance);

				// ConnectionService / TelecomManager
				ConnectionServiceEnabler.Instance = new ConnectionServiceEnabler(CallService.Instance, (SoldeTor.Environment.Android.Audio)SoldeTor.Environment.Core.Audio.Instance, LogSoftphone.Instance);

				SoldeTor.Environment.Core.PermissionManager.Instance = new SoldeTor.Environment.Android.PermissionManager(LogSoftphone.Instance, context);

				// SoftphoneViewModel
				global::SoldeTor.Softphone.Core.ViewModels.SoftphoneViewModel.Init(CallService.Instance.Dependencies);

				// Set only after every step succeeds; if one throws, the flag stays false and the
				// next call runs the whole setup again.
				_isSoftPhoneInitialized = true;
			}
		}
	}
}
