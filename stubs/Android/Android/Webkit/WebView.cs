// Stand-in for Android.Webkit: a web view that loads pages over .NET's HttpClient, reports to its client, keeps the scripts it is sent and lets the host call its JavaScript interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute { }

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool DatabaseEnabled { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool BuiltInZoomControls { get; set; }
		/// <summary>
		/// This stub defaults to false; Android defaults to true.
		/// </summary>
		public bool DisplayZoomControls { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0 Mobile Safari/537.36";
		public int TextZoom { get; set; } = 100;
		/// <summary>
		/// This stub defaults to AlwaysAllow (0); Android's WebView defaults to NeverAllow from API
		/// 21.
		/// </summary>
		public MixedContentHandling MixedContentMode { get; set; }
		/// <summary>
		/// This stub defaults to 0, which is not Default; Android defaults to LOAD_DEFAULT (-1).
		/// </summary>
		public CacheModes CacheMode { get; set; }
	}

	public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }
	public enum CacheModes { Default = -1, NoCache = 2, CacheElseNetwork = 1 }

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
		string Method { get; }
		bool IsForMainFrame { get; }
		IDictionary<string, string> RequestHeaders { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
		public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, Stream data) : this(mimeType, encoding, data) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; ResponseHeaders = responseHeaders; }
		public string MimeType { get; }
		public string Encoding { get; }
		public Stream Data { get; }
		public int StatusCode { get; } = 200;
		public string ReasonPhrase { get; } = "OK";
		public IDictionary<string, string> ResponseHeaders { get; }
	}

	public class WebResourceError : Java.Lang.Object
	{
		public WebResourceError(ClientError errorCode, string description) { ErrorCode = errorCode; Description = description; }
		public ClientError ErrorCode { get; }
		public string Description { get; }
	}

	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, FailedSslHandshake = -11, BadUrl = -12 }

	public class SslErrorHandler : Java.Lang.Object
	{
		public bool? Proceeded { get; private set; }
		public void Proceed() => Proceeded = true;
		public void Cancel() => Proceeded = false;
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
		public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
	}

	public class WebChromeClient : Java.Lang.Object { }

	/// <summary>The phone's cookie store shared by all web views.</summary>
	public class CookieManager : Java.Lang.Object
	{
		readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();
		public static CookieManager Instance { get; } = new CookieManager();
		public bool AcceptCookie { get; private set; } = true;
		public void SetAcceptCookie(bool accept) => AcceptCookie = accept;
		/// <summary>
		/// This stub ignores the setting; Android stores it for each web view.
		/// </summary>
		public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }

		static string HostOf(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url;

		public void SetCookie(string url, string value)
		{
			if (!AcceptCookie || string.IsNullOrEmpty(value)) return;
			// This stub keeps only the name=value pair and keys it by exact host. Domain, Path,
			// Expires and the other attributes are ignored, while Android matches domains and
			// paths and drops expired cookies.
			var pair = value.Split(';')[0];
			var eq = pair.IndexOf('=');
			if (eq <= 0) return;
			lock (cookies)
			{
				if (!cookies.TryGetValue(HostOf(url), out var jar)) cookies[HostOf(url)] = jar = new Dictionary<string, string>();
				jar[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
		}

		public string GetCookie(string url)
		{
			lock (cookies) return cookies.TryGetValue(HostOf(url), out var jar) && jar.Count > 0 ? string.Join("; ", jar.Select(p => p.Key + "=" + p.Value)) : null;
		}

		/// <summary>
		/// This stub never calls the callback; Android reports the result to it.
		/// </summary>
		public void RemoveAllCookies(IValueCallback callback) { lock (cookies) cookies.Clear(); }
		public void RemoveAllCookie() { lock (cookies) cookies.Clear(); }
		public void Flush() { }
	}

	public class WebView : Android.Widget.AbsoluteLayout
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
		readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
		readonly List<string> scripts = new List<string>();
		WebViewClient client = new WebViewClient();
		string pendingUrl;

		public WebView(Context context) : base(context) { }
		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string OriginalUrl { get; private set; }
		public string Title { get; private set; }
		/// <summary>The page text last loaded (what the stand-in shows instead of rendering it).</summary>
		public string PageContent { get; private set; }
		public int ContentHeight { get; set; }
		public float Scale => Context.Resources.DisplayMetrics.Density;
		public bool IsLoading { get; private set; }
		/// <summary>The scripts the app sent into the page, in order.</summary>
		public IReadOnlyList<string> EvaluatedScripts { get { lock (scripts) return scripts.ToList(); } }
		public WebViewClient WebViewClient => client;
		public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => interfaces;
		public Task LastLoad { get; private set; } = Task.CompletedTask;

		public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();
		public void SetWebChromeClient(WebChromeClient client) { }
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
		public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
		public void StopLoading() => IsLoading = false;
		public void Reload() => LoadUrl(Url);
		/// <summary>
		/// This stub keeps no history, so it always returns false and GoBack does nothing; Android
		/// navigates its back list.
		/// </summary>
		public bool CanGoBack() => false;
		public void GoBack() { }
		public void ClearCache(bool includeDiskFiles) { }
		public void ClearHistory() { }
		public void OnPause() { }
		public void OnResume() { }
		public void Destroy() { }

		/// <summary>
		/// This stub runs no script, and the callback always receives the string "null"; Android
		/// passes the script's result as JSON.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			lock (scripts) scripts.Add(script);
			Android.Host.AndroidHost.Record("javascript", script);
			if (resultCallback != null) Android.Host.AndroidHost.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
		}

		/// <summary>
		/// This stub calls OnPageStarted and OnPageFinished synchronously inside this call and
		/// ignores historyUrl; Android reports them later on the UI thread.
		/// </summary>
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			pendingUrl = Url = baseUrl ?? "about:blank";
			PageContent = data;
			client.OnPageStarted(this, Url, null);
			client.OnPageFinished(this, Url);
		}

		public void LoadData(string data, string mimeType, string encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

		public void LoadUrl(string url) => LoadUrl(url, null);

		/// <summary>Like a real web view, the load commits (the address changes, OnPageStarted) only once a response comes; an intercepted 204 (No Content) commits nothing.</summary>
		public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
		{
			pendingUrl = url;
			IsLoading = true;
			var request = new Request(url, additionalHttpHeaders);
			LastLoad = Task.Run(async () =>
			{
				WebResourceResponse intercepted = null;
				try { intercepted = client.ShouldInterceptRequest(this, request); } catch { }
				if (intercepted?.StatusCode == 204)
				{
					Android.Host.AndroidHost.Post(() => { if (pendingUrl == url) { pendingUrl = Url; IsLoading = false; } });
					return;
				}
				if (intercepted != null)
				{
					var text = intercepted.Data == null ? string.Empty : await new StreamReader(intercepted.Data).ReadToEndAsync();
					Android.Host.AndroidHost.Post(() => Finish(url, text, intercepted.StatusCode >= 400 ? intercepted : null, null));
					return;
				}
				if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				{
					Android.Host.AndroidHost.Post(() => Finish(url, null, null, new WebResourceError(ClientError.BadUrl, "net::ERR_UNKNOWN_URL_SCHEME")));
					return;
				}
				try
				{
					using var message = new HttpRequestMessage(HttpMethod.Get, url);
					message.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
					var cookie = CookieManager.Instance.GetCookie(url);
					if (cookie != null) message.Headers.TryAddWithoutValidation("Cookie", cookie);
					if (additionalHttpHeaders != null) foreach (var h in additionalHttpHeaders) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using var response = await http.SendAsync(message);
					if (response.Headers.TryGetValues("Set-Cookie", out var setCookies)) foreach (var c in setCookies) CookieManager.Instance.SetCookie(url, c);
					var body = await response.Content.ReadAsStringAsync();
					var error = (int)response.StatusCode >= 400 ? new WebResourceResponse(response.Content.Headers.ContentType?.MediaType, "UTF-8", (int)response.StatusCode, response.ReasonPhrase, null, new MemoryStream(Encoding.UTF8.GetBytes(body))) : null;
					Android.Host.AndroidHost.Post(() => Finish(url, body, error, null));
				}
				catch (HttpRequestException e) when (e.InnerException is System.Security.Authentication.AuthenticationException)
				{
					Android.Host.AndroidHost.Post(() => Finish(url, null, null, null, () => client.OnReceivedSslError(this, new SslErrorHandler(), new Android.Net.Http.SslError(3, url))));
				}
				catch (Exception e)
				{
					Android.Host.AndroidHost.Post(() => Finish(url, null, null, new WebResourceError(ClientError.Connect, e.Message)));
				}
			});
		}

		void Finish(string url, string content, WebResourceResponse httpError, WebResourceError error, Action sslError = null)
		{
			if (pendingUrl != url) return;
			OriginalUrl = Url = url;
			client.OnPageStarted(this, url, null);
			sslError?.Invoke();
			PageContent = content;
			var request = new Request(url, null);
			if (error != null) client.OnReceivedError(this, request, error);
			if (httpError != null) client.OnReceivedHttpError(this, request, httpError);
			IsLoading = false;
			client.OnPageFinished(this, url);
		}

		/// <summary>The page's JavaScript calls a method of an interface the app added (what window.name.method(...) does).</summary>
		public object CallJavascriptInterface(string name, string method, params object[] args)
		{
			if (!interfaces.TryGetValue(name, out var target)) throw new InvalidOperationException($"No JavaScript interface '{name}'.");
			var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(x => (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? (x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null ? x.Name : null)) == method && x.GetParameters().Length == args.Length)
				?? throw new InvalidOperationException($"Interface '{name}' exports no '{method}'.");
			return m.Invoke(target, args);
		}

		sealed class Request : Java.Lang.Object, IWebResourceRequest
		{
			public Request(string url, IDictionary<string, string> headers) { Url = Android.Net.Uri.Parse(url); RequestHeaders = headers ?? new Dictionary<string, string>(); }
			public Android.Net.Uri Url { get; }
			public string Method => "GET";
			public bool IsForMainFrame => true;
			public IDictionary<string, string> RequestHeaders { get; }
		}
	}
}

namespace Android.Widget
{
	public class AbsoluteLayout : Android.Views.ViewGroup
	{
		public AbsoluteLayout(Android.Content.Context context) : base(context) { }
	}
}
