/*
 * Sends server-push calls (subscribe, unsubscribe, wait for events, acknowledge, keep alive, send
 * command) as JSON POSTs through one HttpClient owned by a singleton. Each public call builds an
 * anonymous body and passes it to Execute. Execute builds the request in InitHttpClient, registers
 * a cancellation source and sends asynchronously. In continuations, ExecuteSucceeded classifies
 * the response, failed attempts are retried up to Base.Net.REQUEST_RETRIES, and the body is
 * deserialized into a Result. Callbacks run on the UI thread through
 * Device.BeginInvokeOnMainThread. Cancellation sources sit in a locked list that CancelAllRequests
 * drains, and Init swaps the client so the next request sets its base address from
 * RequestInfo.Uri.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.Net
{
    /// <summary>
    /// The constructor is private, so all callers go through Instance and share its client, cookie
    /// path and cancellation list.
    /// </summary>
    public class EventObserver
    {
        private static readonly EventObserver instance;
        private static readonly Regex regexPath;
        /// <summary>
        /// Holds a source for each request in flight. A source is added before its send and removed
        /// when that attempt ends.
        /// </summary>
        private readonly List<CancellationTokenSource> cancellationTokenSources;
        private readonly object cancellationTokenSourcesLock;
        private bool disposed;
        /// <summary>
        /// Stays true until the current client has been given its BaseAddress. Init sets it back
        /// whenever it replaces the client.
        /// </summary>
        private bool firstRequest;
        private HttpClient httpClient;
        private readonly object httpClientLock;

        /// <summary>
        /// The constructor runs Init, which calls HttpClientFactory.Instance.CreateHttpClient.
        /// Instance must therefore be set before EventObserver is first touched, or that call is
        /// made on null.
        /// </summary>
        static EventObserver()
        {
            instance = new EventObserver();
            regexPath = new Regex("[^a-z]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        private EventObserver()
        {
            cancellationTokenSources = new List<CancellationTokenSource>();
            cancellationTokenSourcesLock = new object();
            disposed = false;
            firstRequest = true;
            httpClient = null;
            httpClientLock = new object();
            Init();
        }

        public static EventObserver Instance => instance;

        /// <summary>
        /// eventIds is serialized as a JSON array under eventIDs.
        /// </summary>
        public void AcknowledgeEvents<T>(
            IEnumerable<T> eventIds,
            Action<Result> onAcknowledgeEventsSucceeded,
            Action<Exception> onAcknowledgeEventsFailed)
        {
            var body = 
                new 
                    { D = "AcknowledgeEvents", userCulture = Globalization.Instance.CurrentUICulture.Name, eventIDs = eventIds };
            // Every public call starts at attempt 1, so the first try is sent without the retry
            // delay.
            const int retry = 1;
            Execute("AcknowledgeEvents", body, onAcknowledgeEventsSucceeded, onAcknowledgeEventsFailed, retry);
        }

        private CancellationTokenSource AddCancellationTokenSource()
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            lock (cancellationTokenSourcesLock)
            {
                cancellationTokenSources.Add(cancellationTokenSource);
            }

            return cancellationTokenSource;
        }

        /// <summary>
        /// Takes a snapshot and clears the list under the lock, then cancels outside it.
        /// ExecuteSucceeded sees the source as cancelled, reports OperationCanceledException and
        /// does not retry.
        /// </summary>
        public void CancelAllRequests()
        {
            CancellationTokenSource[] cancellationTokenSources = null;

            lock (cancellationTokenSourcesLock)
            {
                cancellationTokenSources = this.cancellationTokenSources.ToArray();
                this.cancellationTokenSources.Clear();
            }

            foreach (CancellationTokenSource cancellationTokenSource in cancellationTokenSources)
            {
                // Cancel throws ObjectDisposedException when a request that just finished has
                // already disposed its source. The empty catch lets the loop reach the remaining
                // sources.
                try
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        cancellationTokenSource.Cancel();
                    }
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once. Any exception from disposing the client is swallowed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                try
                {
                    httpClient.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Null comes from the outer catch in Execute when the failure happened before
        /// AddCancellationTokenSource. Remove returns false if CancelAllRequests already cleared
        /// the entry, and the source is still disposed.
        /// </summary>
        private void DisposeCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            if (cancellationTokenSource == null)
            {
                return;
            }

            lock (cancellationTokenSourcesLock)
            {
                cancellationTokenSources.Remove(cancellationTokenSource);

                try
                {
                    cancellationTokenSource.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// retry counts attempts from 1. With REQUEST_RETRIES of 3, failures at attempts 1 and 2
        /// stay silent and start attempts 2 and 3. A failure at attempt 3 reaches onExecuteFailed,
        /// and ++retry gives 4, which stops the chain.
        /// </summary>
        private void Execute(
            string apiMethod,
            object body,
            Action<Result> onExecuteSucceeded,
            Action<Exception> onExecuteFailed,
            int retry = 1)
        {
            // The delay blocks whatever thread is running. That is the caller's thread after a
            // synchronous failure, or the continuation's thread after a failed response.
            if (retry > 1)
            {
                Thread.Sleep(Base.Net.REQUEST_RETRY_DELAY);
            }

            // Declared outside try so the outer catch can log the body JSON and dispose the source
            // wherever the failure happened.
            string bodyJson = null;
            CancellationTokenSource cancellationTokenSource = null;

            try
            {
                InitHttpClient(out bodyJson, out HttpRequestMessage request, apiMethod, body);

                // Registered only after the request is built, so a failure in InitHttpClient
                // leaves no entry behind.
                cancellationTokenSource = AddCancellationTokenSource();
                httpClient.SendAsync(request, cancellationTokenSource.Token).ContinueWith(t =>
                {
                    // retry is passed by ref. A cancel or a timeout status sets it to
                    // REQUEST_RETRIES, so the increment below ends retrying. Any final failure has
                    // already been reported inside ExecuteSucceeded, so this branch only retries
                    // or returns.
                    if (!ExecuteSucceeded(cancellationTokenSource.IsCancellationRequested, t, ref retry, onExecuteFailed))
                    {
                        DisposeCancellationTokenSource(cancellationTokenSource);

                        if (++retry <= Base.Net.REQUEST_RETRIES)
                        {
                            Execute(apiMethod, body, onExecuteSucceeded, onExecuteFailed, retry);
                        }

                        return;
                    }

                    // Without a success callback the response body is never read.
                    if (onExecuteSucceeded == null)
                    {
                        DisposeCancellationTokenSource(cancellationTokenSource);
                        return;
                    }

                    // Reading the body is a second async step. Failures here go straight to
                    // ExecuteFailed and are never retried.
                    t.Result.Content.ReadAsStringAsync().ContinueWith(tr =>
                    {
                        try
                        {
                            if (tr.IsCanceled)
                            {
                                // A cancelled read counts as OperationCanceledException only when
                                // CancelAllRequests fired this source. Otherwise it is reported as
                                // a timeout.
                                throw cancellationTokenSource.IsCancellationRequested ? new OperationCanceledException() : new TimeoutException();
                            }

                            if (tr.IsFaulted)
                            {
                                throw tr.Exception;
                            }

                            // The body must be an object whose D property holds the Result.
                            // Json.NET matches the name regardless of case, so "d" also binds.
                            Result result = JsonConvert.DeserializeObject<EventObserverResult>(tr.Result).D;
                            Device.BeginInvokeOnMainThread(() => onExecuteSucceeded(result));
                        }
                        catch (Exception exception)
                        {
                            ExecuteFailed(apiMethod, body, bodyJson, onExecuteFailed, exception);
                        }
                        finally
                        {
                            // Runs on every outcome of the read, so a successful send removes its
                            // source exactly once.
                            DisposeCancellationTokenSource(cancellationTokenSource);
                        }
                    });
                });
            }
            catch (Exception exception)
            {
                // Covers synchronous failures: serialization, request building, or SendAsync
                // throwing before it returns a task. These are retried like failed responses, and
                // only the last one reaches ExecuteFailed.
                DisposeCancellationTokenSource(cancellationTokenSource);

                if (++retry <= Base.Net.REQUEST_RETRIES)
                {
                    Execute(apiMethod, body, onExecuteSucceeded, onExecuteFailed, retry);
                }
                else
                {
                    ExecuteFailed(apiMethod, body, bodyJson, onExecuteFailed, exception);
                }
            }
        }

        /// <summary>
        /// A null body is logged as NULL. A non-null body with null bodyJson means serialization
        /// threw. Without a failure callback the exception is rethrown on the current thread, which
        /// is either Execute's caller or the read continuation.
        /// </summary>
        private void ExecuteFailed(
            string apiMethod,
            object body,
            string bodyJson,
            Action<Exception> onExecuteFailed,
            Exception exception)
        {
            LogUncategorized.Instance.Write(
                () => "EventObserver.ExecuteFailed: apiMethod = [" + apiMethod + "], body = [" +
                      (body != null
                          ? bodyJson ?? " < JSON serialization failed > "
                          : "NULL") +
                      "]",
                exception);

            if (onExecuteFailed != null)
            {
                Device.BeginInvokeOnMainThread(() => onExecuteFailed(exception));
            }
            else
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns true only for 200 OK; other 2xx codes also count as failures. Most failures are
        /// reported only on the final attempt (retry &gt;= REQUEST_RETRIES). Cancellation and the
        /// 408/504 statuses instead end retrying at once and always report.
        /// </summary>
        private bool ExecuteSucceeded(
            bool isCancellationRequested,
            Task<HttpResponseMessage> responseTask,
            ref int retry,
            Action<Exception> onExecuteFailed)
        {
            // A send is cancelled either by CancelAllRequests or by the HttpClient Timeout, which
            // also ends the task as cancelled. isCancellationRequested tells the two apart.
            if (responseTask.IsCanceled)
            {
                retry = Base.Net.REQUEST_RETRIES;

                if (onExecuteFailed != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        onExecuteFailed(isCancellationRequested ? new OperationCanceledException() : new TimeoutException()));
                }

                return false;
            }

            if (responseTask.IsFaulted)
            {
                if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                {
                    // InnerException unwraps the AggregateException that a faulted task carries,
                    // so the callback receives, for example, the HttpRequestException itself.
                    Device.BeginInvokeOnMainThread(() => onExecuteFailed(responseTask.Exception != null ? responseTask.Exception.InnerException ?? responseTask.Exception : new WebException("Faulted")));
                }

                return false;
            }

            HttpResponseMessage response = responseTask.Result;

            if (response == null)
            {
                if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                {
                    Device.BeginInvokeOnMainThread(() => onExecuteFailed(new WebException("NoResponse")));
                }

                return false;
            }

            // 408 and 504 stop retrying the way a cancel does. After retry is assigned, the check
            // below is always true.
            if (response.StatusCode.Equals(HttpStatusCode.GatewayTimeout) || response.StatusCode.Equals(HttpStatusCode.RequestTimeout))
            {
                retry = Base.Net.REQUEST_RETRIES;

                if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                {
                    Device.BeginInvokeOnMainThread(() => onExecuteFailed(new TimeoutException()));
                }

                return false;
            }

            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                return true;
            }

            if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
            {
                Exception exception;

                // 404 and 503 map to dedicated exception types. Any other code, such as 500,
                // becomes a WebException carrying the FormatStatus text.
                if (response.StatusCode.Equals(HttpStatusCode.NotFound))
                {
                    exception = new WebAppNotFoundException();
                }
                else if (response.StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
                {
                    exception = new WebAppServiceUnavailableException();
                }
                else
                {
                    exception = new WebException(FormatStatus(response));
                }

                Device.BeginInvokeOnMainThread(() => onExecuteFailed(exception));
            }

            return false;
        }

        /// <summary>
        /// 502 with reason "Bad Gateway" gives "BadGateway, Bad Gateway". An undefined code such as
        /// 499 with no reason gives "499".
        /// </summary>
        private string FormatStatus(HttpResponseMessage response)
        {
            return (Enum.IsDefined(typeof(HttpStatusCode), response.StatusCode) ? Enum.GetName(typeof(HttpStatusCode), response.StatusCode) : response.StatusCode.ToString()) +
                    (string.IsNullOrWhiteSpace(response.ReasonPhrase) ? string.Empty : ", " + response.ReasonPhrase);
        }

        /// <summary>
        /// Disposes any existing client and creates a fresh one, each step under a double-checked
        /// lock. Resetting firstRequest makes the next InitHttpClient apply RequestInfo.Uri to the
        /// new client.
        /// </summary>
        public void Init()
        {
            if (httpClient != null)
            {
                lock (httpClientLock)
                {
                    if (httpClient != null)
                    {
                        httpClient.Dispose();
                        httpClient = null;
                    }
                }
            }

            if (httpClient == null)
            {
                lock (httpClientLock)
                {
                    if (httpClient == null)
                    {
                        httpClient = HttpClientFactory.Instance.CreateHttpClient();
                    }
                }
            }

            firstRequest = true;
        }

        /// <summary>
        /// Android and iOS each get their own product token; any other platform sends plain
        /// SoldeTor.
        /// </summary>
        private string GetUserAgentProduct()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return "SoldeTor.Android";
                case Device.iOS:
                    return "SoldeTor.iOS";
                default:
                    return "SoldeTor";
            }
        }

        private string GetUserAgentVersion()
        {
            return VersionInformation.Instance.Build.ToString();
        }

        /// <summary>
        /// ToString gives product/version, for example SoldeTor.iOS/57 for build 57.
        /// </summary>
        private ProductInfoHeaderValue GetUserAgent()
        {
            return new ProductInfoHeaderValue(GetUserAgentProduct(), GetUserAgentVersion());
        }

        private void InitHttpClient(out string bodyJson, out HttpRequestMessage request, string apiMethod, object body)
        {
            // Keeps only the letters of the service path, in lower case, for the cookie name.
            // "/GarveNix/Web-1/" gives "xphoneweb", and "/" gives an empty string, which becomes
            // "root".
            string path = regexPath.Replace(RequestInfo.Uri.AbsolutePath, string.Empty).ToLower();

            if (path.Length.Equals(0))
            {
                path = "root";
            }

            // Serialized first so ExecuteFailed can log it. Names keep the anonymous type's
            // casing, for example {"D":"KeepAlive","userCulture":"fr-CH"}.
            bodyJson = JsonConvert.SerializeObject(body);

            // This relative URI is resolved against BaseAddress. With a base ending in /app/,
            // KeepAlive posts to /app/ServerPush.WebServices/EventObserver.asmx/KeepAlive.
            request =
                new HttpRequestMessage(
                        HttpMethod.Post,
                        "ServerPush.WebServices/EventObserver.asmx/" + apiMethod)
                    {
                        Content = new StringContent(bodyJson, Encoding.UTF8, "application/json")
                    };

            request.Headers.Clear();
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("Accept-Language", Globalization.Instance.CurrentUICulture.Name);
            request.Headers.Add("User-Agent", GetUserAgent().ToString());

            // Sends the client identification cookie together with the connection id keyed by the
            // path letters. For the root path this gives
            // CALBEREL_ServerPush=ConnectionId_root=<id>.
            request.Headers.Add(
                "Cookie",
                RequestInfo.ClientIdentificatorCookieHeader + "; " +
                "CALBEREL_ServerPush=" + "ConnectionId_" + path + "=" + RequestInfo.ClientIdentificatorCookie.Value);

            // BaseAddress is set only on the first request after Init, because HttpClient rejects
            // changes once it has sent a request. A later change of RequestInfo.Uri takes effect
            // only after Init.
            if (firstRequest)
            {
                firstRequest = false;
                httpClient.BaseAddress = RequestInfo.Uri;
            }
        }

        public void KeepAlive(Action<Result> onKeepAliveSucceeded, Action<Exception> onKeepAliveFailed)
        {
            var body = new { D = "KeepAlive", userCulture = Globalization.Instance.CurrentUICulture.Name };
            const int retry = 1;
            Execute("KeepAlive", body, onKeepAliveSucceeded, onKeepAliveFailed, retry);
        }

        public void SendCommand(string eventClass, string commandName, string commandArgument, Action<Result> onSendCommandSucceeded, Action<Exception> onSendCommandFailed)
        {
            var body = new {
                D = "SendCommand",
                userCulture = Globalization.Instance.CurrentUICulture.Name,
                eventClass = eventClass,
                commandName = commandName,
                commandArgument = commandArgument
            };
            const int retry = 1;
            Execute("SendCommand", body, onSendCommandSucceeded, onSendCommandFailed, retry);
        }

        public void SubscribeEvent(string eventClass, string eventType, string userInfo, Action<Result> onSubscribeEventSucceeded, Action<Exception> onSubscribeEventFailed)
        {
            var body = new {
                D = "SubscribeEvent",
                userCulture = Globalization.Instance.CurrentUICulture.Name,
                eventClass = eventClass,
                eventType = eventType,
                userInfo = userInfo
            };
            const int retry = 1;
            Execute("SubscribeEvent", body, onSubscribeEventSucceeded, onSubscribeEventFailed, retry);
        }

        public void UnsubscribeEvent(string eventClass, string eventType, Action<Result> onUnsubscribeEventSucceeded, Action<Exception> onUnsubscribeEventFailed)
        {
            var body = 
                new 
                    { D = "UnsubscribeEvent", userCulture = Globalization.Instance.CurrentUICulture.Name, eventClass = eventClass, eventType = eventType };
            const int retry = 1;
            Execute("UnsubscribeEvent", body, onUnsubscribeEventSucceeded, onUnsubscribeEventFailed, retry);
        }

        /// <summary>
        /// Returns as soon as the send starts. The Result or the failure arrives later through the
        /// callbacks on the main thread.
        /// </summary>
        public void WaitForEvents(Action<Result> onWaitForEventsSucceeded, Action<Exception> onWaitForEventsFailed)
        {
            var body = new { D = "WaitForEvents", userCulture = Globalization.Instance.CurrentUICulture.Name };
            const int retry = 1;
            Execute("WaitForEvents", body, onWaitForEventsSucceeded, onWaitForEventsFailed, retry);
        }
    }

    /// <summary>
    /// Wrapper matching the response shape, an object whose single D member carries the Result.
    /// </summary>
    public class EventObserverResult
    {
        public Result D { get; set; }
    }
}
