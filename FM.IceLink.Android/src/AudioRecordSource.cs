/*
 * Captures microphone audio as 16-bit PCM through AudioRecord and raises it as AudioFrame objects,
 * while steering the device audio route between speakerphone, wired headset and Bluetooth SCO. The
 * constructor picks VoiceCommunication or Mic capture by checking Build.Model against a static
 * blacklist. Only the VoiceCommunication path takes over the AudioManager and registers
 * HeadSetReceiver for plug, Bluetooth and call-state broadcasts; the Mic path registers only
 * HeadsetStateReceiver. DoStart builds the AudioRecord and optional effects on a dispatched thread
 * and starts a capture thread running CaptureLoop. DoStop clears isCapturing, waits for the loop
 * to set isStopped, then releases everything and restores the saved audio mode.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.Media.Audiofx;
using Android.OS;
using Android.Telephony;
using System;
using System.Collections.Generic;

namespace FM.IceLink.Android
{
    /// <summary>
    /// An audio source that captures audio from the device microphone.
    /// </summary>
    public class AudioRecordSource : AudioSource
    {
        /// <summary>
        /// Model strings compared exactly (case-sensitive, default string comparer) against
        /// Build.Model in the constructor; a match makes the instance capture with AudioSource.Mic
        /// instead of VoiceCommunication. The set is static, so edits affect every instance
        /// constructed afterwards but not ones already built.
        /// </summary>
        private static HashSet<string> voiceCommunicationBlackList = new HashSet<string>(new string[] {
            //Nexus 5: Android 6.0.1
            @"Nexus 5",

            //Nexus 9: Android 6.0.1
            @"Nexus 9",

            //Samsung Galaxy S5
            /*SM-G900* 
                SM-G900H     SM-G900FQ  SM-G900R7  SM-G9008W
                SM-G900F     SM-G900M   SM-G900T1  SM-G9006W
                SM-G900I     SM-G900T   SM-G900S   SM-G906K
                SM-G900W8    SM-G900MD  SM-G900R4  SM-G906L?
                SM-G900L     SM-G900P   SM-G900V   SM-G906S?
                SM-G900AZ    SM-G900T3  SM-G900X   SM-G9007W?
                SM-G900AZ    SM-G900T4  SM-G900K   SM-G900D?
                SM-G90A?     SM-G9098? ..            etc   
            */
            // and Samsung SPH-L720,Kyocera SCL23, HTC J,Sharp SH-04F,FARES LCD5
            // and Canvas Mi-4
            @"SC-04E",
            @"GT-I9500",
            @"SCH-I959",
            @"SHV-E300K",
            @"SHV-E300L",
            @"SHV-E300S",
            @"GT-I9505",
            @"GT-I9508",
            @"GT-I9508C",
            @"SGH-M919N",
            @"SAMSUNG-SGH-I337Z",
            @"SAMSUNG-SGH-I337",
            @"SGH-M919V",
            @"SCH-R970C",
            @"SCH-R970X",
            @"SCH-I545L",
            @"SPH-L720T",
            @"SPH-L720",
            @"SM-S975L",
            @"SGH-S970G",
            @"SGH-M919",
            @"SCH-R970",
            @"SCH-I545",
            @"SCH-I545PP",
            @"GT-I9507",
            @"GT-I9507V",
            @"GT-I9515",
            @"GT-I9515L",
            @"GT-I9505X",
            @"GT-I9508V",
            @"GT-I9506",
            @"SHV-E330K",
            @"SHV-E330L",
            @"SC-04F",
            @"SCL23",
            @"SM-G900H",
            @"SM-G9008W",
            @"SM-G9009W",
            @"SM-G900F",
            @"SM-G900FQ",
            @"SM-G900I",
            @"SM-G900M",
            @"SM-G900MD",
            @"SM-G900T1",
            @"SM-G900T4",
            @"SM-G900R7",
            @"SAMSUNG-SM-G900AZ",
            @"SAMSUNG-SM-G900A",
            @"SM-G900W8",
            @"SM-G9006W",
            @"SM-G900K",
            @"SM-G900L",
            @"SM-G900R6",
            @"SM-G900S",
            @"SM-G900P",
            @"SM-S903VL",
            @"SM-G900T",
            @"SM-G900T3",
            @"SM-G900R4",
            @"SM-G900V",
            @"SM-G900X",
            @"SM-G906K",
            @"SM-G906L",
            @"SM-G906S",

            // Huawei Phone: Android 5.0.2
            @"HUAWEI Y530-U051",
            // Motorola Phone: Android 4.4.4
            @"XT1022",
            @"HTC Desire 828 dual sim"
        });

        /// <summary>
        /// Adds a device to the blacklist of devices that don't support Voice Communication. 
        /// </summary>
        /// <param name="deviceModel">Device Model String can be retrieved from Build.Model</param>
        public static void AddDeviceToVoiceCommunicationBlackList(string deviceModel)
        {
            // HashSet ignores a model already present, so adding twice leaves one entry.
            voiceCommunicationBlackList.Add(deviceModel);
        }

        /// <summary> 
        /// Remove the specified device from the blacklist of devices.
        /// </summary>
        /// <param name="deviceModel">Device Model can be retrieved from Build.Model</param>
        public static void RemoveDeviceFromVoiceCommunicationBlackList(string deviceModel)
        {
            // Removing a model that is not in the set does nothing.
            voiceCommunicationBlackList.Remove(deviceModel);
        }

        /// <summary>
        /// Gets the blacklist of devices that don't support Voice Communication.
        /// </summary>
        /// <returns>The device models in the blacklist.</returns>
        public static string[] GetVoiceCommunicationBlackList()
        {
            // A new array is allocated and filled, so callers can change it without touching the
            // shared set; order follows the set's enumeration, not the declaration order above.
            string[] deviceModels = new string[voiceCommunicationBlackList.Count];
            voiceCommunicationBlackList.CopyTo(deviceModels);
            return deviceModels;
        }

        /// <summary>
        /// Calculate the input buffer delay for the selected configuration.
        /// </summary>
        /// <param name="config">The Audio Config.</param>
        /// <returns></returns>
        public static int getBufferDelay(AudioConfig config)
        {
            // Result is the platform's minimum capture buffer expressed in whole milliseconds for
            // 16-bit PCM.
            int clockRate = config.ClockRate;
            int channelCount = config.ChannelCount;

            ChannelIn channelConfig = (channelCount == 1) ? ChannelIn.Mono : ChannelIn.Stereo;
            int minBufferSize = AudioRecord.GetMinBufferSize(clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit);

            // Two bytes per sample per channel; e.g. 48000 Hz stereo gives 48000 * 2 * 2 / 1000 =
            // 192 bytes per ms, so a 3840-byte minimum buffer yields 3840 / 192 = 20 ms. Integer
            // division truncates any remainder.
            int bytesPerMs = clockRate * channelCount * 2 / 1000;
            return minBufferSize / bytesPerMs;
        }

        /// <summary>
        /// Gets or sets the audio source.
        /// </summary>
        /// <value>The audio source.</value>
        public global::Android.Media.AudioSource AudioSource
        {
            // Chosen by the constructor (VoiceCommunication, or Mic for blacklisted models) and
            // read when DoStart creates the AudioRecord, so a change applies at the next start.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use acoustic echo canceler].
        /// </summary>
        /// <value><c>true</c>
        /// if [use acoustic echo canceler]; otherwise, <c>false</c>.</value>
        public Boolean UseAcousticEchoCanceler
        {
            // Not set by the constructor, so it stays false unless the caller enables it; like the
            // other effect flags it is read only in DoStart.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use automatic gain control].
        /// </summary>
        /// <value><c>true</c>
        /// if [use automatic gain control]; otherwise, <c>false</c>.</value>
        public Boolean UseAutomaticGainControl
        {
            // The constructor sets this to true; it is read only in DoStart.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use noise suppressor].
        /// </summary>
        /// <value><c>true</c>
        /// if [use noise suppressor]; otherwise, <c>false</c>.</value>
        public Boolean UseNoiseSuppressor
        {
            // The constructor sets this to true; it is read only in DoStart.
            get;
            set;
        }

        /// <summary>
        /// Set only on the VoiceCommunication path, so it stays null in Mic mode; DoStart and
        /// DoStop check it for null before touching the mode.
        /// </summary>
        private AudioManager audioManager;
        /// <summary>
        /// Mode captured before the constructor switches to InCommunication; DoStop writes it back,
        /// and DoStart switches to InCommunication again on the next start.
        /// </summary>
        private global::Android.Media.Mode savedAudioManagerMode;
        private HeadSetReceiver headSetReceiver;
        private const int phoneSpeaker = 0;
        private const int wiredHeadSet = 1;

        /// <summary>
        /// Remembers whether the last wired-plug state chose the speaker or the wired headset, so a
        /// Bluetooth disconnect can restore that route instead of leaving audio on SCO.
        /// </summary>
        private int localAudioOutlet;

        /// <summary>
        /// Broadcast receiver for the VoiceCommunication path that reroutes audio on wired plug
        /// changes, Bluetooth headset connection changes and phone call state, writing straight
        /// into the owning source's audioManager and localAudioOutlet.
        /// </summary>
        private class HeadSetReceiver : global::Android.Content.BroadcastReceiver
        {
            private AudioRecordSource audioRecordSource;

            public HeadSetReceiver(AudioRecordSource container)
            {
                audioRecordSource = container;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Every broadcast, whatever its action, asks the source to reset its timestamps,
                // since a route change can disturb the capture timeline.
                audioRecordSource.ForceTimestampReset = true;
                // The three checks are independent ifs, so one intent can pass more than one of
                // them.
                if (intent.Action.Equals(global::Android.Content.Intent.ActionHeadsetPlug))
                {
                    // A missing extra yields -1, which falls to the default case and is handled
                    // like an unplug (state 0).
                    int state = intent.GetIntExtra("state", -1);
                    switch (state)
                    {
                        case 0:
                            audioRecordSource.audioManager.SpeakerphoneOn = true;
                            audioRecordSource.audioManager.WiredHeadsetOn = false;
                            audioRecordSource.localAudioOutlet = phoneSpeaker;
                            // Bluetooth takes priority over the wired or speaker route just
                            // chosen, but localAudioOutlet still records that choice for when
                            // Bluetooth disconnects.
                            if (audioRecordSource.IsBluetoothHeadsetConnected())
                            {
                                audioRecordSource.RouteToBluetoothHeadset();
                            }
                            break;

                        case 1:
                            audioRecordSource.audioManager.SpeakerphoneOn = false;
                            audioRecordSource.audioManager.WiredHeadsetOn = true;
                            audioRecordSource.localAudioOutlet = wiredHeadSet;
                            if (audioRecordSource.IsBluetoothHeadsetConnected())
                            {
                                audioRecordSource.RouteToBluetoothHeadset();
                            }
                            break;

                        default:
                            audioRecordSource.audioManager.SpeakerphoneOn = true;
                            audioRecordSource.audioManager.WiredHeadsetOn = false;
                            audioRecordSource.localAudioOutlet = phoneSpeaker;
                            if (audioRecordSource.IsBluetoothHeadsetConnected())
                            {
                                audioRecordSource.RouteToBluetoothHeadset();
                            }
                            break;
                    }
                }

                // Action string for the Bluetooth headset profile's connection-state broadcast,
                // matching the filter added in the constructor.
                if (intent.Action.Equals("android.bluetooth.headset.profile.action.CONNECTION_STATE_CHANGED"))
                {
                    // Only 0 (disconnected) and 2 (connected) are handled; any other state value
                    // leaves the route unchanged.
                    int state = intent.GetIntExtra("android.bluetooth.profile.extra.STATE", 0);
                    switch (state)
                    {
                        case 0:
                            //Bluetooth is disconnected
                            audioRecordSource.audioManager.BluetoothScoOn = false;
                            // SCO is turned off before restoring the route recorded in
                            // localAudioOutlet.
                            audioRecordSource.audioManager.StopBluetoothSco();

                            if (audioRecordSource.localAudioOutlet == phoneSpeaker)
                            {
                                audioRecordSource.audioManager.SpeakerphoneOn = true;
                                audioRecordSource.audioManager.WiredHeadsetOn = false;
                            }
                            else if (audioRecordSource.localAudioOutlet == wiredHeadSet)
                            {
                                audioRecordSource.audioManager.SpeakerphoneOn = false;
                                audioRecordSource.audioManager.WiredHeadsetOn = true;
                            }
                            break;

                        case 2:
                            //Bluetooth is connected
                            audioRecordSource.RouteToBluetoothHeadset();
                            break;
                    }
                }

                // Call-state handling: going off-hook turns the speakerphone off for the duration
                // of the call.
                if (intent.GetStringExtra("state") == TelephonyManager.ExtraStateOffhook)
                {
                    //speaker off
                    audioRecordSource.audioManager.SpeakerphoneOn = false;
                }
                // When the call ends the speakerphone is restored after 400 ms through a posted
                // Handler callback rather than immediately.
                if (intent.GetStringExtra("state") == TelephonyManager.ExtraStateIdle)
                {
                    //speaker on, delayed
                    new Handler().PostDelayed(() => { audioRecordSource.audioManager.SpeakerphoneOn = true; }, 400);
                }
            }
        }

        /// <summary>
        /// Returns connection status of bluetooth headset
        /// </summary>
        /// <returns>Is Bluetooth Headset Connected.</returns>
        public Boolean IsBluetoothHeadsetConnected()
        {
            // Devices without Bluetooth give a null adapter, which makes this return false rather
            // than throw.
            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            return mBluetoothAdapter != null &&
                   mBluetoothAdapter.IsEnabled &&
                   mBluetoothAdapter.GetProfileConnectionState(ProfileType.Headset) == ProfileState.Connected;
        }

        /// <summary>
        /// Stops SCO and clears all three route flags so the next routing call starts from a
        /// neutral state.
        /// </summary>
        private void ResetAudioManagerSettings()
        {
            audioManager.StopBluetoothSco();
            audioManager.BluetoothScoOn = false;
            audioManager.SpeakerphoneOn = false;
            audioManager.WiredHeadsetOn = false;
        }

        /// <summary>
        /// Routes the audio through bluetooth headset.
        /// </summary>
        public void RouteToBluetoothHeadset()
        {
            // Order matters: existing routes are cleared first, then SCO is flagged on and
            // started, so mic and playback move to the headset.
            ResetAudioManagerSettings();
            audioManager.SpeakerphoneOn = false;
            audioManager.WiredHeadsetOn = false;
            //this plays the mic out of bluetooth headset.
            audioManager.BluetoothScoOn = true;
            audioManager.StartBluetoothSco();
        }

        #region NOTIFICATIONS

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecordSource" /> class.
        /// </summary>
        /// <param name="context">The application context.</param>
        /// <param name="config">The initial device config.</param>
        public AudioRecordSource(Context context, AudioConfig config) : base(new Pcm.Format(config))
        {
            // Default capture source; the blacklist check below may replace it before any other
            // setup depends on it.
            AudioSource = global::Android.Media.AudioSource.VoiceCommunication;
            if (context == null)
            {
                throw new Exception("Context cannot be null.");
            }
            // Capture cannot work without RECORD_AUDIO, so construction fails early instead of
            // DoStart failing later.
            if (context.CheckCallingOrSelfPermission(global::Android.Manifest.Permission.RecordAudio) != global::Android.Content.PM.Permission.Granted)
            {
                throw new Exception("Audio capture permission has not been granted. Please add android.permission.RECORD_AUDIO to your application manifest.");
            }

            //Switch to Mic Sensor if the device is found in black list.
            if (voiceCommunicationBlackList.Contains(Build.Model))
            {
                AudioSource = global::Android.Media.AudioSource.Mic;
                Log.Info(string.Format("MIC mode is being used for Device : {0}.", Build.Model));
            }
            else
            {
                Log.Info(string.Format("VoiceCommunication mode is being used for Device : {0}.", Build.Model));
            }

            // Stored after the checks; DoDestroy needs the same context to unregister the
            // receiver.
            this.context = context;

            UseAutomaticGainControl = true;
            UseNoiseSuppressor = true;

            //allow us to set the timestamp directly 
            OutputSynchronizable = (int)Build.VERSION.SdkInt >= 24;

            if (AudioSource == global::Android.Media.AudioSource.VoiceCommunication)
            {
                // Only VoiceCommunication capture takes over audio routing: the current mode is
                // saved, the call mode set and the speakerphone chosen as the starting route.
                audioManager = (AudioManager)this.context.GetSystemService(Context.AudioService);
                savedAudioManagerMode = audioManager.Mode;
                audioManager.Mode = global::Android.Media.Mode.InCommunication;
                audioManager.SpeakerphoneOn = true;
                audioManager.WiredHeadsetOn = false;
                localAudioOutlet = phoneSpeaker;
                IntentFilter intentFilter = new IntentFilter();
                intentFilter.AddAction(global::Android.Content.Intent.ActionHeadsetPlug); //for wired Plug. 
                intentFilter.AddAction("android.bluetooth.headset.profile.action.CONNECTION_STATE_CHANGED"); //for Bluetooth connection.
                intentFilter.AddAction("android.intent.action.PHONE_STATE"); //for call state handling
                headSetReceiver = new HeadSetReceiver(this);
                // The receiver stays registered until DoDestroy, so routing follows plug and
                // Bluetooth events even while capture is stopped.
                this.context.RegisterReceiver(headSetReceiver, intentFilter);

                if (IsBluetoothHeadsetConnected())
                {
                    //default to BT headset, if it is connected, ignore wired headsets, because the BT overrides the wired headset anyway
                    RouteToBluetoothHeadset();
                }
            }
            else
            {
                // In Mic mode no routing is managed; this receiver only forces a timestamp reset
                // on wired headset plug events.
                headsetStateReceiver = new HeadsetStateReceiver(this);
                this.context.RegisterReceiver(headsetStateReceiver, new IntentFilter(global::Android.Content.Intent.ActionHeadsetPlug));
            }
        }

        /// <summary>
        /// Occurs when disposed.
        /// </summary>
        protected override void DoDestroy()
        {
            // Exactly one of the two receivers is registered by the constructor; both are checked
            // and nulled so a second DoDestroy does nothing.
            if (headSetReceiver != null)
            {
                context.UnregisterReceiver(headSetReceiver);
                headSetReceiver = null;
            }

            if (headsetStateReceiver != null)
            {
                context.UnregisterReceiver(headsetStateReceiver);
                headsetStateReceiver = null;
            }
        }

        #endregion

        /// <summary>
        /// Lightweight receiver for Mic mode whose only effect is to flag a timestamp reset when a
        /// headset is plugged or unplugged.
        /// </summary>
        private class HeadsetStateReceiver : global::Android.Content.BroadcastReceiver
        {
            private AudioSource source;

            public HeadsetStateReceiver(AudioSource source)
            {
                this.source = source;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                source.ForceTimestampReset = true;
            }
        }

        /// <summary>
        /// Gets the inputs.
        /// </summary>
        public override Future<SourceInput[]> GetInputs()
        {
            // The source exposes no selectable inputs, so the promise resolves immediately with an
            // empty array.
            Promise<SourceInput[]> promise = new Promise<SourceInput[]>();
            promise.Resolve(new SourceInput[0]);
            return promise;
        }

        /// <summary>
        /// An optional label used when describing the source to a user.
        /// </summary>
        public override string Label
        {
            get
            {
                return "Android AudioRecord Source";
            }
        }

        #region LIFECYCLE

        private Context context;
        private HeadsetStateReceiver headsetStateReceiver;

        /// <summary>
        /// Created in DoStart and released in DoStop; CaptureLoop reads from it on its own thread
        /// between the two.
        /// </summary>
        private AudioRecord audioRecord;
        private AcousticEchoCanceler aec;
        private AutomaticGainControl agc;
        private NoiseSuppressor ns;
        /// <summary>
        /// Minimum buffer size in bytes, used both for the AudioRecord's internal buffer and for
        /// the read buffer in CaptureLoop.
        /// </summary>
        private int bufferLength;
        private Boolean isCapturing;
        /// <summary>
        /// Starts true so DoStop does not wait when no capture thread was ever started; CaptureLoop
        /// sets it back to true once it exits.
        /// </summary>
        private Boolean isStopped = true;

        /// <summary>
        /// Occurs when starting.
        /// </summary>
        protected override Future<object> DoStart()
        {
            Promise<object> promise = new Promise<object>();
            // Setup runs on a dispatched thread and reports through the promise; any exception
            // below rejects the promise instead of reaching the caller.
            ManagedThread.Dispatch(delegate
            {
                try
                {
                    // Capture uses the source's output format, so clock rate and channel count
                    // come from the AudioConfig given to the constructor.
                    int clockRate = OutputFormat.ClockRate;

                    ChannelIn channelConfig = (OutputFormat.ChannelCount == 1) ? ChannelIn.Mono : ChannelIn.Stereo;
                    int minBufferSize = AudioRecord.GetMinBufferSize(clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit);
                    // A zero minimum buffer means the rate and channel combination cannot be
                    // captured, so start fails here.
                    if (minBufferSize == 0)
                    {
                        throw new Exception("Audio capture min buffer size must be greater than 0.");
                    }
                    this.bufferLength = minBufferSize;

                    audioRecord = new AudioRecord(AudioSource, clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit, this.bufferLength);
                    if (audioRecord.State != global::Android.Media.State.Initialized)
                    {
                        throw new Exception("Could not start audio capture using specified configuration.");
                    }

                    // Audio effects are attempted only on API 16 and later; each effect has its
                    // own try block so a failure in one is logged without preventing the others or
                    // the capture.
                    if ((int)Build.VERSION.SdkInt >= 16)
                    {
                        try
                        {
                            if (UseAcousticEchoCanceler && AcousticEchoCanceler.IsAvailable)
                            {
                                // Effects attach to the AudioRecord's session id, so they act only
                                // on this recording.
                                aec = AcousticEchoCanceler.Create(audioRecord.AudioSessionId);
                                if (aec != null)
                                {
                                    if (!aec.Enabled)
                                    {
                                        aec.SetEnabled(true);
                                    }
                                    if (aec.Enabled)
                                    {
                                        Log.Info("Acoustic echo canceler is active.");
                                    }
                                    else
                                    {
                                        Log.Warn("Acoustic echo canceler was created, but could not be enabled.");
                                    }
                                }
                                else
                                {
                                    Log.Warn("Acoustic echo canceler is available, but could not be created.");
                                }
                            }
                            else
                            {
                                Log.Info("Acoustic echo canceler is not available.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(string.Format("Acoustic echo canceler could not be enabled. {0}", ex.Message));
                        }

                        try
                        {
                            if (UseAutomaticGainControl && AutomaticGainControl.IsAvailable)
                            {
                                agc = AutomaticGainControl.Create(audioRecord.AudioSessionId);
                                if (agc != null)
                                {
                                    if (!agc.Enabled)
                                    {
                                        agc.SetEnabled(true);
                                    }
                                    if (agc.Enabled)
                                    {
                                        Log.Info("Automatic gain control is active.");
                                    }
                                    else
                                    {
                                        Log.Warn("Automatic gain control was created, but could not be enabled.");
                                    }
                                }
                                else
                                {
                                    Log.Warn("Automatic gain control is available, but could not be created.");
                                }
                            }
                            else
                            {
                                Log.Info("Automatic gain control is not available.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(string.Format("Automatic gain control could not be enabled. {0}", ex.Message));
                        }

                        try
                        {
                            if (UseNoiseSuppressor && NoiseSuppressor.IsAvailable)
                            {
                                ns = NoiseSuppressor.Create(audioRecord.AudioSessionId);
                                if (ns != null)
                                {
                                    if (!ns.Enabled)
                                    {
                                        ns.SetEnabled(true);
                                    }
                                    if (ns.Enabled)
                                    {
                                        Log.Info("Noise suppressor is active.");
                                    }
                                    else
                                    {
                                        Log.Warn("Noise suppressor was created, but could not be enabled.");
                                    }
                                }
                                else
                                {
                                    Log.Warn("Noise suppressor is available, but could not be created.");
                                }
                            }
                            else
                            {
                                Log.Info("Noise suppressor is not available.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(string.Format("Noise suppressor could not be enabled. {0}", ex.Message));
                        }
                    }

                    if (audioManager != null)
                    {
                        // Set again on every start because DoStop restores the saved mode.
                        audioManager.Mode = global::Android.Media.Mode.InCommunication;
                    }

                    // Recording starts before the flags are set and the thread launched, so the
                    // first Read in CaptureLoop has an active recorder.
                    audioRecord.StartRecording();

                    isCapturing = true;
                    // Cleared before the thread starts so a DoStop issued right after start waits
                    // for the loop rather than releasing the recorder under it.
                    isStopped = false;
                    ManagedThread captureThread = new ManagedThread(delegate (ManagedThread th)
                    {
                        CaptureLoop();
                    });
                    captureThread.Start();

                    // Resolves once the capture thread is launched, not when the first frame
                    // arrives.
                    promise.Resolve(null);
                }
                catch (Exception ex)
                {
                    promise.Reject(ex);
                }
            });
            return promise;
        }

        /// <summary>
        /// Occurs when stopping.
        /// </summary>
        protected override Future<object> DoStop()
        {
            Promise<object> promise = new Promise<object>();
            ManagedThread.Dispatch(delegate
            {
                try
                {
                    // Clearing this makes CaptureLoop exit after its current Read returns.
                    isCapturing = false;

                    // isStopped starts true, so a stop after a start that failed before the
                    // capture thread began does not wait here.
                    while (!isStopped)
                    {
                        ManagedThread.Sleep(10);
                    }

                    if (audioRecord != null)
                    {
                        // Stop and release happen only after the loop has ended, so the recorder
                        // is never released during a Read.
                        audioRecord.Stop();
                    }

                    //Release sound effects.
                    try
                    {
                        if (aec != null)
                        {
                            aec.Release();
                        }
                    }
                    catch (Exception) { }

                    try
                    {
                        if (agc != null)
                        {
                            agc.Release();
                        }
                    }
                    catch (Exception) { }

                    try
                    {
                        if (ns != null)
                        {
                            ns.Release();
                        }
                    }
                    catch (Exception) { }

                    if (audioRecord != null)
                    {
                        audioRecord.Release();
                    }

                    if (audioManager != null)
                    {
                        // Restores the mode saved in the constructor, undoing the InCommunication
                        // switch from DoStart.
                        audioManager.Mode = savedAudioManagerMode;
                    }

                    promise.Resolve(null);
                }
                catch (Exception ex)
                {
                    promise.Reject(ex);
                }
            });
            return promise;
        }

        private void CaptureLoop()
        {
            // Raises the capture thread to the platform's urgent-audio priority once, at the start
            // of the loop.
            if (Process.GetThreadPriority(Process.MyTid()) != (int)ThreadPriority.UrgentAudio)
            {
                Process.SetThreadPriority(ThreadPriority.UrgentAudio);
            }

            // One buffer is allocated for the whole loop and reused for every read.
            byte[] buffer = new byte[this.bufferLength];

            Boolean timestampSupported = (int)Build.VERSION.SdkInt >= 24;

            while (isCapturing)
            {
                // -1 marks a frame with no system timestamp, which is what every frame gets below
                // API 24 or when GetTimestamp fails.
                long systemTimestamp = -1;
                if (timestampSupported)
                {
                    AudioTimestamp timestamp = new AudioTimestamp();
                    // A return of 0 means success; the monotonic nanosecond time is converted into
                    // the tick units used for SystemTimestamp. The timestamp is taken before the
                    // Read it is attached to.
                    if (audioRecord.GetTimestamp(timestamp, AudioTimebase.Monotonic) == 0)
                    {
                        systemTimestamp = timestamp.NanoTime / Constants.NanosecondsPerTick;
                    }
                }

                // Blocking read of up to one buffer; a result of zero or below raises no frame and
                // the loop simply tries again.
                int bytesRead = audioRecord.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    try
                    {
                        DataBuffer dataBuffer = DataBuffer.Wrap(buffer, 0, bytesRead);
                        // Byte order is taken from the output format so downstream consumers read
                        // the 16-bit samples correctly.
                        dataBuffer.LittleEndian = OutputFormat.LittleEndian;

                        AudioBuffer audioBuffer = new AudioBuffer(dataBuffer, OutputFormat);
                        // Duration is derived from the number of bytes actually read, so a short
                        // read yields a shorter frame.
                        AudioFrame frame = new AudioFrame(CalculateDuration(dataBuffer.Length), audioBuffer);
                        frame.SystemTimestamp = systemTimestamp;
                        RaiseFrame(frame);
                    }
                    catch (Exception ex)
                    {
                        // A failure while raising one frame is logged and the loop keeps
                        // capturing.
                        Log.Error("Could not raise frame from AudioRecordSource.", ex);
                    }
                }
            }

            // Signals DoStop, which is polling this flag, that the recorder can now be stopped and
            // released.
            isStopped = true;
        }

        #endregion
    }
}
