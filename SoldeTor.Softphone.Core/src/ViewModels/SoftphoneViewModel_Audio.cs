/*
 * Starts and stops the sounds tied to message codes through _messageToSoundMapping; a code with no
 * entry there does nothing.
 */
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using System.Linq;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;

namespace SoldeTor.Softphone.Core.ViewModels
{
    public partial class SoftphoneViewModel
    {
        void PlaySoundOfMessage(MessageCode messageCode)
        {
            if (_messageToSoundMapping.TryGetValue(messageCode, out var sound))
            {
                _dependencyResolver.LogSoftphone.Info2($"Play sound for {messageCode}");
                // SetMessage reaches this only while the service has calls.
                Audio.Instance.PlaySound(sound, true);
            }
        }

        void StopSoundOfMessage(MessageCode messageCode)
        {
            if (_messageToSoundMapping.TryGetValue(messageCode, out var sound))
                Audio.Instance.StopSound(sound);
        }

        void StopAllMessageSounds(MessageCode expect = MessageCode.Empty)
        {
            // The default Empty is not a key, so every mapped sound is stopped.
            foreach (var message in _messageToSoundMapping.Keys.Except(new[] { expect }))
            {
                StopSoundOfMessage(message);
            }
        }
    }
}
