/*
 * Picks, at startup and whenever the related settings change, how the Android softphone routes
 * calls and audio. It either uses the Android telecom ConnectionService path through a
 * TelecomSynchronizer or uses a FallbackAudioDeviceSwitcher. It also sets whether this device
 * model may use the 'VoiceCommunication' audio record source. Each choice comes from a user
 * override setting if one is active, and otherwise from a per-model blacklist. The constructor
 * finds the defaults first, then subscribes to settings changes, then applies the
 * connection-service state once.
 */
using FM.IceLink.Android;
using System;
using System.Linq;
using CALBEREL.SoldeTor.Android.Softphone2;
using CALBEREL.SoldeTor.Environment.Android;
using CALBEREL.SoldeTor.Logging;
using Xamarin.Essentials;
using SoldeTor.Softphone.Core.Engine;

namespace CALBEREL.SoldeTor.Android
{
    /// <summary>
    /// Makes the TelecomSynchronizer and the FallbackAudioDeviceSwitcher mutually exclusive:
    /// enabling one always disables the other if it has already been built.
    /// </summary>
    internal class ConnectionServiceEnabler
    {
        readonly ILogWithLevel _log;
        /// <summary>
        /// Lazy, so only the path that actually gets enabled is constructed; the other may never
        /// exist.
        /// </summary>
        readonly Lazy<FallbackAudioDeviceSwitcher> _fallbackAudioDeviceSwitcher;
        readonly Lazy<TelecomSynchronizer> _telecomSynchronizer;

        /// <summary>
        /// Set once by SetDefaults from the device model and not refreshed afterwards.
        /// </summary>
        bool _isConnectionServiceBlacklisted;
        bool _isVoiceCommunicationBlacklisted;

        public static ConnectionServiceEnabler Instance { get; set; }

        /// <summary>
        /// The override wins when set. Example: override off and model blacklisted gives false, so
        /// the fallback switcher is used.
        /// </summary>
        public bool UseConnectionService => Settings.Settings.UseAndroidConnectionServiceOverride ? Settings.Settings.UseAndroidConnectionService : !_isConnectionServiceBlacklisted;

        public bool UseVoiceCommunication => Settings.Settings.UseAndroidVoiceCommunicationOverride ? Settings.Settings.UseAndroidVoiceCommunication : !_isVoiceCommunicationBlacklisted;

        public ConnectionServiceEnabler(ICallService callService, IAudioDeviceSwitchManager audio, ILogWithLevel log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            if (callService == null) throw new ArgumentNullException(nameof(callService));
            if (audio == null) throw new ArgumentNullException(nameof(audio));

            // The factories capture the constructor arguments, which is why they are null-checked
            // above even though they are not stored.
            _telecomSynchronizer = new Lazy<TelecomSynchronizer>(() => new TelecomSynchronizer(callService, _log));
            _fallbackAudioDeviceSwitcher = new Lazy<FallbackAudioDeviceSwitcher>(() => new FallbackAudioDeviceSwitcher(audio, _log));

            // Must run before the subscription below: the writes to Settings inside it happen
            // while no handler is attached.
            SetDefaults();

            Settings.Settings.PropertyChanged += OnSettingsPropertyChanged;

            // call first (initial state)
            ApplyUseConnectionService(UseConnectionService);
        }

