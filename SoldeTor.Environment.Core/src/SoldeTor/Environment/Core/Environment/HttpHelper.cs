/*
 * Wraps a caller-supplied send function with bearer-token auth, a per-attempt timeout, optional
 * timing logs and one retry on 401. SendWithHeaderAsync sets the header, then runs the send under
 * a linked cancellation timer raced against Task.Delay. CheckAuthAsync retries a 401 with a forced
 * token and turns a non-success status into HttpResponseException. Timeouts surface as
 * TimeoutException, while caller cancellation stays an OperationCanceledException.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Core.Environment
{
    public class HttpHelper
    {
        private const bool LOG_HTTP_REQUESTS = false;

        public readonly ILogWithLevel Log;
        /// <summary>
        /// Token source whose argument is the force flag, passed true only on the 401 path; when it
        /// is null, no Authorization header is set and a 401 is not retried.
        /// </summary>
        private readonly Func<bool, Task<string>> _getToken;

        /// <summary>
        /// Applies to each send attempt separately and starts only after the token is fetched;
        /// Timeout.InfiniteTimeSpan turns off both the timer and the race.
        /// </summary>
        public TimeSpan CustomTimeout { get; set; }
        public bool LogHttpRequests { get; set; } = LOG_HTTP_REQUESTS;

        public HttpHelper(Func<bool, Task<string>> getToken, TimeSpan customTimeout, ILogWithLevel log)
        {
            this.CustomTimeout = customTimeout;
            Log = log ?? throw new ArgumentNullException(nameof(log));

            _getToken = getToken;
        }

        public async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken,
            Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> baseSendFunc)
        {
            var httpResponse = await SendWithHeaderAsync(request, cancellationToken, baseSendFunc);
            return await CheckAuthAsync(httpResponse, request, async () => { return await SendWithHeaderAsync(request, cancellationToken, baseSendFunc); });
        }

        private async Task<HttpResponseMessage> SendWithHeaderAsync(HttpRequestMessage request, CancellationToken cancellationToken, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> baseSendFunc)
        {            
            Stopwatch stopwatch = null;
            if (LogHttpRequests)
            {
                Log.Info2($"Start HttpRequest '{request.RequestUri}'");
                stopwatch = Stopwatch.StartNew();
            }

            await SetAuthenticationHeader(request);

            using (var cts = GetCancellationTokenSource(cancellationToken))
            {
                try
                {
                    if (CustomTimeout == Timeout.InfiniteTimeSpan)
                    {
                        // With an infinite timeout the linked source is null, so the caller's
                        // token is passed straight through.
                        var result = await baseSendFunc(request, cts?.Token ?? cancellationToken);

                        if (LogHttpRequests)
                        {
                            Log.Info2($"Finished HttpRequest '{request.RequestUri}' in {stopwatch?.ElapsedMilliseconds}ms, StatusCode={result.StatusCode}");
                        }

                        return result;
                    }

                    var httpResponseTask = baseSendFunc(request, cts?.Token ?? cancellationToken);

                    // Two timeouts run together: the linked source cancels the send after
                    // CustomTimeout, and the Delay race ends the wait even if the send ignores
                    // cancellation. The Delay uses only the caller's token, so a caller cancel
                    // makes it finish first and the else branch rethrows that cancel.
                    if (await Task.WhenAny(httpResponseTask, Task.Delay(CustomTimeout, cancellationToken)) == httpResponseTask)
                    {
                        var httpResponse = await httpResponseTask;
                        
                        if (LogHttpRequests)
                        {
                            Log.Info2($"Finished HttpRequest '{request.RequestUri}' in {stopwatch?.ElapsedMilliseconds}ms, StatusCode={httpResponse.StatusCode}");
                        }

                        return httpResponse;
                    }
                    else
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (LogHttpRequests)
                        {
                            Log.Warn2($"HttpRequest '{request.RequestUri}' timed out after {stopwatch?.ElapsedMilliseconds}ms (Task.Delay)");
                        }

                        // Cancels the pending send so it stops after the timeout is reported; the
                        // using block then disposes the source.
                        cts?.Cancel();
                        throw new TimeoutException($"WebApi call '{request.RequestUri}' has timed out (Task.Delay).");
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    if (LogHttpRequests)
                    {
                        Log.Warn2($"HttpRequest '{request.RequestUri}' timed out after {stopwatch?.ElapsedMilliseconds}ms (cts)");
                    }

                    // Reached when the timer cancelled the send, for example a 10-second
                    // CustomTimeout firing before any response arrives; the filter lets a caller
                    // cancel through unchanged.
                    throw new TimeoutException($"WebApi call '{request.RequestUri}' has timed out (cts).");
                }                
            }            
        }

        private async Task SetAuthenticationHeader(HttpRequestMessage request, bool force = false)
        {
            if (this._getToken != null)
            {
                var accessToken = await this._getToken(force).ConfigureAwait(false);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
        }

        private async Task<HttpResponseMessage> CheckAuthAsync(HttpResponseMessage httpResponse, HttpRequestMessage request, Func<Task<HttpResponseMessage>> sendAsync)
        {
            // Only one retry happens: the resent response is not checked for 401 again.
            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized && this._getToken != null)
            {
                if (LogHttpRequests)
                {
                    Log.Info2("Http response status is 'Unauthorized'. Refreshing token and trying again...");
                }

                await SetAuthenticationHeader(request, force: true);
                httpResponse = await sendAsync();
            }

            // Throws HttpResponseException for a non-success status that has content, including a
            // 401 that persists after the retry.
            await httpResponse.EnsureSuccessStatusCodeAsync();

            return httpResponse;
        }

        /// <summary>
        /// Returns null for an infinite timeout; otherwise returns a source linked to the caller's
        /// token, so either the caller or the timer can cancel.
        /// </summary>
        private CancellationTokenSource GetCancellationTokenSource(CancellationToken cancellationToken)
        {
            if (CustomTimeout == Timeout.InfiniteTimeSpan)
            {
                return null;
            }

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(CustomTimeout);
            return cts;
        }
    }
}
