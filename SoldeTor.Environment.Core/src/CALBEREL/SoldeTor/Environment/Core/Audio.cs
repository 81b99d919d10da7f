/*
 * Abstract base for platform audio that keeps the logger and the StateChanged event and leaves
 * device lists, sounds, calls and routing to subclasses. ChangeOutputRoute maps a requested output
 * to one of the abstract RouteTo methods and then raises StateChanged. ChangeOutput cycles through
 * the available devices using SetAudioDevice. The Bluetooth helpers read only
 * AvailableAudioDevices and ActiveAudioDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Environment.Core
{
    using global::SoldeTor.Environment;

    /// <summary>
    /// Platform base class for audio; the platform sets the shared instance through Instance.
    /// Routing picks the platform's route for the requested output.
    /// </summary>
    public abstract class Audio : IAudio
    {
        /// <summary>
        /// Stays null until it is assigned; nothing here initialises it.
        /// </summary>
        public static IAudio Instance { get; set; }

        protected ILogWithLevel Log;

        protected Audio(ILogWithLevel log)
        {
            Log = log;
        }

        public event Action StateChanged;

        protected void InvokeStateChanged() => StateChanged?.Invoke();

        public abstract AudioOutput AudioOutput { get; }
        public abstract IReadOnlyCollection<IAudioDevice> AvailableAudioDevices { get; }
        public abstract IAudioDevice ActiveAudioDevice { get; }

        /// <summary>
        /// The active device's name wins when it is Bluetooth. Otherwise the name of the first
        /// available Bluetooth device is used, or null when there is none or the list is null.
        /// </summary>
        public string BluetoothProductName
            => ActiveAudioDevice?.Type == AudioOutput.Bluetooth
                ? ActiveAudioDevice.Name
                : AvailableAudioDevices?.FirstOrDefault(d => d.Type == AudioOutput.Bluetooth)?.Name;

        /// <summary>
        /// A null device list counts as no headset.
        /// </summary>
        public bool IsBluetoothHeadsetAvailable => AvailableAudioDevices?.Any(d => d.Type == AudioOutput.Bluetooth) ?? false;

        public abstract void SetAudioDevice(IAudioDevice device);
        public abstract void PlaySound(Sound sound, bool onRepeat);
        public abstract Sound GetCurrentSound();
        public abstract void StopAllSound();
        public abstract void StopSound(Sound sound);
        public abstract void StartCall();
        public abstract void EndCall();

        protected abstract void RouteToEarpiece();
        protected abstract void RouteToLoudSpeaker();
        protected abstract void RouteToWiredOutput();
        protected abstract void RouteToBluetoothHeadset();
        protected abstract void RouteToDefault();

        public virtual void ConfigureAudioSession()
        {
        }

        /// <summary>
        /// Stops the sounds and leaves the call mode.
        /// </summary>
        public virtual void SetInactive()
        {
            // Sounds are stopped before the call mode is left.
            StopAllSound();
            EndCall();
        }

        public void ChangeOutputRoute(AudioOutput output)
        {
            Log?.Info2($"{output}");
            switch (output)
            {
                case AudioOutput.Earpiece:
                    RouteToEarpiece();
                    break;
                case AudioOutput.LoudSpeaker:
                    RouteToLoudSpeaker();
                    break;
                case AudioOutput.WiredOutput:
                    RouteToWiredOutput();
                    break;
                case AudioOutput.Bluetooth:
                    RouteToBluetoothHeadset();
                    break;
                // Default and any value without its own case go to RouteToDefault.
                default:
                    RouteToDefault();
                    break;
            }

            // Raised after every dispatch, even when the route method changed nothing.
            InvokeStateChanged();
        }

        /// <summary>
        /// Moves to the next available device, after the last one back to the first.
        /// </summary>
        public void ChangeOutput()
        {
            // Copied to a list so that IndexOf and indexing are available.
            var devices = AvailableAudioDevices?.ToList();
            if (devices == null || devices.Count == 0)
            {
                return;
            }

            // With three devices and the active one at index 2, (2 + 1) % 3 = 0 selects the first.
            // An active device not in the list gives IndexOf -1, so it also selects index 0.
            var next = (devices.IndexOf(ActiveAudioDevice) + 1) % devices.Count;
            SetAudioDevice(devices[next]);
        }
    }
}
