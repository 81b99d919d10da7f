/*
 * Declares the audio service contract: readable route, device and Bluetooth state, a StateChanged
 * event, route and device switching, Sound playback and stopping, session setup, and call start
 * and end, along with the Sound identifiers those calls take.
 */
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Environment.Core
{
    using global::SoldeTor.Environment;

    public interface IAudio
    {
        string BluetoothProductName { get; }
        bool IsBluetoothHeadsetAvailable { get; }

        AudioOutput AudioOutput { get; }
        IReadOnlyCollection<IAudioDevice> AvailableAudioDevices { get; }
        IAudioDevice ActiveAudioDevice { get; }

        event System.Action StateChanged;

        void SetInactive();
        void ChangeOutputRoute(AudioOutput output);
        void SetAudioDevice(IAudioDevice device);

        void PlaySound(Sound sound, bool onRepeat);
        Sound GetCurrentSound();
        void StopAllSound();
        void StopSound(Sound sound);

        void ConfigureAudioSession();

        void StartCall();
        void EndCall();
        void ChangeOutput();
    }

    /// <summary>
    /// Many names share one value, so a switch may list only one name per value because duplicate
    /// case labels don't compile, and ToString on a shared value can return any of its names.
    /// </summary>
    public enum Sound
    {
        None = 0,
        RingTone = 1,
        SoftphoneBusy = 2,
        SoftphoneDisconnected = 3,
        SoftphoneOutgoingRingtone = 4,
        SoftphoneEndCall = 5,
        SoftphoneCallConnected = 6,

        // Names the softphone engine uses for the call sounds above.
        BusyTone = SoftphoneBusy,
        OutgoingRingtone = SoftphoneOutgoingRingtone,
        /// <summary>
        /// Call is a third name for value 4, alongside OutgoingRingtone and OutgoingCallRingTone.
        /// </summary>
        Call = SoftphoneOutgoingRingtone,
        EndCallTone = SoftphoneEndCall,
        CallConnectedTone = SoftphoneCallConnected,

        // Names the Android platform uses for the same sounds.
        Unknown = None,
        IncomingCallRingTone = RingTone,
        Ringtone = RingTone,
        Ringing = RingTone,
        Busy = SoftphoneBusy,
        CallLost = SoftphoneDisconnected,
        OutgoingCallRingTone = SoftphoneOutgoingRingtone,
        EndCall = SoftphoneEndCall,
        LineIdle = SoftphoneCallConnected,

        /// <summary>
        /// Digits are contiguous, so digit d is (Sound)(1200 + d); for example, 7 gives 1207, which
        /// is Dtmf_7.
        /// </summary>
        Dtmf_0 = 1200,
        Dtmf_1 = 1201,
        Dtmf_2 = 1202,
        Dtmf_3 = 1203,
        Dtmf_4 = 1204,
        Dtmf_5 = 1205,
        Dtmf_6 = 1206,
        Dtmf_7 = 1207,
        Dtmf_8 = 1208,
        Dtmf_9 = 1209,
        Dtmf_pound = 1210,
        Dtmf_star = 1211,
    }
}
