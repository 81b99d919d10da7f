using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Net;
using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Specifies the behaviour of the web app authentication manager.
	/// </summary>
	public interface IAuthManager : IRestManager, IDisposable
	{
		/// <summary>
		/// Triggered when authentication starts.
		/// </summary>
		event EventHandler OnAuthenticate;

		/// <summary>
		/// Triggered when authentication has succeeded.
		/// </summary>
		event EventHandler<AuthenticateResponse> OnAuthenticateSucceeded;

		/// <summary>
		/// Triggered when authentication has failed.
		/// </summary>
		event EventHandler<Exception> OnAuthenticateFailed;

		/// <summary>
		/// Authenticates with the configured web app credentials.
		/// </summary>
		/// <param name="onAuthenticateSucceeded">The callback action, which will be called when the authentication has been successful.</param>
		/// <param name="onAuthenticateFailed">The callback action, which will be called when the authentication has not been successful.</param>
		void Authenticate(Action<AuthenticateResponse> onAuthenticateSucceeded, Action<Exception> onAuthenticateFailed);

		/// <summary>
		/// Disposes the current session.
		/// </summary>
		/// <param name="onDisposeSessionSucceeded">The callback action, which will be called when the session has been disposed.</param>
		/// <param name="onDisposeSessionFailed">The callback action, which will be called when the session could not be disposed.</param>
		void DisposeSession(Action onDisposeSessionSucceeded = null, Action<Exception> onDisposeSessionFailed = null);
	}
}
