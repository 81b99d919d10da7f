/*
 * WebViewClient that reports navigation to the shared WebView control and tracks whether the
 * current page failed. OnPageStarted clears the pageError flag. The three error callbacks set it
 * and log only for requests not aimed at localhost. OnPageFinished then passes the URL and the
 * flag to RaiseNavigated. ShouldInterceptRequest lets the WebView's RaiseNavigating handler cancel
 * a request by answering with an empty 204 response in place of loading it.
 */
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;
using System;
using System.IO;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class WebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// Per-load error flag: it is reset by OnPageStarted, and OnPageFinished hands its value to
        /// the control.
        /// </summary>
        bool pageError = false;
        protected CALBEREL.SoldeTor.UI.Controls.WebView webView;

        public WebViewClient(CALBEREL.SoldeTor.UI.Controls.WebView webView)
        {
            this.webView = webView;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            // Raised before the base call, so the control sees the final error state as soon as
            // loading completes.
            webView.RaiseNavigated(url, this.pageError);
            base.OnPageFinished(view, url);
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            this.pageError = false;
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (!this.IsFromLocalHost(request))
            {
                // Logging goes through a lambda, so the message is built only when the logger
                // calls it.
                LogUncategorized.Instance.Write(() => $"WebViewClient.OnReceivedError: Description = [{error?.Description ?? "NULL"}]");
                this.pageError = true;
            }

            base.OnReceivedError(view, request, error);
        }

        public override void OnReceivedHttpError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            if (!this.IsFromLocalHost(request))
            {
                LogUncategorized.Instance.Write(() => $"WebViewClient.OnReceivedError: ReasonPhrase = [{errorResponse?.ReasonPhrase ?? "NULL"}], StatusCode = [{errorResponse?.StatusCode.ToString() ?? "NULL"}]");
                this.pageError = true;
            }

            base.OnReceivedHttpError(view, request, errorResponse);
        }

        public override void OnReceivedSslError(global::Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
            // SSL errors carry a URL string rather than a request, so the overload below is used.
            if (!this.IsFromLocalHost(error))
            {
                LogUncategorized.Instance.Write(() => $"WebViewClient.OnReceivedError: PrimaryError = [{error?.PrimaryError.ToString() ?? "NULL"}]");
                this.pageError = true;
            }

            base.OnReceivedSslError(view, handler, error);
        }

        /// <summary>
        /// A request with no URL counts as local, so its errors are neither logged nor flagged.
        /// </summary>
        bool IsFromLocalHost(IWebResourceRequest request)
        {
            return
                request?.Url == null
                || (string.Equals(request.Url.Host, "localhost", StringComparison.OrdinalIgnoreCase));
        }

        bool IsFromLocalHost(SslError error)
        {
            return
                error == null
                || error.Url == null
                || error.Url.IndexOf("/localhost", StringComparison.OrdinalIgnoreCase) != -1;
        }

        public override WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // Only adds a startup log entry for home-page requests; the request itself continues
            // through the checks below.
            if (request.Url.ToString().Contains("Mobile/Home"))
            {
                LogEntriesCollector.Instance.AddLogEntry(
                    LogEntriesCollector.AppStarting_Collection_Key,
                    "Start load home page",
                    "ShouldInterceptRequest",
                    116);
            }

            // A true result from RaiseNavigating cancels this request; Android calls this method
            // off the UI thread, so the navigating handler runs there too.
            if (this.webView.RaiseNavigating(request.Url.ToString()))
            {
                // https://stackoverflow.com/questions/7762079/cancelling-a-load-on-webview-in-android
                // better hand back empty response then null from the overriden android function: ShouldInterceptRequest
                // to have the webview show content that was there before
                return new WebResourceResponse("", "", 204, "No Content", null, Stream.Null);
            }

            // Requests that are not cancelled are left to the base client, which loads them
            // normally.
            return base.ShouldInterceptRequest(view, request);
        }
    }
}
