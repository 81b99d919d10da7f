/*
 * Implements the platform side of the JavaScript bridge. UI actions such as dialing, hanging up,
 * conference moderation and journal or reminder commands are either forwarded as named commands
 * through EventController, or handled directly against TelephonyDeviceManager and CallService. For
 * forwarded commands, the success and error callbacks are adapted into tasks through
 * TaskCompletionSource, and replies travel back as JSON inside a Result. Subclasses supply contact
 * lookup and search, while the base keeps one lock-guarded CancellationTokenSource for the current
 * search, which a new search replaces and SearchContactsReset cancels. Failures in the device
 * methods are caught and turned into failed results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using CALBEREL.Atlas.Web.ServerPush.Base;

using CALBEREL.SoldeTor.Mvc.Dto.Contacts;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.TelephonyDevices;

using SoldeTor.Utility;
using SoldeTor.Utility.Server.Models;
using SoldeTor.Utility.Server.Exceptions;

using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Net
{
    #region Class

    /// <summary>
    /// JavaScript Bridge Platform Base Class
    /// </summary>
    public abstract class JSBridgePlatformBase : IJSBridgePlatform
    {
        #region Private variables

        /// <summary>
        /// Guards every replacement, cancellation and disposal of
        /// SearchContactsCancellationTokenSource, so these steps from different threads never
        /// interleave.
        /// </summary>
        private object searchContactsLock;

        #endregion

        #region Public abstract methods

        /// <summary>
        /// Gets contact .
        /// </summary>
        /// <param name="id"></param>
        public abstract Task<Result> GetContact(string id);

        /// <summary>
        /// Searches contact.
        /// </summary>
        /// <param name="searchText"></param>
        public abstract Task<Result> SearchContacts(string searchText);

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with no search in progress; no token source exists until
        /// CreateSearchContactsCancellationTokenSource is first called.
        /// </summary>
        public JSBridgePlatformBase()
        {
            this.searchContactsLock = new object();

            this.SearchContactsCancellationTokenSource = null;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Locked with <code>searchContactsLock</code> to cover <code>dispose()</code>.
        /// </summary>
        protected CancellationTokenSource SearchContactsCancellationTokenSource { get; private set; }

        /// <summary>
        /// Replaces the current search token source. The previous one is cancelled and disposed
        /// first, so an earlier search still running observes cancellation when a new one starts.
        /// C# locks are reentrant for the same thread, so the nested call to
        /// DisposeSearchContactsCancellationTokenSource, which locks the same object, does not
        /// deadlock.
        /// </summary>
        protected void CreateSearchContactsCancellationTokenSource()
        {
            lock (this.searchContactsLock)
            {
                this.DisposeSearchContactsCancellationTokenSource(true);

                this.SearchContactsCancellationTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Cancels the current token source when asked and not already cancelled, then disposes it,
        /// and does nothing when none has been created. Any exception from Cancel, such as one
        /// raised by a registered callback, or from Dispose is swallowed, so callers never fail
        /// here.
        /// </summary>
        protected void DisposeSearchContactsCancellationTokenSource(bool cancel)
        {
            lock (this.searchContactsLock)
            {
                if (this.SearchContactsCancellationTokenSource != null)
                {
                    try
                    {
                        if (cancel && !this.SearchContactsCancellationTokenSource.IsCancellationRequested)
                        {
                            this.SearchContactsCancellationTokenSource.Cancel();
                        }

                        this.SearchContactsCancellationTokenSource.Dispose();
                    }
                    catch
                    {
                        // Ignore interlocking exceptions
                    }
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts a photo call
        /// </summary>
        /// <param name="telephoneNumber">Telephone number to call.</param>
        public Task<Result> Dial(string telephoneNumber)
        {
            // Bridges the callback-based SendCommand to a task. The success callback completes it
            // with the command's Result, and the error callback faults it, so an awaiting caller
            // sees the exception. The telephone number is sent unchanged as the command argument.
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();

            EventController.Instance.SendCommand("Dial", telephoneNumber, result => {
                taskCompletionSource.SetResult(result);
            }, exception => {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Starts a photo call.
        /// </summary>
        /// <param name="telephoneNumber">Telephone number to call.</param>
        public Task<Result> DialActiveDevice(string telephoneNumber)
        {
            // Same adapter as Dial but sends the DialActiveDevice command, which
            // DialWithActiveDevice uses for every device that is not the softphone.
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();

            EventController.Instance.SendCommand("DialActiveDevice", telephoneNumber, result => {
                taskCompletionSource.SetResult(result);
            }, exception => {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Starts a photo call with active device either Softphone or telephone device.
        /// </summary>
        /// <param name="telephoneNumber">Telephone number to call.</param>
        public async Task DialWithActiveDevice(string telephoneNumber)
        {
            // Uses the cached active device if one is known, otherwise asks the manager to resolve
            // it. When neither yields a device, the method returns without dialing.
            var activeDevice =
                TelephonyDeviceManager.Instance.ActiveTelephonyDevice ??
                await TelephonyDeviceManager.Instance.TryToGetActiveTelephonyDeviceAsync();

            // The null-conditional access lets this log line run before the null check; a missing
            // device logs an empty type.
            LogSoftphone.Instance.Info2($"{activeDevice?.DeviceType}");

            if (activeDevice == null)
            {
                return;
            }

            // Softphone devices dial through CallService in this process, and every other device
            // type is dialed by sending the DialActiveDevice command. The returned task carries no
            // Result from either path.
            if (activeDevice.DeviceType == TelephonyDeviceType.Softphone)
            {
                // Use softphone logic to start the new call.
                await this.ExecuteDialSoftphone(telephoneNumber);
            }
            else
            {
                // Use ews logic to start the new call.
                await this.DialActiveDevice(telephoneNumber);
            }
        }

        /// <summary>
        /// Starts or disconnects a call from contact list or dialpad.
        /// </summary>
        /// <param name="query">
        /// Telephonenumber to call or Empty query to disconnect an existing call.
        /// </param>
        private async Task<Result> ExecuteDialSoftphone(string query)
        {
            // Any exception from the state check, the disconnect or Dial is logged and reported as
            // ApplicationFailure with ActionFailed instead of propagating to the caller.
            try
            {
                var number = query;
                // Only the last three characters are logged. For a shorter number, Math.Max keeps
                // the start index at zero, so "12" logs "12" while "4567" logs "567". A null query
                // gives null here.
                var lastThreeDigits = number?.Substring(Math.Max(0, number.Length - 3));
                LogSoftphone.Instance.Info2($"state:{CallService.Instance.CurrentState}, number:{lastThreeDigits}");
                // Unless a call is already being dialed, any existing single call is hung up
                // first, and the one-second pause gives the engine time before the new dial is
                // issued.
                if (CallService.Instance.CurrentState != MultiState.CallDialing)
                {
                    CallService.Instance.TryToDisconnectSingleCall();

                    // But wait a little bit to proberly process the disconnect
                    // when the call is in the ringing state.
                    await Task.Delay(1000);
                }

                // Dial is issued whether or not the disconnect attempt took effect, with the query
                // passed on exactly as received.
                CallService.Instance.Dial(number);

                return new Result { ResultCode = ResultCodes.Success, ResultType = ResultTypes.Success };
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e, "");

                return new Result { ResultCode = ResultCodes.ApplicationFailure, ResultType = ResultTypes.ActionFailed };
            }
        }

        /// <summary>
        /// Formats the result from a search 
        /// </summary>
        /// <param name="result">Array with rich contact items</param>
        /// <param name="resultType">Type of result</param>
        protected Result FormatSearchContactsResult(List<Contact> result, ResultTypes resultType)
        {
            string res = null;

            // Service versions that support GetState receive an object wrapping the contacts
            // together with the name of the current navigation view. In that format, a null list
            // serializes as a null contacts property. Older versions get the bare contact list, or
            // null content when there is no list.
            if(VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
            {
                var newRes = new
                {
                    contacts = result,
                    navigationViewType = Enum.GetName(typeof(ViewTypes), NavigationManager.Instance.CurrentViewType)
                };

                res = JsonConvert.SerializeObject(newRes);
            }
            else
            {
                res = result != null ? JsonConvert.SerializeObject(result) : null;
            }

            // Every reply is tagged with the SearchContacts message name, whichever format was
            // chosen.
            return new Result(resultType, res, "SearchContacts");
        }

        /// <summary>
        /// Hangup a photo call
        /// </summary>
        public Task<Result> Hangup()
        {
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();

            // No argument is sent. The command's own Result is relabelled with the Hangup message
            // name before the task completes.
            EventController.Instance.SendCommand("Hangup", null, result => {
                result.ResultMessage = "Hangup";
                taskCompletionSource.SetResult(result);
            }, exception => {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Removes participant from conference.
        /// </summary>
        /// <param name="contactId">Contact identifier of participant</param>
        /// <param name="conversationId">Conversation identifier where to remove participant</param>
        public Task<Result> RemoveMember(string contactId, string conversationId)
        {
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();

            // Both identifiers are packed into one JSON object with properties contactId and
            // conversationId, which becomes the single command argument.
            EventController.Instance.SendCommand("RemoveMember", JsonConvert.SerializeObject(new { contactId, conversationId }), result => {
                result.ResultMessage = "RemoveMember";
                taskCompletionSource.SetResult(result);
            }, exception => {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Sets active telephony device
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        public async Task<Result> SetActiveTelephonyDeviceAsync(string deviceId)
        {
            try
            {
                // deviceId is a JSON-encoded TelephonyDeviceId, not a plain id. JSON that
                // deserializes to null, such as the literal null, fails without reaching the
                // manager, and malformed JSON throws into the catch and yields
                // TelephonyActionFailed.
                var telephonyDeviceId = JsonConvert.DeserializeObject<TelephonyDeviceId>(deviceId);
                if (telephonyDeviceId == null)
                {
                    return new Result(ResultTypes.ActionFailed);
                }

                var result = await TelephonyDeviceManager.Instance.SetActiveTelephonyDeviceAsync(telephonyDeviceId.VirtualLineId, telephonyDeviceId.Type);

                // The manager's result is sent as its integer value in a Result property of the
                // JSON payload.
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new { Result = (int)result }), "SetActiveTelephonyDevice");
            }
            catch
            {
                return new Result(ResultTypes.ActionFailed, ResultCodes.TelephonyActionFailed, null, "SetActiveTelephonyDevice");
            }
        }

        /// <summary>
        /// Gets call forwardings.
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        public async Task<Result> GetCallForwardingsAsync(string deviceId)
        {
            // Known lookup failures are not reported as bridge failures. Device not found, a
            // disconnected telephony service and API errors each return Success with their own
            // GetCallForwardingResult code, while any other exception yields ActionFailed.
            try
            {
                // As in SetActiveTelephonyDeviceAsync, the argument must be a JSON
                // TelephonyDeviceId, and a null result stops before the manager is called.
                var telephonyDeviceId = JsonConvert.DeserializeObject<TelephonyDeviceId>(deviceId);
                if (telephonyDeviceId == null)
                {
                    return new Result(ResultTypes.ActionFailed);
                }

                var reply = await TelephonyDeviceManager.Instance.GetCallForwardingsAsync(telephonyDeviceId.VirtualLineId, telephonyDeviceId.Type);

                // On success, the reply carries both the current and the recent forwardings under
                // the Succeeded code.
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new
                {
                    Result = GetCallForwardingResult.Succeeded,
                    CallForwardings = reply.CallForwardings,
                    RecentCallForwardings = reply.RecentCallForwardings
                }));
            }
            catch(ExceptionDeviceNotFound)
            {
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new
                {
                    Result = GetCallForwardingResult.DeviceNotFound,
                }));
            }
            catch(ExceptionTelephonyServiceNotConnected)
            {
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new
                {
                    Result = GetCallForwardingResult.TelephonyServiceNotConnected,
                }));
            }
            catch(ExceptionApi)
            {
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new
                {
                    Result = GetCallForwardingResult.Failed,
                }));
            }
            catch
            {
                return new Result(ResultTypes.ActionFailed);
            }
        }

        /// <summary>
        /// Gets active telephony device.
        /// </summary>
        public async Task<Result> GetActiveTelephonyDeviceAsync()
        {
            try
            {
                // A null reply from the manager and any exception both map to the same
                // TelephonyActionFailed result.
                var result = await TelephonyDeviceManager.Instance.GetActiveTelephonyDeviceAsync();
                if (result == null)
                {
                    return new Result(ResultTypes.ActionFailed, ResultCodes.TelephonyActionFailed, null, "GetActiveTelephonyDevice");
                }

                // Only the listed fields of the manager's reply are copied into the JSON sent to
                // the page.
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new
                {
                    CallForwardingFirst = result.CallForwardingFirst,
                    CallForwardingSecond = result.CallForwardingSecond,
                    Device = result.Device,
                    DeviceArrows = result.DeviceArrows,
                    Result = result.Result
                }), "GetActiveTelephonyDevice");
            }
            catch
            {
                return new Result(ResultTypes.ActionFailed, ResultCodes.TelephonyActionFailed, null, "GetActiveTelephonyDevice");
            }
        }

        /// <summary>
        /// Gets telephony devices.
        /// </summary>
        public async Task<Result> GetTelephonyDevicesAsync()
        {
            try
            {
                (int result, TelephonyDeviceId selectedDevice, TelephonyDevice[] devices) = await TelephonyDeviceManager.Instance.GetTelephonyDevicesAsync();

                // The deconstructed tuple is serialized as one object whose properties,
                // selectedDevice, devices and result, take the names of the local variables.
                return new Result(ResultTypes.Success, JsonConvert.SerializeObject(new { selectedDevice, devices, result }), "GetTelephonyDevices");
            }
            catch
            {
                return new Result(ResultTypes.ActionFailed, ResultCodes.TelephonyActionFailed, null, "GetTelephonyDevices");
            }
        }

        /// <summary>
        /// Cancels first search contacts request.
        /// </summary>
        public void SearchContactsReset()
        {
            // Cancels and disposes the token source of the search in progress, if any; only
            // CreateSearchContactsCancellationTokenSource creates a new one.
            this.DisposeSearchContactsCancellationTokenSource(true);
        }

        /// <summary>
        /// Sets role moderator.
        /// </summary>
        /// <param name="contactId">Contact identifier of new moderotor</param>
        /// <param name="conversationId">Conversation identifier where to set a new moderator</param>
        public Task<Result> SetRoleModerator(string contactId, string conversationId)
        {
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();
            // Packs contactId and conversationId the same way as RemoveMember, and the reply is
            // relabelled SetRoleModerator.
            EventController.Instance.SendCommand("SetRoleModerator", JsonConvert.SerializeObject(new { contactId, conversationId }), result =>
            {
                result.ResultMessage = "SetRoleModerator";
                taskCompletionSource.SetResult(result);
            }, exception =>
            {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Moves journal item to trash.
        /// </summary>
        /// <param name="id">Id of journal itemn to trash</param>
        public Task<Result> TrashJournalItem(string id)
        {
            // The journal and reminder commands below all go through ExecuteCommand, with the item
            // id as the only argument.
            return this.ExecuteCommand("TrashJournalItem", id);
        }

        /// <summary>
        /// Moves reminder item to trash.
        /// </summary>
        /// <param name="id">Id of reminder itemn to trash</param>
        public Task<Result> TrashReminderItem(string id)
        {
            return this.ExecuteCommand("TrashReminderItem", id);
        }

        /// <summary>
        /// Sets done on reminder item.
        /// </summary>
        /// <param name="id">Id of reminder itemn</param>
        public Task<Result> SetReminderDone(string id)
        {
            return this.ExecuteCommand("SetReminderDone", id);
        }

        /// <summary>
        /// Sets not done on reminder item.
        /// </summary>
        /// <param name="id">Id of reminder itemn</param>
        public Task<Result> SetReminderNotDone(string id)
        {
            return this.ExecuteCommand("SetReminderNotDone", id);
        }

        /// <summary>
        /// Generic form of the command adapter. It sends commandName with id, stamps the returned
        /// Result with the command name as its message and completes the task, or faults the task
        /// with the reported exception.
        /// </summary>
        private Task<Result> ExecuteCommand(string commandName, string id)
        {
            TaskCompletionSource<Result> taskCompletionSource = new TaskCompletionSource<Result>();

            EventController.Instance.SendCommand(commandName, id, result => {
                result.ResultMessage = commandName;
                taskCompletionSource.SetResult(result);
            }, exception => {
                taskCompletionSource.SetException(exception);
            });

            return taskCompletionSource.Task;
        }
        #endregion
    }

    #endregion
}
