/*
 * Implements ISoftphoneHelper over the app's Settings store and navigation manager. STUN/TURN
 * server data is kept in Settings as a JSON string. The audio options are two integer bit masks,
 * and the Use and Is properties each read one bit from them.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using WebClientApi.Dto.Configuration.ReplyDtos;
using SoldeTor.Softphone.Core;

using Relayers = CALBEREL.SoldeTor.UI.Controls.Relayers;
using GarveNixUIManager = CALBEREL.SoldeTor.UI.Navigation.NavigationManager;

namespace CALBEREL.SoldeTor.Softphone2
{
    using Settings = CALBEREL.SoldeTor.Settings.Settings;

    public class ClientSoftphoneHelper : ISoftphoneHelper
    {
        public StunTurnServerReplyDto SaveStunTurnServers
        {
            get
            {
                // Any deserialization failure is swallowed and the getter returns null, so callers
                // get null both when nothing is stored and when the stored JSON is malformed.
                try
                {
                    return JsonConvert.DeserializeObject<StunTurnServerReplyDto>(Settings.StunTurnServers);
                }
                catch { }

                return null;
            }
            set
            {
                // Serialization errors are swallowed, so the previously stored string stays
                // unchanged.
                try
                {
                    Settings.StunTurnServers = JsonConvert.SerializeObject(value);
                }
                catch { }
            }
        }

        public Task DisplayViewSoftphone(bool animated = true)
        {
            return GarveNixUIManager.Instance.DisplayViewSoftphone(animated);
        }

        public Task DisplayViewConsultation()
        {
            // Consultation and redirect open the same view, and the Relayers value passed in
            // selects the mode.
            return GarveNixUIManager.Instance.DisplayViewConsultation(Relayers.Consultation);
        }

        public Task DisplayViewRedirect()
        {
            return GarveNixUIManager.Instance.DisplayViewConsultation(Relayers.Redirect);
        }

        public int AudioInputFlags
        {
            get { return Settings.AudioInputFlags; }
            set { Settings.AudioInputFlags = value; }
        }

        public int AudioOutputFlags
        {
            get { return Settings.AudioOutputFlags; }
            set { Settings.AudioOutputFlags = value; }
        }

        /// <summary>
        /// Each property tests one bit. For example, AudioInputFlags = 5 (binary 101) sets bits 0
        /// and 2, so the Icelink canceler and automatic gain control are on while the other two
        /// input options are off.
        /// </summary>
        public bool UseIcelinkAcousticEchoCanceler => (AudioInputFlags & (1 << 0)) != 0;
        public bool UseAcousticEchoCanceler => (AudioInputFlags & (1 << 1)) != 0;
        public bool UseAutomaticGainControl => (AudioInputFlags & (1 << 2)) != 0;
        public bool UseNoiseSuppressor => (AudioInputFlags & (1 << 3)) != 0;
        public bool IsAudioSinkV2Enabled => (AudioOutputFlags & (1 << 0)) != 0;
        public bool IsLatencyTunerEnabled => (AudioOutputFlags & (1 << 1)) != 0;
        public bool IsBlockingWriteEnabled => (AudioOutputFlags & (1 << 2)) != 0;
    }
}
