/*
 * Global access point for UI and audio settings: showing the softphone, consultation and redirect
 * views, a saved STUN/TURN reply, audio flags and audio processing switches.
 */
using System.Threading.Tasks;
using WebClientApi.Dto.Configuration.ReplyDtos;

namespace SoldeTor.Softphone.Core
{
    public static class SoftphoneHelper
    {
        /// <summary>
        /// A plain public field, so it stays null until something assigns it and can be replaced at
        /// any time.
        /// </summary>
        public static ISoftphoneHelper Instance;
    }

    public interface ISoftphoneHelper
    {
        Task DisplayViewSoftphone(bool animated = true);
        Task DisplayViewConsultation();
        Task DisplayViewRedirect();

        StunTurnServerReplyDto SaveStunTurnServers { get; set; }

        int AudioInputFlags { get; set; }
        int AudioOutputFlags { get; set; }

        bool UseIcelinkAcousticEchoCanceler { get; }
        bool UseAcousticEchoCanceler { get; }
        bool UseAutomaticGainControl { get; }
        bool UseNoiseSuppressor { get; }
        bool IsAudioSinkV2Enabled { get; }
        bool IsLatencyTunerEnabled { get; }
        bool IsBlockingWriteEnabled { get; }
    }
}
