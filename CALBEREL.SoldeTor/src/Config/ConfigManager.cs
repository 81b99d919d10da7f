/*
 * Fetches a web client API URL from the server with a GET request, stores it in WebClientApiUrl,
 * and hands callers that URL resolved against RequestInfo.Uri. A one-slot semaphore lets one
 * lookup run at a time. It is taken before the cache check and released on the cached path, in the
 * success or failure callback, or in the catch block. A caller that waited behind a running
 * request then finds the stored value and skips the network.
 */
#region Using Directives

using System;
using System.Threading;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;

#endregion

namespace CALBEREL.SoldeTor.Config
{
	public class ConfigManager : RestManager, IConfigManager
	{
		private readonly SemaphoreSlim _startingSemaphore = new SemaphoreSlim(1, 1);

		static ConfigManager()
		{
			Instance = new ConfigManager();
		}

		private ConfigManager()
		{
			RestClient = new RestClient();
		}
		
		public static IConfigManager Instance { get; }

		public string WebClientApiUrl { get; private set; }

		public async void TryToGetWebClientApiUrl(Action<string> onGetWebClientApiUrlSucceeded, Action<Exception> onGetWebClientApiUrlFailed, bool forceToRenew = false)
		{
			try
			{
				await _startingSemaphore.WaitAsync();

				if (!string.IsNullOrEmpty(WebClientApiUrl) && !forceToRenew)
				{
					onGetWebClientApiUrlSucceeded?.Invoke(BuildWebApiUrl(WebClientApiUrl));
					_startingSemaphore.Release();
					return;
				}

				LogUncategorized.Instance.Write(() => $"GetWebClientApiUrl {RequestInfo.Uri}");

				RestClient.Execute<string>(
					"api/config/webclientapiurl",
					"GET",
					webClientApiUrl =>
					{
						// Stored before the semaphore is released, so the next waiting caller
						// takes the cached path.
						WebClientApiUrl = webClientApiUrl;
						_startingSemaphore.Release();
						onGetWebClientApiUrlSucceeded?.Invoke(BuildWebApiUrl(webClientApiUrl));
					},
					exception =>
					{
						onGetWebClientApiUrlFailed?.Invoke(exception);
						_startingSemaphore.Release();
					},
					false,
					false
				);
			}
			catch (Exception exception)
			{
				LogUncategorized.Instance.Write(() => "Fainl in GetWebClientApiUrl", exception);
				_startingSemaphore.Release();
			}
		}

		/// <summary>
		/// Combines url with the RequestInfo.Uri base by standard relative-URI rules, so an
		/// absolute url is kept as given; an empty or unresolvable url is logged and yields an
		/// empty string.
		/// </summary>
		public string BuildWebApiUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				LogUncategorized.Instance.Write(() => "WebClientUrl is empty");
			}
			else if (Uri.TryCreate(RequestInfo.Uri, url, out Uri uri))
			{
				return uri.ToString();
			}

			LogUncategorized.Instance.Write(() => $"WebClientUrl is invalid: {url}");
			return string.Empty;
		}
	}
}
