/*
 * Drives the full-screen call screen for the softphone. It builds the keypad and call-control
 * buttons at sizes taken from the screen height, copies the view model's state into those views,
 * and passes each tap to the selected call, the view model or the call service. On creation it
 * closes at once if CallService reports no calls. Otherwise it takes the view model, initialises
 * Forms and Essentials, fetches the controls and acts on the launching intent. Each resume
 * re-subscribes to view-model and audio events through OnResumeThrottled and redraws everything
 * with UpdateView. OnPause, Close and Dispose remove those subscriptions again, and most view
 * updates are posted to the main thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using CALBEREL.SoldeTor.Environment.Android;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using SoldeTor.Environment.Android;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.ViewModels;
using SoldeTor.Utility;
using Application = Android.App.Application;
using Button = Android.Widget.Button;
using Color = Android.Graphics.Color;
using ImageButton = Android.Widget.ImageButton;
using Platform = Xamarin.Essentials.Platform;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    /// <summary>
    /// Orientation, screen-size and font-scale changes are handled by the activity itself, so they
    /// don't recreate it. The screen is locked to portrait. SingleTop means a new launch aimed at
    /// an instance already on top arrives through OnNewIntent instead of creating a second
    /// instance.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.FontScale,
              Label = "CallActivity",
              ResizeableActivity = false,
              NoHistory = false,
              ScreenOrientation = ScreenOrientation.Portrait,
              LaunchMode = LaunchMode.SingleTop,
              Exported = false)]
    public class CallActivity : AppCompatActivity
    {
        /// <summary>
        /// Fraction of the screen height used for the square avatar image. On a 2000-pixel-high
        /// screen this gives 420 pixels; the cast to int drops any fraction.
        /// </summary>
        private const float PartnerImageHeightPercentage = 0.21f;
        /// <summary>
        /// Fraction of the screen height used for the square call-control buttons. On a
        /// 2000-pixel-high screen this gives 180 pixels.
        /// </summary>
        private const float ControlButtonsHeightPercentage = 0.09f;
        /// <summary>
        /// Fraction of the screen height used for each square keypad digit button and its
        /// surrounding RelativeLayout.
        /// </summary>
        private const float KeypadButtonsHeightPercentage = 0.09f;
        private const string REQUEST_PERMISSION_KEY = "RequestMicroPermission";
        /// <summary>
        /// Set by SetErrorMessageToView whenever the view model's ErrorMessage is non-empty. It
        /// decides whether the error panel is shown and whether the keypad is forced closed.
        /// </summary>
        private bool _existsError;
        /// <summary>
        /// Serialises the bodies of StartConsultation, Forward and ToggleMuteState, so two of them
        /// never run at the same time.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Resolved once, when the activity object is constructed, from the application context. It
        /// tints the mute and hold buttons while they are in their "on" state.
        /// </summary>
        private readonly int _onColor = ContextCompat.GetColor(Application.Context, Resource.Color.onBtn);
        /// <summary>
        /// Set in OnCreate and set to null only in Dispose. Most handlers use ?. on it because
        /// events and lifecycle callbacks can arrive when it is missing.
        /// </summary>
        private ISoftphoneViewModel _softphoneViewModel;

        #region Controls

        private ImageButton btEndCall;
        private ImageButton btnRejectCall;
        private ImageButton btnAcceptCall;
        private ImageButton btnForward;
        private ImageButton btnConsultation;
        private ImageButton btnConsultationTransfer;
        private ImageButton btnToggle;
        private ImageButton btnHold;
        private ImageButton btnAudioDevice;
        private ImageButton btnMuteOn;
        private ImageButton btnShowKeypad;
        private Button btnCloseKeypad;
        private ImageView imgPartner;
        /// <summary>
        /// Besides being the "1" key, FetchControls uses a non-null value here as the sign that the
        /// layout has already been inflated and wired.
        /// </summary>
        private ImageButton btnNum1;
        private ImageButton btnNum2;
        private ImageButton btnNum3;
        private ImageButton btnNum4;
        private ImageButton btnNum5;
        private ImageButton btnNum6;
        private ImageButton btnNum7;
        private ImageButton btnNum8;
        private ImageButton btnNum9;
        private ImageButton btnNum0;
        private ImageButton btnNumH;
        private ImageButton btnNumS;

        private LinearLayout lytErrorMessage;
        private LinearLayout lytKeypad;
        private LinearLayout lytControls;
        private LinearLayout lytControlsSingleCall;
        private LinearLayout lytControlsMultiCall;

        private TextView lblHold;
        private TextView lblMute;
        private TextView lblKeypad;
        private TextView lblAudioDevice;
        private TextView lblConsultation;
        private TextView lblForward;
        private TextView txtErrorMessageTitle;
        private TextView txtErrorMessageContent;
        private TextView txtPartnerDisplayName;
        private TextView txtInfoText;

        private EditText txtDTMF;

        #endregion

        /// <summary>
        /// Created in OnCreate and passed by reference to Utils.Throttle on every OnResume.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Created last in OnCreate. StartConsultation and Forward use it, through UnlockNow, to
        /// leave this screen.
        /// </summary>
        private LockManager _lockManager;
        
        public CallActivity() { }

        /// <summary>
        /// Stops early when there is no call to show. Otherwise it prepares the view model and
        /// frameworks, inflates the controls, and then acts on the launching intent.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            LogSoftphone.Instance.Info2("OnCreate of CallActivity.");
            // These are set before the early exit, so the screen wakes and can appear over the
            // lock screen even if it then closes at once.
            SetShowWhenLocked(true);
            SetTurnScreenOn(true);
            // With no calls the screen only closes. base.OnCreate still has to run first, because
            // Android requires the base call from every OnCreate override.
            if (!CallService.Instance.HasCalls)
            {
                base.OnCreate(savedInstanceState);
                Close();
                return;
            }
            try
            {
                // Disposes any view model already held in the field before replacing it with the
                // instance from SoftphoneViewModel.GetInstance.
                _softphoneViewModel?.Dispose();
                LogSoftphone.Instance.Info2("Creating new instance of SoftphoneViewModel");
                _softphoneViewModel = SoftphoneViewModel.GetInstance();

                CrossCurrentActivity.Current.Init(this, savedInstanceState);

                // Forms must be initialised before Xamarin.Forms types such as ImageSource and
                // StreamImagesourceHandler are used in OnCallPartnerAvatarChanged.
                Forms.Init(this, savedInstanceState);

                // Adds the window flags and also calls the newer SetShowWhenLocked and
                // SetTurnScreenOn methods. KeepScreenOn stops the display from sleeping while this
                // screen is shown.
                Window?.AddFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked |
                                 WindowManagerFlags.DismissKeyguard | WindowManagerFlags.KeepScreenOn);
                SetShowWhenLocked(true);
                SetTurnScreenOn(true);
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
                // The exception is logged and rethrown, so creation fails. The finally block still
                // runs base.OnCreate before it propagates.
                throw;
            }
            finally
            {
                base.OnCreate(savedInstanceState);
            }

            // Xamarin.Essentials needs this before MainThread and its permission handling are
            // used; OnRequestPermissionsResult passes results back to it.
            Platform.Init(this, savedInstanceState);
            // A window feature can only be requested before the content view is set. The order
            // matters here because FetchControls calls SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            _cts = new CancellationTokenSource();

            // The controls must exist before ProcessingIntent runs, because its UpdateView call
            // writes to them.
            FetchControls();

            // ProcessingIntent is async void. OnCreate carries on once it reaches its first await,
            // which may be the microphone permission check.
            ProcessingIntent(Intent);

            CallService.Instance.OnAppearSoftPhoneView();

            _lockManager = new LockManager(this,CallService.Instance.Dependencies.LogSoftphone);
        }

        /// <summary>
        /// OnAppearSoftPhoneView is reported from OnCreate, OnStart and OnResume, so CallService
        /// receives it several times during one launch.
        /// </summary>
        protected override void OnStart()
        {
            CallService.Instance.OnAppearSoftPhoneView();

            base.OnStart();
        }

        /// <summary>
        /// The hide notification is reported from OnPause, OnStop, OnDestroy and OnBackPressed, and
        /// from several of these during one shutdown.
        /// </summary>
        protected override void OnStop()
        {
            CallService.Instance.OnHideSoftPhoneView();

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            CallService.Instance.OnHideSoftPhoneView();

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            CallService.Instance.OnHideSoftPhoneView();
            base.OnBackPressed();
        }

        /// <summary>
        /// Forwards permission results to Essentials and to the core PermissionManager. Each
        /// Android permission string and grant result is mapped into that manager's own types, one
        /// pair at a time.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                // When permissions is null the comparison with a null length is false, so the loop
                // is skipped. grantResults is read with the same index as permissions.
                for (int i = 0; i < permissions?.Length; i++)
                    CALBEREL.SoldeTor.Environment.Core.PermissionManager.Instance.OnRequestPermissionResult(CALBEREL.SoldeTor.Environment.Android.PermissionManager.MapToGarveNixPermission(permissions[i]),CALBEREL.SoldeTor.Environment.Android.PermissionManager.MapToEssentialPermissionStatus(grantResults[i]));
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the base implementation below is always called.
                LogSoftphone.Instance.Error2(ex);
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        }

        /// <summary>
        /// Only request code 1000 is passed to the PermissionManager, and only when an instance
        /// exists. The cast assumes that instance is the Android PermissionManager; a cast failure
        /// is caught and logged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                LogSoftphone.Instance.Info2($"requestCode;{requestCode} resultCode:{resultCode}");
                if (CALBEREL.SoldeTor.Environment.Core.PermissionManager.Instance != null &&
                    requestCode == 1000)
                {
                    ((CALBEREL.SoldeTor.Environment.Android.PermissionManager)CALBEREL.SoldeTor.Environment.Core.PermissionManager.Instance).OnActivityResult(requestCode);
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }
        }
        
        /// <summary>
        /// Because of SingleTop, a relaunch while this screen is on top arrives here and is handled
        /// the same way as the intent given to OnCreate.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            LogSoftphone.Instance.Info2("OnNewIntent");
            base.OnNewIntent(intent);
            ProcessingIntent(intent);
        }

        /// <summary>
        /// Redraws the screen first, so it shows even while a permission prompt is pending. Only
        /// after the microphone check passes does it act on the accept or deny action. Any other
        /// action, such as a plain launch, only refreshes the view.
        /// </summary>
        private async void ProcessingIntent(Intent intent)
        {
            LogSoftphone.Instance.Info2($"Process Action: {intent.Action}.");
            UpdateView();
            if (!await CheckMicroPermission())
                return;
            switch (intent.Action)
            {
                case "ACTION_ACCEPT_CALL":
                    LogSoftphone.Instance.Info2("Show Incoming screen due to ACTION_ACCEPT_CALL");
                    // The intent is passed as the sender argument, which the click handlers
                    // ignore.
                    StartClickedHandler(intent, null);
                    break;

                case "ACTION_DENY_CALL":
                    LogSoftphone.Instance.Info2("Show Incoming screen due to ACTION_DENY_CALL");
                    RejectClickedHandler(intent, null);
                    break;
            }
        }

        /// <summary>
        /// Returns true when RecordAudio is already granted or CallService reports it granted after
        /// a request. Returns false only when that request is refused. An exception is logged and
        /// also returns true, so the caller still goes on to the accept or deny step.
        /// </summary>
        private async Task<bool> CheckMicroPermission()
        {
            try
            {
                if (CheckSelfPermission(global::Android.Manifest.Permission.RecordAudio) != Permission.Granted)
                {
                    LogSoftphone.Instance.Info2($"Request Permission");
                    ((CALBEREL.SoldeTor.Environment.Android.PermissionManager)CALBEREL.SoldeTor.Environment.Core.PermissionManager.Instance).SetActivity(this);
                    if (!await CallService.Instance.ExpectMicrophonePermissionAsync(true))
                    {
                        LogSoftphone.Instance.Info2($"User did not grant micro Permission");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
                return true;
            }
        }

        /// <summary>
        /// Inflates the call layout once, finds each view, attaches its click handler and sets its
        /// size from the screen height. Every digit key is registered to send its own character as
        /// a DTMF tone. Any failure, including a missing view, is logged and rethrown, so OnCreate
        /// fails.
        /// </summary>
        private void FetchControls()
        {
            try
            {
                // Runs only once, because a second run would attach every click handler again.
                if (btnNum1 != null)
                    return;
                DisplayMetrics metrics = Resources?.DisplayMetrics;
                if (metrics is null)
                    throw new NullReferenceException(nameof(metrics));
                var heightOfScreenInPixel = metrics.HeightPixels;
                // Worked example: with HeightPixels of 1920, 1920 × 0.09 = 172.8, so each keypad
                // button becomes a 172-pixel square.
                var buttonsSize = (int)(heightOfScreenInPixel * KeypadButtonsHeightPercentage);
                var buttonsControlSize = (int)(heightOfScreenInPixel * ControlButtonsHeightPercentage);
                LogSoftphone.Instance.Info2("");
                SetContentView(Resource.Layout.LytSoftPhoneCall);
                btnNum1 = FindViewById<ImageButton>(Resource.Id.btnNum1);
                btnNum1.Click += (_, __) => { BtnNum_Click("1"); };
                btnNum1.LayoutParameters.Height = btnNum1.LayoutParameters.Width = buttonsSize;
                btnNum2 = FindViewById<ImageButton>(Resource.Id.btnNum2);
                btnNum2.Click += (_, __) => { BtnNum_Click("2"); };
                btnNum2.LayoutParameters.Height = btnNum2.LayoutParameters.Width = buttonsSize;
                btnNum3 = FindViewById<ImageButton>(Resource.Id.btnNum3);
                btnNum3.Click += (_, __) => { BtnNum_Click("3"); };
                btnNum3.LayoutParameters.Height = btnNum3.LayoutParameters.Width = buttonsSize;
                btnNum4 = FindViewById<ImageButton>(Resource.Id.btnNum4);
                btnNum4.Click += (_, __) => { BtnNum_Click("4"); };
                btnNum4.LayoutParameters.Height = btnNum4.LayoutParameters.Width = buttonsSize;
                btnNum5 = FindViewById<ImageButton>(Resource.Id.btnNum5);
                btnNum5.Click += (_, __) => { BtnNum_Click("5"); };
                btnNum5.LayoutParameters.Height = btnNum5.LayoutParameters.Width = buttonsSize;
                btnNum6 = FindViewById<ImageButton>(Resource.Id.btnNum6);
                btnNum6.Click += (_, __) => { BtnNum_Click("6"); };
                btnNum6.LayoutParameters.Height = btnNum6.LayoutParameters.Width = buttonsSize;
                btnNum7 = FindViewById<ImageButton>(Resource.Id.btnNum7);
                btnNum7.Click += (_, __) => { BtnNum_Click("7"); };
                btnNum7.LayoutParameters.Height = btnNum7.LayoutParameters.Width = buttonsSize;
                btnNum8 = FindViewById<ImageButton>(Resource.Id.btnNum8);
                btnNum8.Click += (_, __) => { BtnNum_Click("8"); };
                btnNum8.LayoutParameters.Height = btnNum8.LayoutParameters.Width = buttonsSize;
                btnNum9 = FindViewById<ImageButton>(Resource.Id.btnNum9);
                btnNum9.Click += (_, __) => { BtnNum_Click("9"); };
                btnNum9.LayoutParameters.Height = btnNum9.LayoutParameters.Width = buttonsSize;
                btnNum0 = FindViewById<ImageButton>(Resource.Id.btnNum0);
                btnNum0.Click += (_, __) => { BtnNum_Click("0"); };
                btnNum0.LayoutParameters.Height = btnNum0.LayoutParameters.Width = buttonsSize;
                btnNumH = FindViewById<ImageButton>(Resource.Id.btnNumH);
                btnNumH.Click += (_, __) => { BtnNum_Click("#"); };
                btnNumH.LayoutParameters.Height = btnNumH.LayoutParameters.Width = buttonsSize;
                btnNumS = FindViewById<ImageButton>(Resource.Id.btnNumS);
                btnNumS.Click += (_, __) => { BtnNum_Click("*"); };
                btnNumS.LayoutParameters.Height = btnNumS.LayoutParameters.Width = buttonsSize;

                // increase the button area by forcing size to containing rlys
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum0, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum1, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum2, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum3, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum4, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum5, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum6, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum7, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum8, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNum9, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNumS, buttonsSize);
                SetSizeOfRelativeLayoutOfNumbers(Resource.Id.rlyNumH, buttonsSize);

                btEndCall = FindViewById<ImageButton>(Resource.Id.btEndCall);
                btEndCall.Click += EndClickedHandler;
                // The end, reject and accept buttons start hidden. OnCallControlButtonsChanged
                // later sets their real state from the view model, choosing between Visible and
                // Gone.
                btEndCall.Visibility = ViewStates.Invisible;
                btEndCall.LayoutParameters.Height = btEndCall.LayoutParameters.Width = buttonsControlSize;

                btnRejectCall = FindViewById<ImageButton>(Resource.Id.btnRejectCall);
                btnRejectCall.Click += RejectClickedHandler;
                btnRejectCall.Visibility = ViewStates.Invisible;
                btnRejectCall.LayoutParameters.Height = btnRejectCall.LayoutParameters.Width = buttonsControlSize;

                btnAcceptCall = FindViewById<ImageButton>(Resource.Id.btnAcceptCall);
                btnAcceptCall.Click += StartClickedHandler;
                btnAcceptCall.Visibility = ViewStates.Invisible;
                btnAcceptCall.LayoutParameters.Height = btnAcceptCall.LayoutParameters.Width = buttonsControlSize;

                // The audio-output button uses the layout id btnSetSpeakerOn. Its icon is chosen
                // by UpdateAudioDevice.
                btnAudioDevice = FindViewById<ImageButton>(Resource.Id.btnSetSpeakerOn);
                btnAudioDevice.Click += ToggleAudioDeviceClicked;
                lblAudioDevice = FindViewById<TextView>(Resource.Id.lblSpeaker);
                btnAudioDevice.LayoutParameters.Height = btnAudioDevice.LayoutParameters.Width = buttonsControlSize;

                btnForward = FindViewById<ImageButton>(Resource.Id.btnForward);
                btnForward.Click += Forward;
                btnForward.LayoutParameters.Height = btnForward.LayoutParameters.Width = buttonsControlSize;
                lblForward = FindViewById<TextView>(Resource.Id.lblForward);

                btnConsultation = FindViewById<ImageButton>(Resource.Id.btnConsultation);
                btnConsultation.Click += StartConsultation;
                btnConsultation.LayoutParameters.Height = btnConsultation.LayoutParameters.Width = buttonsControlSize;
                lblConsultation = FindViewById<TextView>(Resource.Id.lblConsultation);

                btnHold = FindViewById<ImageButton>(Resource.Id.btnHold);
                btnHold.Click += Hold;
                lblHold = FindViewById<TextView>(Resource.Id.lblHold);
                btnHold.LayoutParameters.Height = btnHold.LayoutParameters.Width = buttonsControlSize;

                
                btnToggle = FindViewById<ImageButton>(Resource.Id.btnToggle);
                btnToggle.Click += Toggle;
                btnToggle.LayoutParameters.Height = btnToggle.LayoutParameters.Width = buttonsControlSize;

                btnConsultationTransfer = FindViewById<ImageButton>(Resource.Id.btnConsultationTransfer);
                btnConsultationTransfer.Click += ConsultationTransfer;
                btnConsultationTransfer.LayoutParameters.Height = btnConsultationTransfer.LayoutParameters.Width = buttonsControlSize;

                btnMuteOn = FindViewById<ImageButton>(Resource.Id.btnMuteOn);
                btnMuteOn.Click += ToggleMuteState;
                lblMute = FindViewById<TextView>(Resource.Id.lblMute);
                btnMuteOn.LayoutParameters.Height = btnMuteOn.LayoutParameters.Width = buttonsControlSize;


                btnShowKeypad = FindViewById<ImageButton>(Resource.Id.btnShowKeypad);
                btnShowKeypad.Click += BtnShowKeypad_Click;
                btnShowKeypad.LayoutParameters.Height = btnShowKeypad.LayoutParameters.Width = buttonsControlSize;
                lblKeypad = FindViewById<TextView>(Resource.Id.lblKeypad);
                // With no view model this passes false, so the keypad button starts disabled and
                // its label uses the disabled colour.
                SetShowKeypadButtonEnable(_softphoneViewModel?.IsKeypadButtonActive == true);

                btnCloseKeypad = FindViewById<Button>(Resource.Id.btnCloseKeypad);
                btnCloseKeypad.Click += BtnCloseKeypad_Click;
                // Only the height of the close-keypad button is set; its width stays as the layout
                // defines it.
                btnCloseKeypad.LayoutParameters.Height = buttonsControlSize;
                txtDTMF = FindViewById<EditText>(Resource.Id.txtDTMF);

                // This must come after txtDTMF is found, because DtmfToneChanged returns early
                // while that field is null.
                DtmfToneChanged();

                lytControlsSingleCall = FindViewById<LinearLayout>(Resource.Id.lytControlsSingleCall);
                lytControlsMultiCall = FindViewById<LinearLayout>(Resource.Id.lytControlsMultiCall);
                lytControls = FindViewById<LinearLayout>(Resource.Id.lytControls);

                txtErrorMessageTitle = FindViewById<TextView>(Resource.Id.txtErrorMessageTitle);
                txtErrorMessageContent = FindViewById<TextView>(Resource.Id.txtErrorMessageContent);
                lytErrorMessage = FindViewById<LinearLayout>(Resource.Id.lytErrorMessage);

                txtInfoText = FindViewById<TextView>(Resource.Id.txtInfoText);

                txtPartnerDisplayName = FindViewById<TextView>(Resource.Id.txtPartnerDisplayName);

                txtPartnerDisplayName.Text = _softphoneViewModel?.SelectedCall?.Partner;
                lytKeypad = FindViewById<LinearLayout>(Resource.Id.lytKeypad);
                imgPartner = FindViewById<ImageView>(Resource.Id.imgPartner);
                // The partner image is a square whose side comes from
                // PartnerImageHeightPercentage.
                imgPartner.LayoutParameters.Height = imgPartner.LayoutParameters.Width =
                    (int)(heightOfScreenInPixel * PartnerImageHeightPercentage);
                // An oval background combined with clipping to the outline shows the avatar as a
                // circle.
                imgPartner.Background = new ShapeDrawable(new OvalShape());
                imgPartner.SetClipToOutline(true);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
                throw;
            }
        }

        /// <summary>
        /// Forces the RelativeLayout around a digit key to the same square size, so the whole
        /// square responds to taps. A missing id makes lyt null and throws, and FetchControls then
        /// logs and rethrows.
        /// </summary>
        private void SetSizeOfRelativeLayoutOfNumbers(int id, int height)
        {
            RelativeLayout lyt = FindViewById<RelativeLayout>(id);
            lyt.LayoutParameters.Height = lyt.LayoutParameters.Width = height;
        }

        /// <summary>
        /// Sends one character, such as "5" or "#", to the selected call. Nothing is sent if no
        /// call is selected.
        /// </summary>
        private void BtnNum_Click(string num)
        {
            _softphoneViewModel.SelectedCall?.SendDtmfTones(num);
        }

        /// <summary>
        /// Hides the keypad and its close button and shows the call controls again. The keypad and
        /// the controls are never shown together.
        /// </summary>
        private void BtnCloseKeypad_Click(object sender, EventArgs e)
        {
            LogSoftphone.Instance.Info2("");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                btnCloseKeypad.Visibility = lytKeypad.Visibility = ViewStates.Gone;
                lytControls.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Shows the keypad and its close button in place of the call controls.
        /// </summary>
        private void BtnShowKeypad_Click(object sender, EventArgs e)
        {
            LogSoftphone.Instance.Info2("");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                btnCloseKeypad.Visibility = lytKeypad.Visibility = ViewStates.Visible;
                lytControls.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Subscriptions and the full redraw are not done here. OnResumeThrottled is handed to
        /// Utils.Throttle with a value of 100 and the shared _cts.
        /// </summary>
        protected override void OnResume()
        {
            LogSoftphone.Instance.Info2("");
            base.OnResume();

            Utils.Throttle(100d, ref _cts, OnResumeThrottled);
            CallService.Instance.OnAppearSoftPhoneView();
        }

        /// <summary>
        /// Removing the handlers here means a paused screen stops following the view model. The
        /// UpdateView that runs after the next resume brings it back in line.
        /// </summary>
        protected override void OnPause()
        {
            CallService.Instance.OnHideSoftPhoneView();
            DetachEvents();
            base.OnPause();
        }

        /// <summary>
        /// Every removal here is harmless when the handler was never attached. Only the currently
        /// selected call is detached here; AttachSelectedCallEvents detaches all calls in the list.
        /// </summary>
        private void DetachEvents()
        {
            LogSoftphone.Instance.Info2("");
            if (_softphoneViewModel != null)
                _softphoneViewModel.PropertyChanged -= SoftphoneViewModel_PropertyChanged;
            if (_softphoneViewModel?.SelectedCall != null)
                _softphoneViewModel.SelectedCall.PropertyChanged -= SelectedCall_PropertyChanged;
            CALBEREL.SoldeTor.Environment.Core.Audio.Instance.StateChanged -= Audio_StateChanged;
        }

        /// <summary>
        /// The nameof values are plain member names such as "State", so they match the names the
        /// call raises. Any other property name is ignored.
        /// </summary>
        private void SelectedCall_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_softphoneViewModel.SelectedCall.Partner):
                    OnCallPartnerChanged();
                    break;

                case nameof(_softphoneViewModel.SelectedCall.PartnerAvatar):
                    OnCallPartnerAvatarChanged();
                    break;

                case nameof(_softphoneViewModel.SelectedCall.DtmfTones):
                    DtmfToneChanged();
                    break;

                case nameof(_softphoneViewModel.SelectedCall.State):
                    UpdatePanelButtonsState();
                    break;
            }
        }

        /// <summary>
        /// Each view-model property is mapped to the views it controls. A change of SelectedCall
        /// moves the call-level subscription to the new call and redraws the whole screen. A null
        /// view model or an unknown name does nothing.
        /// </summary>
        private void SoftphoneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_softphoneViewModel == null)
                return;
            switch (e?.PropertyName)
            {
                case nameof(_softphoneViewModel.SelectedCall):
                    AttachSelectedCallEvents();
                    UpdateView();
                    break;

                case nameof(_softphoneViewModel.ErrorMessage):
                case nameof(_softphoneViewModel.ErrorMessageTitle):
                    SetErrorMessageToView();
                    UpdatePanelButtonsState();
                    break;

                case nameof(_softphoneViewModel.Header):
                    OnHeaderChanged();
                    break;

                case nameof(_softphoneViewModel.IsAllCallsEnded):
                    CheckCallsState();
                    break;

                case nameof(_softphoneViewModel.IsAcceptButtonActive):
                    btnAcceptCall.Enabled = _softphoneViewModel.IsAcceptButtonActive;
                    break;

                case nameof(_softphoneViewModel.IsAcceptButtonVisible):
                    btnAcceptCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsAcceptButtonVisible);
                    break;

                case nameof(_softphoneViewModel.IsConsultationButtonActive):
                    btnConsultation.Enabled = _softphoneViewModel.IsConsultationButtonActive;
                    lblConsultation.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, btnConsultation.Enabled ? Resource.Color.textglare : Resource.Color.textglaredisable)));
                    break;

                case nameof(_softphoneViewModel.IsConsultationButtonVisible):
                        lblConsultation.Visibility = btnConsultation.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsConsultationButtonVisible);
                    break;

                case nameof(_softphoneViewModel.IsRedirectButtonEnabled):
                // The forward button is enabled only when the view model says it is both enabled
                // and visible. Its own visibility is not changed here; only its label colour
                // follows the enabled state.
                case nameof(_softphoneViewModel.IsRedirectButtonVisible):
                    btnForward.Enabled = _softphoneViewModel.IsRedirectButtonEnabled && _softphoneViewModel.IsRedirectButtonVisible;
                    lblForward.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, btnForward.Enabled ? Resource.Color.textglare : Resource.Color.textglaredisable)));
                    break;

                case nameof(_softphoneViewModel.IsDisconnectButtonActive):
                    btEndCall.Enabled = _softphoneViewModel.IsDisconnectButtonActive;
                    break;

                case nameof(_softphoneViewModel.IsDisconnectButtonVisible):
                    btEndCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsDisconnectButtonVisible);
                    break;

                case nameof(_softphoneViewModel.IsHoldButtonActive):
                // Both hold properties lead to UpdateButtonHold, which recalculates enabled state,
                // visibility and icon together.
                case nameof(_softphoneViewModel.IsHoldButtonVisible):
                    UpdateButtonHold();
                    break;

                case nameof(_softphoneViewModel.IsRejectButtonActive):
                    btnRejectCall.Enabled = _softphoneViewModel.IsRejectButtonActive;
                    break;

                case nameof(_softphoneViewModel.IsRejectButtonVisible):
                    btnRejectCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsRejectButtonVisible);
                    break;

                case nameof(_softphoneViewModel.IsMuted):
                    UpdateMuteState();
                    break;

                case nameof(_softphoneViewModel.HasMultipleCalls):
                    UpdateSingleOrMultiCallControls();
                    break;
            }
        }

        /// <summary>
        /// Redraws every part of the screen from the view model. CheckCallsState runs first and may
        /// close the activity, but the remaining updates still run after it.
        /// </summary>
        private void UpdateView()
        {
            LogSoftphone.Instance.Info2("");
            CheckCallsState();
            OnCallPartnerChanged();
            OnCallPartnerAvatarChanged();
            DtmfToneChanged();
            SetErrorMessageToView();
            OnHeaderChanged();
            OnCallControlButtonsChanged();
            UpdatePanelButtonsState();
            UpdateAudioDevice();
            UpdateSingleOrMultiCallControls();
        }

        private void CheckCallsState()
        {
            LogSoftphone.Instance.Info2("");
            // Closes only when IsAllCallsEnded is true. A missing view model leaves the screen
            // open.
            if (_softphoneViewModel?.IsAllCallsEnded == true)
            {
                Close();
            }
        }

        /// <summary>
        /// Copies the enabled and visible state of every call-control button from the view model on
        /// the main thread. It also logs the selected call's answer-related state, which helps
        /// explain why accept is or isn't offered.
        /// </summary>
        private void OnCallControlButtonsChanged()
        {
            if (_softphoneViewModel == null)
                return;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_softphoneViewModel.SelectedCall == null)
                {
                    LogSoftphone.Instance.Info2("SelectedCall is null");
                }
                else
                {
                    LogSoftphone.Instance.Info2(
                    $"{_softphoneViewModel.IsAcceptButtonActive}" +
                    $",{_softphoneViewModel.SelectedCall.CanAnswer}" +
                    $",{_softphoneViewModel.SelectedCall.IsReadyForAccept}" +
                    $",{_softphoneViewModel.SelectedCall.Capabilities}" +
                    $",{_softphoneViewModel.SelectedCall.State}" +
                    $",{_softphoneViewModel.SelectedCall.IsInbound}" +
                    $",{_softphoneViewModel.SelectedCall.IncomingState}");
                }

                //enable status
                UpdateButtonHold();
                btEndCall.Enabled = _softphoneViewModel.IsDisconnectButtonActive;
                btEndCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsDisconnectButtonVisible);
                btnRejectCall.Enabled = _softphoneViewModel.IsRejectButtonActive;
                btnRejectCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsRejectButtonVisible);

                btnAcceptCall.Enabled = _softphoneViewModel.IsAcceptButtonActive;
                btnAcceptCall.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsAcceptButtonVisible);

                btnConsultation.Enabled = _softphoneViewModel.IsConsultationButtonActive;
                lblConsultation.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, btnConsultation.Enabled ? Resource.Color.textglare : Resource.Color.textglaredisable)));

                lblConsultation.Visibility = btnConsultation.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsConsultationButtonVisible);

                btnForward.Enabled = _softphoneViewModel.IsRedirectButtonEnabled && _softphoneViewModel.IsRedirectButtonVisible;
                lblForward.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, btnForward.Enabled ? Resource.Color.textglare : Resource.Color.textglaredisable)));
            });
        }

        /// <summary>
        /// False gives Gone, not Invisible, so a hidden button takes up no space and the buttons
        /// next to it move up.
        /// </summary>
        private ViewStates ConvertBoolToVisibility(bool value)
        {
            if (!value)
                return ViewStates.Gone;
            return ViewStates.Visible;
        }

        /// <summary>
        /// Removing each handler before adding it leaves exactly one subscription, however often
        /// the activity is resumed. Exceptions are logged, not thrown.
        /// </summary>
        private void OnResumeThrottled()
        {
            try
            {
                LogSoftphone.Instance.Info2("");
                if (_softphoneViewModel == null)
                    return;
                _softphoneViewModel.PropertyChanged -= SoftphoneViewModel_PropertyChanged;
                _softphoneViewModel.PropertyChanged += SoftphoneViewModel_PropertyChanged;

                CALBEREL.SoldeTor.Environment.Core.Audio.Instance.StateChanged -= Audio_StateChanged;
                CALBEREL.SoldeTor.Environment.Core.Audio.Instance.StateChanged += Audio_StateChanged;

                AttachSelectedCallEvents();

                UpdateView();
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// Detaches the handler from every call in Calls, then attaches it only to SelectedCall. A
        /// call that is no longer selected therefore stops updating this screen.
        /// </summary>
        private void AttachSelectedCallEvents()
        {
            LogSoftphone.Instance.Info2("");
            if (_softphoneViewModel == null)
                return;

            foreach (ICallViewModel item in _softphoneViewModel.Calls)
            {
                item.PropertyChanged -= SelectedCall_PropertyChanged;
            }

            if (_softphoneViewModel.SelectedCall != null)
                _softphoneViewModel.SelectedCall.PropertyChanged += SelectedCall_PropertyChanged;
        }

        /// <summary>
        /// Shows the selected call's DTMF string and moves the cursor to its end. For example,
        /// after "12#" the cursor sits at position 3. A null string is shown as empty.
        /// </summary>
        private void DtmfToneChanged()
        {
            LogSoftphone.Instance.Info2("");
            if (_softphoneViewModel?.SelectedCall == null || txtDTMF == null)
                return;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                txtDTMF.Text = _softphoneViewModel.SelectedCall?.DtmfTones ?? string.Empty;
                txtDTMF.SetSelection(txtDTMF.Text.Length);
            });
        }

        /// <summary>
        /// The text view is looked up again if the field is still null, because this can be called
        /// before FetchControls has stored it.
        /// </summary>
        private void OnCallPartnerChanged()
        {
            LogSoftphone.Instance.Info2("");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (txtPartnerDisplayName == null) txtPartnerDisplayName = FindViewById<TextView>(Resource.Id.txtPartnerDisplayName);
                if (txtPartnerDisplayName != null) txtPartnerDisplayName.Text = _softphoneViewModel?.SelectedCall?.Partner;
            });
        }

        /// <summary>
        /// Loads the selected call's avatar and shows it in imgPartner. Without an avatar source
        /// the current image is kept. A load that completes with a null bitmap shows the default
        /// UserCircle drawable instead.
        /// </summary>
        private void OnCallPartnerAvatarChanged()
        {
            LogSoftphone.Instance.Info2("");
            ImageSource imageSource = _softphoneViewModel?.SelectedCall?.PartnerAvatar;
            if (imageSource is null)
                return;
            // The continuation runs on a pool thread, so the image view is set on the main
            // thread.
            new StreamImagesourceHandler().LoadImageAsync(imageSource, this).ContinueWith(t =>
            {
                // A faulted load is only logged. A cancelled load is ignored and leaves the old
                // image in place.
                switch (t.Status)
                {
                    case TaskStatus.RanToCompletion:
                        Bitmap response = t.Result;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (response is null)
                                imgPartner.SetImageResource(Resource.Drawable.UserCircle);
                            else
                                imgPartner.SetImageBitmap(response);
                        });
                        break;

                    case TaskStatus.Faulted:
                        LogSoftphone.Instance.Error2(t.Exception);
                        break;
                }
            });
        }

        /// <summary>
        /// The header text goes into txtInfoText. The view is found again if the field is still
        /// null.
        /// </summary>
        private void OnHeaderChanged()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (txtInfoText == null) txtInfoText = FindViewById<TextView>(Resource.Id.txtInfoText);
                txtInfoText.Text = _softphoneViewModel?.Header;
            });
        }

        /// <summary>
        /// Exactly one of the two control rows is visible: the multi-call row when HasMultipleCalls
        /// is true, otherwise the single-call row.
        /// </summary>
        private void UpdateSingleOrMultiCallControls()
        {
            LogSoftphone.Instance.Info2("");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_softphoneViewModel == null)
                    return;

                //swith between single and multiview
                lytControlsSingleCall.Visibility = _softphoneViewModel.HasMultipleCalls ? ViewStates.Gone : ViewStates.Visible;
                lytControlsMultiCall.Visibility = _softphoneViewModel.HasMultipleCalls ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Also called from ProcessingIntent for the deny action. Call notifications are removed,
        /// and accept and reject are disabled until the view model's button states enable them
        /// again.
        /// </summary>
        private void RejectClickedHandler(object sender, EventArgs e)
        {
            _softphoneViewModel?.SelectedCall?.Reject();
            CallNotificationManager.Instance.RemoveAllNotifications();
            DeactiveButtons();
        }

        /// <summary>
        /// Unlike reject and accept, ending a call leaves the buttons' enabled state alone; the
        /// view model's disconnect properties decide it.
        /// </summary>
        private void EndClickedHandler(object sender, EventArgs e)
        {
            _softphoneViewModel?.SelectedCall?.Disconnect();
            CallNotificationManager.Instance.RemoveAllNotifications();
        }

        /// <summary>
        /// Also called from ProcessingIntent for the accept action.
        /// </summary>
        private void StartClickedHandler(object sender, EventArgs e)
        {
            _softphoneViewModel?.SelectedCall?.Accept();
            DeactiveButtons();
        }

        /// <summary>
        /// Both fields are null-checked, and any exception is only logged.
        /// </summary>
        private void DeactiveButtons()
        {
            try
            {
                if (btnAcceptCall != null) btnAcceptCall.Enabled = false;

                if (btnRejectCall != null) btnRejectCall.Enabled = false;
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// Only asks the audio layer to switch output. The button icon changes later, when
        /// Audio_StateChanged leads to UpdateAudioDevice.
        /// </summary>
        private void ToggleAudioDeviceClicked(object sender, EventArgs e)
        {
            try
            {
                CALBEREL.SoldeTor.Environment.Core.Audio.Instance.ChangeOutput();
            }
            catch (Exception exception)
            {
                LogSoftphone.Instance.Error2(exception);
            }
        }

        /// <summary>
        /// The audio StateChanged event can arrive off the UI thread, so the icon refresh is posted
        /// to the main thread.
        /// </summary>
        private void Audio_StateChanged()
        {
            MainThread.BeginInvokeOnMainThread(UpdateAudioDevice);
        }

        /// <summary>
        /// Chooses the audio button icon from the current output. For Speaker, more than two
        /// available devices gives the drop-down icon; for example, three devices show the
        /// drop-down and two show the plain "on" icon. For outputs other than Speaker and
        /// Bluetooth, an available Bluetooth headset gives the "off" drop-down icon. The label text
        /// is set again on every call.
        /// </summary>
        private void UpdateAudioDevice()
        {
            LogSoftphone.Instance.Info2("");
            switch (CALBEREL.SoldeTor.Environment.Core.Audio.Instance.AudioOutput)
            {
                case global::SoldeTor.Environment.AudioOutput.Speaker:
                    btnAudioDevice.SetImageResource(CALBEREL.SoldeTor.Environment.Core.Audio.Instance.AvailableAudioDevices.Count > 2
                        ? Resource.Drawable.SoftphoneLoudSpeakerDropDown
                        : Resource.Drawable.SoftphoneLoudSpeakerOn);
                    break;

                case global::SoldeTor.Environment.AudioOutput.Bluetooth:
                    btnAudioDevice.SetImageResource(Resource.Drawable.SoftphoneBluetoothOn);
                    break;

                default:
                    btnAudioDevice.SetImageResource(CALBEREL.SoldeTor.Environment.Core.Audio.Instance.IsBluetoothHeadsetAvailable
                        ? Resource.Drawable.SoftphoneLoudSpeakerOffDropDown
                        : Resource.Drawable.SoftphoneLoudSpeakerOff);
                    break;
            }
            lblAudioDevice.SetText(Texts.ViewSoftphone_SpeakerLabelText, TextView.BufferType.Normal);
        }

        /// <summary>
        /// Inside _lock, hands LockManager.UnlockNow a callback that asks CallService to show the
        /// consultation view and then finishes this activity. Exceptions are logged.
        /// </summary>
        private void StartConsultation(object sender, EventArgs e)
        {
            try
            {
                LogSoftphone.Instance.Info2("");
                lock (_lock)
                    _lockManager.UnlockNow(this, () => {
                        CallService.Instance.ShowSoftPhoneView(ShowViewType.ConsultationCall, true);
                        Finish();
                    }, null, null);
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// Works the same way as StartConsultation, but opens the forward view.
        /// </summary>
        private void Forward(object sender, EventArgs e)
        {
            try
            {
                LogSoftphone.Instance.Info2("");
                lock (_lock)
                    _lockManager.UnlockNow(this, () => {
                        CallService.Instance.ShowSoftPhoneView(ShowViewType.Forward, true);
                        Finish();
                    }, null, null);
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// Toggles hold on the selected call and redraws the hold button at once, reading IsOnHold
        /// straight after the toggle.
        /// </summary>
        private void Hold(object sender, EventArgs e)
        {
            _softphoneViewModel?.SelectedCall?.ToggleHoldState();
            UpdateButtonHold();
        }
        
        /// <summary>
        /// Only calls SwapHold; the view changes arrive through the view model's PropertyChanged
        /// events.
        /// </summary>
        private void Toggle(object sender, EventArgs e)
        {
            _softphoneViewModel?.SwapHold();
        }

        private void ConsultationTransfer(object sender, EventArgs e)
        {
            _softphoneViewModel?.ConsultationTransfer();
        }

        /// <summary>
        /// Toggles mute and redraws the mute button inside _lock, so the icon matches the IsMuted
        /// value read right after the toggle.
        /// </summary>
        private void ToggleMuteState(object sender, EventArgs e)
        {
            try
            {
                lock (_lock)
                {
                    _softphoneViewModel?.ToggleMute();
                    UpdateMuteState();
                }
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// A muted state shows the MuteOn image tinted with _onColor. Unmuted, or a missing view
        /// model, shows MuteOff without a tint.
        /// </summary>
        private void UpdateMuteState()
        {
            if (_softphoneViewModel?.IsMuted == true)
            {
                btnMuteOn.SetColorFilter(new Color(_onColor));
                btnMuteOn.SetImageResource(Resource.Drawable.MuteOn);
            }
            else
            {
                btnMuteOn.SetImageResource(Resource.Drawable.MuteOff);
                btnMuteOn.ClearColorFilter();
            }
        }

        /// <summary>
        /// Detaches events and disposes the view model before finishing. FinishAndRemoveTask also
        /// removes the task from the recent-apps list.
        /// </summary>
        private void Close()
        {
            LogSoftphone.Instance.Info2("Close CallActivity");
            DetachEvents();
            _softphoneViewModel?.Dispose();
            SetResult(Result.Ok);
            FinishAndRemoveTask();
        }

        /// <summary>
        /// Mute and audio-output are enabled whenever the Audio instance exists. The keypad button
        /// follows IsKeypadButtonActive. Each button is touched only after it has been fetched.
        /// </summary>
        private void UpdatePanelButtonsState()
        {
            try
            {
                LogSoftphone.Instance.Info2("");
                if (btnMuteOn != null) SetMuteOnButtonEnable(CALBEREL.SoldeTor.Environment.Core.Audio.Instance != null);
                if (btnAudioDevice != null) SetAudioDeviceButtonEnable(CALBEREL.SoldeTor.Environment.Core.Audio.Instance != null);
                if (btnShowKeypad != null) SetShowKeypadButtonEnable(_softphoneViewModel?.IsKeypadButtonActive == true);
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error2(ex);
            }
        }

        /// <summary>
        /// Enables and shows the hold button from the view model, then picks the "on" image with
        /// the _onColor tint when the selected call is on hold.
        /// </summary>
        private void UpdateButtonHold()
        {
            LogSoftphone.Instance.Info2("");
            if (_softphoneViewModel == null)
                return;

            btnHold.Enabled = _softphoneViewModel.IsHoldButtonActive;
            lblHold.Visibility = btnHold.Visibility = ConvertBoolToVisibility(_softphoneViewModel.IsHoldButtonVisible);
            lblHold.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, btnHold.Enabled ? Resource.Color.textglare : Resource.Color.textglaredisable)));
            if (_softphoneViewModel.SelectedCall?.IsOnHold == true)
            {
                btnHold.SetColorFilter(new Color(_onColor));
                btnHold.SetImageResource(Resource.Drawable.SoftphoneHoldOn);
            }
            else
            {
                btnHold.SetImageResource(Resource.Drawable.SoftphoneHoldOff);
                btnHold.ClearColorFilter();
            }
        }

        /// <summary>
        /// This helper and the two below it set the button's Enabled flag and colour its label
        /// textglare when enabled or textglaredisable when disabled.
        /// </summary>
        private void SetShowKeypadButtonEnable(bool isEnable)
        {
            btnShowKeypad.Enabled = isEnable;
            lblKeypad.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, isEnable ? Resource.Color.textglare : Resource.Color.textglaredisable)));
        }

        private void SetAudioDeviceButtonEnable(bool isEnable)
        {
            btnAudioDevice.Enabled = isEnable;
            lblAudioDevice.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, isEnable ? Resource.Color.textglare : Resource.Color.textglaredisable)));
        }

        private void SetMuteOnButtonEnable(bool isEnable)
        {
            btnMuteOn.Enabled = isEnable;
            lblMute.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, isEnable ? Resource.Color.textglare : Resource.Color.textglaredisable)));
        }

        /// <summary>
        /// The error panel is shown only when ErrorMessage is non-empty; a title on its own doesn't
        /// show it. When hidden, Invisible keeps its space in the layout. While an error is shown,
        /// the keypad is closed and the call controls are shown again.
        /// </summary>
        private void SetErrorMessageToView()
        {
            LogSoftphone.Instance.Info2("");
            if (_softphoneViewModel == null)
                return;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (txtErrorMessageTitle == null) txtErrorMessageTitle = FindViewById<TextView>(Resource.Id.txtErrorMessageTitle);
                if (txtErrorMessageContent == null) txtErrorMessageContent = FindViewById<TextView>(Resource.Id.txtErrorMessageContent);
                if (lytErrorMessage == null) lytErrorMessage = FindViewById<LinearLayout>(Resource.Id.lytErrorMessage);

                _existsError = !string.IsNullOrEmpty(_softphoneViewModel.ErrorMessage);
                if (txtErrorMessageContent != null) txtErrorMessageContent.Text = _softphoneViewModel.ErrorMessage;

                if (txtErrorMessageTitle != null) txtErrorMessageTitle.Text = _softphoneViewModel.ErrorMessageTitle;

                if (lytErrorMessage != null) lytErrorMessage.Visibility = _existsError ? ViewStates.Visible : ViewStates.Invisible;

                if (_existsError)
                {
                    btnCloseKeypad.Visibility = lytKeypad.Visibility = ViewStates.Gone;
                    lytControls.Visibility = ViewStates.Visible;
                }
                SetShowKeypadButtonEnable(_softphoneViewModel?.IsKeypadButtonActive == true);
            });
        }

        /// <summary>
        /// Removes the event subscriptions and disposes the view model, then clears the field so
        /// later ?. calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DetachEvents();
            _softphoneViewModel?.Dispose();
            _softphoneViewModel = null;
            base.Dispose(disposing);
        }
    }
}
