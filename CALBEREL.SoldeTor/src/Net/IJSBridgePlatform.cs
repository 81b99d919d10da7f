/*
 * Declares the native operations behind the script bridge and the services they rely on.
 * IJSBridgePlatform exposes dialing, contacts, meeting roles, journal and reminder items and
 * telephony devices as tasks, most of which yield a Result. IServicesDependencyContainer bundles
 * server communication, the API client, call forwarding data, the contact cache, an avatar
 * provider and a log. ICallForwardingProcessService reads and sets forwardings, while
 * ICallForwardingDataService holds the active device, forwarding lists and follow-me states as
 * settable properties.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Net
{
    public interface IJSBridgePlatform
    {
        Task<Result> Dial(string telephoneNumber);
        Task<Result> DialActiveDevice(string telephoneNumber);
        Task<Result> GetContact(string id);
        Task<Result> Hangup();
        Task<Result> RemoveMember(string contactId, string conversationId);
        Task<Result> SearchContacts(string searchText);
        void SearchContactsReset();
        Task<Result> SetRoleModerator(string contactId, string conversationId);
        Task<Result> TrashJournalItem(string id);
        Task<Result> TrashReminderItem(string id);
        Task<Result> SetReminderDone(string id);
        Task<Result> SetReminderNotDone(string id);
        Task<Result> SetActiveTelephonyDeviceAsync(string deviceId);
        Task<Result> GetActiveTelephonyDeviceAsync();
        Task<Result> GetTelephonyDevicesAsync();
        /// <summary>
        /// Unlike DialActiveDevice, this returns a bare Task, so callers learn of completion or
        /// failure but receive no Result.
        /// </summary>
        Task DialWithActiveDevice(string telephoneNumber);
    }
}

namespace CALBEREL.SoldeTor.Services
{
    public interface IServicesDependencyContainer
    {
        /// <summary>
        /// The global:: prefix is needed because inside CALBEREL.SoldeTor the name SoldeTor would
        /// resolve to CALBEREL.SoldeTor instead of the top-level SoldeTor namespace.
        /// </summary>
        global::SoldeTor.Utility.Server.IServerCommunicationManagement ServerCommunication { get; }
        global::SoldeTor.Utility.API.IApiClient ApiClient { get; }

        CALBEREL.SoldeTor.Services.Data.ICallForwardingDataService CallForwardingDataService { get; }
        CALBEREL.SoldeTor.Services.Data.IContactCache ContactCache { get; }
        global::SoldeTor.Softphone.Core.Services.IAvatarProvider AvatarProvider { get; }
        Logging.ILogWithLevel Log { get; }
    }
}

namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    public interface ICallForwardingProcessService
    {
        Task<System.Collections.Generic.List<CallForwarding>> GetAllCallForwardings();

        global::SoldeTor.Utility.Server.Models.CallForwardingFollowMe CallForwardingFollowMeOn { get; }
        global::SoldeTor.Utility.Server.Models.CallForwardingFollowMe CallForwardingFollowMeOff { get; }

        Task SetCallForwarding(string callForwardingNumber, CallForwardingType callForwardingType);
        Task SetCallForwardingFollowMe(bool followMe);
    }
}

namespace CALBEREL.SoldeTor.Services.Data
{
    public interface ICallForwardingDataService
    {
        /// <summary>
        /// Every property has a setter, so this acts as shared mutable state that other services
        /// both read and write.
        /// </summary>
        TelephonyDevice ActiveTelephonyDevice { get; set; }
        System.Collections.Generic.List<CallForwarding> CallForwardings { get; set; }
        System.Collections.Generic.List<CallForwarding> RecentCallForwardings { get; set; }
        global::SoldeTor.Utility.Server.Models.CallForwardingFollowMe CallForwardingFollowMeOn { get; set; }
        global::SoldeTor.Utility.Server.Models.CallForwardingFollowMe CallForwardingFollowMeOff { get; set; }
    }
}
