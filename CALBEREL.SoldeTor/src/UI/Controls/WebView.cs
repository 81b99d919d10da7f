/*
 * A Xamarin.Forms view that connects a hosted web page to the app: calls into the page's
 * JavaScript are queued until the view is both initialized and accepting evaluation, then sent on
 * the main thread as "invoke(...)" scripts through MessagingCenter. Navigation is fed in from
 * outside through RaiseNavigating and RaiseNavigated. Navigating intercepts xpc, mailto, sms, tel
 * and map links, cancels them and hands them to the app. Loading one of the app's own pages shows
 * a delayed activity animation, which is hidden once that page has loaded or initialization
 * completes. App sleep and resume messages stop the animation and restart it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.ExtensionMethods;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;

#pragma warning disable 0108

#pragma warning disable CS0067
namespace CALBEREL.SoldeTor.UI.Controls
{
    public class WebView : Xamarin.Forms.View, IDisposable
    {
        /// <summary>
        /// Token for the pending delayed animation start; ShowActivity replaces it and HideActivity
        /// cancels and disposes it.
        /// </summary>
        private CancellationTokenSource activityCancellationTokenSource = null;
        /// <summary>
        /// True from ShowActivity until HideActivity, so repeated calls to either do nothing.
        /// </summary>
        private volatile bool activityIsVisible = false;
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            propertyName: "Options",
            returnType: typeof(WebViewOptions),
            declaringType: typeof(WebView),
            defaultValue: WebViewOptions.None,
            defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            propertyName: "Source",
            returnType: typeof(WebViewSource),
            declaringType: typeof(WebView),
            defaultValue: default(WebViewSource),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Remembers whether the animation was running when the app went to sleep, so resume can
        /// restart it; HideActivity clears it.
        /// </summary>
        private bool animationWasRunning = false;
        private bool disposed = false;

        private volatile bool handleEvaluateJavascript = false;

        /// <summary>
        /// Calls waiting for the view to become ready; only touched under webViewJSArgsItemsLock,
        /// since EvaluateJavascript may run on any thread.
        /// </summary>
        private readonly List<WebViewJSArgs> webViewJSArgsItems;
        private readonly object webViewJSArgsItemsLock;
        private volatile bool initialized = false;

        public event EventHandler<bool> HandleEvaluateJavascriptChanged;

        internal bool HandleEvaluateJavascript
        {
            get { return handleEvaluateJavascript; }
            set
            {
                if (handleEvaluateJavascript != value)
                {
                    // Handlers run before the field changes, so a handler reading the property
                    // still sees the old value.
                    var handler = HandleEvaluateJavascriptChanged;
                    if (handler != null)
                        foreach (var d in handler.GetInvocationList())
                            ((EventHandler<bool>)d)(this, value);
                    handleEvaluateJavascript = value;
                    // Becoming ready here flushes any queued calls.
                    CheckEval();
                }
            }
        }
        public event EventHandler<bool> InitializedChanged;

        internal bool Initialized
        {
            get { return initialized; }
            set
            {
                // Switching to true hides the activity animation and flushes the calls queued
                // before initialization.
                if (initialized != value)
                {
                    var handler = InitializedChanged;
                    if (handler != null)
                        foreach (var d in handler.GetInvocationList())
                            ((EventHandler<bool>) d)(this, value);
                    initialized = value;
                    if (initialized)
                    {
                        HideActivity();
                        CheckEval();
                    }
                }
            }
        }

        public WebViewOptions Options
        {
            get { return (WebViewOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public event EventHandler<bool> ScrollDown;

        public WebViewSource Source
        {
            get { return (WebViewSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public WebView()
        {
            webViewJSArgsItems = new List<WebViewJSArgs>();
            webViewJSArgsItemsLock = new object();
            // Setting true runs CheckEval, which does nothing yet because Initialized is still
            // false.
            HandleEvaluateJavascript = true;
            Initialized = false;
            Options = WebViewOptions.None;
            Source = null;

            // These subscriptions keep the view registered until Dispose unsubscribes.
            MessagingCenter.Subscribe<App>(this, "OnResume", (sender) => HandleOnResume(sender));
            MessagingCenter.Subscribe<App>(this, "OnSleep", (sender) => HandleOnSleep(sender));
        }

        private void CheckEval()
        {
            // Does nothing unless both flags are set; the queue is drained later on the main
            // thread.
            if (HandleEvaluateJavascript && Initialized)
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebViewJSArgs[] args = null;
                    // Takes a snapshot and clears it under the lock, then evaluates outside the
                    // lock, so no evaluation runs while the lock is held.
                    lock (webViewJSArgsItemsLock)
                    {
                        args = webViewJSArgsItems.ToArray();
                        webViewJSArgsItems.Clear();
                    }
                    foreach (var arg in args)
                        Eval(arg);
                });
        }

        private bool CheckUrl(string url)
        {
            // The pattern starts with the service base URI, and each section name must be followed
            // by "?". For example, base + "Chats/5?x=1" matches, but base + "Home" without a query
            // does not.
            return System.Text.RegularExpressions.Regex.IsMatch(url, "^" + RequestInfo.Uri.AbsoluteUri + "(Chats(/.*){0,1}\\?|Contacts(/.*){0,1}\\?|Home\\?|JournalItems(/.*){0,1}\\?|Meetings(/.*){0,1}\\?|Members\\?|Presence\\?)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Setting the flag first makes later calls no-ops; unsubscribe failures are ignored.
            if (!disposed)
            {
                disposed = true;
                try { MessagingCenter.Unsubscribe<App>(this, "OnResume"); }
                catch { }
                try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); }
                catch { }
            }
        }

        private void Eval(WebViewJSArgs e)
        {
            try
            {
                // With no args the script is "invoke('name');". Otherwise each argument is
                // Base64-encoded in single quotes and a null argument becomes bare null, e.g. name
                // "f" with [x, null] gives "invoke('f', '<x in Base64>', null);".
                if ((e.Args == null) || (e.Args.Length.Equals(0)))
                    MessagingCenter.Send<WebView, string>(this, Messages.MESSAGE_EVAL, "invoke('" + e.FunctionName + "');");
                else
                    MessagingCenter.Send<WebView, string>(this, Messages.MESSAGE_EVAL, "invoke('" + e.FunctionName + "', " + String.Join(", ", e.Args.Select(a => (a == null) ? "null" : ("'" + a.ConvertToBase64() + "'")).ToList()) + ");");
            }
            catch (Exception exception)
            {
                // The log shows the raw arguments, not their encoded form.
                LogUncategorized.Instance.Write(() => String.Format("WebView.Eval: bridge command failed (container -> app). FunctionName = [{0}], Args = [{1}]", e.FunctionName, (e.Args == null) ? "NULL" : "[" + String.Join("], [", e.Args) + "]"), exception);
            }
        }

        public void EvaluateJavascript(string functionName, string[] args, bool force = false)
        {
            // While ready, calls go straight to the main thread; until then they are queued and
            // sent by CheckEval.
            if (Source != null)
            {
                if (HandleEvaluateJavascript && Initialized)
                    Device.BeginInvokeOnMainThread(() => Eval(new WebViewJSArgs(functionName, args)));
                else
                    lock (webViewJSArgsItemsLock)
                        webViewJSArgsItems.Add(new WebViewJSArgs(functionName, args));
            }
            else if (force)
                lock (webViewJSArgsItemsLock)
                    webViewJSArgsItems.Add(new WebViewJSArgs(functionName, args));
        }

        private void HandleOnResume(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The animation restarts only if sleep found it running and it was not hidden
                // since.
                if (animationWasRunning)
                    ViewBase.StartActivityAnimation(Parent);
            });
        }

        private void HandleOnSleep(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // StopActivityAnimation reports whether an animation was running.
                animationWasRunning = ViewBase.StopActivityAnimation(Parent);
            });
        }

        public void RaiseNavigated(string url, bool pageError)
        {
            // pageError maps to a Failure result, which WebView_Navigated may answer with a
            // reload.
            this.WebView_Navigated(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource() { Url = url }, url, (pageError) ? WebNavigationResult.Failure : WebNavigationResult.Success));
        }

        public bool RaiseNavigating(string url)
        {
            WebNavigatingEventArgs eventArgs = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource() { Url = url }, url);
            this.WebView_Navigating(this, eventArgs);
            // True means the app handled the URL itself and the caller should not load it.
            return eventArgs.Cancel;
        }

        public void RaiseScrollDown(bool animated)
        {
            var handler = this.ScrollDown;
            if (handler != null)
                foreach (var d in handler.GetInvocationList())
                    ((EventHandler<bool>)d)(this, animated);
        }

        public void Reload()
        {
            // Only URL sources are reloaded, and only once the connection state is Connected; the
            // source is reassigned with the current service version.
            if (!disposed)
                if (Source is UrlWebViewSource urlWebViewSource)
                    App.ExecuteOnState(ConnectionStates.Connected, () => Source = urlWebViewSource.WithCurrentServiceVersion());
        }

        private void ShowActivity()
        {
            if (activityIsVisible)
                return;
            activityIsVisible = true;
            // The local copy keeps the continuation tied to this token even after the field is
            // replaced.
            var cancellationTokenSource = activityCancellationTokenSource = new CancellationTokenSource();
            // NotOnCanceled skips the start if HideActivity cancels within the delay, so quick
            // loads show no animation.
            Task.Delay(Base.UI.ANIMATION_ACTIVITY_DELAY, cancellationTokenSource.Token).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() => ViewBase.StartActivityAnimation(Parent));
            }, TaskContinuationOptions.NotOnCanceled);
        }

        private void HideActivity()
        {
            if (!activityIsVisible)
                return;
            activityIsVisible = false;
            try
            {
                // Errors here, such as an already disposed source, are ignored so the stop below
                // still runs.
                if (!activityCancellationTokenSource.IsCancellationRequested)
                    activityCancellationTokenSource.Cancel();
                activityCancellationTokenSource.Dispose();
            }
            catch { }
            Device.BeginInvokeOnMainThread(() => ViewBase.StopActivityAnimation(Parent));
            // Cleared so a later resume does not restart a hidden animation.
            animationWasRunning = false;
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            string url = null;
            // The cast expects a URL source, which RaiseNavigated always supplies.
            if ((url = ((UrlWebViewSource)e.Source).Url) == null)
                return;
            // URLs containing "/localhost" are ignored by both navigation handlers.
            if (url.IndexOf("/localhost", StringComparison.CurrentCultureIgnoreCase) != -1)
                return;
            // On success the view is shown, but the activity is hidden only for app pages that
            // match CheckUrl.
            if (e.Result == WebNavigationResult.Success)
            {
                IsVisible = true;
                if (CheckUrl(url))
                {
                    HideActivity();
                }
            }
            else if (activityIsVisible)
            {
                // A failed load while the activity is showing hides the view and reloads, so
                // retries go on until a load succeeds.
                IsVisible = false;
                Reload();
            }
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            string url = null;
            if ((url = e.Url) == null)
                return;
            if (url.IndexOf("/localhost", StringComparison.CurrentCultureIgnoreCase) != -1)
                return;
            // Throws on a relative or malformed URL.
            var uri = new Uri(url, UriKind.Absolute);
            if (uri.Scheme.Equals("xpc"))
            {
                // The bridge command runs on the main thread; its result or exception text goes
                // back to the page through EvaluateJavascript, queued if the view is not ready.
                Device.BeginInvokeOnMainThread(() =>
                    JSBridge.Instance.Execute(
                        uri,
                        args => EvaluateJavascript("onCommandSucceeded", new string[] { args }),
                        exception => EvaluateJavascript("onCommandFailed", new string[] { exception.ToString() })
                    )
                );
                // Cancelling stops the web view from trying to load the custom scheme.
                e.Cancel = true;
            }
            else if (uri.Scheme.Equals("mailto"))
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<WebView, Uri>(this, Messages.MESSAGE_LAUNCHEMAIL, uri));
                e.Cancel = true;
            }
            else if (uri.Scheme.Equals("sms"))
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<WebView, Uri>(this, Messages.MESSAGE_LAUNCHSMS, uri));
                e.Cancel = true;
            }
            else if (uri.Scheme.Equals("tel"))
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<WebView, Uri>(this, Messages.MESSAGE_LAUNCHTEL, uri));
                e.Cancel = true;
            }
            else if ((uri.Host?.Equals("maps.example") ?? false) && (uri.Query?.StartsWith("?q=") ?? false))
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<WebView, Uri>(this, Messages.MESSAGE_LAUNCHMAPS, uri));
                e.Cancel = true;
            }
            else if (CheckUrl(((UrlWebViewSource)e.Source).Url))
                    ShowActivity();
        }
    }
}

#pragma warning restore CS0067
#pragma warning restore 0108
