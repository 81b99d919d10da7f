/*
 * Tracks the user's active telephony device on the server and keeps the web interface in step by
 * calling named JavaScript functions through the navigation manager. The static constructor
 * creates the one instance, which subscribes to the app's resume and sleep messages; AttachEvents
 * then hooks the event hub's device, service-state and connection notifications. Device requests
 * go through the API client, and the set-device, active-device and device-list calls report the
 * server connection as up when they get a reply and as lost on an UnknownApiException. The last
 * active-device reply is cached in _activeTelephonyDevice. TryToGetActiveTelephonyDeviceAsync
 * waits on a task completion source that GetActiveTelephonyDeviceAsync completes. While no device
 * is cached, a delayed check on resume or after a failed request asks the web interface to
 * refresh.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.Models;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.UI.Navigation;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.TelephonyDevices
{
    public class TelephonyDeviceManager : ITelephonyDeviceManager
    {
        private const string Tag = nameof(TelephonyDeviceManager);
        /// <summary>
        /// Delay in milliseconds before CheckActiveDevice runs once StartGetActiveDeviceTask has
        /// scheduled it.
        /// </summary>
        private const int REFRESH_ACTIVE_TELEPHONY_DEVICE_INTERVAL = 3000;

        /// <summary>
        /// Held by AttachEvents and DetachEvents so their remove and add steps for the hub handlers
        /// do not interleave.
        /// </summary>
        private readonly object _eventsAttachedLock = new object();
        /// <summary>
        /// Guards the replacement of _tcsForActiveDevice when several callers reach it at once.
        /// </summary>
        private readonly object _requestLock = new object();
        /// <summary>
        /// Last reply from GetActiveTelephonyDeviceAsync. It is set to null when the API is not
        /// started or the request failed. While it is non-null, StartGetActiveDeviceTask schedules
        /// nothing, even if the reply did not succeed.
        /// </summary>
        private ActiveTelephonyDevice _activeTelephonyDevice;
        /// <summary>
        /// Starts as a completed task, so the first await in StartGetActiveDeviceTask returns at
        /// once. OnSleep resets it to a completed task.
        /// </summary>
        private Task _getActiveTelephonyDevice = Task.CompletedTask;
        /// <summary>
        /// Completed with the device when GetActiveTelephonyDeviceAsync gets a successful reply;
        /// callers of TryToGetActiveTelephonyDeviceAsync wait on it.
        /// </summary>
        private TaskCompletionSource<TelephonyDevice> _tcsForActiveDevice;

        /// <summary>
        /// Names of the JavaScript functions called in the web interface through
        /// EvaluateJavascript.
        /// </summary>
        private const string JS_TELEPHONY_SERVICE_STATE_CHANGED_NAME = "onTelephonyServiceStateChanged";
        private const string JS_TELEPHONY_DEVICE_CHANGED_NAME = "onActiveTelephonyDeviceChanged";
        private const string JS_SERVER_CONNECTION_CHANGED_NAME = "onServerConnectionChanged";
        private const string JS_SERVER_MICROPHONE_PERMISSION_CHANGED_NAME = "onMicrophonePermissionChanged";

        /// <summary>
        /// These are expression-bodied properties, so each use reads the current singleton instead
        /// of a copy taken at construction.
        /// </summary>
        private ICallService _callService => CallService.Instance;
        private IEventHub _eventHub => ServerCommunicationManagement.Instance.EventHub;
        private IApiClient _apiClient => ServerCommunicationManagement.Instance.ApiClient;
        private ILogWithLevel _loggerNetworkReachability => LogNetworkReachability.Instance;
        private ILogWithLevel _loggerSoftphone => LogSoftphone.Instance;
        private INavigationManager _navigationManager => NavigationManager.Instance;

        static TelephonyDeviceManager()
        {
            Instance = new TelephonyDeviceManager();
        }

        private TelephonyDeviceManager()
        {
            // On resume a delayed device check is scheduled. On sleep the pending check is only
            // forgotten, not cancelled, so the next resume does not wait for it; if it still runs
            // in the background, CheckActiveDevice returns without acting.
            MessagingCenter.Subscribe<App>(this, "OnResume", StartGetActiveDeviceTask);
            MessagingCenter.Subscribe<App>(this, "OnSleep", 
                (App sender) => { _getActiveTelephonyDevice = Task.CompletedTask; });
        }

        public TelephonyDevice ActiveTelephonyDevice
        {
            get
            {
                // Returns a device only for a Succeeded reply; any other Result gives null, even
                // when the reply carries a Device.
                if (_activeTelephonyDevice?.Result != GetTelephonyDeviceResult.Succeeded)
                {
                    return null;
                }

                return _activeTelephonyDevice.Device;
            }
        }

        public static ITelephonyDeviceManager Instance { get; }

        public void AttachEvents()
        {
            lock (_eventsAttachedLock)
            {
                // Removing each handler before adding it leaves one subscription per event, even
                // when AttachEvents is called repeatedly.
                _eventHub.ActiveDeviceChangedEvent -= EventHub_ActiveDeviceChangedEvent;
                _eventHub.ActiveDeviceChangedEvent += EventHub_ActiveDeviceChangedEvent;

                _eventHub.TelephonyServiceStateChanged -= EventHub_TelephonyServiceStateChanged;
                _eventHub.TelephonyServiceStateChanged += EventHub_TelephonyServiceStateChanged;

                _eventHub.HubConnectionChangedEvent -= EventHub_HubConnectionChangedEvent;
                _eventHub.HubConnectionChangedEvent += EventHub_HubConnectionChangedEvent;

                _eventHub.AttachEvents(HubEventsType.TelephonyDevice);
            }
        }

        private void EventHub_HubConnectionChangedEvent(
            bool isConnected, HubConnectionChangeReason reason, Exception error)
        {
            _loggerNetworkReachability.Info2();
            // The hub events are re-attached only on reconnection, but every connection change, up
            // or down, makes the web interface re-read the active device.
            if (isConnected)
            {
                _eventHub.AttachEvents(HubEventsType.TelephonyDevice);
            }

            _loggerNetworkReachability.Info($"Send onActiveTelephonyDeviceChanged to JS");
            _navigationManager.EvaluateJavascript(JS_TELEPHONY_DEVICE_CHANGED_NAME);
        }

        public void DetachEvents()
        {
            lock (_eventsAttachedLock)
            {
                _eventHub.ActiveDeviceChangedEvent -= EventHub_ActiveDeviceChangedEvent;
                _eventHub.TelephonyServiceStateChanged -= EventHub_TelephonyServiceStateChanged;
                _eventHub.HubConnectionChangedEvent -= EventHub_HubConnectionChangedEvent;
                _eventHub.DetachEvents(HubEventsType.TelephonyDevice);
            }
        }

        private void EventHub_TelephonyServiceStateChanged()
        {
            _loggerNetworkReachability.Info2();
            _navigationManager.EvaluateJavascript(JS_TELEPHONY_SERVICE_STATE_CHANGED_NAME);
        }

        /// <summary>
        /// async void: a failed device list request (already logged by GetTelephonyDevicesAsync) is
        /// caught here, and the web interface is notified once the request has ended either way.
        /// </summary>
        private async void EventHub_ActiveDeviceChangedEvent()
        {
            _loggerNetworkReachability.Info2();
            try
            {
                // The exception is swallowed here because GetTelephonyDevicesAsync has already
                // logged it; the web interface is notified either way.
                await GetTelephonyDevicesAsync();
            }
            catch
            {
            }
            _navigationManager.EvaluateJavascript(JS_TELEPHONY_DEVICE_CHANGED_NAME);
        }

        public async Task<SetActiveTelephonyDeviceResult> SetActiveTelephonyDeviceAsync(
            string virtualLineId, int type)
        {
            try
            {
                var telephonyDeviceId = new TelephonyDeviceId()
                {
                    Type = type,
                    VirtualLineId = virtualLineId
                };

                var result = await _apiClient.SetActiveTelephonyDeviceAsync(telephonyDeviceId);
                _loggerNetworkReachability.Info($"Result: {result}");

                // Only a successful change queues CallOrMissedCallRequest to the call service's
                // state machine.
                if (result == SetActiveTelephonyDeviceResult.Succeeded)
                {
                    _callService.AddEventToQueue(global::SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents.EventNames.CallOrMissedCallRequest, null);
                }

                // Any reply, including a non-success result, means the server answered, so the
                // connection is reported as up.
                SetServerConnectionChanged(true);
                return result;
            }
            catch (Exception e)
            {
                _loggerNetworkReachability.Error(e, "Setting telephony device failed");
                // Only an UnknownApiException marks the connection as lost; every exception is
                // logged and rethrown.
                if (e is global::SoldeTor.Utility.Server.Exceptions.UnknownApiException)
                {
                    SetServerConnectionChanged(false);
                }
                throw;
            }
        }

        public async Task<MDTOGetCallForwardingsReply> GetCallForwardingsAsync(
            string virtualLineId, int type)
        {
            try
            {
                // An empty line id returns null without a request. Failures are also logged and
                // return null, so callers get null in both cases.
                if (string.IsNullOrEmpty(virtualLineId))
                {
                    return null;
                }

                var telephonyDeviceId = new TelephonyDeviceId()
                {
                    Type = type,
                    VirtualLineId = virtualLineId
                };

                return await _apiClient.GetCallForwardingsAsync(telephonyDeviceId);
            }
            catch (Exception e)
            {
                _loggerNetworkReachability.Error(e, "Requesting Call forwardings failed.");
                return null;
            }
        }

        public async Task<ActiveTelephonyDevice> GetActiveTelephonyDeviceAsync()
        {
            try
            {
                _loggerSoftphone.Info2();
                // With no API client, or one that is not started, the cache is cleared and null is
                // returned without a request and without scheduling a retry.
                if (_apiClient?.IsApiStarted != true)
                {
                    _loggerNetworkReachability.Info($"Api Connection not established, {_apiClient?.IsApiStarted}");
                    _activeTelephonyDevice = null;
                    return _activeTelephonyDevice;
                }

                _loggerNetworkReachability.Info("Active telephony device requested");

                _activeTelephonyDevice = await _apiClient.GetActiveTelephonyDeviceAsync();
                _loggerNetworkReachability.Info(
                    $"Result: {_activeTelephonyDevice?.Result}, Device: " +
                    $"{_activeTelephonyDevice?.Device?.DisplayName} " +
                    $"{_activeTelephonyDevice?.Device?.DeviceId.VirtualLineId}");
                SetServerConnectionChanged(true);

                // A null reply is only logged; the method still returns null.
                if (_activeTelephonyDevice == null)
                {
                    _loggerNetworkReachability.Warn("Returned a null device");
                }
                if (_activeTelephonyDevice?.Result == GetTelephonyDeviceResult.Succeeded)
                {
                    // Wakes callers waiting in TryToGetActiveTelephonyDeviceAsync; TrySetResult
                    // has no effect on a source that is already completed.
                    _tcsForActiveDevice?.TrySetResult(_activeTelephonyDevice.Device);
                    _loggerNetworkReachability.Info($"tcsForActiveDevice is set");
                }

                // This call is not awaited. After 500 ms it refreshes the microphone permission
                // message; passing false stops UpdateErrorMsgIfNecessary from starting another
                // device request.
                Task.Delay(500).ContinueWith(a => { UpdateErrorMsgIfNecessary(false); });
            }
            catch (Exception e)
            {
                // On failure the error is recorded in the app-starting log collection and the
                // cache is cleared. A delayed check is scheduled so the web interface is asked
                // again, and the exception is rethrown to the caller.
                LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, nameof(Exception), 
                    nameof(GetActiveTelephonyDeviceAsync));
                _loggerNetworkReachability.Error(e, "Requesting active telephony device failed.");
                if (e is global::SoldeTor.Utility.Server.Exceptions.UnknownApiException)
                {
                    SetServerConnectionChanged(false);
                }
                _activeTelephonyDevice = null;
                StartGetActiveDeviceTask();
                throw;
            }

            return _activeTelephonyDevice;
        }

        public async Task<TelephonyDevice> TryToGetActiveTelephonyDeviceAsync()
        {
            // A cached successful device is returned at once, with no request.
            if (ActiveTelephonyDevice != null)
            {
                return ActiveTelephonyDevice;
            }

            lock (_requestLock)
            {
                // A new source is made only when none exists or the previous one has completed, so
                // concurrent waiters share one pending source.
                if (_tcsForActiveDevice?.Task?.IsCompleted ?? true)
                {
                    _tcsForActiveDevice = new TaskCompletionSource<TelephonyDevice>();
                }
            }

            // Waits until another request completes the source or 10 seconds pass. In the second
            // case the delay task yields whatever ActiveTelephonyDevice holds then, which may be
            // null.
            var waitResult = await Task.WhenAny(
                _tcsForActiveDevice.Task,
                Task.Delay(10000).ContinueWith(_ => ActiveTelephonyDevice));

            TelephonyDevice device = null;
            try
            {
                // A fresh request is always made afterwards, and its device wins. If it throws or
                // returns no device, the waited result is used instead; for example, a source
                // completed with device D still gives D when this request throws.
                var active = await GetActiveTelephonyDeviceAsync();
                device = active?.Device;
            }
            catch (Exception e)
            {
                _loggerNetworkReachability.Error(e, "Could not request active Telephony device.");
            }

            return device ?? waitResult.Result;
        }

        /// <summary>
        /// With force set and no device cached, this only fetches the device and sends no message.
        /// A successful fetch then reaches the message through the delayed call in
        /// GetActiveTelephonyDeviceAsync.
        /// </summary>
        public async void UpdateErrorMsgIfNecessary(bool forceToGetActiveDevice = true)
        {
            if (ActiveTelephonyDevice == null && forceToGetActiveDevice)
            {
                await TryToGetActiveTelephonyDeviceAsync();
                return;
            }

            // When the active device is not SoftphoneMobile (including when there is none), an
            // empty value clears the permission state. When it is SoftphoneMobile, the microphone
            // status is sent only if the softphone is enabled; otherwise nothing is sent.
            if ((ActiveTelephonyDevice?.DeviceType != TelephonyDeviceType.SoftphoneMobile))
            {
                _navigationManager.EvaluateJavascript(JS_SERVER_MICROPHONE_PERMISSION_CHANGED_NAME, new[] { "" });
            }
            else if (_callService.IsSoftPhoneEnabled 
                && _activeTelephonyDevice?.Device?.DeviceType == TelephonyDeviceType.SoftphoneMobile)
            {
                var permissionStatus = await PermissionManager.Instance
                    .CheckPermissionAsync(GarveNixPermission.Microphone);
                _navigationManager.EvaluateJavascript(
                    JS_SERVER_MICROPHONE_PERMISSION_CHANGED_NAME, 
                    new[] { permissionStatus == Xamarin.Essentials.PermissionStatus.Granted
                        ? "granted" : "denied" });
            }
        }

        public async Task<(int Result, TelephonyDeviceId ActiveDevice, TelephonyDevice[] Devices)> GetTelephonyDevicesAsync()
        {
            try
            {
                (int Result, TelephonyDeviceId ActiveDevice, TelephonyDevice[] Devices) result = await _apiClient.GetTelephonyDevicesAsync();
                _loggerNetworkReachability.Info(
                     $"Result: {result.Result}," +
                    $"\r\n                             Active device id: {result.ActiveDevice?.VirtualLineId}," +
                    $"\r\n                             Devices:{string.Join(" , ", result.Devices.Select(x => $"VirtualLineId:{x?.DeviceId.VirtualLineId} Name:{x?.DisplayName} DeviceType:{x?.DeviceType} DisplayNumber:{x?.DisplayNumber}"))}");
                // Result 0 counts as success: the softphone is enabled for the user exactly when
                // any listed device is SoftphoneMobile. For example, a desk phone plus a
                // SoftphoneMobile device gives true, and a desk phone alone gives false.
                if (result.Result == 0)
                {
                    var softphoneEnabled = result.Devices.Any(
                        device => device.DeviceType == TelephonyDeviceType.SoftphoneMobile);
                    SetSoftphoneStatus(softphoneEnabled);
                }
                // The connection is reported as up whatever Result the server returned.
                SetServerConnectionChanged(true);
                return result;
            }
            catch (Exception e)
            {
                _loggerNetworkReachability.Error(e, "Requesting telephony devices failed.");
                if (e is global::SoldeTor.Utility.Server.Exceptions.UnknownApiException)
                {
                    SetServerConnectionChanged(false);
                }
                throw;
            }
        }

        private void SetSoftphoneStatus(bool isSoftphoneEnabled)
        {
            _callService.SetSoftPhoneForUserIsEnabled(isSoftphoneEnabled);
        }

        /// <summary>
        /// async void with an ignored object parameter, so it can serve as a MessagingCenter
        /// callback. It waits for the previous pending check before scheduling the next one 3 s
        /// later, so two checks do not overlap.
        /// </summary>
        private async void StartGetActiveDeviceTask(object a = null)
        {
            try
            {
                if (_activeTelephonyDevice != null) return;

                _loggerNetworkReachability.Info(Tag);
                await _getActiveTelephonyDevice;
                _getActiveTelephonyDevice = Task.Delay(REFRESH_ACTIVE_TELEPHONY_DEVICE_INTERVAL)
                    .ContinueWith(CheckActiveDevice, null);
            }
            catch (Exception e)
            {
                _loggerNetworkReachability.Error(e, "Starting StartGetActiveDevice Task failed.");
            }
        }

        private void CheckActiveDevice(Task preTask, object state)
        {
            // After the delay it does nothing if a device is now known or the app is in the
            // background. Otherwise it only asks the web interface to re-read the device and does
            // not reschedule itself.
            if (ActiveTelephonyDevice != null || !global::SoldeTor.Environment.Core.Environment.AppManager.Instance.IsInForeground())
            {
                return;
            }
            _loggerNetworkReachability.Info($"{Tag} Send onActiveTelephonyDeviceChanged to JS");
            _navigationManager.EvaluateJavascript(JS_TELEPHONY_DEVICE_CHANGED_NAME);
        }

        private void SetServerConnectionChanged(bool isConnected)
        {
            _loggerNetworkReachability.Info($"{Tag} Send onServerConnectionChanged to JS");
            // A connected state passes "true"; a lost connection passes a null argument.
            var js = isConnected ? "true" : null;
            _navigationManager.EvaluateJavascript(JS_SERVER_CONNECTION_CHANGED_NAME, new[] { js });
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes only the two MessagingCenter subscriptions and ignores any exception from them.
        /// Event hub handlers are removed only by DetachEvents.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                MessagingCenter.Unsubscribe<App>(this, "OnResume");
            }
            catch 
            {
            }
            try
            {
                MessagingCenter.Unsubscribe<App>(this, "OnSleep");
            }
            catch 
            {
            }
        }
    }
}
