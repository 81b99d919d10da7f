/*
 * Binds developer toggles to persisted Settings. The IPv6 flag is stored and then passed to the
 * call service. The two Android options are visible only on Android. They change only when the new
 * value differs, through override methods that are started without waiting.
 */
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.Settings;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.ViewModels;
using Settings = CALBEREL.SoldeTor.Settings.Settings;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
    public class ViewModelDeveloperSettings : ViewModelBase
    {
        public bool UseIpV6
        {
            get => Settings.Settings.UseIpV6;
            set
            {
                Settings.Settings.UseIpV6 = value;
                // Notified on every assignment, even when the value is unchanged, and after the
                // setting is stored.
                CallService.Instance.OnIpV6UsageChanged(value);
            }
        }

        public bool UseAndroidConnectionServiceVisible => Device.RuntimePlatform == Device.Android;

        public bool UseAndroidConnectionService
        {
            get => Settings.Settings.UseAndroidConnectionService;
            set
            {
                if (value != Settings.Settings.UseAndroidConnectionService)
                {
                    // Forget discards the task, so the setter returns before the override
                    // finishes; the getter keeps reading the stored setting.
                    Settings.Settings.OverrideUseAndroidConnectionService(value).Forget();
                }
            }
        }

        public bool UseAndroidVoiceCommunicationVisible => Device.RuntimePlatform == Device.Android;

        public bool UseAndroidVoiceCommunication
        {
            get => Settings.Settings.UseAndroidVoiceCommunication;
            set
            {
                if (value != Settings.Settings.UseAndroidVoiceCommunication)
                {
                    Settings.Settings.OverrideUseAndroidVoiceCommunication(value).Forget();
                }
            }
        }
    }
}
