/*
 * Starts and stops the call-progress sounds (busy tone, outgoing ringtone, call-connected and
 * end-call tones) on the shared Audio instance and resets the audio output route, logging each
 * action. Five of the seven methods either catch and log every exception themselves or delegate to
 * one that does, so audio failures in those paths do not reach the caller. The two single-shot
 * tone methods have no such guard.
 */
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Environment;
using CALBEREL.SoldeTor.Environment.Core;

namespace SoldeTor.Softphone.Core.Engine
{
    internal class EnvironmentManager
    {
        /// <summary>
        /// play busy sound
        /// </summary>
        internal void PlayBusyTone(bool play = true)
        {
            try
            {
                LogSoftphone.Instance.Info2("Play sound for SoftphoneBusy");
                // With play set to false the busy tone is stopped instead, so one method covers
                // both directions.
                if (play)
                {
                    // The second argument is true for the busy tone and the outgoing ringtone, and
                    // false for the one-shot connected and end-call tones.
                    Audio.Instance.PlaySound(Sound.BusyTone, true);
                }
                else
                {
                    Audio.Instance.StopSound(Sound.BusyTone);
                }
            }
            catch (System.Exception exception)
            {
                LogSoftphone.Instance.Error2(exception, "");
            }
        }

        /// <summary>Plays outgoing tone.</summary>
        internal void PlayOutgoingRingtone()
        {
            try
            {
                // Returning early keeps repeated calls from restarting the ringtone while it is
                // already the current sound.
                if (Audio.Instance.GetCurrentSound() == Sound.OutgoingRingtone)
                    return;

                LogSoftphone.Instance.Info2("Play outgoing tone");
                Audio.Instance.PlaySound(Sound.OutgoingRingtone, true);
            }
            catch (System.Exception exception)
            {
                LogSoftphone.Instance.Error2(exception, "");
            }
        }

        /// <summary>
        /// Sets audio to normal mode
        /// </summary>
        internal void SetNormalMode()
        {
            try
            {
                // Exceptions from changing the route are logged and swallowed, so the previous
                // route simply stays in place.
                Audio.Instance.ChangeOutputRoute(AudioOutput.OutputToSpeakerAndMicrophone);
            }
            catch (System.Exception exception)
            {
                LogSoftphone.Instance.Error2(exception, "");
            }
        }

        /// <summary>Starts outgoing tone.</summary>
        internal void StartOutgoingRingtone()
        {
            // Behaves exactly like PlayOutgoingRingtone, including its already-playing check and
            // exception logging.
            PlayOutgoingRingtone();
        }

        /// <summary>Stops outgoing tone.</summary>
        internal void StopOutgoingRingtone()
        {
            try
            {
                LogSoftphone.Instance.Info2("Stop outgoing tone");
                Audio.Instance.StopSound(Sound.OutgoingRingtone);
            }
            catch (System.Exception exception)
            {
                LogSoftphone.Instance.Error2(exception, "");
            }
        }

        /// <summary>When a call accepted, will play a notification sound.</summary>
        internal void Start_CallConnectedTone()
        {
            LogSoftphone.Instance.Info2("Play call connected tone");
            // Unlike the other methods, this is not wrapped in try/catch, so an exception from
            // Audio propagates to the caller; the same holds for the end-call tone.
            Audio.Instance.PlaySound(Sound.CallConnectedTone, false);
        }

        /// <summary>When a call is disconnected, will play a notification sound.</summary>
        internal void Start_EndCalTone()
        {
            LogSoftphone.Instance.Info2("Play end call tone");
            Audio.Instance.PlaySound(Sound.EndCallTone, false);
        }

    }
}
