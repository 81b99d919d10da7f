using CALBEREL.GUI.Framework;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Config;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Settings;
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using SoldeTor.Utility.Server;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Manager for web app authentication.
	/// </summary>
	public class AuthManager : RestManager, IAuthManager
	{
		/// <summary>
		/// Set once in the static constructor; all subscribers to the events below attach to this
		/// one shared instance.
		/// </summary>
		private static readonly IAuthManager instance;

		/// <summary>
		/// Triggered when authentication starts.
		/// </summary>
		public event EventHandler OnAuthenticate;

		/// <summary>
		/// Triggered when authentication has succeeded.
		/// </summary>
		public event EventHandler<AuthenticateResponse> OnAuthenticateSucceeded;

		/// <summary>
		/// Triggered when authentication has failed.
		/// </summary>
		public event EventHandler<Exception> OnAuthenticateFailed;

		static AuthManager()
		{
			instance = new AuthManager();
		}

		private AuthManager()
		{
		}

		/// <summary>
		/// Gets the singleton.
		/// </summary>
		public static IAuthManager Instance
		{
			get
			{
				return instance;
			}
		}

		#region IAuthManager members

		/// <see cref="IAuthManager.Authenticate"/>
		public void Authenticate(Action<AuthenticateResponse> onAuthenticateSucceeded, Action<Exception> onAuthenticateFailed)
		{
			// Collect Information
			LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start Authenticating", "Authenticate", 45);

			// Log verbose
			LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}");

			// Check user name.
			if (string.IsNullOrWhiteSpace(Settings.Settings.WebAppCredentialUserName))
			{
				// Log error.
				LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.{nameof(WebAppCredentialUserNameException)}");

				// Handle exception.
				AuthenticateFailed(onAuthenticateFailed, new WebAppCredentialUserNameException());

				// Stops before any event or request; the failure is reported asynchronously on the
				// main thread through AuthenticateFailed.
				return;
			}

			// Check url.
			if (string.IsNullOrWhiteSpace(Settings.Settings.WebAppUrl))
			{
				// Log error.
				LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.{nameof(WebAppUrlException)}");

				// Handle exception.
				AuthenticateFailed(onAuthenticateFailed, new WebAppUrlException());

				return;
			}

			// Log verbose
			LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.{nameof(OnAuthenticate)}");

			// Trigger OnAuthenticate event
			Device.BeginInvokeOnMainThread(() =>
			{
				// Copies the delegate to a local so an unsubscribe between the null check and the
				// loop cannot cause a null reference.
				EventHandler onAuthenticate = OnAuthenticate;
				if (onAuthenticate != null)
				{
					// Invoking each handler separately matches a multicast call; an exception in
					// one handler still stops the handlers after it.
					foreach (EventHandler eventHandle in onAuthenticate.GetInvocationList())
						eventHandle(this, EventArgs.Empty);
				};
			});

			// Log verbose
			LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.Credentials");

			// Collect information
			LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start auth ModelApi", "Authenticate", 76);

			// Request authentication with the app version.
			RestClient.Execute(
				"api/auth/credentials",
				"POST",
				new { VersionInformation.Instance.Version },
				(AuthenticateResponse response) =>
				{
					// Collect information
					LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End auth ModelApi", "Authenticate", 87);

					// Remember service version.
					VersionInformation.Instance.ServiceVersion = response.ServiceVersion;

					// Remember web api url.
					ServerCommunicationManagement.Instance.SetWebServiceUrl(ConfigManager.Instance.BuildWebApiUrl(response.WebClientApiUrl));

					// Check for proper result.					
					if (response.ValidationResult != FRWCredentialsValidationResult.Authorized)
					{
						// Log verbose
						LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.Credentials.{nameof(OnAuthenticateFailed)}");

						// Handle with error result.
						AuthenticateFailed(onAuthenticateFailed, new AuthenticateException(response.ValidationResult));
					}
					else
					{
						// Log verbose
						LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.Credentials.{nameof(OnAuthenticateSucceeded)}");

						// Trigger OnAuthenticate event
						Device.BeginInvokeOnMainThread(() =>
						{
							// Notify callback delegate.
							onAuthenticateSucceeded?.Invoke(response);

							// Notify callback event handlers.
							EventHandler<AuthenticateResponse> succeededHandler = OnAuthenticateSucceeded;
							// The callback delegate runs before the event handlers, so callers of
							// Authenticate see success first.
							if (succeededHandler != null)
							{
								foreach (EventHandler<AuthenticateResponse> eventHandle in succeededHandler.GetInvocationList())
									eventHandle(this, response);
							};
						});
					} // Else
				},
				(exception) =>
				{
					// Log error.
					LogLogin.Instance.Write(() => $"{nameof(AuthManager)}.{nameof(Authenticate)}.Credentials.{nameof(Exception)}", exception);

					// Handle exception.
					AuthenticateFailed(onAuthenticateFailed, exception);
				},
				true,
				1,
				true); // Call Api
		}

		/// <summary>
		/// Handles authentication. Logs error and calls callback action and event.
		/// </summary>
		/// <param name="onAuthenticateFailed">Specifies the callback action.</param>
		/// <param name="exception">Specifies the exception to handle.</param>
		private void AuthenticateFailed(Action<Exception> onAuthenticateFailed, Exception exception)
		{
			// Trigger OnAuthenticate event
			Device.BeginInvokeOnMainThread(() =>
			{
				// Notify callback delegate.
				onAuthenticateFailed?.Invoke(exception);

				// Notify callback event handlers.
				EventHandler<Exception> failedHandler = OnAuthenticateFailed;
				// Same local-copy pattern as OnAuthenticate; the failure callback runs before the
				// event handlers.
				if (failedHandler != null)
				{
					foreach (EventHandler<Exception> eventHandle in failedHandler.GetInvocationList())
						eventHandle(this, exception);
				};
			});
		}

		/// <see cref="IAuthManager.DisposeSession"/>
		public void DisposeSession(
			Action onDisposeSessionSucceeded = null,
			Action<Exception> onDisposeSessionFailed = null)
		{
			// Covers only exceptions thrown synchronously while starting the request; asynchronous
			// failures reach onDisposeSessionFailed through RestClient.
			try
			{
				// Both callbacks may be null because they default to null; RestClient then
				// receives null handlers.
				RestClient.Execute(
					"api/auth/credentials/DisposeSession",
					"DELETE",
					onDisposeSessionSucceeded,
					onDisposeSessionFailed,
					false);
			}
			catch (Exception exception)
			{
				// Trigger OnAuthenticate event
				Device.BeginInvokeOnMainThread(() =>
				{
					// Notify callback delegate.
					onDisposeSessionFailed?.Invoke(exception);
				});
			}
		}

		#endregion
	}
}
