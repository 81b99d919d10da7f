/*
 * Draws the shared WebView element with a native Android WebView that has JavaScript and DOM
 * storage enabled. The WebView exposes a "jsBridge" object that page scripts can call. Command
 * URIs from the page go to JSBridge on the main thread, and results come back through
 * onCommandSucceeded or onCommandFailed. The renderer subscribes to MessagingCenter messages to
 * run scripts in its own element and to toggle scrolling, and it handles the element's ScrollDown
 * event. Cleanup removes these hooks when the element is replaced or the renderer is disposed. The
 * source is loaded on each element change and on each Source property change.
 */
using System;
using Xamarin.Forms;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using Android.Views;
using Android.Graphics;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.Android.UI.Controls;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Platform.Android;
using WebViewOption = CALBEREL.SoldeTor.UI.Controls.WebViewOptions;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CALBEREL.SoldeTor.UI.Controls.WebView), typeof(CALBEREL.SoldeTor.Android.UI.Controls.WebViewRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
	public class WebViewJavascriptInterface : Java.Lang.Object
	{
		[global::Android.Webkit.JavascriptInterface]
		[Java.Interop.Export]
		public void callxpc(string uri)
		{
			// JavascriptInterface methods run on a WebView background thread, so the work is moved
			// to the main thread. A string that is not an absolute URI makes the Uri constructor
			// throw there.
			Device.BeginInvokeOnMainThread(() =>
				CALBEREL.SoldeTor.Net.JSBridge.Instance.Execute(new Uri(uri, UriKind.Absolute),
					onExecuteSucceeded: (args) => NavigationManager.Instance.EvaluateJavascript("onCommandSucceeded", new[] { args }),
					onExecuteFailed: (exception) => NavigationManager.Instance.EvaluateJavascript("onCommandFailed", new[] { exception.ToString() })));
		}

		[global::Android.Webkit.JavascriptInterface]
		[Java.Interop.Export]
		public void shouldEndEditing(bool shouldEndEditing)
		{
			// The page's flag is stored in the static App.ShouldEndEditing.
			App.ShouldEndEditing = shouldEndEditing;
		}
	}

	public class WebViewRenderer : ViewRenderer<CALBEREL.SoldeTor.UI.Controls.WebView, global::Android.Webkit.WebView>, global::Android.Views.View.IOnLongClickListener, global::Android.Views.View.IOnTouchListener
	{
		global::Android.Content.Context context;
		float density;
		bool disposed;
		/// <summary>
		/// Stays false while OnElementChanged runs, so LoadSource does nothing until the native
		/// control and subscriptions are set up.
		/// </summary>
		bool loadSource;
		/// <summary>
		/// Starts false and is changed only by MESSAGE_SCROLLENABLED. While it is false, OnTouch
		/// swallows move events.
		/// </summary>
		bool scrollEnabled;

		public WebViewRenderer(global::Android.Content.Context context) : base(context)
		{
			this.context = context;
			// Assumes the context is an Activity; any other context makes this line throw.
			this.density = (Context as global::Android.App.Activity).Resources.DisplayMetrics.Density;
			this.disposed = false;
			this.loadSource = false;
			this.scrollEnabled = false;
		}

		/// <summary>
		/// Each step is guarded on its own, so one failure does not skip the others. The element
		/// itself is also disposed.
		/// </summary>
		void Cleanup(CALBEREL.SoldeTor.UI.Controls.WebView element)
		{
			try { MessagingCenter.Unsubscribe<CALBEREL.SoldeTor.UI.Controls.WebView, string>(this, Messages.MESSAGE_EVAL); }
			catch { }

			try { MessagingCenter.Unsubscribe<CALBEREL.SoldeTor.Net.IJSBridge, bool>(this, Messages.MESSAGE_SCROLLENABLED); }
			catch { }

			try { element.ScrollDown -= WebViewRenderer_ScrollDown; }
			catch { }

			try { element.Dispose(); }
			catch { }
		}

		/// <summary>
		/// The disposed flag makes Cleanup run at most once, even if Dispose is called again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				this.disposed = true;

				if (disposing)
					this.Cleanup(this.Element);
			}

			base.Dispose(disposing);
		}

		void LoadSource()
		{
			if (this.disposed || !this.loadSource)
				return;

			if (this.Element?.Source is HtmlWebViewSource)
			{
				var htmlWebViewSource = this.Element.Source as HtmlWebViewSource;
				// HTML is loaded with its BaseUrl so relative links in it resolve against that
				// address.
				this.Control.LoadDataWithBaseURL(htmlWebViewSource.BaseUrl, htmlWebViewSource.Html, "text/html", "UTF-8", null);
			}
			else
			if (this.Element?.Source is UrlWebViewSource)
			{
				var urlWebViewSource = this.Element.Source as UrlWebViewSource;
				this.Control.LoadUrl(urlWebViewSource.Url);
			}
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<CALBEREL.SoldeTor.UI.Controls.WebView> e)
		{
			this.loadSource = false;

			base.OnElementChanged(e);

			// The native WebView is created once and reused across element changes. Its
			// WebViewClient is built with the first new element.
			if (this.Control == null)
			{
				var webView = new global::Android.Webkit.WebView(this.context);
				webView.Settings.DomStorageEnabled = true;
				webView.Settings.UserAgentString = "SoldeTorAndroid";
				webView.SetWebViewClient(new WebViewClient(e.NewElement));
				webView.Settings.JavaScriptEnabled = true;
				webView.AddJavascriptInterface(new WebViewJavascriptInterface(), "jsBridge");
				webView.LongClickable = true;
				webView.SetOnLongClickListener(this);
				webView.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
				this.SetNativeControl(webView);
			}

			if (e.OldElement != null)
			{
				this.Cleanup(e.OldElement);
			}

			if (e.NewElement != null)
			{
				// Without AutoSize, scroll bars are hidden and OnTouch is installed to block drag
				// scrolling.
				if ((this.Element.Options & WebViewOption.AutoSize) != WebViewOption.AutoSize)
				{
					this.Control.HorizontalScrollBarEnabled = this.Control.VerticalScrollBarEnabled = false;
					this.Control.SetOnTouchListener(this);
				}

				this.Element.ScrollDown += WebViewRenderer_ScrollDown;
				MessagingCenter.Subscribe<CALBEREL.SoldeTor.UI.Controls.WebView, string>(this, Messages.MESSAGE_EVAL, (webView, script) =>
				{
					// The eval message reaches every renderer, and each one runs only scripts
					// addressed to its own element.
					if (webView != this.Element)
						return;

					if (this.disposed)
					{
						LogUncategorized.Instance.Write(() => "WebViewRenderer.Eval: webView.Source = [" + ((webView?.Source as UrlWebViewSource)?.Url ?? "NULL") + "], script = [" + (script ?? "NULL") + "]: webView already disposed");
						return;
					}

					try
					{
						this.Control.EvaluateJavascript(script, null);
					}
					catch (Exception ex)
					{
						LogUncategorized.Instance.Write(() => "WebViewRenderer.Eval: webView.Source = [" + ((webView?.Source as UrlWebViewSource)?.Url ?? "NULL") + "], script = [" + (script ?? "NULL") + "]. EvaluateJavascript failed", ex);
					}
				}, null);
				// The scroll flag is not tied to an element, so every subscribed renderer takes
				// the new value.
				MessagingCenter.Subscribe<CALBEREL.SoldeTor.Net.IJSBridge, bool>(this, Messages.MESSAGE_SCROLLENABLED, (sender, scrollEnabled) => this.scrollEnabled = scrollEnabled);
			}

			this.loadSource = true;
			this.LoadSource();
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);

			if (e.PropertyName == CALBEREL.SoldeTor.UI.Controls.WebView.SourceProperty.PropertyName)
				this.LoadSource();
		}

		/// <summary>
		/// Returning true consumes the long press, so the WebView's own long-press handling does
		/// not run.
		/// </summary>
		public bool OnLongClick(global::Android.Views.View v)
		{
			return true;
		}

		/// <summary>
		/// Only Move is consumed while scrolling is off, so taps still reach the page.
		/// </summary>
		public bool OnTouch(global::Android.Views.View sender, MotionEvent e)
		{
			if (!this.scrollEnabled)
				return e.Action == MotionEventActions.Move;

			return false;
		}

		void WebViewRenderer_ScrollDown(object sender, bool animated)
		{
			var webView = this.Control;
			// ContentHeight is multiplied by the screen density to get pixels, so 1000 × 2.5
			// scrolls to y = 2500.
			webView?.ScrollTo(0, (int)(webView.ContentHeight * this.density));
		}
	}
}
