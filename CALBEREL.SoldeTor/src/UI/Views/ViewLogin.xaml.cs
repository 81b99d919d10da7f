/*
 * Drives the login page: it shows a status message for the last login failure, reads server
 * address and user name from the entry fields or a scanned code, and hands a confirmed login to
 * the connect view. Assigning Exception or ValidationResult re-renders the message through
 * InitializeView, and Exception wins when set. OnShown subscribes to scan and toggle messages and
 * then calls ResetView, which cancels pending manager requests, unregisters push subscriptions,
 * clears the stored credential and animates the message in. Entry focus handlers snapshot the URL
 * and user name, and text-change handlers compare against that snapshot to clear dependent fields.
 * OnUnload removes the subscriptions.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.GUI.Framework;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Meetings;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;
using ZXing;
using Device = Xamarin.Forms.Device;
using Label = Xamarin.Forms.Label;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewLogin : ContentPage, IViewShown, IViewUnload
    {
        /// <summary>
        /// Read from Settings only in the constructor; ButtonLogin_Clicked compares them with the
        /// freshly saved settings to decide on picture invalidation and manager re-initialisation.
        /// </summary>
        private string activeWebAppCredentialUserName;
        private string activeWebAppUrl;
        /// <summary>
        /// Snapshots of entry text taken on focus or before a scan; while empty, the Check methods
        /// return early and nothing is cleared.
        /// </summary>
        private string currentWebAppCredentialUserName;
        private string currentWebAppUrl;
        /// <summary>
        /// Backing field written directly by ButtonLogin_Clicked so the reset does not re-render
        /// the message.
        /// </summary>
        private Exception exception;
        /// <summary>
        /// True while the detail label is the visible one; flipped by the "Toggle" message.
        /// </summary>
        private bool exceptionVisible;
        /// <summary>
        /// Y offset of the logo layout captured after animations finish; ScrollUp moves the stack
        /// up by this amount, so it stays 0, and no movement happens, until the first capture.
        /// </summary>
        private double garvenixLogoLayoutY;
        private FRWCredentialsValidationResult validationResult;

        /// <summary>
        /// The setter re-renders the message labels; when non-null, this value decides the text
        /// regardless of ValidationResult.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return this.exception;
            }

            set
            {
                this.exception = value;
                this.InitializeView();
            }
        }

        /// <summary>
        /// Only consulted by InitializeView while Exception is null; the setter re-renders as well.
        /// </summary>
        public FRWCredentialsValidationResult ValidationResult
        {
            get
            {
                return this.validationResult;
            }

            set
            {
                this.validationResult = value;
                this.InitializeView();
            }
        }

        public ViewLogin()
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start ViewLogin");

            InitializeComponent();

            this.activeWebAppCredentialUserName = Settings.Settings.WebAppCredentialUserName;
            this.activeWebAppUrl = Settings.Settings.WebAppUrl;
            this.currentWebAppCredentialUserName = string.Empty;
            this.currentWebAppUrl = string.Empty;
            this.exceptionVisible = false;
            this.garvenixLogoLayoutY = 0;
            // These go through the property setters, so InitializeView runs twice here and needs
            // InitializeComponent to have created the named labels first.
            this.Exception = null;
            this.ValidationResult = FRWCredentialsValidationResult.OK;

            // iOS only: a negative FieldHeight from the view model means "not set", and each entry
            // falls back to twice its Body font size, e.g. a Body size of 17 gives 34.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // BindingContext must derive from ViewModelConnectBase or this cast throws.
                int fieldHeight = ((ViewModelConnectBase)BindingContext).FieldHeight;

                if (fieldHeight < 0)
                {
                    EntryWebAppCredentialPassword.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppCredentialPassword) * 2;
                    EntryWebAppCredentialUserName.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppCredentialUserName) * 2;
                    EntryWebAppUrl.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppUrl) * 2;
                }
                else
                {
                    EntryWebAppCredentialPassword.HeightRequest = fieldHeight;
                    EntryWebAppCredentialUserName.HeightRequest = fieldHeight;
                    EntryWebAppUrl.HeightRequest = fieldHeight;
                }
            }

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "ViewLogin Initialized");
        }

        /// <summary>
        /// Clears the password when the user name no longer matches the snapshot, ignoring case:
        /// snapshot "admin" and text "ADMIN" keep the password, "admin2" clears it.
        /// </summary>
        private void CheckWebAppCredentialUserNameChanged()
        {
            // No snapshot yet means no focus or scan happened, so programmatic text changes before
            // that never clear anything.
            if (string.IsNullOrEmpty(this.currentWebAppCredentialUserName))
            {
                return;
            }

            if (!string.Equals(this.currentWebAppCredentialUserName, this.EntryWebAppCredentialUserName.Text, StringComparison.CurrentCultureIgnoreCase))
            {
                EntryWebAppCredentialPassword.Text = string.Empty;
            }
        }

        private void CheckWebAppUrlChanged()
        {
            if (string.IsNullOrEmpty(this.currentWebAppUrl))
            {
                return;
            }

            string newAuthority = string.Empty;
            string currentAuthority = string.Empty;
            Uri url = null;

            // An unparsable URL leaves its authority empty, so two unparsable values count as
            // unchanged, while a parsable one against an unparsable one counts as changed.
            if (Uri.TryCreate(this.EntryWebAppUrl.Text, UriKind.Absolute, out url))
            {
                newAuthority = url.Authority;
            }

            if (Uri.TryCreate(this.currentWebAppUrl, UriKind.Absolute, out url))
            {
                currentAuthority = url.Authority;
            }

            if (!string.Equals(newAuthority, currentAuthority, StringComparison.CurrentCultureIgnoreCase))
            {
                EntryWebAppCredentialPassword.Text = string.Empty;
                EntryWebAppCredentialUserName.Text = string.Empty;
            }
        }

        private void InitializeView()
        {
            string details = string.Empty;
            this.LabelException.Text = string.Empty;
            // Returning the row to Auto lets the grid size itself to the new text; ResetView later
            // pins it to an absolute height.
            this.GridMessage.RowDefinitions[0].Height = GridLength.Auto;

            if (this.Exception == null)
            {
                // AuthFailed and CredentialsEmpty share one text; OK and any value not listed fall
                // to the default text.
                switch (this.ValidationResult)
                {
                    case FRWCredentialsValidationResult.AuthFailed:
                    case FRWCredentialsValidationResult.CredentialsEmpty:
                        this.LabelMessage.Text = Texts.ViewLogin_InfoAuthenticationFailed;
                        break;

                    case FRWCredentialsValidationResult.SrvNotAvailable:
                        this.LabelMessage.Text = Texts.ViewLogin_InfoServerUnavailable;
                        break;

                    case FRWCredentialsValidationResult.UserExceptionDlock:
                        this.LabelMessage.Text = Texts.ViewLogin_InfoUserExceptionInterlock;
                        break;

                    default:
                        this.LabelMessage.Text = Texts.ViewLogin_InfoDefault;
                        break;
                }
            }
            else if (this.Exception is UnauthorizedAccessException)
            {
                // The message string selects the text; a message matching none of the cases leaves
                // LabelMessage holding its previous text.
                switch (this.Exception.Message)
                {
                    case "Festures":
                        this.LabelMessage.Text = Texts.ViewLogin_InfoUnauthorizedAccessException_Features;
                        break;

                    case "License":
                        this.LabelMessage.Text = Texts.ViewLogin_InfoUnauthorizedAccessException_License;
                        break;

                    case "Workplace":
                        this.LabelMessage.Text = Texts.ViewLogin_InfoUnauthorizedAccessException_Workplace;
                        break;
                }
            }
            else if (this.Exception.GetType().Name == "UriFormatException")
            {
                // Detail text is filled only when the formatter returns something; it stays hidden
                // until the "Toggle" message swaps the labels.
                if (!string.IsNullOrEmpty(details = Base.ExtensionMethods.ExtensionMethodsException.Format(this.Exception, false)))
                {
                    this.LabelException.Text = string.Format(Texts.ViewLogin_Exception, this.Exception.Message, details);
                }

                this.LabelMessage.Text = Texts.ViewLogin_InfoUriFormatException;
            }
            else if ((this.Exception is Net.SubscribeEventsFailedException) ||
                     (this.Exception is Net.SubscribeEventsSucceededWithWrongResultException))
            {
                if (!string.IsNullOrEmpty(details = Base.ExtensionMethods.ExtensionMethodsException.Format(this.Exception, false)))
                {
                    this.LabelException.Text = string.Format(Texts.ViewLogin_Exception, this.Exception.Message, details);
                }

                this.LabelMessage.Text = Texts.ViewLogin_InfoSubscribeEventsFailedOrSucceededWithWrongResult;
            }
            else if (this.Exception is WebAppCredentialUserNameException)
            {
                this.LabelMessage.Text = Texts.ViewLogin_InfoWebAppCredentialUserNameException;
            }
            else if (this.Exception is WebAppLoginException)
            {
                this.LabelMessage.Text = Texts.ViewLogin_InfoWebAppLoginException;
            }
            else if (this.Exception is WebAppNotFoundException)
            {
                this.LabelMessage.Text = Texts.ViewLogin_InfoWebAppNotFoundException;
            }
            else if (this.Exception is WebAppServiceUnavailableException)
            {
                this.LabelMessage.Text = Texts.ViewLogin_InfoWebAppServiceUnavailableException;
            }
            else if (this.Exception is WebAppUrlException)
            {
                this.LabelMessage.Text = Texts.ViewLogin_InfoWebAppUrlException;
            }
            else if (this.Exception is WebException)
            {
                if (!string.IsNullOrEmpty(details = Base.ExtensionMethods.ExtensionMethodsException.Format(this.Exception, false)))
                {
                    this.LabelException.Text = string.Format(Texts.ViewLogin_Exception, this.Exception.Message, details);
                }

                // Unlike the fixed-text branches, the exception message is embedded in the visible
                // text as well as in the detail label.
                this.LabelMessage.Text = string.Format(Texts.ViewLogin_InfoWebException, this.Exception.Message);
            }
            else
            {
                if (!string.IsNullOrEmpty(details = Base.ExtensionMethods.ExtensionMethodsException.Format(this.Exception, false)))
                {
                    this.LabelException.Text = string.Format(Texts.ViewLogin_Exception, this.Exception.Message, details);
                }

                this.LabelMessage.Text = string.Format(Texts.ViewLogin_InfoException, this.Exception.Message);
            }

            // Messages longer than 120 characters ask the view model to centre the layout, but
            // only on the IPhone5 screen type; BindingContext must be a ViewModelLogin here.
            if (this.LabelMessage.Text.Length > 120)
            {
                ViewModelLogin viewModelLogin = (ViewModelLogin)this.BindingContext;

                if (viewModelLogin.ScreenType == ViewModelLogin.IPhoneScreenType.IPhone5)
                {
                    viewModelLogin.CenterVertically();
                }
            }
        }

        public void OnShown()
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "OnShown ViewLogin");

            // Subscriptions are set up before the reset, so a scan result sent afterwards is
            // received.
            this.SubscribeMessages();
            this.ResetView();

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End of OnShown ViewLogin");
        }

        /// <summary>
        /// Returns the page to a logged-out idle state: spinner hidden, buttons enabled, background
        /// work cancelled and push registrations removed.
        /// </summary>
        public void ResetView()
        {
            HideActivity();

            this.ButtonLogin.IsEnabled = true;
            this.ButtonLoginAgain.IsEnabled = true;
            this.ButtonLoginReset.IsEnabled = true;
            this.ButtonScan.IsEnabled = true;

            // Cancels pending requests on every manager and stops waiting for events, so work from
            // an earlier session does not continue behind the login page.
            AuthManager.Instance.CancelAllRequests();
            ChatsManager.Instance.CancelAllRequests();
            MeetingsManager.Instance.CancelAllRequests();
            PushNotificationsManager.Instance.CancelAllRequests();
            Badges.Instance.ResetApplicationIconBadge();
            EventController.Instance.CancelAllRequests();
            EventController.Instance.StopWaitingForEvents();

            // Unregisters the background push subscription when an id is stored and then runs
            // onSuccess; with no id, onSuccess runs at once. If that unregister fails, onSuccess
            // is not called.
            Action<Action> unregisterBackground = (onSuccess) =>
            {
                if (!string.IsNullOrEmpty(Settings.Settings.PushNotificationsBackgroundSubscriptionId))
                {
                    PushNotificationsManager.Instance.Unregister(
                        this.GetPlatform(),
                        Settings.Settings.PushNotificationsBackgroundSubscriptionId,
                        () =>
                        {
                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        },
                        (exception) =>
                        {
                        });
                }
                else
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
            };

            // The steps run in a chain: foreground unregister succeeds, then background
            // unregister, then the stored credential is cleared. When the foreground unregister
            // fails, the background one still runs but with no continuation, so the credential is
            // not cleared on that path.
            if (!string.IsNullOrEmpty(Settings.Settings.PushNotificationsSubscriptionId))
            {

                PushNotificationsManager.Instance.Unregister(
                    this.GetPlatform(),
                    Settings.Settings.PushNotificationsSubscriptionId,
                    () =>
                    {
                        unregisterBackground(
                            async () =>
                            {
                                await Settings.Settings.ClearLoggedOutUserCredential();
                            });
                    },
                    (exception) =>
                    {
                        unregisterBackground(null);
                    });
            }
            else
            {
                // With no foreground subscription, the credential is cleared directly and the
                // background subscription is left alone.
                Settings.Settings.ClearLoggedOutUserCredential();
            }

            // The entries ignore input while the intro animation runs; the finished callback makes
            // them usable again.
            this.EntryWebAppCredentialPassword.InputTransparent = true;
            this.EntryWebAppCredentialUserName.InputTransparent = true;
            this.EntryWebAppUrl.InputTransparent = true;

            LabelMessage.Opacity = 0;
            // The animation value runs 0 to 1 and maps scale 0.7 to 1.0: halfway, 0.5 gives
            // opacity 0.5 and scale 0.85.
            LabelMessage.Scale = 0.7;

            this.Animate(
                "OnShown",
                value =>
                {
                    LabelMessage.Opacity = value;
                    LabelMessage.Scale = (0.7 + (value * 0.3));
                },
                length: Base.UI.ANIMATION_GENERAL_LENGTH,
                easing: Easing.CubicOut,
                finished: (value, completed) =>
                {
                    this.EntryWebAppCredentialPassword.InputTransparent = false;
                    this.EntryWebAppCredentialUserName.InputTransparent = false;
                    this.EntryWebAppUrl.InputTransparent = false;

                    // The logo offset is read once the layout has settled after the animation.
                    this.garvenixLogoLayoutY = GarveNixLogoLayout.Y;

                    // Pins the row to the taller of the two labels so toggling between them does
                    // not resize the grid; if both heights are 0 the row stays Auto.
                    double height = Math.Max(LabelException.Height, LabelMessage.Height);

                    if (height > 0)
                    {
                        this.GridMessage.RowDefinitions[0].Height = new GridLength(height, GridUnitType.Absolute);
                    }
                });
        }

        /// <summary>
        /// Maps the runtime platform to the push-notification platform enum; anything other than
        /// Android or iOS yields Undefined.
        /// </summary>
        private PNPlatforms GetPlatform()
        {
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                return PNPlatforms.Android;
            }
            else if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                return PNPlatforms.IOS;
            }
            else
            {
                return PNPlatforms.Undefined;
            }
        }

        public void OnUnload()
        {
            // Counterpart to the subscriptions made in OnShown.
            this.UnsubscribeMessages();
        }

        private void SaveCurrentWebAppCredentialUserName()
        {
            this.currentWebAppCredentialUserName = this.EntryWebAppCredentialUserName.Text;
        }

        private void SaveCurrentWebAppUrl()
        {
            this.currentWebAppUrl = this.EntryWebAppUrl.Text;
        }

        /// <summary>
        /// Restores the privacy button and version label that ScrollUp hid and slides the stack
        /// back to its rest position.
        /// </summary>
        private void ScrollDown()
        {
            ButtonDataPrivacy.Opacity = 1;
            LabelVersion.Opacity = 1;
            this.StackLayout.TranslateTo(0, 0, length: Base.UI.ANIMATION_GENERAL_LENGTH);
        }

        private void ScrollUp()
        {
            ButtonDataPrivacy.Opacity = 0;
            LabelVersion.Opacity = 0;
            // Moves the stack up by the captured logo offset while an entry has focus.
            this.StackLayout.TranslateTo(0, -this.garvenixLogoLayoutY, length: Base.UI.ANIMATION_GENERAL_LENGTH);
        }

        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<ViewLoginScan, Result>(this, Messages.MESSAGE_SCANRESULT, (sender, result) =>
            {
                string scanResult = result == null ? string.Empty : result.Text;

                try
                {
                    if (string.IsNullOrWhiteSpace(scanResult))
                    {
                        return;
                    }

                    XElement parsedScanResult = XElement.Parse(scanResult);
                    string webAppCredentialUserName = (parsedScanResult.Element(XName.Get("User", string.Empty)).Value ?? string.Empty).Trim();
                    string webAppUrl = (parsedScanResult.Element(XName.Get("Url", string.Empty)).Value ?? string.Empty).Trim();

                    // The snapshots are taken before the new text is assigned, so the Check
                    // methods compare the old values against the scanned ones.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.SaveCurrentWebAppCredentialUserName();
                        this.SaveCurrentWebAppUrl();

                        this.EntryWebAppUrl.Placeholder = string.Empty;
                        this.EntryWebAppUrl.Text = webAppUrl;
                        this.EntryWebAppUrl.Placeholder = Texts.Url_Placeholder;

                        // The URL check runs before the user name is set, so a host change clears
                        // the old user name and the scanned one is written afterwards and kept.
                        this.CheckWebAppUrlChanged();

                        this.EntryWebAppCredentialUserName.Placeholder = string.Empty;
                        this.EntryWebAppCredentialUserName.Text = webAppCredentialUserName;
                        this.EntryWebAppCredentialUserName.Placeholder = Texts.UserName_Placeholder;

                        this.CheckWebAppCredentialUserNameChanged();
                    });
                }
                catch (Exception exception)
                {
                    LogLogin.Instance.Write(() =>
                    {
                        return string.Format(nameof(ViewLogin) + ".MessagingCenter.ScanResult: " + Texts.ViewLogin_Scan_ErrorResult, scanResult);
                    }, exception);
                }
            });

            // The flag is flipped even when SwitchLabels returns early because the target label is
            // empty, so flag and visible label can diverge.
            MessagingCenter.Subscribe<ViewModelLogin>(this, "Toggle", (v) =>
            {
                if (this.exceptionVisible)
                {
                    this.exceptionVisible = false;

                    this.SwitchLabels(this.LabelMessage, this.LabelException);
                }
                else
                {
                    this.exceptionVisible = true;

                    this.SwitchLabels(this.LabelException, this.LabelMessage);
                }
            });
        }

        /// <summary>
        /// Animates from each label's current opacity and scale, so an interrupted swap carries on
        /// from where it stopped: fadeIn goes to opacity 1 and scale 1, fadeOut to opacity 0 and
        /// scale 0.7. With an empty fadeIn text nothing moves.
        /// </summary>
        private void SwitchLabels(Label fadeIn, Label fadeOut)
        {
            if (string.IsNullOrEmpty(fadeIn.Text))
            {
                return;
            }

            double fadeInOpacity = fadeIn.Opacity;
            double fadeInScale = fadeIn.Scale;
            double fadeOutOpacity = fadeOut.Opacity;
            double fadeOutScale = fadeOut.Scale;

            fadeIn.Animate(
                "FadeIn",
                value =>
                {
                    fadeIn.Opacity = fadeInOpacity + ((1 - fadeInOpacity) * value);
                    // Example: fadeIn starting at opacity 0 and scale 0.7 is at 0.5 and 0.85 when
                    // value is 0.5.
                    fadeIn.Scale = fadeInScale + ((1 - fadeInScale) * value);
                },
                length: Base.UI.ANIMATION_GENERAL_LENGTH,
                easing: Easing.CubicOut);

            fadeOut.Animate(
                "FadeOut",
                value =>
                {
                    fadeOut.Opacity = fadeOutOpacity * (1 - value);
                    fadeOut.Scale = 0.7 + ((fadeOutScale - 0.7) * (1 - value));
                },
                length: Base.UI.ANIMATION_GENERAL_LENGTH,
                easing: Easing.CubicOut);
        }

        /// <summary>
        /// Each unsubscribe has its own try so a failure of the first does not skip the second;
        /// exceptions are swallowed.
        /// </summary>
        private void UnsubscribeMessages()
        {
            try
            {
                MessagingCenter.Unsubscribe<ViewLoginScan, Result>(this, Messages.MESSAGE_SCANRESULT);
            }
            catch
            {
            }

            try
            {
                MessagingCenter.Unsubscribe<ViewModelLogin>(this, "Toggle");
            }
            catch
            {
            }
        }

        protected void ButtonDataPrivacy_Clicked(object sender, EventArgs args)
        {
            // The privacy URL is opened by sending a message on behalf of the JS bridge instance.
            MessagingCenter.Send<IJSBridge, string>(JSBridge.Instance, Messages.MESSAGE_OPENURL, Texts.Url_DataPrivacy);
        }

        protected async void ButtonLogin_Clicked(object sender, EventArgs args)
        {
            ViewModelLogin viewModel = (ViewModelLogin)this.BindingContext;

            // The entered values are saved first, so the Settings values compared below are the
            // new ones; this and the keyboard hide run outside the try.
            await viewModel.SaveSecureSettings();

            NavigationManager.Instance.HideKeyboard();

            // All four buttons stay disabled until the catch or a later ResetView enables them
            // again.
            this.ButtonLogin.IsEnabled = false;
            this.ButtonLoginAgain.IsEnabled = false;
            this.ButtonLoginReset.IsEnabled = false;
            this.ButtonScan.IsEnabled = false;

            try
            {
                // A changed user or URL makes the cached own picture stale; only a changed URL
                // re-initialises the managers.
                if (!this.activeWebAppCredentialUserName.Equals(Settings.Settings.WebAppCredentialUserName)
                    || !this.activeWebAppUrl.Equals(Settings.Settings.WebAppUrl))
                {
                    // *** Invalidate self thumbnail picture!
                    await PictureCache.Instance.InvalidateSelfAsync();
                }

                if (!this.activeWebAppUrl.Equals(Settings.Settings.WebAppUrl))
                {
                    AuthManager.Instance.Init();
                    ChatsManager.Instance.Init();
                    MeetingsManager.Instance.Init();
                    PushNotificationsManager.Instance.Init();
                    EventController.Instance.Init();
                }

                await NavigationManager.Instance.PopModalAsync(false);

                // Written to the fields, not the properties, so the message is not re-rendered
                // while the page is closing.
                this.exception = null;
                this.validationResult = FRWCredentialsValidationResult.OK;

                // After the spinner starts, the main view is assumed to be a ViewConnect; it is
                // flagged for login and updated, and a failed cast ends in the catch.
                ShowActivity();

                ((ViewConnect)NavigationManager.Instance.CurrentViewMain).Login = true;
                ((ViewConnect)NavigationManager.Instance.CurrentViewMain).Update();
            }
            catch
            {
                // Any failure above brings back the idle state so the user can try again.
                HideActivity();

                this.ButtonLogin.IsEnabled = true;
                this.ButtonLoginAgain.IsEnabled = true;
                this.ButtonLoginReset.IsEnabled = true;
                this.ButtonScan.IsEnabled = true;
            }
        }

        /// <summary>
        /// Slides the message grid and the login-again panel right by the grid width, clears
        /// WebAppCredentialValid, then slides the grid and the login panel in from the left. With a
        /// width of 400, value 0.5 gives 200 in the first phase and -200 in the second.
        /// </summary>
        protected void ButtonLoginReset_Clicked(object sender, EventArgs args)
        {
            NavigationManager.Instance.HideKeyboard();

            this.Animate(
                "WebAppCredentialValid",
                value =>
                {
                    this.GridMessage.TranslationX = this.StackLayoutLoginAgain.TranslationX = this.Grid.Width * value;
                },
                length: Base.UI.ANIMATION_GENERAL_LENGTH,
                easing: Easing.CubicOut,
                finished: (finalValue, completed) =>
                {
                    ((ViewModelLogin)this.BindingContext).WebAppCredentialValid = false;

                    this.Animate(
                        "WebAppCredentialValidReset",
                        value =>
                        {
                            this.GridMessage.TranslationX = this.StackLayoutLogin.TranslationX = -this.Grid.Width * (1 - value);
                        },
                        length: Base.UI.ANIMATION_GENERAL_LENGTH,
                        easing: Easing.CubicOut,
                        finished: (resetFinalValue, resetCompleted) =>
                        {
                            // The logo offset is re-read because the panel swap can change the
                            // layout.
                            this.garvenixLogoLayoutY = GarveNixLogoLayout.Y;
                        });
                });
        }

        /// <summary>
        /// The button is disabled and relabelled while the scan view is shown; the scanned data
        /// arrives through the MESSAGE_SCANRESULT subscription, not from this call.
        /// </summary>
        protected async void ButtonScan_Clicked(object sender, EventArgs args)
        {
            NavigationManager.Instance.HideKeyboard();

            this.ButtonScan.IsEnabled = false;
            this.ButtonScan.Text = Texts.ViewLogin_Scan_Running;

            try
            {
                await NavigationManager.Instance.DisplayViewLoginScan();
            }
            catch (Exception exception)
            {
                LogLogin.Instance.Write(() =>
                {
                    return nameof(ViewLogin) + ".ButtonScan_Clicked: " + Texts.ViewLogin_Scan_Error;
                }, exception);
            }
            finally
            {
                // Runs whether the scan view opened, failed or was closed, and restores the
                // button.
                this.ButtonScan.IsEnabled = true;
                this.ButtonScan.Text = Texts.ViewLogin_Scan;
            }
        }

        protected void EntryWebAppCredentialPassword_Focused(object sender, FocusEventArgs args)
        {
            this.ScrollUp();
        }

        protected void EntryWebAppCredentialPassword_Unfocused(object sender, FocusEventArgs args)
        {
            this.ScrollDown();
        }

        protected void EntryWebAppCredentialUserName_Focused(object sender, FocusEventArgs args)
        {
            this.ScrollUp();
            // The snapshot is taken on focus, so every later keystroke is compared with the value
            // the field had at that moment.
            this.SaveCurrentWebAppCredentialUserName();
        }

        private void EntryWebAppCredentialUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change, including programmatic ones from the scan handler and the
            // trim on unfocus.
            this.CheckWebAppCredentialUserNameChanged();
        }

        protected void EntryWebAppCredentialUserName_Unfocused(object sender, FocusEventArgs args)
        {
            this.ScrollDown();

            // Trimming assigns Text again, which fires TextChanged and the name check.
            this.EntryWebAppCredentialUserName.Text = this.EntryWebAppCredentialUserName.Text.Trim();
        }

        protected void EntryWebAppUrl_Focused(object sender, FocusEventArgs args)
        {
            this.ScrollUp();
            // Snapshot for CheckWebAppUrlChanged, as with the user name.
            this.SaveCurrentWebAppUrl();
        }

        private void EntryWebAppUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.CheckWebAppUrlChanged();
        }

        /// <summary>
        /// Normalises the URL: an absolute URL is kept as trimmed, and a bare host name such as
        /// "server.example" (word characters and hyphens separated by dots) is inserted into the
        /// default URL pattern and replaced by the resulting absolute URI. Any other text stays as
        /// typed.
        /// </summary>
        protected void EntryWebAppUrl_Unfocused(object sender, FocusEventArgs args)
        {
            this.ScrollDown();

            this.EntryWebAppUrl.Text = this.EntryWebAppUrl.Text.Trim();

            Uri url;

            if (Uri.TryCreate(this.EntryWebAppUrl.Text, UriKind.Absolute, out url))
            {
                return;
            }

            if (Regex.IsMatch(this.EntryWebAppUrl.Text, "^[-\\w]+(\\.[-\\w]+)*$"))
            {
                if (Uri.TryCreate(string.Format(Base.Settings.DEFAULTS_WEBAPP_URL_PATTERN, this.EntryWebAppUrl.Text), UriKind.Absolute, out url))
                {
                    this.EntryWebAppUrl.Text = url.AbsoluteUri;
                }
            }
        }

        protected async void LabelVersion_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
            NavigationManager.Instance.HideKeyboard();

            // Releasing the version label opens the diagnostic settings view.
            await NavigationManager.Instance.DisplayViewSettingsDiagnostic();
        }

        private void ShowActivity()
        {
            ActivityIndicator.IsRunning = true;

            // Fades in only from full transparency; if the indicator is already visible it just
            // keeps running.
            if (ActivityIndicator.Opacity.Equals(0))
            {
                ActivityIndicator.Animate(
                    "Authenticate",
                    value =>
                    {
                        ActivityIndicator.Opacity = value;
                    },
                    length: Base.UI.ANIMATION_GENERAL_LENGTH,
                    easing: Easing.CubicOut);
            }
        }

        private void HideActivity()
        {
            // Hides the indicator at once, without animation.
            ActivityIndicator.IsRunning = false;
            ActivityIndicator.Opacity = 0;
        }
    }
}
