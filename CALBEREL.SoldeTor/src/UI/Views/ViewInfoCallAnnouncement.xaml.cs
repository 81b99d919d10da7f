/*
 * Guides the user through enabling call announcements: the page shows a platform-specific
 * description and a shaking image. Its OK button checks permissions through Environment.Device and
 * then closes the modal, opens the call-announcement settings or requests missing Android
 * permissions. A MESSAGE_REQUESTACCESSRESULT message, handled in the constructor, repeats that
 * decision from the statuses it carries. A "Call" message and each appearance replay the shake,
 * and OnUnload removes both subscriptions made in the constructor.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewInfoCallAnnouncement : ContentPage, IViewUnload
    {
        /// <summary>
        /// On platforms other than Android and iOS the description keeps whatever text the XAML
        /// gives it.
        /// </summary>
        public ViewInfoCallAnnouncement()
        {
            InitializeComponent();

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    LabelDescription.Text = Localization.Texts.ViewInfoCallAnnouncement_InfoDescription_Android;
                    break;
                case Device.iOS:
                    LabelDescription.Text = Localization.Texts.ViewInfoCallAnnouncement_InfoDescription_iOS;
                    break;
            }

            // The handler receives requested types and their statuses as parallel sequences and
            // never reads the tuple's int. If either sequence is null, it returns without
            // navigating or alerting.
            MessagingCenter.Subscribe<Environment.IDevice, Tuple<System.Collections.Generic.IEnumerable<Environment.AuthorizationTypes>, System.Collections.Generic.IEnumerable<Environment.AuthorizationStatus>, int>>(this, Base.Messages.MESSAGE_REQUESTACCESSRESULT, (device, result) =>
            {
                if ((result.Item1 != null) && (result.Item2 != null))
                {
                    Environment.AuthorizationTypes[] types = result.Item1.ToArray();
                    Environment.AuthorizationStatus[] status = result.Item2.ToArray();

                    // Below Pie, readCallLog starts true and a ReadCallLog entry cannot change it.
                    // From Pie on, it starts false and only an Authorized ReadCallLog entry makes
                    // it true.
                    bool readCallLog = Environment.VersionInformation.Instance.VersionSdk < Environment.VersionInformation.Instance.VersionSdkPie;
                    bool readPhoneState = false;
                    // Entries pair by index up to the shorter array, so a type without a status is
                    // ignored. A type missing from the result keeps its starting value, so a
                    // missing ReadPhoneState means false. If a type appears twice, the last entry
                    // wins.
                    for (int index = 0; index < Math.Min(types.Length, status.Length); index++)
                    {
                        switch (types[index])
                        {
                            case Environment.AuthorizationTypes.ReadCallLog:
                                if (Environment.VersionInformation.Instance.VersionSdk >= Environment.VersionInformation.Instance.VersionSdkPie)
                                    readCallLog = status[index] == Environment.AuthorizationStatus.Authorized;
                                break;
                            case Environment.AuthorizationTypes.ReadPhoneState:
                                readPhoneState = status[index] == Environment.AuthorizationStatus.Authorized;
                                break;
                        }
                    }

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (readCallLog && readPhoneState)
                        {
                            // Once the modal is popped, the status is queried again and settings
                            // open only if it is not Authorized. For example, on Pie the result
                            // [ReadCallLog: Authorized, ReadPhoneState: Denied] leaves
                            // readPhoneState false and leads to the alert instead.
                            await UI.Navigation.NavigationManager.Instance.PopModalAsync(true).ContinueWith(async (t) =>
                                   {
                                       if (await Environment.Device.Instance.GetCallAnnouncementStatusAsync() != Environment.AuthorizationStatus.Authorized)
                                       {
                                           UI.Navigation.NavigationManager.Instance.OpenSettingsCallAnnouncement();
                                       }
                                   });
                        }
                        else
                        {
                            await UI.Navigation.NavigationManager.Instance.DisplayAlert(Localization.Texts.App, Localization.Texts.AlertMissingPermissionCallAnnouncement, Localization.Texts.OK);
                        }
                    });
                }
            }, null);

            // The sending view model instance is not used; any "Call" message just replays the
            // shake.
            MessagingCenter.Subscribe<UI.ViewModels.ViewModelInfoCallAnnouncement>(this, "Call", (v) =>
            {
                Shake();
            }, null);
        }

        /// <summary>
        /// The shake runs every time the page becomes visible, not only the first time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Shake();
        }

        /// <summary>
        /// Each unsubscribe has its own try, so a failure in the first still lets the second run.
        /// </summary>
        public void OnUnload()
        {
            try
            {
                MessagingCenter.Unsubscribe<Environment.IDevice, Tuple<System.Collections.Generic.IEnumerable<Environment.AuthorizationTypes>, System.Collections.Generic.IEnumerable<Environment.AuthorizationStatus>, int>>(this, Base.Messages.MESSAGE_REQUESTACCESSRESULT);
            }
            catch
            {
                // unsupported, or already released
            }

            try
            {
                MessagingCenter.Unsubscribe<UI.ViewModels.ViewModelInfoCallAnnouncement>(this, "Call");
            }
            catch
            {
                // unsupported, or already released
            }
        }

        /// <summary>
        /// Each run lasts ANIMATION_SHAKE_LENGTH divided by ANIMATION_SHAKE_REPEAT, so the whole
        /// shake takes about ANIMATION_SHAKE_LENGTH. The repeat callback decrements the captured
        /// counter and continues while it stays above zero, giving as many runs as the constant's
        /// value.
        /// </summary>
        private void Shake()
        {
            int repeat = Base.UI.ANIMATION_SHAKE_REPEAT;
            Image.Animate("Image", (value) =>
            {
                // value goes from 0 to 1 in each run, so the sine makes two full swings. The
                // amplitude is the remaining count times 4 degrees, so a count of 3 gives swings
                // of ±12, ±8 and then ±4 degrees.
                Image.Rotation = (repeat * 4) * Math.Sin(value * 4 * Math.PI); ;
            }, length: Base.UI.ANIMATION_SHAKE_LENGTH / (uint)Base.UI.ANIMATION_SHAKE_REPEAT, easing: Easing.Linear, finished: null, repeat: () => { return --repeat > 0; });
        }

        /// <summary>
        /// Below Pie only ReadPhoneState must be granted; from Pie on, ReadCallLog is needed too.
        /// After a request the page stays open.
        /// </summary>
        protected async void ButtonOK_Clicked(object sender, EventArgs args)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    if ((Environment.VersionInformation.Instance.VersionSdk < Environment.VersionInformation.Instance.VersionSdkPie) || (Environment.Device.Instance.ReadCallLog == Environment.AuthorizationStatus.Authorized))
                    {
                        if (Environment.Device.Instance.ReadPhoneState == Environment.AuthorizationStatus.Authorized)
                        {
                            await UI.Navigation.NavigationManager.Instance.PopModalAsync(true);
                            // This reads the CallAnnouncement property, while the result handler
                            // and the iOS branch await GetCallAnnouncementStatusAsync.
                            if (Environment.Device.Instance.CallAnnouncement != Environment.AuthorizationStatus.Authorized)
                            {
                                UI.Navigation.NavigationManager.Instance.OpenSettingsCallAnnouncement();
                            }
                        }
                        else if (Environment.VersionInformation.Instance.VersionSdk < Environment.VersionInformation.Instance.VersionSdkPie)
                        {
                            // Below Pie the result handler ignores ReadCallLog, so only phone
                            // state is requested.
                            Environment.Device.Instance.RequestAccess(new Environment.AuthorizationTypes[] { Environment.AuthorizationTypes.ReadPhoneState }, 0);
                        }
                        else
                        {
                            // ReadCallLog is already granted here but is requested again. The
                            // result handler on Pie only counts ReadCallLog as granted when the
                            // result carries it as Authorized.
                            Environment.Device.Instance.RequestAccess(new Environment.AuthorizationTypes[] { Environment.AuthorizationTypes.ReadCallLog,
                                                                                                           Environment.AuthorizationTypes.ReadPhoneState }, 0);
                        }
                    }
                    else
                    {
                        Environment.Device.Instance.RequestAccess(new Environment.AuthorizationTypes[] { Environment.AuthorizationTypes.ReadCallLog,
                                                                                                       Environment.AuthorizationTypes.ReadPhoneState }, 0);
                    }

                    break;
                case Device.iOS:
                    // On iOS nothing is requested. Settings open first if call announcement is not
                    // Authorized, and the modal is popped afterwards in either case.
                    if (await Environment.Device.Instance.GetCallAnnouncementStatusAsync() != Environment.AuthorizationStatus.Authorized)
                    {
                        UI.Navigation.NavigationManager.Instance.OpenSettingsCallAnnouncement();
                    }

                    await UI.Navigation.NavigationManager.Instance.PopModalAsync(true);
                    break;
            }
        }

        /// <summary>
        /// Closes the page without checking or requesting anything.
        /// </summary>
        protected async void ButtonDismiss_Clicked(object sender, EventArgs args)
        {
            await UI.Navigation.NavigationManager.Instance.PopModalAsync(true);
        }
    }
}
