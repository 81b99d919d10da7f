/*
 * Drives call audio on Android. StartCall and EndCall switch the system AudioManager mode between
 * InCommunication and Normal. Tones play through one shared MediaPlayer field that is read and
 * replaced under a private lock. The incoming-call ringtone first tries the device's default
 * ringtone, starts it from a Prepared callback and falls back to a bundled resource if any step
 * throws; a two-second timer drives vibration alongside it. Routing requests go to whichever
 * IAudioDeviceSwitcher was last registered, using the active and available devices cached at
 * registration.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Media;
using Android.OS;
using CALBEREL.SoldeTor.Logging;
using Xamarin.Essentials;
using SoldeTor.Environment;
using SoldeTor.Environment.Android;
using Application = Android.App.Application;
using Sound = CALBEREL.SoldeTor.Environment.Core.Sound;
using Resource = CALBEREL.SoldeTor.Android.Resource;

#endregion

namespace CALBEREL.SoldeTor.Environment.Android
{
    /// <summary>
    ///     Implements the Environment.Audio class for Android systems
    /// </summary>
    public class Audio : Core.Audio, IAudioDeviceSwitchManager
    {
        #region ctor

        public Audio(ILogWithLevel log) : base(log)
        {
            Context = global::Android.App.Application.Context;
            // The cast yields null if the service is not an AudioManager, and the throw then makes
            // construction fail, so AudioManager is never null afterwards.
            AudioManager = Context.GetSystemService(Context.AudioService) as AudioManager ?? throw new NullReferenceException(nameof(AudioManager));
            _audioOutputPickerDialog = new AudioOutputPickerDialog(log);
        }

        #region ctor-Properties

        readonly AudioOutputPickerDialog _audioOutputPickerDialog;
        /// <summary>
        /// Swapped with Interlocked in the two IAudioDeviceSwitchManager methods; when it is null,
        /// every routing call does nothing.
        /// </summary>
        private IAudioDeviceSwitcher _audioDeviceSwitcher;
        protected Context Context { get; }
        protected AudioManager AudioManager { get; }

        #endregion

        #endregion

        #region Public-Members

        #region Public-Properties

        public bool IsInCall { get; private set; }

        public override IReadOnlyCollection<IAudioDevice> AvailableAudioDevices => _availableAudioDevices;

        public override IAudioDevice ActiveAudioDevice => _activeAudioDevice;

        /// <summary>
        /// Derived from the cached active device, falling back to AudioOutput.Default if that
        /// device is null; StartPlayingSound uses it to choose the player type.
        /// </summary>
        public override AudioOutput AudioOutput => _activeAudioDevice?.Type ?? AudioOutput.Default;

        #endregion

        /// <summary>
        /// Registers a switcher and takes a snapshot of its active and available devices, replacing
        /// nulls with AudioDevice.Default and an empty array. In this class these cached fields are
        /// assigned only here, so the route methods see the devices as they were when the switcher
        /// was set. Subscribers are notified afterwards.
        /// </summary>
        void IAudioDeviceSwitchManager.SetAudioDeviceSwitcher(IAudioDeviceSwitcher switcher)
        {
            if (switcher == null)
            {
                throw new ArgumentNullException(nameof(switcher));
            }

            Interlocked.Exchange(ref _audioDeviceSwitcher, switcher);
            _activeAudioDevice = switcher.ActiveAudioDevice ?? AudioDevice.Default;
            _availableAudioDevices = switcher.AvailableAudioDevices ?? Array.Empty<IAudioDevice>();
            Log.Info($"Active audio device: {_activeAudioDevice}. Available audio devices: [{string.Join(", ", _availableAudioDevices)}].");
            InvokeStateChanged();
        }

        void IAudioDeviceSwitchManager.RemoveAudioDeviceSwitcher(IAudioDeviceSwitcher switcher)
        {
            if (switcher == null)
            {
                throw new ArgumentNullException(nameof(switcher));
            }

            // Clears the field only if it still holds this same switcher, so a late removal of an
            // old switcher cannot drop a newer one. The cached device lists are left as they were.
            Interlocked.CompareExchange(ref _audioDeviceSwitcher, null, switcher);
        }

        public sealed override void StartCall()
        {
            // Repeated calls do nothing, so the mode is set only on the transition into a call.
            // This method does not take the sound lock.
            if (IsInCall)
                return;
            IsInCall = true;
            Log.Info("");

            AudioManager.Mode = Mode.InCommunication;
        }

        public sealed override void EndCall()
        {
            if (!IsInCall)
                return;
            IsInCall = false;
            Log.Info("");
            // The output picker is dismissed before the mode goes back to Normal, so no open
            // dialog is left behind when the call ends.
            CloseAudioOutputPicker();
            AudioManager.Mode = Mode.Normal;
        }

        public sealed override void PlaySound(Sound sound, bool onRepeat)
        {
            RunUnderLock(() =>
            {
                Log.Info($"{sound}");
                // If the same sound is already audible it is not restarted. Any other sound, or
                // the same sound after it has stopped, first goes through StopAllSound.
                if (IsPlaying() && _currentSound == sound)
                {
                    return;
                }
                StopAllSound();
                _currentSound = sound;
                switch (sound)
                {
                    case Sound.IncomingCallRingTone:
                        // PlayRingTone rethrows every failure. The catch turns that into a
                        // fallback to the bundled sound, honouring onRepeat. Vibration starts in
                        // either case.
                        var ringtoneFailed = false;
                        try
                        {
                            PlayRingTone();
                        }
                        catch
                        {
                            ringtoneFailed = true;
                        }

                        if(ringtoneFailed)
                            StartPlayingSound(sound, onRepeat);
                        
                        InitializeVibration();
                        break;
                    default:
                        StartPlayingSound(sound, onRepeat);
                        break;
                }
            });
        }

        private void StartPlayingSound(Sound sound, bool onRepeat)
        {
            try
            {
                // On the earpiece the tone is created with VoiceCommunication usage so it follows
                // the call path. Failures, including the ArgumentException from SoundToResourceId
                // for an unmapped sound, are only logged, and _currentSound keeps the requested
                // value.
                _softPhoneTonePlayer = AudioOutput == AudioOutput.Earpiece ? CreateCallPlayer(sound) : CreateNormalPlayer(sound);
                _softPhoneTonePlayer.Looping = onRepeat;
                _softPhoneTonePlayer.Start();
            }
            catch (Exception e)
            {
                Log?.Error(e, "StartPlayingSound failed");
            }
        }

        /// <summary>
        /// Each native step is wrapped so that its own failure is logged under a specific message
        /// and then rethrown. The outer catch logs the failure again and rethrows, so PlaySound
        /// sees every failure and falls back.
        /// </summary>
        private void PlayRingTone()
        {
            try
            {
                Log.Info("");
                global::Android.Net.Uri ringtoneUri = null;
                try
                {
                    ringtoneUri = RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in RingtoneManager.GetDefaultUri");
                }
                if (ringtoneUri == null)
                {
                    // A missing default ringtone is treated like any other failure, which sends
                    // PlaySound to the bundled incoming ringtone.
                    throw new Exception("Native ringtone not found");
                }
                _softPhoneTonePlayer = new MediaPlayer();
                try
                {
                    _softPhoneTonePlayer.SetDataSource(global::Android.App.Application.Context, ringtoneUri);
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in MediaPlayer.SetDataSource");
                    throw;
                }
                AudioAttributes audioAttributes = null;
                try
                {
                    audioAttributes = new AudioAttributes.Builder()
                        ?.SetContentType(AudioContentType.Sonification)
                        ?.SetUsage(AudioUsageKind.NotificationRingtone)
                        ?.SetLegacyStreamType(Stream.Ring)
                        ?.Build();
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in AudioAttributes.Builder");
                    throw;
                }
                try
                {
                    _softPhoneTonePlayer.SetAudioAttributes(audioAttributes);
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in MediaPlayer.SetAudioAttributes");
                    throw;
                }
                try
                {
                    _softPhoneTonePlayer.Looping = true;
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in MediaPlayer.Looping");
                    throw;
                }
                RingerMode ringerMode;
                try
                {
                    ringerMode = AudioManager.RingerMode;
                }
                catch (Exception e)
                {
                    Log?.Error(e, "error in AudioManager.RingerMode");
                    throw;
                }
                // The player is prepared and started only in Normal ringer mode. In silent or
                // vibrate mode it keeps its data source but never plays, so only the vibration
                // timer runs and IsPlaying stays false.
                if (ringerMode == RingerMode.Normal)
                {
                    try
                    {
                        AudioManager.Mode = Mode.Ringtone;
                    }
                    catch (Exception e)
                    {
                        Log?.Error(e, "error in AudioManager.Mode");
                        throw;
                    }
                    // The handler is attached before Prepare so that the Prepared notification
                    // cannot be missed.
                    _softPhoneTonePlayer.Prepared += SoftPhoneTonePlayer_Prepared;
                    try
                    {
                        _softPhoneTonePlayer.Prepare();
                    }
                    catch (Exception e)
                    {
                        Log?.Error(e, "error in MediaPlayer.Prepare");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Log?.Error(e, "");
                throw;
            }
        }

        /// <summary>
        /// Stops only the ringtone side effects: the vibration timer, the Prepared subscription and
        /// any running vibration. Callers stop and dispose the player themselves. The mode is reset
        /// only while it is still Ringtone, so an InCommunication mode set by StartCall is not
        /// overwritten.
        /// </summary>
        private void StopRingTone()
        {
            try
            {
                Log.Info("");
                DeinitializeVibration();
                if (_softPhoneTonePlayer != null)
                    _softPhoneTonePlayer.Prepared -= SoftPhoneTonePlayer_Prepared;
                Vibration.Cancel();

                if (AudioManager.Mode == Mode.Ringtone)
                    AudioManager.Mode = Mode.Normal;
            }
            catch (Exception e)
            {
                Log?.Error(e, "");
            }
        }

        private void SoftPhoneTonePlayer_Prepared(object sender, EventArgs e)
        {
            try
            {
                // A stop can clear the field before the event is handled, and then nothing is
                // started.
                if (_softPhoneTonePlayer == null)
                    return;
                // Unsubscribes itself, so playback starts once for each subscription.
                _softPhoneTonePlayer.Prepared -= SoftPhoneTonePlayer_Prepared;
                _softPhoneTonePlayer.Start();
            }
            catch (Exception ex)
            {
                Log?.Error(ex, "");
            }
        }

        private void InitializeVibration()
        {
            try
            {
                // Any previous timer is disposed first, so at most one vibration timer is active
                // at a time.
                DeinitializeVibration();
                _timer = new System.Timers.Timer();
                _timer.Interval = 2000;
                // System.Timers.Timer raises Elapsed on a thread-pool thread without taking the
                // sound lock. The first pulse comes after the first two-second interval, not at
                // once.
                _timer.Elapsed += (sender, args) =>
                {
                    // The field is initialized to true, so the strong path is used unless it is
                    // changed.
                    if (_useStrongVibration)
                    {
                        Vibrate(255);
                        return;
                    }
                    Vibrate();
                };
                _timer.Start();
            }
            catch (Exception e)
            {
                Log?.Error(e, "error in InitializeVibration");
            }
        }

        private void Vibrate()
        {
            Log.Info("Normal Vibration");
            Vibration.Vibrate();
        }

        /// <summary>
        /// Clamps the amplitude to the range −1 to 255, where −1 is the Android default amplitude;
        /// for example 300 becomes 255 and −5 becomes −1. Each call produces one 500 ms pulse, or
        /// the default amplitude if the device has no amplitude control.
        /// </summary>
        private void Vibrate(int amplitude)
        {
            var failed = false;
            try
            {
                Log.Info("Strong Vibration");
                Vibrator vibrator = null;
                if (amplitude > 255)
                {
                    amplitude = 255;
                }
                if (amplitude < -1)
                {
                    amplitude = -1;
                }
                // The using block disposes the managed wrapper of the vibrator service after each
                // pulse.
                using (vibrator = global::Android.App.Application.Context.GetSystemService(Context.VibratorService) as Vibrator)
                {
                    if (vibrator == null || vibrator.HasVibrator == false)
                    {
                        Log.Info("No access to vibration service");
                        failed = true;
                    }
                    else
                    {
                        if (!vibrator.HasAmplitudeControl)
                        {
                            Log.Info("No Amplitude Control");
                        }
                        int milliseconds = 500;
                        int amp = vibrator.HasAmplitudeControl ? amplitude : -1;
                        vibrator.Vibrate(VibrationEffect.CreateOneShot(milliseconds, amp));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Strong Vibration failed");
                failed = true;
            }
            // A missing vibrator or any exception falls back to the Xamarin.Essentials vibration.
            if (failed)
            {
                Vibrate();
            }
        }

        private void DeinitializeVibration()
        {
            // Disposing also stops the timer. The field is not cleared, so later calls dispose the
            // same instance again. On the first call this disposes the unused timer created by the
            // field initializer.
            _timer?.Dispose();
        }


        /// <summary>
        /// Reports Unknown whenever the player is not audible, even if _currentSound is still set;
        /// for example after a one-shot tone has ended, or for a ringtone held back by silent mode.
        /// </summary>
        public sealed override Sound GetCurrentSound() => RunUnderLock(() => IsPlaying() ? _currentSound : Sound.Unknown);

        public sealed override void StopAllSound()
        {
            // Also called from inside PlaySound while the lock is held. C# lock is re-entrant on
            // the same thread, so this nesting does not deadlock.
            RunUnderLock(() =>
            {
                Log.Info("");
                // stop asynchronous threat = ringtone
                StopRingTone();
                // stop media player
                _softPhoneTonePlayer?.Stop();
                _softPhoneTonePlayer?.Dispose();
                _softPhoneTonePlayer = null;
                _currentSound = Sound.Unknown;
            });
        }

        public sealed override void StopSound(Sound sound)
        {
            RunUnderLock(() =>
            {
                Log.Info($"{sound}");
                // A request to stop a sound other than the current one is ignored, so a late stop
                // cannot cut off a newer sound.
                if (sound != _currentSound)
                {
                    return;
                }

                // Only the incoming ringtone has vibration and ringer-mode side effects to undo;
                // other sounds only need the player released.
                if (sound == Sound.IncomingCallRingTone)
                {
                    StopRingTone();
                }

                _softPhoneTonePlayer?.Stop();
                _softPhoneTonePlayer?.Dispose();
                _softPhoneTonePlayer = null;

                _currentSound = Sound.Unknown;
            });
        }

        protected override void RouteToEarpiece()
        {
            var currentAudioOutput = AudioOutput;
            Log.Info($"Switch Audio Output from {currentAudioOutput} to {AudioOutput.Earpiece}");

            try
            {
                // Takes the first cached device of the requested type. If none is listed, null is
                // passed to the switcher. Exceptions from the switcher are logged and not
                // rethrown.
                _audioDeviceSwitcher?.SetAudioRoute(AvailableAudioDevices.FirstOrDefault(d => d.Type == AudioOutput.Earpiece));
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
        }

        protected override void RouteToLoudSpeaker()
        {
            var currentAudioOutput = AudioOutput;
            Log.Info($"Switch Audio Output from {currentAudioOutput} to {AudioOutput.LoudSpeaker}");

            try
            {
                _audioDeviceSwitcher?.SetAudioRoute(AvailableAudioDevices.FirstOrDefault(d => d.Type == AudioOutput.LoudSpeaker));
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
        }

        protected override void RouteToWiredOutput()
        {
            var currentAudioOutput = AudioOutput;
            Log.Info($"Switch Audio Output from {currentAudioOutput} to {AudioOutput.WiredOutput}");

            try
            {
                _audioDeviceSwitcher?.SetAudioRoute(AvailableAudioDevices.FirstOrDefault(d => d.Type == AudioOutput.WiredOutput));
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
        }

        protected override void RouteToBluetoothHeadset()
        {
            var currentAudioOutput = AudioOutput;
            Log.Info($"Switch Audio Output from {currentAudioOutput} to {AudioOutput.BluetoothHeadset}");

            try
            {
                _audioDeviceSwitcher?.SetAudioRoute(AvailableAudioDevices.FirstOrDefault(d => d.Type == AudioOutput.BluetoothHeadset));
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
        }

        /// <summary>
        /// Only logs; no route change is requested for Default.
        /// </summary>
        protected override void RouteToDefault()
        {
            var currentAudioOutput = AudioOutput;
            Log.Info($"Switch Audio Output from {currentAudioOutput} to {AudioOutput.Default}");

        }

        public override void SetAudioDevice(IAudioDevice device)
        {
            // Unlike the RouteTo methods, this has no try/catch, so exceptions from the switcher
            // reach the caller. It does nothing when no switcher is registered.
            _audioDeviceSwitcher?.SetAudioRoute(device);
        }

        internal void CloseAudioOutputPicker()
        {
            try
            {
                // Dismiss is called only while the dialog is attached. Any failure is logged as a
                // warning and not rethrown, so EndCall continues.
                if (_audioOutputPickerDialog.IsAdded)
                {
                    _audioOutputPickerDialog.Dismiss();
                }
            }
            catch (Exception exception)
            {
                Log.Warn(exception.ToString());
            }
        }
        #region Private-Members
        /// <summary>
        /// Maps each playable sound to its bundled raw resource. Unknown and any unmapped value
        /// throw ArgumentException, which StartPlayingSound catches.
        /// </summary>
        private static int SoundToResourceId(Sound sound)
        {
            int soundRes;
            switch (sound)
            {
                case Sound.CallLost:
                    soundRes = Resource.Raw.callconnectionlost;
                    break;
                case Sound.Busy:
                    soundRes = Resource.Raw.callbusy;
                    break;
                case Sound.OutgoingCallRingTone:
                    soundRes = Resource.Raw.outgoingringtone;
                    break;
                case Sound.IncomingCallRingTone:
                    soundRes = Resource.Raw.incomingringtone;
                    break;
                case Sound.EndCall:
                    soundRes = Resource.Raw.call_disconnect_tone;
                    break;
                case Sound.LineIdle:
                    soundRes = Resource.Raw.call_connected;
                    break;
                default:
                    throw new ArgumentException($"Unknown sound {sound}");
            }
            return soundRes;
        }
        private MediaPlayer CreateCallPlayer(Sound sound)
        {
            // Sonification content with VoiceCommunication usage, matching the earpiece route
            // chosen in StartPlayingSound.
            var audioAttributes =
                new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    ?.SetUsage(AudioUsageKind.VoiceCommunication)
                    ?.Build();

            return MediaPlayer.Create(Context, SoundToResourceId(sound), audioAttributes, 0);
        }

        private MediaPlayer CreateNormalPlayer(Sound sound)
        {
            // Uses the default attributes of MediaPlayer.Create for non-earpiece outputs.
            return MediaPlayer.Create(Context, SoundToResourceId(sound));
        }

        private bool IsPlaying()
        {
            // A missing player counts as not playing.
            return _softPhoneTonePlayer?.IsPlaying ?? false;
        }
        #endregion

        #endregion

        #region Locking

        /// <summary>
        /// Guards _softPhoneTonePlayer and _currentSound for the public sound methods. The Prepared
        /// handler and the vibration timer run without it.
        /// </summary>
        private readonly object _lock = new object();

        protected T RunUnderLock<T>(Func<T> func)
        {
            lock (_lock)
            {
                return func();
            }
        }

        protected void RunUnderLock(Action action)
        {
            lock (_lock)
            {
                action();
            }
        }
        #endregion

        #region Player-fields

        /// <summary>
        /// Holds either a default-ringtone player or a resource player. Every stop path stops,
        /// disposes and clears it.
        /// </summary>
        private MediaPlayer _softPhoneTonePlayer;
        private Sound _currentSound;

        #endregion

        #region RingTone

        private bool _useStrongVibration = true;

        /// <summary>
        /// Replaced on every InitializeVibration; this first instance is never started.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer();
        #endregion

        #region IAudioDeviceSwitchManager-fields

        /// <summary>
        /// The fallbacks used until a switcher is registered, and when a switcher reports null.
        /// </summary>
        IAudioDevice _activeAudioDevice = AudioDevice.Default;
        IReadOnlyCollection<IAudioDevice> _availableAudioDevices = Array.Empty<IAudioDevice>();

        #endregion
    }
}
