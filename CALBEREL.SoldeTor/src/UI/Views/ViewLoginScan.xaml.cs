/*
 * Runs a modal page that reads one QR code with the ZXing Forms scanner and reports it through
 * MessagingCenter. The constructor subscribes to app sleep and resume, device permission results
 * and view model requests, reads the camera authorization and asks for access when it is
 * undetermined. OnShown attaches the scan handler and calls InitScanning, which either starts the
 * scanner or shows a camera-off image with guidance. A permission answer reruns
 * InitScanningOverlay and InitScanning on the main thread. The first result is broadcast as
 * MESSAGE_SCANRESULT and the modal is popped, and OnUnload stops the scanner and removes the
 * handlers and subscriptions.
 */
using CALBEREL.SoldeTor.BarCodeScanner;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.ExtensionMethods;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using static CALBEREL.SoldeTor.Base.Messages;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewLoginScan : ContentPage, IViewShown, IViewUnload
    {
        // animation state while paused
        private bool animationWasRunning = false;

        // camera authorization
        private AuthorizationStatus authorizationStatus;

        // to handle QR code scanned only once
        private volatile bool handleOnScanResult = true;

        /// <summary>
        /// Stays Size.Zero until OnSizeAllocated runs, and InitScanningOverlay leaves the scan row
        /// alone while it is zero.
        /// </summary>
        private Size size = Size.Zero;

        public ViewLoginScan()
        {
            InitializeComponent();

            ViewBase.StartActivityAnimation(ImageActivity);

            MessagingCenter.Subscribe<App>(this, "OnResume", (App sender) => HandleOnResume(sender));
            MessagingCenter.Subscribe<App>(this, "OnSleep", (App sender) => HandleOnSleep(sender));

            // The tuple pairs permission types with statuses by index, and
            // HandleRequestAccessResult reads only the first two items.
            MessagingCenter.Subscribe<IDevice, Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int>>(this, MESSAGE_REQUESTACCESSRESULT, (IDevice device, Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int> result) => HandleRequestAccessResult(device, result));

            MessagingCenter.Subscribe<ViewModelLoginScan>(this, "AutoFocus", (ViewModelLoginScan v) => ZXingScannerView.AutoFocus());
            // Settings are opened only while the camera is not authorized, so the request does
            // nothing once access is granted.
            MessagingCenter.Subscribe<ViewModelLoginScan>(this, "OpenSettings", (ViewModelLoginScan v) =>
            {
                if (authorizationStatus != AuthorizationStatus.Authorized)
                    NavigationManager.Instance.OpenSettings();
            });

            // The permission subscription above is registered before this request is made, so its
            // answer reaches HandleRequestAccessResult.
            authorizationStatus = Environment.Device.Instance.Camera;
            if (authorizationStatus == AuthorizationStatus.NotDetermined)
                Environment.Device.Instance.RequestAccess(new AuthorizationTypes[] { AuthorizationTypes.Camera }, 0);

            // These setters only toggle IsVisible, and InitScanning later derives the button row's
            // visibility from the two buttons.
            DisplayButtonCancel = false;
            DisplayButtonFlash = false;
            DisplayImage = false;

            // overlay
            ButtonCancel.Text = "   " + Texts.ViewLoginScan_Cancel + "   ";
            ButtonFlash.Text = "   " + Texts.ViewLoginScan_Flash + "   ";

            // padding
            double padW = Screen.Instance.Size.Width > 320 ? 64.0 : 32.0;
            // The vertical padding follows the screen's aspect ratio: on a 375 by 667 screen padW
            // is 64 and padH is 64 * 375 / 667, about 36, while a 320 wide screen gets 32.
            double padH = padW * Screen.Instance.Size.Width / Screen.Instance.Size.Height;
            ZXingOverlayCorners.Padding = new Thickness(padW, padH);

            // options
            ZXingScannerView.Options.AutoRotate = false;
            // Only QR codes are decoded, from the rear camera, with the platform's native
            // scanning.
            ZXingScannerView.Options.PossibleFormats = new System.Collections.Generic.List<BarcodeFormat>() { BarcodeFormat.QR_CODE };
            ZXingScannerView.Options.UseFrontCameraIfAvailable = false;
            ZXingScannerView.Options.UseNativeScanning = true;

            // On Android a platform helper picks the camera resolution, and its
            // ToleranceIdentified event later compresses the preview vertically.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                var zxingHelper = DependencyService.Get<IZXingHelper>();
                ZXingScannerView.Options.CameraResolutionSelector = zxingHelper.SelectLowestResolutionMatchingDisplayAspectRatio;
                zxingHelper.ToleranceIdentified += new EventHandler(ZxingHelper_ToleranceIdentified);
            }
        }

        private void ZxingHelper_ToleranceIdentified(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A tolerance of 0.1 gives ScaleY 0.9, and event args of any other type are
                // ignored.
                if (e is ToleranceEventArgs toleranceEventArgs)
                    ZXingScannerView.ScaleY = 1.0 - toleranceEventArgs.Tolerance;
            });
        }


        public bool DisplayButtonCancel
        {
            get { return ButtonCancel.IsVisible; }

            set { ButtonCancel.IsVisible = value; }
        }

        public bool DisplayButtonFlash
        {
            get { return ButtonFlash.IsVisible; }

            set { ButtonFlash.IsVisible = value; }
        }

        public bool DisplayImage
        {
            get { return Image.IsVisible; }

            set { Image.IsVisible = value; }
        }

        private void HandleOnResume(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The animation is restarted only if it was still running when the app went to
                // sleep.
                if (animationWasRunning)
                    ViewBase.StartActivityAnimation(ImageActivity);
            });
        }

        private void HandleOnSleep(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // StopActivityAnimation reports whether it was running, which HandleOnResume uses
                // to decide on a restart.
                animationWasRunning = ViewBase.StopActivityAnimation(ImageActivity);
            });
        }

        private void HandleRequestAccessResult(IDevice device, Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int> result)
        {
            // A missing type or status list leaves the current authorization and UI untouched.
            if (result.Item1 == null || result.Item2 == null)
                return;

            AuthorizationTypes[] types = result.Item1.ToArray();
            AuthorizationStatus[] stati = result.Item2.ToArray();

            // Types and statuses are paired by index up to the shorter list, and only the first
            // camera entry is applied before the loop breaks.
            for (int i = 0; i < Math.Min(types.Length, stati.Length); i++)
            {
                if (types[i] == AuthorizationTypes.Camera)
                {
                    authorizationStatus = stati[i];

                    // Both calls change UI elements, so they are posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        InitScanningOverlay();
                        InitScanning();
                    });
                    break;
                }
            }
        }

        private void InitScanning()
        {
            if (authorizationStatus == AuthorizationStatus.Authorized)
            {
                ImageCameraOff.IsVisible = false;

                // On success the overlay shows instructions built from several localized parts.
                ZXingOverlayInfo.FormattedText = new FormattedString().Create(ZXingOverlayInfo, Texts.ViewLoginScan_Info, Texts.ViewLoginScan_InfoQRCode, Texts.ViewLoginScan_InfoDesktopClient, Texts.ViewLoginScan_InfoMobileClient);

                ZXingScannerView.IsAnalyzing = true;
                ZXingScannerView.IsEnabled = true;
                ZXingScannerView.IsScanning = true;
            }
            else
            {
                ImageCameraOff.IsVisible = true;

                // NotDetermined and Denied both show settings guidance for Android or iOS, and any
                // other platform keeps the previous text.
                switch (authorizationStatus)
                {
                    case AuthorizationStatus.NotDetermined:
                    case AuthorizationStatus.Denied:
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                ZXingOverlayInfo.FormattedText = new FormattedString().Create(ZXingOverlayInfo, Texts.ViewLoginScan_Denied, Texts.ViewLoginScan_DeniedSettingsAndroid, Texts.ViewLoginScan_DeniedSettingsPathAndroid);
                                break;
                            case Device.iOS:
                                ZXingOverlayInfo.FormattedText = new FormattedString().Create(ZXingOverlayInfo, Texts.ViewLoginScan_Denied, Texts.ViewLoginScan_DeniedSettingsiOS, Texts.ViewLoginScan_DeniedSettingsPathiOS);
                                break;
                        }
                        break;

                    case AuthorizationStatus.Restricted:
                    case AuthorizationStatus.Unknown:
                        ZXingOverlayInfo.Text = Texts.ViewLoginScan_Restricted;
                        break;
                }

                // Without authorization the scanner is switched off completely, so no frames are
                // analysed.
                ZXingScannerView.IsAnalyzing = false;
                ZXingScannerView.IsEnabled = false;
                ZXingScannerView.IsScanning = false;
            }

            // The button row is hidden when neither button is visible.
            StackLayoutButtons.IsVisible = ButtonCancel.IsVisible || ButtonFlash.IsVisible;

            // The flag is cleared so a later HandleOnResume does not restart the spinner after
            // scanning has been set up.
            ViewBase.StopActivityAnimation(ImageActivity);
            animationWasRunning = false;
        }

        /// <summary>
        /// When authorized, the scan row's height equals the page width minus the frame's
        /// horizontal padding; for example 375 wide with 64 on each side gives 247. Otherwise the
        /// row collapses to zero.
        /// </summary>
        private void InitScanningOverlay()
        {
            if (authorizationStatus == AuthorizationStatus.Authorized)
            {
                if (!size.Equals(Size.Zero))
                {
                    double padW = size.Width - ZXingScannerFrame.Padding.Left - ZXingScannerFrame.Padding.Right;
                    ZXingOverlay.RowDefinitions[1].Height = new GridLength(padW, GridUnitType.Absolute);
                }
            }
            else
            {
                ZXingOverlay.RowDefinitions[1].Height = new GridLength(0.0, GridUnitType.Absolute);
            }
        }

        /// <summary>
        /// The width is zero before layout, and in that case the buttons keep their own sizes.
        /// </summary>
        public void OnShown()
        {
            // equal width
            double w = Math.Max(ButtonCancel.Width, ButtonFlash.Width);
            if (w > 0.0)
                ButtonCancel.WidthRequest = ButtonFlash.WidthRequest = w;

            // The scan handler is attached only here, so a result that arrives before the page is
            // shown is not handled.
            ZXingScannerView.OnScanResult += ZXingScannerView_OnScanResult;

            InitScanning();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The size is stored first, because InitScanningOverlay reads it.
            size = new Size(width, height);

            InitScanningOverlay();
        }

        /// <summary>
        /// The scanner is stopped before its handler is removed. Each unsubscribe has its own try,
        /// so one failure does not skip the others.
        /// </summary>
        public void OnUnload()
        {
            ZXingScannerView.IsAnalyzing = false;
            ZXingScannerView.IsEnabled = false;
            ZXingScannerView.IsScanning = false;

            // This removes the handlers added in OnShown and in the Android branch of the
            // constructor.
            try { ZXingScannerView.OnScanResult -= ZXingScannerView_OnScanResult; DependencyService.Get<IZXingHelper>().ToleranceIdentified -= ZxingHelper_ToleranceIdentified; } catch { }

            try { MessagingCenter.Unsubscribe<App>(this, "OnResume"); } catch { }
            try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); } catch { }

            try { MessagingCenter.Unsubscribe<ViewModelLoginScan>(this, "AutoFocus"); } catch { }
            try { MessagingCenter.Unsubscribe<ViewModelLoginScan>(this, "OpenSettings"); } catch { }
            try { MessagingCenter.Unsubscribe<IDevice, Tuple<IEnumerable<AuthorizationTypes>, IEnumerable<AuthorizationStatus>, int>>(this, MESSAGE_REQUESTACCESSRESULT); } catch { }
        }

        protected async void ButtonCancel_Clicked(object sender, EventArgs args)
        {
            // Cancelling closes the modal without sending any scan message.
            await NavigationManager.Instance.PopModalAsync(true);
        }

        protected void ButtonFlash_Clicked(object sender, EventArgs args)
        {
            ZXingScannerView.ToggleTorch();
        }

        private void ZXingScannerView_OnScanResult(Result result)
        {
            // The volatile flag lets only the first result through. Nothing shown resets it, so
            // each page instance reports at most one scan.
            if (handleOnScanResult)
            {
                handleOnScanResult = false;

                // The result is sent before the page is popped, so subscribers receive it whether
                // or not the pop succeeds.
                MessagingCenter.Send<ViewLoginScan, Result>(this, MESSAGE_SCANRESULT, result);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationManager.Instance.PopModalAsync(true);
                });
            }
        }
    }
}
