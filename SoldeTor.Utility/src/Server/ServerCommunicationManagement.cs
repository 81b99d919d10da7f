/*
 * Runs the connection to a web service as a process-wide singleton. It keeps the service URL in
 * memory, falling back to storage, and picks an HTTP handler factory from the known host the URL
 * contains. It starts in a fixed order: API client, then user login and session, then the event
 * hub. One semaphore serializes starting and a status field tracks it; failures that leave the
 * status at Error are retried after a delay through a cancellable loop with a small attempt
 * budget. Stop, URL changes and CleanUp cancel that loop and tear down the API client and hub.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using Microsoft.AspNetCore.Http.Connections.Client;
using SoldeTor.Environment.Core.Environment.Contracts;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Client;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server.Models;
using SoldeTor.Utility.Storage;

namespace SoldeTor.Utility.Server
{
    public class ServerCommunicationManagement : IServerCommunicationManagement
    {
        private const string WEB_SERVICE_URL_KEY =
            "ServerCommunicationManagement.WebServiceUrl";

        /// <summary>
        /// Milliseconds waited after a failed start attempt before the next one.
        /// </summary>
        private const int NEXT_TRY_TO_START_DELAY = 1000;

        public event Action ApiInitialized;
        public event Action ApiIsConnected;

        private readonly ILogWithLevel _log;
        private readonly IUserService _userService;
        private readonly IApiClient _apiClient;
        private readonly IEventHub _eventHub;
        private readonly Guid _deviceGuid;
        private readonly IStorageManagement _storageManagement;
        /// <summary>
        /// Replaced on each public TryToStarting call; cancelling it ends the pending retry chain
        /// of the previous call.
        /// </summary>
        private CancellationTokenSource _startingTaskCancellationTokenSource;
        private string _webServiceUrl;

        /// <summary>
        /// Single permit shared by TryToStarting's reset step and StartAsync, so only one start
        /// sequence runs at a time and a reset waits for a running start to finish.
        /// </summary>
        private readonly SemaphoreSlim _startingSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only Error triggers a retry; Started together with a started API client lets an unforced
        /// start be skipped.
        /// </summary>
        private ServerCommunicationStatus _state;
        /// <summary>
        /// Attempt budget: reset to 3 and decremented before each attempt, which allows two
        /// attempts per TryToStarting call.
        /// </summary>
        private int _startingTaskCount = 3;

        private string WebServiceUrl
        {
            get => _webServiceUrl;
            // Every assignment also reclassifies Server, so the handler choice follows the URL;
            // RecognizeServer lowercases the value, so it must not be null.
            set
            {
                _webServiceUrl = value;
                Server = RecognizeServer(value);
            }
        }

        /// <summary>
        /// Checks the lowercased URL against fixed host substrings in order; the first match wins,
        /// and anything else, including an empty string, maps to Unknown.
        /// </summary>
        private NamedServer RecognizeServer(string serverUrl)
        {
            string lower = serverUrl.ToLower();

            if (lower.Contains(".hostone.example"))
                return NamedServer.Server1;
            if (lower.Contains("hosttwo.example"))
                return NamedServer.Server2;
            if (lower.Contains("hostthree.example"))
                return NamedServer.Server3;
            if (lower.Contains("hostfour.example"))
                return NamedServer.Server4;

            return NamedServer.Unknown;
        }

        public NamedServer Server { get; private set; }

        /// <summary>
        /// Set once by Init or InitApiClient; later calls to either keep the existing instance.
        /// </summary>
        public static ServerCommunicationManagement Instance { get; private set; }

        /// <summary>
        /// Full constructor: adds the user service and storage on top of the basic constructor.
        /// </summary>
        private ServerCommunicationManagement(IUserService userService, Guid deviceGuid, ILogWithLevel log,
            IStorageManagement storageManagement, IMobileDevice clientInfo) : this(deviceGuid, log, clientInfo)
        {
            _userService = userService;
            _storageManagement = storageManagement;
        }

        /// <summary>
        /// Creates the API client and event hub bound to this instance, then sets TLS 1.2 and turns
        /// off Expect: 100-continue on ServicePointManager, which affects every connection in the
        /// process.
        /// </summary>
        private ServerCommunicationManagement(Guid deviceGuid, ILogWithLevel log, IMobileDevice clientInfo)
        {
            log.Info($"ServerCommunicationManagement ctor. DeviceId {deviceGuid}");
            _log = log;
            _deviceGuid = deviceGuid;
            _apiClient = new ApiClient(this, log, deviceGuid, clientInfo);
            _eventHub = new Hub.EventHub(this, deviceGuid, log);
            //Use TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            System.Net.ServicePointManager.Expect100Continue = false;
        }

        /// <summary>
        /// Switching of a ServerCommunicationManagement instance
        /// </summary>
        public static void Init(IUserService userService, Guid deviceGuid, ILogWithLevel log,
            IStorageManagement storageManagement, IMobileDevice clientInfo)
        {
            // The first initializer wins: a second Init, even with other arguments, is ignored.
            if (Instance != null)
                return;
            Instance = new ServerCommunicationManagement(userService, deviceGuid, log, storageManagement, clientInfo);
        }

        /// <summary>
        /// Init an ServerCommunicationManagement instance to set up an ApiClient which works with an anonym session to call uptionAuthorize-Api, e.g. TestConnection-method.
        /// Other Hub will not be initialized.
        /// </summary>
        public static void InitApiClient(Guid deviceGuid, ILogWithLevel log, IMobileDevice clientInfo = null)
        {
            if (Instance != null)
                return;
            // Without a user service, SessionId and UserId log an error and return Guid.Empty.
            Instance = new ServerCommunicationManagement(deviceGuid, log, clientInfo);
        }

        public Guid SessionId
        {
            get
            {
                // An empty session is logged as an error but still returned, so callers must check
                // for Guid.Empty.
                if (_userService == null || _userService.SessionId.Equals(Guid.Empty))
                    _log.Error(new Exception("***********SessionId is Empty***********"));

                return _userService?.SessionId ?? Guid.Empty;
            }
        }

        public Guid UserId
        {
            get
            {
                if (_userService == null || _userService.UserId.Equals(Guid.Empty))
                    _log.Error(new Exception("***********UserId is Empty***********"));

                return _userService?.UserId ?? Guid.Empty;
            }
        }

        public IApiClient ApiClient => _apiClient;

        public IEventHub EventHub => _eventHub;

        public Guid DeviceGuid => _deviceGuid;

        /// <summary>
        /// Tokens are requested for this device by passing its Guid as a string.
        /// </summary>
        public Task<string> GetAccessToken(bool forceToRenew) =>
            _userService.GetAccessToken(forceToRenew, _deviceGuid.ToString());

        private async Task StartApi()
        {
            // Resets the client, then starts it against the current URL with a handler factory
            // chosen from Server.
            _apiClient.CleanUp();
            await _apiClient.StartApi(CheckClientApiUrl(), GetHandlerFactoryForApi(Server));
        }

        private Task StartHubAsync(bool forceToReStart)
        {
            return _eventHub.StartAsync(CheckClientApiUrl(), GetHandlerFactoryForSignalR(Server), forceToReStart);
        }

        /// <summary>
        /// Server2 gets the SignalR-specific factory, Server3 a new factory created with false
        /// (chunked transfer off, per the log), and every other server the shared instance.
        /// </summary>
        private IHttpClientHandlerFactory GetHandlerFactoryForSignalR(NamedServer server)
        {
            if (server == NamedServer.Server2)
            {
                _log.Info("Use SignalRClientHandlerFactory");
                return new SignalRClientHandlerFactory(_log);
            }

            if (server == NamedServer.Server3)
            {
                _log.Info("Use HttpClientHandlerFactory with chunked transfer in Http forbidden");
                return new HttpClientHandlerFactory(_log, false);
            }

            _log.Info("Use HttpClientHandlerFactory");
            return HttpClientHandlerFactory.Instance;
        }

        /// <summary>
        /// Same choice as for SignalR, except that Server2 also uses the shared factory.
        /// </summary>
        private IHttpClientHandlerFactory GetHandlerFactoryForApi(NamedServer server)
        {
            if (server == NamedServer.Server3)
            {
                _log.Info("Using chunked transfer in Http is forbidden");
                return new HttpClientHandlerFactory(_log, false);
            }

            _log.Info("Use HttpClientHandlerFactory");
            return HttpClientHandlerFactory.Instance;
        }

        /// <summary>
        /// Under the semaphore, resets the attempt budget and replaces the cancellation source, so
        /// a start already running finishes first and the previous retry chain is cancelled. The
        /// retry loop is started without awaiting, so the returned task completes before any start
        /// attempt ends.
        /// </summary>
        public async Task TryToStarting(bool forceToReStart)
        {
            try
            {
                _log.Info("Wait semaphore");
                await _startingSemaphore.WaitAsync();
                _log.Info("Semaphore opened");
                _startingTaskCount = 3;
                _startingTaskCancellationTokenSource?.Cancel();
                _startingTaskCancellationTokenSource = new CancellationTokenSource();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _state = ServerCommunicationStatus.Error;
            }
            finally
            {
                _startingSemaphore.Release();
            }

            TryToStarting(forceToReStart, _startingTaskCancellationTokenSource.Token);
        }

        /// <summary>
        /// One step of the retry loop. Trace: after the reset the counter is 3; the first call
        /// makes it 2 and starts. On Error, after 1000 ms, it becomes 1 and starts again. A further
        /// Error makes it 0 and the loop ends, so at most two attempts run.
        /// </summary>
        private async void TryToStarting(bool forceToReStart, CancellationToken cancellationToken)
        {
            _log.Info($"startingTaskCount:{_startingTaskCount}, forceToReStart:{forceToReStart}");
            if (--_startingTaskCount <= 0)
            {
                _log.Info($"Retries exhausted");
                return;
            }

            try
            {
                await StartAsync(forceToReStart)
                    .ContinueWith(preTask =>
                    {
                        // A newer TryToStarting or Stop has cancelled this chain, so no retry
                        // follows.
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        _log.Info($"{_state}");
                        // Only Error is retried; Stopped from a failed login and Started both end
                        // the loop.
                        if (_state != ServerCommunicationStatus.Error)
                            return;

                        Task.Delay(NEXT_TRY_TO_START_DELAY, cancellationToken)
                            .ContinueWith(_ => TryToStarting(forceToReStart, cancellationToken), cancellationToken);
                    }, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                _log.Info($"Previous start attempt is canceled");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private async Task StartAsync(bool forceToRestart = false)
        {
            // Nothing is started while no URL is known in memory or storage.
            if (string.IsNullOrEmpty(CheckClientApiUrl()))
                return;

            await _startingSemaphore.WaitAsync();

            try
            {
                _log.Info($"ServerCommunicationStatus:{_state}, ApiClient.IsApiStarted:{ApiClient.IsApiStarted}, forceToRestart:{forceToRestart}");
                // Already running and not forced, so there is nothing to do.
                if (_state == ServerCommunicationStatus.Started && ApiClient.IsApiStarted && !forceToRestart)
                    return;

                // Steps run in order: API client, then login and session through the singleton's
                // user service, then the hub.
                _state = ServerCommunicationStatus.Starting;
                _log.Info($"Starting Api and Hub");
                //Api
                await StartApi();

                //UserService
                if (await Instance._userService.InitAsync(forceToRestart, _deviceGuid.ToString()))
                {
                    // ApiInitialized is raised after login succeeds and before the hub starts.
                    ApiInitialized?.Invoke();
                }
                else
                {
                    // A failed login sets Stopped rather than Error, so TryToStarting does not
                    // retry it.
                    _state = ServerCommunicationStatus.Stopped;
                    return;
                }

                //Hub (Remark: Login should done before SignalR, otherwise the NotificationHub.OnConnectedAsync will fail)
                await StartHubAsync(forceToRestart)
                    .ConfigureAwait(false);

                // Started is set only after all three steps succeed; any exception sets Error
                // instead.
                _state = ServerCommunicationStatus.Started;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _state = ServerCommunicationStatus.Error;
            }
            finally
            {
                _startingSemaphore.Release();
            }
        }

        /// <summary>
        /// Cancels any pending retry, marks the status Stopped and tears down the API client and
        /// hub; the logged stack trace shows which caller stopped it.
        /// </summary>
        public void Stop()
        {
            _startingTaskCancellationTokenSource?.Cancel();
            _log.Info($"Stopping Api and Hub{new StackTrace()}");
            _state = ServerCommunicationStatus.Stopped;

            _apiClient.CleanUp();
            _eventHub.StopAndClean(true);
        }

        /// <summary>
        /// A URL equal to the current one (ordinal, case-sensitive) is ignored. Otherwise the
        /// method stores and persists it, then restarts with force when it is non-empty or only
        /// stops when it is empty. As async void, callers cannot await its completion.
        /// </summary>
        public async void SetWebServiceUrl(string webServiceUrl)
        {
            if (WebServiceUrl?.Equals(webServiceUrl) ?? false)
                return;

            _log.Info("Set New WebClient Api Url: " + webServiceUrl + " - Old: " + WebServiceUrl);

            WebServiceUrl = webServiceUrl;

            await _storageManagement.SaveWebServiceUrl(WebServiceUrl);

            if (!string.IsNullOrEmpty(webServiceUrl))
            {
                Stop();
                await StartAsync(true);
            }
            else
            {
                Stop();
            }
        }

        public void ChangeUserCredential(string userName, string password)
        {
            _userService.ChangeUserCredential(userName, password);
        }

        /// <summary>
        /// Returns the cached URL, loading it from storage when the cache is empty; loading also
        /// updates Server.
        /// </summary>
        public string CheckClientApiUrl()
        {
            if (!string.IsNullOrEmpty(WebServiceUrl))
                return WebServiceUrl;

            WebServiceUrl = _storageManagement.GetWebServiceUrl();
            return WebServiceUrl;
        }

        /// <summary>
        /// Clears the user's ids and session, then clears the URL, which stops the API and hub,
        /// then blanks the stored password while keeping the user name.
        /// </summary>
        public void CleanUp()
        {
            _userService.CleanUp();
            SetWebServiceUrl(string.Empty);
            _userService.ChangeUserCredential(_userService.UserName, string.Empty);
        }

        /// <summary>
        /// Raises ApiIsConnected for current subscribers; with none, nothing happens.
        /// </summary>
        public void InvokeApiIsConnected()
        {
            ApiIsConnected?.Invoke();
        }

        /// <summary>
        /// Builds an extra API client for any URL, with a handler chosen from that URL; Server, the
        /// stored URL and the shared client stay unchanged.
        /// </summary>
        public async Task<IApiClient> CreateApiClient(string url, IMobileDevice clientInfo = null)
        {
            var client = new ApiClient(this, _log, _deviceGuid, clientInfo);
            await client.StartApi(url, GetHandlerFactoryForApi(RecognizeServer(url)));
            return client;
        }
    }
}
