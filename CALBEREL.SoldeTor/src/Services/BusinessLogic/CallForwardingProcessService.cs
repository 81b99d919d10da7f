/*
 * Fetches the active telephony device and its call forwardings from the server, keeps them in the
 * data service supplied by the dependency container, and sends forwarding changes for that device.
 * GetAllCallForwardings has to run first, because it stores the active device. Both setters read
 * that stored device and do nothing when it or its DeviceId is missing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Services.Data;
using JetBrains.Annotations;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    [UsedImplicitly]
    public class CallForwardingProcessService : ICallForwardingProcessService
    {
        public static readonly ICallForwardingProcessService Instance = new CallForwardingProcessService(new ServicesDependencyContainer());

        private IServicesDependencyContainer _dependencies;
        /// <summary>
        /// Both properties are read from the container on every access, so each call uses whatever
        /// the container returns at that moment.
        /// </summary>
        private IApiClient _apiClient => _dependencies.ApiClient;
        private ICallForwardingDataService _callForwardingDataService => _dependencies.CallForwardingDataService;

        public CallForwardingProcessService(IServicesDependencyContainer dependencies)
        {
            _dependencies = dependencies;
        }

        public CallForwardingFollowMe CallForwardingFollowMeOn => _callForwardingDataService.CallForwardingFollowMeOn;

        public CallForwardingFollowMe CallForwardingFollowMeOff => _callForwardingDataService.CallForwardingFollowMeOff;

        public async Task<List<CallForwarding>> GetAllCallForwardings()
        {
            // No ConfigureAwait is used here, so the continuations resume on the caller's
            // synchronization context.
            ActiveTelephonyDevice activeTelephonyDevice = await _apiClient.GetActiveTelephonyDeviceAsync();
            List<CallForwarding> allCallForwardings = new List<CallForwarding>();

            // A null reply returns an empty list with no exception and leaves all stored state
            // untouched.
            if (activeTelephonyDevice is { })
            {
                if (activeTelephonyDevice.Result == GetTelephonyDeviceResult.Succeeded &&
                    activeTelephonyDevice.Device is { DeviceId: { } })
                {
                    // The device is stored before the forwardings are requested, so it stays set
                    // even if that second request throws.
                    _callForwardingDataService.ActiveTelephonyDevice = activeTelephonyDevice.Device;
                    MDTOGetCallForwardingsReply callForwardings =
                        await _apiClient.GetCallForwardingsAsync(activeTelephonyDevice.Device.DeviceId);
                    // A null reply keeps the previously stored follow-me values and lists.
                    // Otherwise both follow-me values are overwritten with whatever the reply
                    // holds, null included.
                    if (callForwardings is { })
                    {
                        _callForwardingDataService.CallForwardingFollowMeOn = callForwardings.CallForwardingFollowMeOn;
                        _callForwardingDataService.CallForwardingFollowMeOff =
                            callForwardings.CallForwardingFollowMeOff;
                        // A missing list keeps its earlier stored value. For example, 2 current
                        // and 1 recent forwarding give a 3-item result, with the current ones
                        // first.
                        if (callForwardings.CallForwardings is { })
                        {
                            _callForwardingDataService.CallForwardings = callForwardings.CallForwardings;
                            allCallForwardings.AddRange(_callForwardingDataService.CallForwardings);
                        }

                        if (callForwardings.RecentCallForwardings is { })
                        {
                            _callForwardingDataService.RecentCallForwardings = callForwardings.RecentCallForwardings;
                            allCallForwardings.AddRange(_callForwardingDataService.RecentCallForwardings);
                        }
                    }
                }
                else
                {
                    // This branch also catches Succeeded with no Device or no DeviceId. Such a
                    // reply reaches the final else and throws ExceptionApi.
                    if (activeTelephonyDevice.Result == GetTelephonyDeviceResult.DeviceNotFound)
                    {
                        throw new ExceptionDeviceNotFound();
                    }
                    else if (activeTelephonyDevice.Result == GetTelephonyDeviceResult.TelephonyServiceNotConnected)
                    {
                        throw new ExceptionTelephonyServiceNotConnected();
                    }
                    else
                    {
                        throw new ExceptionApi();
                    }
                }
            }

            return allCallForwardings;
        }

        public async Task SetCallForwarding(string callForwardingNumber, CallForwardingType callForwardingType)
        {
            TelephonyDevice activeTelephonyDevice = _callForwardingDataService.ActiveTelephonyDevice;
            // If no device has been stored yet, the request is skipped without any error.
            if (activeTelephonyDevice is { DeviceId: { } })
            {
                await _apiClient.SetCallForwardingAsync(activeTelephonyDevice.DeviceId, callForwardingNumber, callForwardingType);
            }
        }

        public async Task SetCallForwardingFollowMe(bool followMe)
        {
            TelephonyDevice activeTelephonyDevice = _callForwardingDataService.ActiveTelephonyDevice;
            if (activeTelephonyDevice is { DeviceId: { } })
            {
                await _apiClient.SetCallForwardingFollowMeAsync(activeTelephonyDevice.DeviceId, followMe);
            }
        }
    }
}
