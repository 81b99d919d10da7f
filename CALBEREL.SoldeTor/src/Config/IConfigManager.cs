using CALBEREL.SoldeTor.Net;
using System;

namespace CALBEREL.SoldeTor.Config
{
	/// <summary>
	/// Specifies the behaviour of the configuration manager.
	/// </summary>
	public interface IConfigManager : IRestManager, IDisposable
	{
		/// <summary>
		/// Tries to get the web client api url.
		/// </summary>
		/// <param name="onGetWebClientApiUrlSucceeded">The callback action, which will be called with the url when the query has been successful.</param>
		/// <param name="onGetWebClientApiUrlFailed">The callback action, which will be called when the query has not been successful.</param>
		/// <param name="forceToRenew">Specifies whether the url has to be requested again.</param>
		void TryToGetWebClientApiUrl(Action<string> onGetWebClientApiUrlSucceeded, Action<Exception> onGetWebClientApiUrlFailed, bool forceToRenew = false);

		/// <summary>
		/// Builds the web api url for the given url.
		/// </summary>
		/// <param name="url">Specifies the url to build the web api url from.</param>
		/// <returns>Returns the web api url.</returns>
		string BuildWebApiUrl(string url);

		/// <summary>
		/// Gets the web client api url.
		/// </summary>
		string WebClientApiUrl { get; }
	}
}
