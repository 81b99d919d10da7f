/*
 * Manages the active telephony device. AttachEvents and DetachEvents switch event handling on and
 * off, and the async calls set or read the active device, list devices with a result code, and
 * read call forwardings for a virtual line and type. UpdateErrorMsgIfNecessary defaults
 * forceToGetActiveDevice to true.
 */
using CALBEREL.SoldeTor.Net;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.TelephonyDevices
{
    public interface ITelephonyDeviceManager
    {
        TelephonyDevice ActiveTelephonyDevice { get; }
        
        void AttachEvents();
        void DetachEvents();

        Task<SetActiveTelephonyDeviceResult> SetActiveTelephonyDeviceAsync(string virtualLineId, int type);
        Task<MDTOGetCallForwardingsReply> GetCallForwardingsAsync(string virtualLineId, int type);
        Task<ActiveTelephonyDevice> GetActiveTelephonyDeviceAsync();
        Task<(int Result, TelephonyDeviceId ActiveDevice, TelephonyDevice[] Devices)> GetTelephonyDevicesAsync();
        Task<TelephonyDevice> TryToGetActiveTelephonyDeviceAsync();
        void UpdateErrorMsgIfNecessary(bool forceToGetActiveDevice = true);
    }
}
