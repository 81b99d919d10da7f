/*
 * Declares two contracts: a switcher lists the available audio devices, reports the active one and
 * routes audio to a chosen device, while a manager registers or removes such switchers.
 */
using System.Collections.Generic;
using SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Environment.Android
{
    public interface IAudioDeviceSwitcher
    {
        IReadOnlyCollection<IAudioDevice> AvailableAudioDevices { get; }

        IAudioDevice ActiveAudioDevice { get; }

        void SetAudioRoute(IAudioDevice device);
    }

    public interface IAudioDeviceSwitchManager
    {
        void SetAudioDeviceSwitcher(IAudioDeviceSwitcher switcher);
        void RemoveAudioDeviceSwitcher(IAudioDeviceSwitcher switcher);
    }
}
