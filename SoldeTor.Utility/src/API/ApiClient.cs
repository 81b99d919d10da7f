/*
 * Wraps the server's REST web API for a mobile softphone, using Refit clients for configuration,
 * users, telephony, contacts, presence and health. StartApi must run first: it stores the base URL
 * and handler factory, checks that the server lists API version "1.0", and then builds one client
 * per service. Each client is kept in a nullable field behind a lazy property that rebuilds it
 * when the field is null. Most methods set that field to null after a TimeoutException, and some
 * do so after any exception, so the next call gets a fresh HttpClient. Server failures come either
 * as a Result enum in the reply or as an HttpResponseException whose Detail is parsed as that
 * enum; both are turned into typed exceptions with ToException. CleanUp cancels pending requests
 * and drops the telephony, contact and health clients.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using Refit;
using WebClientApi.Dto;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.RequestDtos;
using WebClientApi.Dto.Telephony.ReplyDtos;
using WebClientApi.Dto.User;
using SoldeTor.Environment.Core.Environment.Contracts;
using SoldeTor.Utility.ClientApiDtos;
using SoldeTor.Utility.Client;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.ClientApiDtos;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;
using SoldeTor.Utility.Server.API.V2;
using ExceptionApiSupportedVersionsUnknown = SoldeTor.Utility.Server.Exceptions.ExceptionApiSupportedVersionsUnknown;
using ExceptionApiVersionNotSupported = SoldeTor.Utility.Server.Exceptions.ExceptionApiVersionNotSupported;
using ExceptionApiWrongUserOrPassword = SoldeTor.Utility.Server.Exceptions.ExceptionWrongUserOrPassword;
using CallState = SoldeTor.Utility.Server.Models.CallState;
using SoftphoneState = WebClientApi.Dto.Telephony.SoftphoneState;
using SdpReceivedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.SdpReceivedEvent;
using PresenceChangedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.PresenceChangedEvent;
using TelephonyDeviceId = SoldeTor.Utility.Server.Models.TelephonyDeviceId;
using CallForwardingType = SoldeTor.Utility.Server.Models.CallForwardingType;
using GetTelephonyDeviceResult = SoldeTor.Utility.ClientApiDtos.GetTelephonyDeviceResult;
using GetCallForwardingResult = SoldeTor.Utility.ClientApiDtos.GetCallForwardingResult;
using GetParallelRingingResult = SoldeTor.Utility.ClientApiDtos.GetParallelRingingResult;
using SetParallelRingingResult = SoldeTor.Utility.ClientApiDtos.SetParallelRingingResult;

namespace SoldeTor.Utility.API
{
	// HttpHelper throws this one; inside the namespace so that SoldeTor.Utility.HttpResponseException does not hide it.
	using HttpResponseException = SoldeTor.Environment.Core.Environment.HttpResponseException;

	public class ApiClient : IApiClient
	{
		/// <summary>
		/// All timeouts below are in seconds and reach the handler factory through
		/// TimeSpan.FromSeconds, so HEALTH_API_TIMEOUT = 1 becomes a 1 second limit on health and
		/// ping calls.
		/// </summary>
		private const int HEALTH_API_TIMEOUT = 1;
		private const int DEFAULT_API_TIMEOUT = 5;
		/// <summary>
		/// TELEPHONY_API_TIMEOUT (15 s) applies to the main telephony client, which nearly every
		/// call-control method uses.
		/// </summary>
		private const int TELEPHONY_API_TIMEOUT = 15;
		/// <summary>
		/// ANSWER_API_TIMEOUT applies only to the separate client behind AnswerApi, so accepting a
		/// call has its own 6 second limit.
		/// </summary>
		private const int ANSWER_API_TIMEOUT = 6;
		private const int CONTACT_API_TIMEOUT = 15;
		private const int PRESENCE_API_TIMEOUT = 15;
		/// <summary>
		/// Declared as double because CreateHttpClient takes a double. It is used by
		/// TelephonyApiFaster, which serves only DisconnectAsyncApi with faster set and
		/// StartSdpRenegotiationAsync.
		/// </summary>
		private const double TELEPHONY_API_FASTER_TIMEOUT = 3;
		/// <summary>
		/// Compared by exact string equality against each entry of the server's
		/// SupportedApiVersions, so "1.0" matches only "1.0" and not "1" or "1.00".
		/// </summary>
		private const string CURRENT_API_VERSION = "1.0";
		
		/// <summary>
		/// Built only inside StartApi and read only by CheckSupportedVersions; unlike the other
		/// clients, it has no lazy property.
		/// </summary>
		private IConfigurationRestService _versionApi;
		
		private IContactRestService2 _contactApi;
		private SoldeTor.Utility.Server.API.V2.IPresenceRestService2 _presenceApi;
		private ITelephonyRestService2 _telephonyApi;
		/// <summary>
		/// Second client for the same softphone path with the 3 second timeout. It is cached and
		/// dropped independently of _telephonyApi.
		/// </summary>
		private ITelephonyRestService2 _telephonyApiFaster;
		private IHealthRestService _healthApi;

		private IUsersRestService2 _usersApi;


		/// <summary>
		/// StartApi does not create this client. The AnswerApi property builds it on the first
		/// AcceptApiAsync, and that method drops it after a timeout.
		/// </summary>
		private ITelephonyAnswer _answerApi;

		
		/// <summary>
		/// The paths are concatenated from _webServiceUrl on every read, so a client rebuilt after
		/// StartApi ran again with a new URL targets the new server.
		/// </summary>
		private string UsersApiPath => _webServiceUrl + "/api/v1.0/user";
		private string TelephonyApiPath => _webServiceUrl + "/api/v1.0/softphone";
		private string ContactApiPath => _webServiceUrl + "/api/v1.0/contact";
		private string PresenceApiPath => _webServiceUrl + "/api/v1.0/presence";
		private string HealthApiPath => _webServiceUrl + "/api/v1.0/health";
		
		/// <summary>
		/// Lazy accessor: it returns the cached client, or builds and stores a new one when the
		/// field is null, either because it was never built or because an error handler cleared it.
		/// The users client uses the unsecure handler because authentication happens before any
		/// token exists.
		/// </summary>
		private IUsersRestService2 UsersApi => _usersApi ?? (_usersApi = RestService.For<IUsersRestService2>(CreateUntrustedHttpClient(UsersApiPath)));
		/// <summary>
		/// These accessors use CreateHttpClient, whose handler asks _context for an access token.
		/// They depend on _webServiceUrl and _clientFactory, which StartApi sets.
		/// </summary>
		private ITelephonyRestService2 TelephonyApi => _telephonyApi ?? (_telephonyApi = RestService.For<ITelephonyRestService2>(CreateHttpClient(TelephonyApiPath, TELEPHONY_API_TIMEOUT)));
		private ITelephonyRestService2 TelephonyApiFaster => _telephonyApiFaster ?? (_telephonyApiFaster = RestService.For<ITelephonyRestService2>(CreateHttpClient(TelephonyApiPath, TELEPHONY_API_FASTER_TIMEOUT)));
		private IContactRestService2 ContactApi => _contactApi ?? (_contactApi = RestService.For<IContactRestService2>(CreateHttpClient(ContactApiPath, CONTACT_API_TIMEOUT)));
		private SoldeTor.Utility.Server.API.V2.IPresenceRestService2 PresenceApi => _presenceApi ?? (_presenceApi = RestService.For<SoldeTor.Utility.Server.API.V2.IPresenceRestService2>(CreateHttpClient(PresenceApiPath, PRESENCE_API_TIMEOUT)));
		private IHealthRestService HealthApi => _healthApi ?? (_healthApi = RestService.For<IHealthRestService>(CreateHttpClient(HealthApiPath, HEALTH_API_TIMEOUT)));
		private ITelephonyAnswer AnswerApi => _answerApi ?? (_answerApi = RestService.For<ITelephonyAnswer>(CreateHttpClient(TelephonyApiPath, ANSWER_API_TIMEOUT)));

		/// <summary>
		/// Set to true only at the end of a successful StartApi. CleanUp checks it and resets it to
		/// false.
		/// </summary>
		public bool IsApiStarted { get; private set; }

		/// <summary>
		/// Taken only in the private SetCallStateAsync, around starting the SetCallState request.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Set to false by a failed health check and back to true by RecheckApiConnection after a
		/// successful SignalRPing. Only that false-to-true change raises
		/// _context.InvokeApiIsConnected.
		/// </summary>
		private bool _isApiConnected;
		private readonly Guid _deviceId;
		private readonly IMobileDevice _clientInfo;
		private readonly ILogWithLevel _log;
		private readonly IServerCommunicationManagement _context;

		/// <summary>
		/// log and context are required and throw ArgumentNullException when null. clientInfo may
		/// be null; ApiOpenSoftphone then sends "Unknown".
		/// </summary>
		public ApiClient(IServerCommunicationManagement context, ILogWithLevel log, Guid deviceId, IMobileDevice clientInfo)
		{
			_log = log ?? throw new ArgumentNullException(nameof(log));
			_context = context ?? throw new ArgumentNullException(nameof(context));
			_deviceId = deviceId;
			_clientInfo = clientInfo;
		}


		/// <summary>
		/// Assigned in StartApi and read by the path properties and by the three-argument
		/// UnregisterPushSubscriptionApi overload.
		/// </summary>
		private string _webServiceUrl;
		private IHttpClientHandlerFactory _clientFactory;

		/// <summary>
		/// The order matters. The configuration client must exist before CheckSupportedVersions
		/// runs, and the service clients are built only after that check passes. If the check
		/// throws, the URL and factory are already stored but IsApiStarted is left unchanged.
		/// </summary>
		public async Task StartApi(string apiUrl, IHttpClientHandlerFactory clientFactory)
		{
			_log?.Info2("webServiceUrl:" + apiUrl);
			
			_webServiceUrl = apiUrl;
			_clientFactory = clientFactory;

			// Uses the unsecure handler because the version query is made before authentication.
			_versionApi = RestService.For<IConfigurationRestService>(
				CreateUntrustedHttpClient(_webServiceUrl + "/api/v1.0/configuration"));

			// Throws ExceptionApiSupportedVersionsUnknown when the query does not succeed, and
			// ExceptionApiVersionNotSupported when "1.0" is not listed.
			await CheckSupportedVersions();
			
			// The clients are rebuilt eagerly here and replace any earlier instances.
			// _telephonyApiFaster and _answerApi are not touched and keep whatever instance they
			// already had.
			_usersApi = RestService.For<IUsersRestService2>(CreateUntrustedHttpClient(UsersApiPath));
			_telephonyApi = RestService.For<ITelephonyRestService2>(CreateHttpClient(TelephonyApiPath, TELEPHONY_API_TIMEOUT));
			_contactApi = RestService.For<IContactRestService2>(CreateHttpClient(ContactApiPath, CONTACT_API_TIMEOUT));
			_presenceApi = RestService.For<SoldeTor.Utility.Server.API.V2.IPresenceRestService2>(CreateHttpClient(PresenceApiPath, PRESENCE_API_TIMEOUT));
			_healthApi = RestService.For<IHealthRestService>(CreateHttpClient(HealthApiPath, HEALTH_API_TIMEOUT));

			IsApiStarted = true;
			_isApiConnected = true;
		}

		/// <summary>
		/// The secure handler receives a callback that forwards its force flag to
		/// _context.GetAccessToken, so the token is fetched per request rather than fixed at build
		/// time. For example, timeOut 15 gives a 15 second handler timeout.
		/// </summary>
		private HttpClient CreateHttpClient(string url, double timeOut = DEFAULT_API_TIMEOUT)
		{
			var httpClient = new HttpClient(_clientFactory.CreateSecureHandler(force => _context.GetAccessToken(force), TimeSpan.FromSeconds(timeOut), true))
			{
				BaseAddress = new Uri(url)
			};

			return httpClient;
		}

		/// <summary>
		/// Handler without a token callback, with a 10 second default timeout. It serves the
		/// configuration and users endpoints.
		/// </summary>
		private HttpClient CreateUntrustedHttpClient(string url, int timeOut = 10)
		{
			return new HttpClient(_clientFactory.CreateUnSecureHandler(TimeSpan.FromSeconds(timeOut), true))
			{
				BaseAddress = new Uri(url)
			};
		}


		private async Task CheckSupportedVersions()
		{
			// GetVersion's Result must be Succeeded before the version list is trusted at all.
			var versions = await _versionApi.GetVersion();
			if (versions.Result != GetVersionInfoResult.Succeeded)
			{
				throw new ExceptionApiSupportedVersionsUnknown();
			}

			if (!IsCurrentVersionSupported(versions))
			{
				throw new ExceptionApiVersionNotSupported();
			}
		}

		/// <summary>
		/// A null DTO or a null SupportedApiVersions returns false, and so does an empty list,
		/// because Any finds no match. Either case makes CheckSupportedVersions report the version
		/// as unsupported.
		/// </summary>
		private bool IsCurrentVersionSupported(VersionDto version)
		{
			if (version?.SupportedApiVersions != null)
			{
				return version.SupportedApiVersions.Any(v => v == CURRENT_API_VERSION);
			}

			return false;
		}

		/// <summary>
		/// usersRest lets a caller authenticate against a client for another server, as the cleanup
		/// overload of UnregisterPushSubscriptionApi does. Without it the cached UsersApi is used.
		/// The reply's user guid and token data are copied into AuthenticateResponseDto.
		/// </summary>
		public async Task<AuthenticateResponseDto> ApiAuthenticate(string username, string password, string clientGuid,
			IUsersRestService2 usersRest = null)
		{
			// Start and end entries are collected under the app-starting key. The end entry is
			// written only when the call returns without throwing.
			LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key,
				$"Start WebClient-Api Authenticate");
			try
			{
				var authResponse = await (usersRest ?? UsersApi).AuthenticateMobileClient(new AuthenticateMobileClientRequest
				{
					AccountName = username,
					ClientGuid = clientGuid,
					Password = password
				});

				LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key,
					$"End WebClient-Api Authenticate");
				return new AuthenticateResponseDto
				{
					UserGuid = authResponse.UserData.Guid.ToGuid(),
					AccessToken = authResponse.TokenData.Token,
					RefreshToken = authResponse.TokenData.RefreshToken,
					RefreshTokenExpiresAt = authResponse.TokenData.RefreshTokenExpiresAt,
					AccessTokenExpiresAt = authResponse.TokenData.TokenExpiresAt
				};
			}
			catch (TimeoutException tout)
			{
				// A timeout clears the cached users client so the next attempt builds a new
				// HttpClient, and the timeout itself is still rethrown.
				_log?.Error2(tout);
				_usersApi = null;
				throw;
			}
			catch (ApiException apiexc)
			{
				_log?.Error2(apiexc);

				// Only HTTP 400 is mapped to ExceptionApiWrongUserOrPassword, with the
				// ApiException as inner exception. Every other status code is rethrown unchanged.
				if (apiexc.StatusCode == System.Net.HttpStatusCode.BadRequest)
				{
					throw new ExceptionApiWrongUserOrPassword("Authentication failed", apiexc);
				}

				throw;
			}
		}

		/// <summary>
		/// The refresh reply carries no user identity, so the userGuid supplied by the caller is
		/// copied into the result unchanged.
		/// </summary>
		public async Task<AuthenticateResponseDto> AuthenticateByRefreshToken(string accessToken, string refreshToken,
			string clientGuid, Guid userGuid)
		{
			try
			{
				var response = await UsersApi.RefreshToken(new RefreshTokenRequest
				{
					Token = accessToken,
					RefreshToken = refreshToken,
					SessionGuid = clientGuid
				});
				return new AuthenticateResponseDto
				{
					UserGuid = userGuid,
					AccessToken = response.Token,
					RefreshToken = response.RefreshToken,
					RefreshTokenExpiresAt = response.RefreshTokenExpiresAt,
					AccessTokenExpiresAt = response.TokenExpiresAt
				};
			}
			catch (TimeoutException tout)
			{
				_log?.Error2(tout);
				_usersApi = null;
				throw;
			}
		}

		/// <summary>
		/// Makes no server call and returns a new random Guid each time.
		/// </summary>
		public Task<Guid> ApiGetSessionGuid()
		{
			return Task.FromResult(Guid.NewGuid());
		}

		public async Task<OpenSoftphoneReplyDto> ApiOpenSoftphone()
		{
			try
			{
				// The reply is mapped with ToSoftphoneDto. A timeout clears the telephony client,
				// while other exceptions propagate and leave it in place.
				var reply = await TelephonyApi.OpenSoftphoneForMobile(new OpenSoftphoneForMobileRequest
				{
					ClientInfo = _clientInfo?.Info ?? "Unknown"
				});

				return reply.ToSoftphoneDto();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<bool> Hold(Guid callId)
		{
			try
			{
				var request = new HoldRequest {CallGuid = callId.ToString()};
				var reply = await TelephonyApi.Hold(request);

				// Returns true only when the reply is non-null and its Result is Succeeded. A null
				// reply or any other result returns false and does not throw.
				return reply?.Result == HoldResult.Succeeded;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<bool> UnHold(Guid callId)
		{
			try
			{
				var request = new UnholdRequest {CallGuid = callId.ToString()};
				var reply = await TelephonyApi.Unhold(request);
				// A failure is logged as a warning together with the result value, which is empty
				// in the message when the reply is null, before false is returned.
				if (reply?.Result != UnholdResult.Succeeded)
				{
					_log.Warn2($"Unholding is failed:{reply?.Result}");
				}

				return reply?.Result == UnholdResult.Succeeded;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<bool> SwapHold(Guid callIdConnected, Guid callIdOnHold)
		{
			// Built outside the try because building the request cannot time out.
			var request = new SwapHoldRequest
			{
				CallGuidConnected = callIdConnected.ToString(),
				CallGuidOnHold = callIdOnHold.ToString()
			};
			try
			{
				var response = await TelephonyApi.SwapHold(request);
				// Only Succeeded returns true. The listed failure results, and any value not
				// listed, fall through to return false.
				switch (response.Result)
				{
					case SwapHoldResult.Succeeded:
						return true;
					case SwapHoldResult.Failed:
					case SwapHoldResult.NotAuthenticated:
					case SwapHoldResult.CallNotFound:
					case SwapHoldResult.CallGuidIdMalformed:
					case SwapHoldResult.ContactServiceTimeout:
					case SwapHoldResult.TelephonyServiceNotAvailable:
					case SwapHoldResult.SubscriptionCannotBeCreated:
						break;
				}

				return false;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task BlindTransferAsync(Guid callId, string callNumber)
		{
			// Errors are gathered into except and thrown once after the try, so a failed Result in
			// the reply and an HTTP error share the same throw.
			Exception except = null;
			try
			{
				var request = new BlindTransferRequest
				{
					CallGuid = callId.ToString(),
					DestinationNumber = callNumber
				};
				var response = await TelephonyApi.BlindTransfer(request);
				// A reply whose Result is not Succeeded is turned into an exception by
				// ToException. If that returns null, the method completes without throwing.
				if (response.Result == BlindTransferResult.Succeeded) return;

				except = response.Result.ToException();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				
				
				// Enum.TryParse accepts a member name or a numeric string. For example, a Detail
				// equal to a BlindTransferResult member name maps to that member's exception,
				// while unparsable text is wrapped in ExceptionApi.
				if (Enum.TryParse(apiException.Detail, out BlindTransferResult result))
				{
					except = result.ToException();
				}
				else
				{
					except = new ExceptionApi(apiException);
				}
			}

			if (except != null)
			{
				throw except;
			}
		}

		/// <summary>
		/// Same flow as BlindTransferAsync, using RedirectResult both for the reply and for parsing
		/// Detail.
		/// </summary>
		public async Task RedirectAsync(Guid callId, string callNumber)
		{
			Exception except = null;
			try
			{
				var request = new RedirectRequest
				{
					CallGuid = callId.ToString(),
					DestinationNumber = callNumber
				};
				var response = await TelephonyApi.Redirect(request);
				if (response.Result == RedirectResult.Succeeded) return;

				except = response.Result.ToException();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				
				if (Enum.TryParse(apiException.Detail, out RedirectResult result))
				{
					except = result.ToException();
				}
				else
				{
					except = new ExceptionApi(apiException);
				}
			}

			if (except != null)
			{
				throw except;
			}
		}

		public async Task ApiCloseSoftphone()
		{
			try
			{
				// Sends an empty close request. A timeout clears the telephony client and is
				// rethrown.
				await TelephonyApi.CloseSoftphone(new CloseSoftphoneRequest());
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		/// <summary>
		/// Rejecting is a normal drop through DisconnectAsyncApi, using the 15 second client.
		/// </summary>
		public Task RejectApiAsync(Guid callId)
		{
			return DisconnectAsyncApi(callId);
		}

		public async Task AcceptApiAsync(Guid callId)
		{
			try
			{
				// Uses the 6 second answer client. Only _answerApi is cleared on a timeout, so the
				// main telephony client survives.
				await AnswerApi.Answer(new AnswerRequest {CallGuid = callId.ToString()});
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_answerApi = null;
				throw;
			}
		}

		public async Task<CallInfo[]> GetCallsAsync()
		{
			try
			{
				// Each call DTO is mapped with ToSoftphoneModel into a new array.
				var response = await TelephonyApi.GetCalls();
				return response.Select(c => c.ToSoftphoneModel()).ToArray();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw new GarveNixApiException("Requesting calls from server failed.");
			}
		}

		public async Task<CallInfo> GetCallAsync(Guid callGuid)
		{
			try
			{
				// GetCall and GetCallState both take a GetCallRequest carrying the call guid as a
				// string.
				var request = new GetCallRequest {CallGuid = callGuid.ToString()};
				var response = await TelephonyApi.GetCall(request);
				return response.ToSoftphoneModel();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<CallState> GetCallStateAsync(Guid callGuid)
		{
			try
			{
				var request = new GetCallRequest {CallGuid = callGuid.ToString()};
				var response = await TelephonyApi.GetCallState(request);
				return response.ToSoftphoneModel();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<SoftphoneState> GetSoftphoneState()
		{
			// Every path that reaches the check below assigns e, either from the reply's Result or
			// from the parsed HTTP error.
			Exception e;
			try
			{
				var response = await TelephonyApi.GetSoftphoneState();
				if (response.Result == GetSoftphoneStateResult.Succeeded)
					return response.SoftphoneState.ToSoftphoneDto();

				e = response.Result.ToException();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				
				// A Detail that parses as GetSoftphoneStateResult yields that result's exception.
				// Any other Detail is wrapped in ExceptionApi.
				e = Enum.TryParse(apiException.Detail, out GetSoftphoneStateResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}

			if (e != null)
			{
				throw e;
			}

			// Reached only when ToException returned null, so the method still fails with a plain
			// ExceptionApi instead of returning a state.
			throw new ExceptionApi();
		}

		/// <summary>
		/// faster selects the 3 second client instead of the 15 second one. On a timeout, only the
		/// client that was actually used is cleared.
		/// </summary>
		public async Task DisconnectAsyncApi(Guid callId, bool faster = false)
		{
			Exception except = null;
			try
			{
				var request = new DropRequest {CallGuid = callId.ToString()};
				if (faster)
					await TelephonyApiFaster.Drop(request);
				else
					await TelephonyApi.Drop(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				if (faster)
					_telephonyApiFaster = null;
				else
					_telephonyApi = null;

				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				// Detail is parsed as DropResult and mapped the same way as in the transfer
				// methods. A failed drop therefore surfaces as the exception chosen by
				// ToException.
				if (Enum.TryParse(apiException.Detail, out DropResult result))
				{
					except = result.ToException();
				}
				else
				{
					except = new ExceptionApi(apiException);
				}
			}

			if (except != null)
			{
				throw except;
			}
		}

		public async Task SetCallStateAsync(Guid callId, CallState callState)
		{
			// The request is built once so that the retry after a timeout sends the same call guid
			// and state.
			var request = new SetCallStateRequest
			{
				CallGuid = callId.ToString(),
				State = callState.ToClientApiDto()
			};
			try
			{
				await SetCallStateAsync(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp,
					$"callId:{callId}, callState:{callState}. Retrying by timeout of {nameof(SetCallStateAsync)}");
				// The single retry passes throwIfTimeout false to the private overload.
				await SetCallStateAsync(request, false);
			}
		}

		/// <summary>
		/// Logs the call and state, then starts the request while holding _lock and returns its
		/// task for the caller to await.
		/// </summary>
		private Task SetCallStateAsync(SetCallStateRequest request, bool throwIfTimeout = true)
		{
			try
			{
				_log?.Info2($"callId:{request.CallGuid}, callState:{request.State}");
				lock (_lock)
				{
					return TelephonyApi.SetCallState(request);
				}
			}
			catch (TimeoutException texp)
			{
				// When starting the request throws a TimeoutException, the telephony client is
				// cleared and the exception is rethrown only if throwIfTimeout is true. Any other
				// exception is logged, and a completed task is returned.
				_log?.Error2(texp);
				_telephonyApi = null;
				if (throwIfTimeout) throw;
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
			}

			return Task.CompletedTask;
		}

		public async Task SendWebRtcOfferAsync(Guid callId, Guid eventId, string sdp, string error)
		{
			_log?.Info2();
			// IsError is true exactly when error is non-null, so an empty error string still
			// reports an error. A null sdp or error is sent as an empty string.
			var request = new SendWebRtcOfferRequest
			{
				EventGuid = eventId.ToString(),
				CallGuid = callId.ToString(),
				IsError = (error != null),
				Error = error ?? string.Empty,
				SdpData = sdp ?? string.Empty
			};
			try
			{
				await TelephonyApi.SendWebRtcOffer(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task SendWebRtcAnswerAsync(InboundCallInitializedEvent e, string sdp, string error)
		{
			_log?.Info2();
			// Takes the event guid and call id from the inbound-call event. Otherwise it behaves
			// like the overload that takes raw ids.
			var request = new SendWebRtcAnswerRequest
			{
				EventGuid = e.EventGuid.ToString(),
				CallGuid = e.CallId.ToString(),
				IsError = (error != null),
				Error = error ?? string.Empty,
				SdpData = sdp ?? string.Empty
			};
			try
			{
				await TelephonyApi.SendWebRtcAnswer(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task SendWebRtcAnswerAsync(Guid incomingCallInitializedEventId, Guid callId, string sdp, string error)
		{
			_log?.Info2();
			// Same request as the event-based overload, built from explicit ids.
			var request = new SendWebRtcAnswerRequest
			{
				EventGuid = incomingCallInitializedEventId.ToString(),
				CallGuid = callId.ToString(),
				IsError = (error != null),
				Error = error ?? string.Empty,
				SdpData = sdp ?? string.Empty
			};
			try
			{
				await TelephonyApi.SendWebRtcAnswer(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<string> StartSdpRenegotiationAsync(string sdp, Guid callId)
		{
			var request = new StartSdpRenegotiationRequest
			{
				CallGuid = callId.ToString(),
				SdpData = sdp
			};
			try
			{
				// Uses the 3 second client and returns the reply's SdpDataXcc, or null when the
				// reply is null.
				var reply = await TelephonyApiFaster.StartSdpRenegotiation(request);
				return reply?.SdpDataXcc;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<Guid> DialApiAsync(string number)
		{
			try
			{
				// Each dial sends a newly generated ClientRequestGuid.
				var response = await TelephonyApi.Dial(new DialRequest
				{
					Number = number,
					ClientRequestGuid = Guid.NewGuid().ToString()
				});

				_log?.Info2("response.CallId:" + response.CallGuid);
				// Guid.Parse throws FormatException when the reply's CallGuid is not a guid. That
				// error is not caught here.
				return Guid.Parse(response.CallGuid);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task KeepSoftphoneAliveAsync()
		{
			try
			{
				await TelephonyApi.KeepSoftphoneAlive();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task AddCallLogEntry(Guid callGuid, string logEntry)
		{
			try
			{
				// Entries for Guid.Empty are skipped silently and never reach the server.
				if (!callGuid.Equals(Guid.Empty) && this.TelephonyApi != null)
				{
					// The entry is prefixed with the UTC time and a newline. For example,
					// "14:03:07.215 => " is followed by a line break and then the text.
					await TelephonyApi.AddCallLogEntry(new AddCallLogEntryRequest
					{
						CallGuid = callGuid.ToString(),
						LogEntry = $"{DateTime.UtcNow:HH:mm:ss.fff} => {System.Environment.NewLine}{logEntry}"
					});
				}
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task CloseAllSoftphonesAsync()
		{
			try
			{
				// The user id and device id are read only for the log line and are not sent in the
				// request.
				var userId = _context.UserId;
				_log?.Info2($"userGuid:{userId}, _deviceId:{_deviceId}");
				await TelephonyApi.CloseAllSoftphones();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task RegisterPushSubscriptionApi(string pushSubscriptionId)
		{
			_log?.Info2("PushSubscriptionId:" + pushSubscriptionId);
			try
			{
				// The platform is always sent as MobilePlatforms.iOS cast to a byte.
				var request = new RegisterPushSubscriptionRequest
				{
					Platform = (byte) MobilePlatforms.iOS,
					SubscriptionId = pushSubscriptionId
				};

				await TelephonyApi.RegisterPushSubscription(request);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task UnregisterPushSubscriptionApi(string pushSubscriptionId)
		{
			try
			{
				// Uses the cached telephony client and the current token. Any failure clears that
				// client and is rethrown.
				_log?.Info2("PushSubscriptionId:" + pushSubscriptionId);
				var request = new UnregisterPushSubscriptionRequest
				{
					Platform = (byte) MobilePlatforms.iOS,
					SubscriptionId = pushSubscriptionId
				};

				await TelephonyApi.UnregisterPushSubscription(request);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
		}

		public Task UnregisterPushSubscriptionApi(string pushSubscriptionId, string userName, string password,
			string clientGuid)
		{
			// Delegates to the explicit-server overload, using the URL and handler factory stored
			// by StartApi.
			return UnregisterPushSubscriptionApi(_webServiceUrl, _clientFactory, pushSubscriptionId, userName, password, clientGuid);
		}

		/// <summary>
		/// Same as above for a server and handler factory given by the caller, e.g. after logout.
		/// </summary>
		public async Task UnregisterPushSubscriptionApi(string webServiceUrl, IHttpClientHandlerFactory clientFactory,
			string pushSubscriptionId, string userName, string password, string clientGuid)
		{
			try
			{
				// Builds throwaway users and telephony clients for the given server instead of the
				// cached ones. It first logs in with the credentials to get a token, then gives
				// the telephony handler a callback that always returns that token and ignores its
				// force flag.
				var apiUrl = webServiceUrl + "/api/v1.0";
				var usersApi = RestService.For<IUsersRestService2>(new HttpClient(clientFactory.CreateUnSecureHandler(TimeSpan.FromSeconds(10), true))
				{
					BaseAddress = new Uri(apiUrl + "/user")
				});
				var token = await ApiAuthenticate(userName, password, clientGuid, usersApi);
				var telephoneApi = RestService.For<ITelephonyRestService2>(new HttpClient(clientFactory.CreateSecureHandler(force => Task.FromResult(token?.AccessToken), TimeSpan.FromSeconds(DEFAULT_API_TIMEOUT), true))
				{
					BaseAddress = new Uri(apiUrl + "/softphone")
				});
				var request = new UnregisterPushSubscriptionRequest
				{
					Platform = (byte) MobilePlatforms.iOS,
					SubscriptionId = pushSubscriptionId
				};

				await telephoneApi.UnregisterPushSubscription(request);
			}
			catch (Exception exp)
			{
				// Failures are logged and rethrown, and no cached client field is cleared here.
				_log?.Error2(exp);
				throw;
			}
		}

		public async Task ConfirmSdpReceivedApi(SdpReceivedEvent e, string error)
		{
			// The IsError and Error rules match the WebRTC offer and answer requests, but no SDP
			// data is sent.
			var request = new ConfirmSdpReceivedRequest
			{
				EventGuid = e.EventGuid.ToString(),
				CallGuid = e.CallId.ToString(),
				IsError = (error != null),
				Error = error ?? string.Empty
			};
			try
			{
				await TelephonyApi.ConfirmSdpReceived(request);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<bool> ResetSoftphoneAsync()
		{
			try
			{
				// Returns true only for ResetUserResult.Succeeded. Any exception clears the
				// telephony client and is rethrown.
				var response = await TelephonyApi.ResetUser();
				return response.Result == ResetUserResult.Succeeded;
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
		}

		
		public async Task<StartConsultationReplyModel> StartConsultationAsync(string number, Guid callId)
		{
			var request = new StartConsultationRequest
			{
				CallGuid = callId.ToString(),
				DestinationNumber = number,
				ClientRequestGuid = Guid.Empty.ToString()
			};


			StartConsultationReplyModel replyModel = null;
			try
			{
				// A result that ToException maps to an exception is thrown inside the try, so it
				// reaches the catch blocks below like any transport error.
				var reply = await TelephonyApi.StartConsultation(request);
				var exception = reply.Result.ToException();
				if (exception != null) throw exception;

				replyModel = reply.ToSoftphoneModel();
			}
			catch (ExceptionApi exp)
			{
				_log?.Error2(exp, $"StartConsultation result: {exp.GetType()}");
				throw;
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
			
			return replyModel;
		}

		public async Task<bool> ConsultationTransfer(Guid heldCallId, Guid consultedCallId)
		{
			try
			{
				var request = new ConsultationTransferRequest
				{
					CallGuidConsultation = consultedCallId.ToString(),
					CallGuidOnHold = heldCallId.ToString()
				};
				var reply = await TelephonyApi.ConsultationTransfer(request);

				// ThrowIfNotSucceeded handles failed results first. The method then returns
				// whether the result equals Succeeded.
				reply.Result.ThrowIfNotSucceeded();

				return reply.Result == ConsultationTransferResult.Succeeded;
			}
			catch (ExceptionApi exp)
			{
				_log?.Error2(exp, $"Consultation Transfer result: {exp.GetType()}");
				throw;
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<ActiveTelephonyDevice> GetActiveTelephonyDeviceAsync()
		{
			Exception except;
			try
			{
				var result = await TelephonyApi.GetActiveTelephonyDevice();
				return result.ToSoftphoneModelClass();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				// Unlike most methods, an unparsable Detail becomes UnknownApiException rather
				// than ExceptionApi.
				except = Enum.TryParse(apiException.Detail, out GetTelephonyDeviceResult result)
					? result.ToException()
					: new UnknownApiException(apiException);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}

			if (except != null)
			{
				throw except;
			}

			// Reached only when ToException returned null for the parsed result.
			return null;
		}

		/// <summary>
		/// retrieve devices available for call forwarding from ClientApi-Service. Requires the REST-API call "GetTelephonyDevices" for supporting of this call.
		/// </summary>
		/// <returns>A List containing all available device for call forwarding.</returns>
		public async Task<(int numberOfRowsFromWhole, TelephonyDeviceId activTelephonyDeviceId, SoldeTor.Utility.Server.Models.TelephonyDevice[] devices)> GetTelephonyDevicesAsync()
		{
			try
			{
				var reply = await TelephonyApi.GetTelephonyDevices();
				// The first tuple element is reply.Result cast to int. The active device id and
				// each device are mapped with ToSoftphoneModelClass.
				return ((int) reply.Result, reply.ActiveDeviceId.ToSoftphoneModelClass(), reply.Devices.Select(d => d.ToSoftphoneModelClass()).ToArray());
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				// A Detail that parses as GetTelephonyDeviceResult causes the original
				// HttpResponseException to be rethrown unchanged. Any other Detail is replaced by
				// UnknownApiException.
				if (!Enum.TryParse(apiException.Detail, out GetTelephonyDeviceResult _))
				{
					throw new UnknownApiException(apiException);
				}

				throw;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<MDTOGetCallForwardingsReply> GetCallForwardingsAsync(TelephonyDeviceId deviceId)
		{
			Exception except;
			try
			{
				// The model device id is converted with ToClientApiDto before it is sent.
				var request = new GetCallForwardingsRequest {DeviceId = deviceId.ToClientApiDto()};
				var reply = await TelephonyApi.GetCallForwardings(request);
				return reply.ToSoftphoneModelClass();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				// The Detail is parsed as GetCallForwardingResult. A parsed value maps to its
				// exception, and anything else is wrapped in ExceptionApi.
				except = Enum.TryParse(apiException.Detail, out GetCallForwardingResult result) ? result.ToException() : new ExceptionApi(apiException);
			}

			if (except != null)
			{
				throw except;
			}

			return null;
		}

		public async Task SetCallForwardingAsync(TelephonyDeviceId deviceId, string callNumber,
			CallForwardingType callForwardingType)
		{
			Exception except = null;
			try
			{
				// The device id and the forwarding type are both converted to their client API DTO
				// forms.
				var request = new SetCallForwardingRequest
				{
					DeviceId = deviceId.ToClientApiDto(),
					CallNumber = callNumber,
					Type = callForwardingType.ToClientApiDto()
				};
				var response = await TelephonyApi.SetCallForwarding(request);
				if (response.Result == SetCallForwardingResult.Succeeded) return;

				except = response.Result.ToException();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				except = Enum.TryParse(apiException.Detail, out SetCallForwardingResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}

			if (except != null)
			{
				throw except;
			}
		}

		public async Task SetCallForwardingFollowMeAsync(TelephonyDeviceId deviceId, bool followMe)
		{
			Exception except = null;
			try
			{
				// The follow-me reply is checked against SetCallForwardingResult, and Detail is
				// parsed into the same enum.
				var request = new SetCallForwardingFollowMeRequest
				{
					DeviceId = deviceId.ToClientApiDto(),
					FollowMe = followMe
				};
				var response = await TelephonyApi.SetCallForwardingFollowMe(request);
				if (response.Result == SetCallForwardingResult.Succeeded) return;

				except = response.Result.ToException();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				except = Enum.TryParse(apiException.Detail, out SetCallForwardingResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}

			if (except != null)
			{
				throw except;
			}
		}

		public async Task<SoldeTor.Utility.Server.Models.SetActiveTelephonyDeviceResult> SetActiveTelephonyDeviceAsync(TelephonyDeviceId deviceId)
		{
			var request = new SetActiveTelephonyDeviceRequest {DeviceId = deviceId.ToClientApiDto()};
			try
			{
				var response = await TelephonyApi.SetActiveTelephonyDevice(request);
				// A null response counts as Succeeded. Otherwise the DTO result is mapped to the
				// model enum and returned, so failed results come back as values rather than
				// exceptions.
				return response == null ? SoldeTor.Utility.Server.Models.SetActiveTelephonyDeviceResult.Succeeded : response.Result.ToSoftphoneModelClass();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				// Same rule as GetTelephonyDevicesAsync: an unparsable Detail becomes
				// UnknownApiException, and a parsable one rethrows the original exception.
				if (!Enum.TryParse(apiException.Detail, out SoldeTor.Utility.ClientApiDtos.SetActiveTelephonyDeviceResult _))
				{
					throw new UnknownApiException(apiException);
				}

				throw;
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public async Task<ContactLite> GetContactItemLiteAsync(Guid userOrContactGuid)
		{
			Exception e;
			
			try
			{
				var request = new GetContactItemLiteRequest {ContactGuid = userOrContactGuid.ToString()};
				var result = await ContactApi.GetContactItemLite(request);

				// Only Succeeded returns a mapped contact. Any other result is turned into an
				// exception by ToException.
				if (result.Result == GetContactItemLiteResult.Succeeded)
				{
					return result.ContactItem.ToSoftphoneModelClass();
				}

				e = result.Result.ToException();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out GetContactItemLiteResult result) ? result.ToException() : new ExceptionApi(apiException);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_contactApi = null;
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			return null;
		}

		public async Task<System.Collections.Generic.List<ContactLite>> GetContactListLiteAsync()
		{
			Exception e = null;
			
			try
			{
				var result = await ContactApi.GetContactsLite();
				if (result.Result != GetContactListResult.Succeeded)
				{
					e = result.Result.ToException();
				}

				// Each contact is mapped with ToSoftphoneModelClass, and a null ContactList
				// returns null.
				return result.ContactList?.Select(c => c.ToSoftphoneModelClass()).ToList();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out SetCallForwardingResult result) ? result.ToException() : new ExceptionApi(apiException);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_contactApi = null;
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			return null;
		}

		public async Task<byte[]> GetContactPhotoAsync(Guid contactGuid)
		{
			Exception e;
			try
			{
				// The hash is always sent as "none" here, while GetAvatarAsync sends "none" only
				// when the caller's hash is empty.
				var request = new GetContactPhotoRequest {ContactGuid = contactGuid.ToString(), HashValue = "none"};
				var result = await ContactApi.GetContactPhoto(request);
				if (result.Result != GetContactPhotoResult.Succeeded)
				{
					e = result.Result.ToException();
				}

				// The Base64 photo is decoded to bytes, and an empty or null photo gives null.
				// Invalid Base64 throws FormatException, which the general catch turns into
				// ExceptionApi after clearing the contact client.
				return !string.IsNullOrEmpty(result.Photo) ? Convert.FromBase64String(result.Photo) : null;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out GetContactPhotoResult result) ? result.ToException() : new ExceptionApi(apiException);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_contactApi = null;
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			return null;
		}

		public async Task<GetAvatarResult> GetAvatarAsync(string id, string hash)
		{
			Exception e;
			
			try
			{
				var request = new GetContactPhotoRequest {ContactGuid = id, HashValue = string.IsNullOrEmpty(hash) ? "none" : hash};
				// ConfigureAwait(false) lets the rest of the method run without returning to the
				// caller's synchronization context.
				var result = await ContactApi.GetContactPhoto(request).ConfigureAwait(false);
				// Failed and UserNotFound become exceptions, ContactNotFound returns NotFound, and
				// NotAllowed returns HasNoPhoto. Succeeded returns IsUpToDate when the server says
				// the hash is current, Success with decoded bytes when a photo is present, and
				// HasNoPhoto otherwise. Unknown results also return HasNoPhoto.
				switch (result.Result)
				{
					case GetContactPhotoResult.Failed:
					case GetContactPhotoResult.UserNotFound:
						e = result.Result.ToException();
						break;
					case GetContactPhotoResult.ContactNotFound:
						return new GetAvatarResult(GetAvatarResult.Result_t.NotFound, null);
					case GetContactPhotoResult.NotAllowed:
						return new GetAvatarResult(GetAvatarResult.Result_t.HasNoPhoto, null);
					case GetContactPhotoResult.Succeeded:
					{
						if (result.IsUpToDate)
						{
							return new GetAvatarResult(GetAvatarResult.Result_t.IsUpToDate, null);
						}

						if (result.HasPhoto && !string.IsNullOrEmpty(result.Photo))
						{
							return new GetAvatarResult(GetAvatarResult.Result_t.Success, Convert.FromBase64String(result.Photo));
						}

						return new GetAvatarResult(GetAvatarResult.Result_t.HasNoPhoto, null);
					}
					default:
						return new GetAvatarResult(GetAvatarResult.Result_t.HasNoPhoto, null);
				}
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out GetContactPhotoResult result) ? result.ToException() : new ExceptionApi(apiException);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				_contactApi = null;
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			// Reached only when ToException returned null for Failed or UserNotFound.
			return null;
		}

		public async Task<PresenceChangedEvent> SubscribePresenceAsync(ContactLite contactLite)
		{
			Exception e;
			try
			{
				// contactLite.Id must be a guid. Otherwise Guid.Parse throws, and the general
				// catch below rewraps the error as ExceptionApi.
				var observedUserGuid = Guid.Parse(contactLite.Id);
				var request = new SubscribePresenceRequest
				{
					ExpirationInMinutes = 12,
					ObservedUserGuid = observedUserGuid.ToString(),
					ObservedXmppAddress = string.Empty
				};
				var response = await PresenceApi.SubscribePresence(request);
				if (response.Result == SubscribePresenceResult.Succeeded)
				{
					// On success, the reply is packaged as a PresenceChangedEvent carrying the
					// subscription id and the mapped presence item.
					var result = new PresenceChangedEvent
					{
						SubscriptionId = response.SubscriptionId,
						PresenceItem = response.PresenceItem.ToSoftphoneDto()
					};
					return result;
				}

				e = response.Result.ToException();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out SubscribePresenceResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}

			catch (Exception exp)
			{
				_log?.Error2(exp);
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			return null;
		}

		public async Task<bool> UnsubscribePresenceAsync(ulong subscriptionId)
		{
			Exception e;
			try
			{
				var request = new UnsubscribePresenceRequest {SubscriptionId = subscriptionId};
				var response = await PresenceApi.UnsubscribePresence(request);
				// Returns true on Succeeded. A failed result is thrown as its mapped exception,
				// and false is reached only when ToException gives null.
				if (response.Result == UnsubscribePresenceResult.Succeeded)
				{
					return true;
				}

				e = response.Result.ToException();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out UnsubscribePresenceResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}
			catch (Exception exp)
			{
				_log?.Error2(exp);
				e = new ExceptionApi(exp.Message, exp);
			}

			if (e != null)
			{
				throw e;
			}

			return false;
		}

		public async Task<bool> GetParallelRingingAsync()
		{
			Exception e;

			try
			{
				var result = await TelephonyApi.GetParallelRinging();
				if (result.Result != GetParallelRingingResult.Succeeded)
				{
					e = result.Result.ToException();
				}

				// Returns the reply's ParallelRingingEnabled flag.
				return result.ParallelRingingEnabled;
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				e = Enum.TryParse(apiException.Detail, out GetParallelRingingResult result) ? result.ToException() : new ExceptionApi(apiException);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}

			if (e != null)
			{
				throw e;
			}

			return false;
		}

		public async Task SetParallelRingingAsync(bool enabled)
		{
			Exception except = null;
			try
			{
				// Follows the same success-or-throw flow as the call forwarding setters, using
				// SetParallelRingingResult.
				var request = new SetParallelRingingRequest
				{
					ParallelRingingEnabled = enabled
				};
				var response = await TelephonyApi.SetParallelRinging(request);
				if (response.Result == SetParallelRingingResult.Succeeded) return;

				except = response.Result.ToException();
			}
			catch (HttpResponseException apiException)
			{
				_log?.Error2(apiException);
				except = Enum.TryParse(apiException.Detail, out SetParallelRingingResult result)
					? result.ToException()
					: new ExceptionApi(apiException);
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}

			if (except != null)
			{
				throw except;
			}
		}

		public async Task SignalRPing()
		{
			try
			{
				// Sends this device's id to the health ping with the 1 second timeout. On success
				// the connection flag is rechecked.
				await HealthApi.Ping(_deviceId);
				RecheckApiConnection();
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_healthApi = null;
				throw;
			}
		}

		/// <summary>
		/// Raises InvokeApiIsConnected only on the change from disconnected to connected. Repeated
		/// successful pings while connected do nothing.
		/// </summary>
		private void RecheckApiConnection()
		{
			if (!_isApiConnected)
			{
				_isApiConnected = true;
				_context.InvokeApiIsConnected();
			}
		}

		public async Task<bool> IsApiConnected()
		{
			try
			{
				_log?.Info2("Try Api healthcheck");
				// A successful health check returns true but does not set _isApiConnected back to
				// true; only SignalRPing does that.
				await HealthApi.HealthCheck();
				_log?.Info2("Api healthcheck succeeded");
				return true;
			}
			catch (Exception ex)
			{
				_log?.Error2(ex, "Api healthcheck failed");
				_healthApi = null;
				_isApiConnected = false;
				return false;
			}
		}

		/// <summary>
		/// Same as IsApiConnected, but it also returns the caught exception for the caller to
		/// inspect. The exception is null on success.
		/// </summary>
		public async Task<(bool isConnected, Exception exception)> IsApiConnectedWithExceptionDetails()
		{
			try
			{
				_log?.Info2("Try Api healthcheck");
				await HealthApi.HealthCheck();
				_log?.Info2("Api healthcheck succeeded");
				return (true, null);
			}
			catch (Exception ex)
			{
				_log?.Error2(ex, "Api healthcheck failed");
				_healthApi = null;
				_isApiConnected = false;
				return (false, ex);
			}
		}

		public async Task TelephonyPong(Guid eventGuid)
		{
			try
			{
				// Confirms a server ping event, always reporting the client as "Mobile".
				await TelephonyApi.ConfirmPingReceived(new ConfirmPingReceivedRequest
				{
					EventGuid = eventGuid.ToString(),
					ClientInfo = "Mobile"
				});
			}
			catch (TimeoutException texp)
			{
				_log?.Error2(texp);
				_telephonyApi = null;
				throw;
			}
		}

		public void CleanUp()
		{
			_log?.Info2("CleanUp");
			// Does nothing unless StartApi completed, and resets the flag first so a second call
			// also does nothing.
			if (!IsApiStarted) return;

			IsApiStarted = false;

			// Each client is cancelled in its own try so that one failure does not skip the rest.
			// The lazy properties build a client if its field is null, so this may create one just
			// to cancel it.
			try
			{
				TelephonyApi?.Client?.CancelPendingRequests();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp, "Cleaning TelephonyApi failed");
			}
			
			try
			{
				ContactApi?.Client?.CancelPendingRequests();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp, "Cleaning ContactApi failed");
			}

			try
			{
				HealthApi?.Client?.CancelPendingRequests();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp, "Cleaning HealthApi failed");
			}

			
			try
			{
				UsersApi?.Client?.CancelPendingRequests();
			}
			catch (Exception exp)
			{
				_log?.Error2(exp, "Cleaning UsersApi failed");
			}

			// Only the contact, telephony and health clients are dropped here. The users,
			// presence, answer and faster telephony clients stay cached.
			_contactApi = null;
			_telephonyApi = null;
			_healthApi = null;
		}
	}
}