        /// <summary>
        /// Reacts only to the two value properties; toggling an Override flag alone does not
        /// re-apply anything. Each case re-reads the computed property rather than the raw setting.
        /// </summary>
        void OnSettingsPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Settings.Settings.UseAndroidConnectionService):
                    ApplyUseConnectionService(UseConnectionService);
                    break;
                case nameof(Settings.Settings.UseAndroidVoiceCommunication):
                    ApplyUseVoiceCommunication(UseVoiceCommunication);
                    break;
            }
        }

        void ApplyUseConnectionService(bool useConnectionService)
        {
            _log.Info2((useConnectionService ? "Enable" : "Disable") + " Connection Service");
            try
            {
                if (useConnectionService)
                {
                    // IsValueCreated avoids constructing a switcher just to disable it.
                    if (_fallbackAudioDeviceSwitcher.IsValueCreated)
                    {
                        _fallbackAudioDeviceSwitcher.Value.Enabled = false;
                    }
                    _telecomSynchronizer.Value.Enabled = true;
                }
                else
                {
                    if (_telecomSynchronizer.IsValueCreated)
                    {
                        _telecomSynchronizer.Value.Enabled = false;
                    }
                    _fallbackAudioDeviceSwitcher.Value.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error2(ex, "");
            }
        }

        /// <summary>
        /// Changes a blacklist keyed by the current model, so the effect is per device model rather
        /// than per call. Exceptions are logged and swallowed.
        /// </summary>
        void ApplyUseVoiceCommunication(bool useVoiceCommunication)
        {
            _log.Info2((useVoiceCommunication ? "Enable" : "Disable") + " AudioRecordSource 'VoiceCommunication'");
            try
            {
                var model = DeviceInfo.Model;

                if (useVoiceCommunication)
                {
                    AudioRecordSource.RemoveDeviceFromVoiceCommunicationBlackList(model);
                }
                else
                {
                    AudioRecordSource.AddDeviceToVoiceCommunicationBlackList(model);
                }
            }
            catch (Exception ex)
            {
                _log.Error2(ex, "");
            }
        }

        /// <summary>
        /// Connection service is handled before voice communication; the two are independent.
        /// </summary>
        void SetDefaults()
        {
            SetUseConnectionServiceDefault();
            SetUseVoiceCommunicationDefault();
        }

        void SetUseConnectionServiceDefault()
        {
            try
            {
                var model = DeviceInfo.Model;
                _isConnectionServiceBlacklisted = TelecomConnectionServiceBlacklist.IsBlacklisted(model);
                
                _log.Info2("Device '" + model + "' is " + (_isConnectionServiceBlacklisted ? "" : "not ") + "blacklisted for AndroidConnectionService.");
                
                // With the override active the stored setting is left as the user set it;
                // otherwise it is overwritten with the blacklist result on every construction.
                if (Settings.Settings.UseAndroidConnectionServiceOverride)
                {
                    _log.Info2(nameof(Settings.Settings.UseAndroidConnectionServiceOverride) + $" is active: {nameof(Settings.Settings.UseAndroidConnectionService)}={Settings.Settings.UseAndroidConnectionService}.");
                }
                else
                {
                    Settings.Settings.UseAndroidConnectionService = !_isConnectionServiceBlacklisted;
                }
            }
            catch (Exception ex)
            {
                _log.Error2(ex, "");
            }
        }

        void SetUseVoiceCommunicationDefault()
        {
            try
            {
                var model = DeviceInfo.Model;
                // Same blacklist that ApplyUseVoiceCommunication edits, so this reflects any
                // earlier additions or removals for this model.
                _isVoiceCommunicationBlacklisted = AudioRecordSource.GetVoiceCommunicationBlackList().Contains(model);

                _log.Info2("Device '" + model + "' is " + (_isVoiceCommunicationBlacklisted ? "" : "not ") + "blacklisted for AudioRecordSource 'VoiceCommunication'.");

                if (Settings.Settings.UseAndroidVoiceCommunicationOverride)
                {
                    _log.Info2(nameof(Settings.Settings.UseAndroidVoiceCommunicationOverride) + $" is active: {nameof(Settings.Settings.UseAndroidVoiceCommunication)}={Settings.Settings.UseAndroidVoiceCommunication}.");
                    // Only the override branch applies the value here; the other branch just
                    // writes the setting.
                    ApplyUseVoiceCommunication(Settings.Settings.UseAndroidVoiceCommunication);
                }
                else
                {
                    Settings.Settings.UseAndroidVoiceCommunication = !_isVoiceCommunicationBlacklisted;
                }
            }
            catch (Exception ex)
            {
                _log.Error2(ex, "");
            }
        }
    }
}
