/*
 * Routes call audio on Android using only AudioManager flags. It lists the outputs on offer, reads
 * the active one from the SCO, speakerphone and wired-headset state, and switches between them.
 * Setting Enabled registers the instance with the switch manager or removes it, and routes go
 * through it only while it is registered. AudioManager and ConnectedHeadset are read fresh on
 * every access, so each answer reflects the phone at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Environment.Android
{
    /// <summary>
    /// Audio routing without the telecom framework: earpiece, loudspeaker, wired headset and a
    /// Bluetooth headset through the AudioManager (speakerphone and Bluetooth SCO). While enabled it
    /// is the switcher the audio manager routes through.
    /// </summary>
    public class FallbackAudioDeviceSwitcher : IAudioDeviceSwitcher
    {
        readonly IAudioDeviceSwitchManager _switchManager;
        readonly ILogWithLevel _log;
        bool _enabled;

        public FallbackAudioDeviceSwitcher(IAudioDeviceSwitchManager switchManager, ILogWithLevel log)
        {
            _switchManager = switchManager ?? throw new ArgumentNullException(nameof(switchManager));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // Writing the current value again returns here, so the switch manager sees each
                // registration and each removal only once.
                if (_enabled == value) return;
                _enabled = value;
                _log.Info2(value ? "Enabled" : "Disabled");
                if (value) _switchManager.SetAudioDeviceSwitcher(this);
                else _switchManager.RemoveAudioDeviceSwitcher(this);
            }
        }

        /// <summary>
        /// Looked up on every use. It is null when the service is not an AudioManager, and every
        /// caller then either does nothing or assumes the earpiece.
        /// </summary>
        AudioManager AudioManager => global::Android.App.Application.Context.GetSystemService(Context.AudioService) as AudioManager;

        /// <summary>
        /// A headset counts only when the default adapter exists, is on and reports the headset
        /// profile as connected. The device returned is then the first bonded one; otherwise the
        /// result is null.
        /// </summary>
        static BluetoothDevice ConnectedHeadset =>
            BluetoothAdapter.DefaultAdapter is BluetoothAdapter adapter && adapter.IsEnabled && adapter.GetProfileConnectionState(ProfileType.Headset) == ProfileState.Connected
                ? adapter.BondedDevices.FirstOrDefault() ?? new BluetoothDevice(string.Empty, nameof(AudioOutput.Bluetooth))
                : null;

        public IReadOnlyCollection<IAudioDevice> AvailableAudioDevices
        {
            get
            {
                var devices = new List<IAudioDevice>();
                // Earpiece and wired output share the first slot, so the earpiece is not offered
                // while a wired headset is plugged in. For example, with a wired headset in and a
                // Bluetooth headset connected, the list is WiredOutput, LoudSpeaker, then the
                // headset's name.
                devices.Add(AudioManager?.WiredHeadsetOn == true ? new Device(nameof(AudioOutput.WiredOutput), AudioOutput.WiredOutput) : new Device(nameof(AudioOutput.Earpiece), AudioOutput.Earpiece));
                devices.Add(new Device(nameof(AudioOutput.LoudSpeaker), AudioOutput.LoudSpeaker));
                if (ConnectedHeadset is BluetoothDevice headset) devices.Add(new Device(headset.Name, AudioOutput.Bluetooth));
                return devices;
            }
        }

        public IAudioDevice ActiveAudioDevice
        {
            get
            {
                var manager = AudioManager;
                // The order of checks is SCO, then speakerphone, then wired headset, then
                // earpiece. SCO therefore wins even if the speakerphone flag is also on.
                var type = manager == null ? AudioOutput.Earpiece
                    : manager.BluetoothScoOn ? AudioOutput.Bluetooth
                    : manager.SpeakerphoneOn ? AudioOutput.LoudSpeaker
                    : manager.WiredHeadsetOn ? AudioOutput.WiredOutput
                    : AudioOutput.Earpiece;
                // Matching on type takes the listed device's name, which is the headset's name for
                // Bluetooth. A type that is not in the list, such as SCO with no headset reported,
                // gets a device named after the enum.
                return AvailableAudioDevices.FirstOrDefault(d => d.Type == type) ?? new Device(type.ToString(), type);
            }
        }

        public void SetAudioRoute(IAudioDevice device)
        {
            var manager = AudioManager;
            if (manager == null || device == null) return;
            _log.Info2($"Route to {device.Type} '{device.Name}'");
            switch (device.Type)
            {
                case AudioOutput.Bluetooth:
                    manager.SpeakerphoneOn = false;
                    manager.StartBluetoothSco();
                    manager.BluetoothScoOn = true;
                    break;
                case AudioOutput.LoudSpeaker:
                    StopBluetooth(manager);
                    manager.SpeakerphoneOn = true;
                    break;
                // Earpiece and wired output take the same path: speakerphone and SCO are turned
                // off, and no call chooses between the two.
                default:
                    StopBluetooth(manager);
                    manager.SpeakerphoneOn = false;
                    break;
            }
        }

        static void StopBluetooth(AudioManager manager)
        {
            // Does nothing when SCO is off. Otherwise it clears the SCO flag before stopping the
            // SCO link.
            if (!manager.BluetoothScoOn) return;
            manager.BluetoothScoOn = false;
            manager.StopBluetoothSco();
        }

        class Device : IAudioDevice
        {
            public Device(string name, AudioOutput type) { Name = name; Type = type; }
            public string Name { get; }
            public AudioOutput Type { get; }
        }
    }
}
