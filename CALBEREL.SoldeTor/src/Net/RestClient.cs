/*
 * Sends HTTP requests through one shared HttpClient and reports results through callbacks, not
 * return values. Every public Execute overload funnels into a retrying core. The core builds the
 * request in InitHttpClient, registers a CancellationTokenSource so CancelAllRequests can abort
 * the send, and hands the response task to ExecuteSucceeded, which classifies the outcome and
 * posts failure callbacks to the main thread. A failed attempt re-enters Execute with an
 * incremented retry counter until Base.Net.REQUEST_RETRIES is exceeded, while cancellations and
 * timeouts push the counter to the limit so they are not retried. The generic overloads also read
 * the response body and deserialize it with Json.NET before calling back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using Newtonsoft.Json;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.Net
{
    /// <summary>
    /// One instance serves many concurrent calls, so the token list and the client each have their
    /// own lock object.
    /// </summary>
    public class RestClient : IRestClient
    {
        #region Private Fields

        /// <summary>
        /// Holds the sources of sends still in flight; an entry is added before SendAsync and
        /// removed when its attempt finishes, so CancelAllRequests only reaches pending work.
        /// </summary>
        private readonly List<CancellationTokenSource> cancellationTokenSources;
        private readonly object cancellationTokenSourcesLock;

        /// <summary>
        /// Set by the first Dispose call so that later calls return without touching the client.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// True until the next request assigns BaseAddress; Init sets it again because its
        /// replacement client has no base address yet.
        /// </summary>
        private bool firstRequest;

        private HttpClient httpClient;
        private readonly object httpClientLock;
        #endregion

        #region Init

        public RestClient()
        {
            this.cancellationTokenSources = new List<CancellationTokenSource>();
            this.cancellationTokenSourcesLock = new object();

            this.disposed = false;
            this.firstRequest = true;

            this.httpClient = null;
            this.httpClientLock = new object();

            this.Init();
        }

        /// <summary>
        /// Replaces the client: any current one is disposed and a new one is created by
        /// HttpClientFactory, each step under double-checked locking so concurrent Init calls
        /// neither dispose twice nor create two clients.
        /// </summary>
        public void Init()
        {
            if (this.httpClient != null)
            {
                lock (this.httpClientLock)
                {
                    if (this.httpClient != null)
                    {
                        this.httpClient.Dispose();
                        this.httpClient = null;
                    }
                }
            }

            if (this.httpClient == null)
            {
                lock (this.httpClientLock)
                {
                    if (this.httpClient == null)
                    {
                        this.httpClient = HttpClientFactory.Instance.CreateHttpClient();
                    }
                }
            }

            // Makes the next InitHttpClient assign BaseAddress, which HttpClient only accepts
            // before its first request is sent.
            this.firstRequest = true;
        }

        #endregion

        #region Execute

        #region non-generic

        /// <summary>
        /// Fire-and-forget form. The catch also absorbs the exception ExecuteFailed rethrows when
        /// there is no failure callback, but only for synchronous failures; asynchronous ones never
        /// reach the caller.
        /// </summary>
        public void Execute(string apiUri, string apiMethod)
        {
            // Behaviour if it's not possible to reach server: ignore
            try
            {
                this.Execute(apiUri, apiMethod, null, null, null);
            }
            catch
            {
            }
        }

        public void Execute(string apiUri, string apiMethod, object body)
        {
            // Behaviour if it's not possible to reach server: ignore
            try
            {
                this.Execute(apiUri, apiMethod, body, null, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// No automatic handling of 400 responses exists here; auto400Handling is accepted for the
        /// callers that turn it off.
        /// </summary>
        public void Execute(string apiUri, string apiMethod, Action onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, bool auto400Handling = true)
        {
            // Behaviour if it's not possible to reach server: ignore
            try
            {
                // auto400Handling is not forwarded, because the core has no such parameter.
                this.Execute(apiUri, apiMethod, null, onExecuteSucceeded, onExecuteFailed, includeClientCredentials);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Non-generic core, where 200 and 204 count as success and no content is read. retry
        /// numbers the attempts from 1; each re-entry first blocks its thread for
        /// REQUEST_RETRY_DELAY, and on a retry that thread runs a task continuation rather than the
        /// caller's code.
        /// </summary>
        public void Execute(string apiUri, string apiMethod, object body, Action onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, int retry = 1)
        {
            if (retry > 1)
            {
                Thread.Sleep(Base.Net.REQUEST_RETRY_DELAY);
            }

            // Declared outside the try so the catch can pass the serialized body to ExecuteFailed
            // for logging; it stays null if there is no body or if serialization threw.
            string bodyJson = null;
            // Stays null if InitHttpClient throws, so the catch may have nothing to dispose.
            CancellationTokenSource cancellationTokenSource = null;

            try
            {
                HttpRequestMessage request;
                this.InitHttpClient(out bodyJson, out request, apiUri, apiMethod, body, includeClientCredentials);

                cancellationTokenSource = this.AddCancellationTokenSource();
                // Returns at once; the outcome is handled in the continuation, not on the calling
                // thread.
                this.httpClient.SendAsync(request, cancellationTokenSource.Token).ContinueWith((t) =>
                {
                    // ExecuteSucceeded may raise retry to REQUEST_RETRIES for cancellations and
                    // timeouts; ++retry below then exceeds the limit and the chain stops.
                    if (this.ExecuteSucceeded(cancellationTokenSource.IsCancellationRequested, t, false, ref retry, onExecuteFailed) == true)
                    {
                        this.DisposeCancellationTokenSource(cancellationTokenSource);

                        if (onExecuteSucceeded != null)
                        {
                            Device.BeginInvokeOnMainThread(() => { onExecuteSucceeded(); });
                        }
                    }
                    else
                    {
                        this.DisposeCancellationTokenSource(cancellationTokenSource);

                        // With REQUEST_RETRIES at 3, a faulting send runs with retry 1, 2 and 3.
                        // Only the third attempt reports, because ExecuteSucceeded calls back only
                        // when retry >= REQUEST_RETRIES, and ++retry then gives 4, which ends the
                        // chain. ExecuteFailed writes no log on this path.
                        if (++retry <= Base.Net.REQUEST_RETRIES)
                        {
                            this.Execute(apiUri, apiMethod, body, onExecuteSucceeded, onExecuteFailed, includeClientCredentials, retry);
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                // Reached when building or starting the request throws synchronously, for example
                // an apiMethod string that HttpMethod rejects.
                this.DisposeCancellationTokenSource(cancellationTokenSource);

                if (++retry <= Base.Net.REQUEST_RETRIES)
                {
                    this.Execute(apiUri, apiMethod, body, onExecuteSucceeded, onExecuteFailed, includeClientCredentials, retry);
                }
                else
                {
                    // After the last attempt the error is logged, then passed to onExecuteFailed,
                    // or rethrown when there is none.
                    this.ExecuteFailed(apiUri, apiMethod, body, bodyJson, onExecuteFailed, includeClientCredentials, exception);
                }
            }
        }
        #endregion

        #region generic

        /// <summary>
        /// With ignore404 a 404 reaches the failure callback as a plain WebException instead of a
        /// WebAppNotFoundException. No automatic handling of 400 responses exists here;
        /// auto400Handling is accepted for the callers that turn it off.
        /// </summary>
        public void Execute<T>(string apiUri, string apiMethod, Action<T> onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, bool continueInMainThread = true, bool auto400Handling = true, bool ignore404 = false)
        {
            // Starts at attempt 1; auto400Handling is dropped here as well.
            this.Execute<T>(apiUri, apiMethod, null, onExecuteSucceeded, onExecuteFailed, includeClientCredentials, 1, continueInMainThread, ignore404);
        }

        /// <summary>
        /// Unlike the non-generic core, only 200 counts as success, since a body is expected for
        /// deserialization.
        /// </summary>
        public void Execute<T>(string apiUri, string apiMethod, object body, Action<T> onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, int retry = 1, bool continueInMainThread = true, bool ignore404 = false)
        {
            if (retry > 1)
            {
                Thread.Sleep(Base.Net.REQUEST_RETRY_DELAY);
            }

            string bodyJson = null;
            CancellationTokenSource cancellationTokenSource = null;

            try
            {
                HttpRequestMessage request;
                this.InitHttpClient(out bodyJson, out request, apiUri, apiMethod, body, includeClientCredentials);

                cancellationTokenSource = this.AddCancellationTokenSource();
                this.httpClient.SendAsync(request, cancellationTokenSource.Token).ContinueWith((t) =>
                {
                    if (this.ExecuteSucceeded(cancellationTokenSource.IsCancellationRequested, t, true, ref retry, onExecuteFailed, ignore404) == true)
                    {
                        if (onExecuteSucceeded != null)
                        {
                            // The token source is disposed only after the body has been read and
                            // handled, in the finally below.
                            t.Result.Content.ReadAsStringAsync().ContinueWith((tr) =>
                            {
                                try
                                {
                                    if (tr.IsCanceled)
                                    {
                                        // A cancelled read becomes OperationCanceledException if
                                        // CancelAllRequests hit this source, and TimeoutException
                                        // otherwise.
                                        throw cancellationTokenSource.IsCancellationRequested ? new OperationCanceledException() : new TimeoutException();
                                    }

                                    if (tr.IsFaulted)
                                    {
                                        // The AggregateException is rethrown as it is, so
                                        // ExecuteFailed and onExecuteFailed receive it without
                                        // unwrapping.
                                        throw tr.Exception;
                                    }

                                    // Malformed JSON throws into the catch below, so a
                                    // deserialization error is logged and reported once, with no
                                    // retry.
                                    T result = JsonConvert.DeserializeObject<T>(tr.Result);
                                    if (continueInMainThread)
                                    {
                                        Device.BeginInvokeOnMainThread(() => { onExecuteSucceeded(result); });
                                    }
                                    else
                                    {
                                        // Runs on the continuation thread, so an exception from
                                        // the callback itself also ends up in ExecuteFailed.
                                        onExecuteSucceeded(result);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // If onExecuteFailed is null, ExecuteFailed rethrows inside
                                    // this continuation, where the original caller cannot catch
                                    // it.
                                    this.ExecuteFailed(apiUri, apiMethod, body, bodyJson, onExecuteFailed, includeClientCredentials, exception);
                                }
                                finally
                                {
                                    this.DisposeCancellationTokenSource(cancellationTokenSource);
                                }
                            });
                        }
                        else
                        {
                            this.DisposeCancellationTokenSource(cancellationTokenSource);
                        }
                    }
                    else
                    {
                        this.DisposeCancellationTokenSource(cancellationTokenSource);

                        if (++retry <= Base.Net.REQUEST_RETRIES)
                        {
                            // A retried attempt always delivers its success on the main thread,
                            // whatever continueInMainThread was on the first call.
                            this.Execute(apiUri, apiMethod, body, onExecuteSucceeded, onExecuteFailed, includeClientCredentials, retry, true, ignore404);
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                this.DisposeCancellationTokenSource(cancellationTokenSource);

                if (++retry <= Base.Net.REQUEST_RETRIES)
                {
                    this.Execute(apiUri, apiMethod, body, onExecuteSucceeded, onExecuteFailed, includeClientCredentials, retry, true, ignore404);
                }
                else
                {
                    this.ExecuteFailed(apiUri, apiMethod, body, bodyJson, onExecuteFailed, includeClientCredentials, exception);
                }
            }
        }

        #endregion
        #endregion

        #region Cancellation Token Memory Leak Fix

        /// <summary>
        /// Registered before SendAsync, so the request can be cancelled for its whole lifetime.
        /// </summary>
        private CancellationTokenSource AddCancellationTokenSource()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            lock (this.cancellationTokenSourcesLock)
            {
                this.cancellationTokenSources.Add(cancellationTokenSource);
            }

            return cancellationTokenSource;
        }

        /// <summary>
        /// Snapshots and clears the list under the lock, then cancels outside it, so token
        /// callbacks never run while the lock is held. The catch covers a source that a completing
        /// request has already disposed.
        /// </summary>
        public void CancelAllRequests()
        {
            CancellationTokenSource[] tokens;
            lock (this.cancellationTokenSourcesLock)
            {
                tokens = this.cancellationTokenSources.ToArray();
                this.cancellationTokenSources.Clear();
            }

            foreach (var cancellationTokenSource in tokens)
            {
                try
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        cancellationTokenSource.Cancel();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Null-safe because of the catch paths, where no source may have been registered yet.
        /// Remove does nothing when CancelAllRequests has already cleared the list.
        /// </summary>
        private void DisposeCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            if (cancellationTokenSource == null)
            {
                return;
            }

            lock (this.cancellationTokenSourcesLock)
            {
                this.cancellationTokenSources.Remove(cancellationTokenSource);
                try
                {
                    cancellationTokenSource.Dispose();
                }
                catch { }
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the client is disposed; token sources still pending are neither cancelled nor
        /// disposed, and any error from disposing the client is swallowed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;

            try { this.httpClient.Dispose(); }
            catch { }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the request message; the only change to the client is BaseAddress on the first
        /// request after Init, and a relative apiUri resolves against it.
        /// </summary>
        void InitHttpClient(out string bodyJson, out HttpRequestMessage request, string apiUri, string apiMethod, object body, bool includeClientCredentials = false)
        {
            bodyJson = null;
            var httpMethod = new HttpMethod(apiMethod);
            request = new HttpRequestMessage(httpMethod, apiUri);
            
            request.Headers.Clear();
            request.Headers.Add("Accept", "application/json");
            // The header carries the UI culture name, for example "de-CH", so the server can
            // localize its responses.
            request.Headers.Add("Accept-Language", Globalization.Instance.CurrentUICulture.Name);

            string cookie = RequestInfo.ClientIdentificatorCookieHeader;
            if (includeClientCredentials)
            {
                // With credentials the header reads "<credentials cookie>; <identificator
                // cookie>", with the credentials first.
                cookie = RequestInfo.ClientCredentialsCookieHeader + "; " + cookie;
            }

            if (string.IsNullOrEmpty(cookie) == false)
            {
                request.Headers.Add("Cookie", cookie);
            }

            if (body != null)
            {
                bodyJson = JsonConvert.SerializeObject(body);
                // The JSON is sent as application/x-www-form-urlencoded under an empty key, so the
                // wire body is "=" followed by the URL-encoded JSON.
                request.Content = new FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>(string.Empty, bodyJson)
                    });
            }

            if (firstRequest)
            {
                firstRequest = false;
                // Set once per client, because HttpClient rejects BaseAddress changes after its
                // first request.
                this.httpClient.BaseAddress = RequestInfo.Uri;
            }
        }

        /// <summary>
        /// Returns true only for a success status. Every other outcome may post onExecuteFailed to
        /// the main thread, and the caller decides whether to retry. Through ref retry it ends the
        /// chain for cancellations and timeouts.
        /// </summary>
        bool ExecuteSucceeded(bool isCancellationRequested, Task<HttpResponseMessage> responseTask, bool responseNeedsContent, ref int retry, Action<Exception> onExecuteFailed, bool ignore404 = false)
        {
            bool result = false;

            if (responseTask.IsCanceled == true)
            {
                // A cancelled send is reported at once, whether it came from CancelAllRequests or
                // the client timeout, and is never retried.
                retry = Base.Net.REQUEST_RETRIES;

                if (onExecuteFailed != null)
                {
                    Device.BeginInvokeOnMainThread(() => { onExecuteFailed(isCancellationRequested ? new OperationCanceledException() : new TimeoutException()); });
                }
            }
            else if (responseTask.IsFaulted == true)
            {
                // Faults are reported only on the last attempt, so earlier attempts fail silently
                // and a retry can still succeed.
                if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                {
                    // Reports the first inner exception when there is one, falling back to the
                    // aggregate and then to a plain WebException.
                    Device.BeginInvokeOnMainThread(() => { onExecuteFailed(responseTask.Exception?.InnerException ?? (Exception)responseTask.Exception ?? new WebException("Faulted")); });
                }
            }
            else
            {
                var response = responseTask.Result;
                if (response == null)
                {
                    if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                    {
                        Device.BeginInvokeOnMainThread(() => { onExecuteFailed(new WebException("NoResponse")); });
                    }
                }
                else if (response.StatusCode == HttpStatusCode.GatewayTimeout || response.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    // 408 and 504 are treated like client timeouts: reported at once and never
                    // retried.
                    retry = Base.Net.REQUEST_RETRIES;

                    if (onExecuteFailed != null)
                    {
                        Device.BeginInvokeOnMainThread(() => { onExecuteFailed(new TimeoutException()); });
                    }
                }
                else if ((responseNeedsContent && response.StatusCode == HttpStatusCode.OK) ||
                         (!responseNeedsContent && (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)))
                {
                    result = true;
                }
                else if (onExecuteFailed != null && retry >= Base.Net.REQUEST_RETRIES)
                {
                        // Until the last attempt, non-success statuses are retried silently. For
                        // example, a final 500 with ReasonPhrase "Internal Server Error" is
                        // reported as WebException("InternalServerError, Internal Server Error")
                        // built by FormatStatus.
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.NotFound when !ignore404:
                                Device.BeginInvokeOnMainThread(() => { onExecuteFailed(new WebAppNotFoundException()); });
                                break;
                            case HttpStatusCode.ServiceUnavailable:
                                Device.BeginInvokeOnMainThread(() => { onExecuteFailed(new WebAppServiceUnavailableException()); });
                                break;
                            default:
                                Device.BeginInvokeOnMainThread(() => { onExecuteFailed(new WebException(this.FormatStatus(response))); });
                                break;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Serves synchronous send failures after the last retry, as well as read and deserialize
        /// failures. The body is logged as NULL when absent, or as a marker when serialization
        /// threw before bodyJson was set.
        /// </summary>
        private void ExecuteFailed(string apiUri, string apiMethod, object body, string bodyJson, Action<Exception> onExecuteFailed, bool includeClientCredentials, Exception exception)
        {
            ((ILog)CALBEREL.SoldeTor.Logging.LogUncategorized.Instance).Write(() => $"RestClient.ExecuteFailed: apiUri = [{apiUri}], apiMethod = [{apiMethod}], body = [{(body != null ? (bodyJson ?? "<JSON serialization failed>") : "NULL")}], includeClientCredentials = [{includeClientCredentials}]", exception);
            
            if (onExecuteFailed != null)
            {
                Device.BeginInvokeOnMainThread(() => { onExecuteFailed(exception); });
            }

            else
            {
                // With no callback the exception propagates; the non-generic wrappers above
                // swallow it.
                throw exception;
            }
        }

        /// <summary>
        /// A defined code gives its enum name and any other code gives its number, so 499 gives
        /// "499"; a non-blank ReasonPhrase is appended after a comma.
        /// </summary>
        string FormatStatus(HttpResponseMessage response)
        {
            string strStatus = Enum.IsDefined(typeof(HttpStatusCode), response.StatusCode) ? Enum.GetName(typeof(HttpStatusCode), response.StatusCode) : response.StatusCode.ToString();
            return strStatus + (string.IsNullOrWhiteSpace(response.ReasonPhrase) ? string.Empty : ", " + response.ReasonPhrase);
        }
        #endregion
    }
}
