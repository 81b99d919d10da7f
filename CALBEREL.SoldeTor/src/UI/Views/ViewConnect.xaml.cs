/*
 * Shows a connect page with an activity indicator, then either checks credentials or hands off to
 * the login view. OnShown starts Update, which refreshes the view model. While
 * AuthenticateOnAppearing is false (its initial value), Update shows the login view; after that it
 * calls Authenticate. When Login is set, Authenticate first unsubscribes server events and then
 * disposes the session, waiting up to Base.Net.REQUEST_TIMEOUT for each, before DoAuthenticate
 * runs. Any failure, whether from this teardown or from AuthManager, goes to the login view, which
 * is updated in place if it is already current.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.GUI.Framework;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    /// <summary>
    /// Base class for connect views
    /// </summary>
    public partial class ViewConnect : ContentPage, IViewShown
    {
        #region Constructors

        /// <summary>
        /// Default constructor   
        /// </summary>
        public ViewConnect()
        {
            InitializeComponent();

            AuthenticateOnAppearing = false;
            AuthenticateDelay = null;

            Exception = null;
            Login = false;

            ValidationResult = FRWCredentialsValidationResult.Empty;

            // On iOS the three entry fields get an explicit height: the view model's FieldHeight
            // if it is zero or more, otherwise twice the Body named size. For example, FieldHeight
            // -1 with a Body size of 17 gives 34.
            if (Device.RuntimePlatform == "iOS")
            {
                // After InitializeComponent, BindingContext must be a ViewModelConnectBase;
                // otherwise the as-cast yields null and reading FieldHeight throws
                // NullReferenceException.
                var height = (base.BindingContext as ViewModelConnectBase).FieldHeight;

                if (height < 0)
                {
                    EntryWebAppCredentialPasswordConnect.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppCredentialPasswordConnect) * 2;
                    EntryWebAppCredentialUserNameConnect.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppCredentialUserNameConnect) * 2;
                    EntryWebAppUrlConnect.HeightRequest = Device.GetNamedSize(NamedSize.Body, EntryWebAppUrlConnect) * 2;
                }
                else
                {
                    EntryWebAppCredentialPasswordConnect.HeightRequest = height;
                    EntryWebAppCredentialUserNameConnect.HeightRequest = height;
                    EntryWebAppUrlConnect.HeightRequest = height;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value that indicates after how long an authentication reqest should be send after the view is loaded.
        /// </summary>
        /// Inheriting classes and their view models may use this value to delay valiadation of existing credentials after oppening the connect view <remarks>This is done to let the main view appear more fluidly, instead of the displaying a progress indicator on startup</remarks>
        public TimeSpan? AuthenticateDelay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a authentication attempt (resp. credential validation) is performed when the view first appears.
        /// </summary>
        public bool AuthenticateOnAppearing { get; set; }

        /// <summary>
        /// Gets or sets the exception which is the cause to display the login view
        /// </summary>
        public System.Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the value which indicates whether this connect view is accessed by pressing 'Login' on the menu view.
        /// </summary>
        public bool Login { get; set; }

        /// <summary>
        /// Gets or sets the credentials validation result.
        /// </summary>
        public FRWCredentialsValidationResult ValidationResult { get; set; }
        #endregion


        #region Methods

        /// <summary>
        /// Performs the actual authentication attempt
        /// </summary>
        private void Authenticate()
        {
            // The indicator is started before either branch, so it is already running during the
            // unsubscribe and dispose steps.
            ShowActivity();

            // The Login path tears down the existing event subscription and session before
            // authenticating again.
            if (Login)
            {
                // Both failure callbacks write this captured variable. It is read only when the
                // chain ends with false.
                Exception authenticateException = null;
                App.Resumed = false;
                App.UpdateVersions();

                Task.Run(() =>
                {
                    // A TaskCompletionSource turns the callback API into a task, which this pool
                    // thread then blocks on.
                    var unsubscribeResultTask = new TaskCompletionSource<bool>();
                    Action<Result> unsubscribeSucceeded = (result) =>
                    {
                        unsubscribeResultTask.SetResult(true);
                    };
                    Action<Exception> failure = (exception) =>
                    {
                        authenticateException = exception;
                        unsubscribeResultTask.SetResult(false);
                    };

                    EventController.Instance.UnsubscribeEvents(unsubscribeSucceeded, failure);
                    // If the wait times out, this evaluates to false without reading Result, and
                    // no exception is recorded.
                    bool unsubscribeResult = unsubscribeResultTask.Task.Wait(Base.Net.REQUEST_TIMEOUT) && unsubscribeResultTask.Task.Result;

                    return unsubscribeResult;
                }).ContinueWith((t) =>
                {
                    // When unsubscribe failed or timed out, the session is not disposed and false
                    // is passed to the next step.
                    if (t.Result == false)
                    {
                        return false;
                    }

                    var disposeSessionTask = new TaskCompletionSource<bool>();
                    Action disposeSessionSucceeded = () =>
                    {
                        disposeSessionTask.SetResult(true);
                    };
                    Action<Exception> failure = (exception) =>
                    {
                        authenticateException = exception;
                        disposeSessionTask.SetResult(false);
                    };

                    AuthManager.Instance.DisposeSession(disposeSessionSucceeded, failure);
                    var disposeSessionResult = disposeSessionTask.Task.Wait(Base.Net.REQUEST_TIMEOUT) && disposeSessionTask.Task.Result;

                    return disposeSessionResult;
                }).ContinueWith((t) =>
                {
                    if (t.Result)
                    {
                        // Both teardown steps succeeded, so authentication proceeds.
                        DoAuthenticate();
                    }
                    else
                    {
                        // The continuation runs on a pool thread, so showing the login view is
                        // moved to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // After a timeout no exception was captured, so a WebException with an
                            // empty message is passed instead.
                            var exception = authenticateException ?? new WebException(string.Empty);
                            ShowViewLogin(exception);
                        });
                    }
                });
            }
            else
            {
                // Without Login, authentication starts at once, with no teardown.
                DoAuthenticate();
            }
        }

        private void DoAuthenticate()
        {
            // A null AuthenticateDelay means no wait. The authentication request is sent from the
            // continuation after the delay.
            Task.Delay(AuthenticateDelay ?? TimeSpan.Zero).ContinueWith((task) =>
            {
                // The success callback is empty, so on success this view does nothing itself.
                // Failures are logged and then routed by type.
                AuthManager.Instance.Authenticate((response) =>
                {

                }, async exception =>
                {
                    LogLogin.Instance.Write(() => "ViewConnect.DoAuthenticate.Authenticate.Exception", exception);
                    // An AuthenticateException carries a validation result, which the login view
                    // shows. Any other exception is shown as-is.
                    if (exception is AuthenticateException authenticateException)
                    {
                        await ShowViewLogin(authenticateException.ValidationResult);
                    }
                    else
                    {
                        await ShowViewLogin(exception);
                    }
                });
            });
        }

        protected override void OnDisappearing()
        {
            // Stopping the indicator and setting its opacity to 0 lets ShowActivity fade it in
            // again the next time the page is shown.
            HideActivity();
            base.OnDisappearing();
        }

        /// <summary>
        /// Hides the activity indicator.
        /// </summary>
        private void HideActivity()
        {
            ActivityIndicator.IsRunning = false;
            ActivityIndicator.Opacity = 0;
        }

        private void ShowActivity()
        {
            ActivityIndicator.IsRunning = true;

            // The fade-in runs only when the indicator is fully hidden. The animation drives
            // Opacity from 0 to 1 at a 16 ms rate over ANIMATION_GENERAL_LENGTH with cubic-out
            // easing.
            if (ActivityIndicator.Opacity.Equals(0))
            {
                ActivityIndicator.Animate("Authenticate", (value) => ActivityIndicator.Opacity = value, 16, Base.UI.ANIMATION_GENERAL_LENGTH, Easing.CubicOut);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The indicator is moved down by half the message grid's height, recalculated on every
            // layout pass.
            ActivityIndicator.TranslationY = GridMessage.Height / 2;
        }

        public void OnShown()
        {
            App.FromViewConnect = true;

            if (Device.RuntimePlatform.Equals(RuntimePlatform.Android))
            {
                // On Android only, the grid is moved down by 12 units.
                Grid.TranslationY = 12;
            }

            ShowActivity();
            Update();
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it or observe its exceptions.
        /// BindingContext must be a ViewModelConnect.
        /// </summary>
        internal async void Update()
        {
            (this.BindingContext as ViewModelConnect).Update();

            if (this.AuthenticateOnAppearing)
            {
                this.Authenticate();
            }
            else
            {
                // The flag is set before the login view is shown, so the next Update authenticates
                // instead of showing it again.
                this.AuthenticateOnAppearing = true;
                await ShowViewLogin();
            }
        }

        private async Task ShowViewLogin()
        {
            // With neither an exception nor a validation result set, a new WebAppLoginException is
            // shown. An exception takes precedence over a validation result.
            if (this.Exception == null && this.ValidationResult == FRWCredentialsValidationResult.Empty)
            {
                await ShowViewLogin(new WebAppLoginException());
            }
            else if (this.Exception != null)
            {
                await ShowViewLogin(this.Exception);
            }
            else
            {
                await ShowViewLogin(this.ValidationResult);
            }
        }

        private Task ShowViewLogin(System.Exception exception)
        {
            // If the login view is already current, it is updated and reset in place rather than
            // navigated to again. A completed task is returned so callers can await both paths the
            // same way.
            if (NavigationManager.Instance.CurrentView is ViewLogin viewLogin)
            {
                viewLogin.Exception = exception;
                viewLogin.ResetView();
                return Task.FromResult(true);
            }
            else
            {
                return NavigationManager.Instance.DisplayViewLogin(exception);
            }
        }

        private Task ShowViewLogin(FRWCredentialsValidationResult validationResult)
        {
            // Uses the same in-place update as the exception overload, but passes the validation
            // result.
            if (NavigationManager.Instance.CurrentView is ViewLogin viewLogin)
            {
                viewLogin.ValidationResult = validationResult;
                viewLogin.ResetView();

                return Task.FromResult(true);
            }
            else
            {
                return NavigationManager.Instance.DisplayViewLogin(validationResult);
            }
        }
        #endregion
    }
}
