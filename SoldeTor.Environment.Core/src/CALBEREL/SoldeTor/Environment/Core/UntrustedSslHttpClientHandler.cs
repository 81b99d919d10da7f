/*
 * Wraps HttpClientHandler so each request can be logged with its duration, sent with a fully
 * buffered body, and bounded by CustomTimeout. SendAsync gets a linked cancellation source from
 * GetCancellationTokenSource and, for a finite timeout, also races the send against a delay.
 * Whichever of the two notices the timeout first turns it into a TimeoutException, while
 * cancellation by the caller still arrives as cancellation. Server certificates pass only when the
 * platform reports no policy errors.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Environment.Core.Environment;


namespace CALBEREL.SoldeTor.Environment.Core
{
    class UntrustedSslHttpClientHandler : HttpClientHandler
    {
        private const bool LOG_HTTP_REQUESTS = false;

        /// <summary>
        /// Timeout.InfiniteTimeSpan turns off both the linked cancellation source and the delay
        /// race in SendAsync.
        /// </summary>
        public TimeSpan CustomTimeout { get; set; } = Timeout.InfiniteTimeSpan;

        public bool LogHttpRequests { get; set; } = false;

        protected ILogWithLevel Log { get; }

        private readonly bool _allowChunkedTransfer = true;

        /// <summary>
        /// Chains with chunked transfer on, then overwrites the field with the caller's value,
        /// because the chained constructor body runs first.
        /// </summary>
        public UntrustedSslHttpClientHandler(ILogWithLevel log, bool allowChunkedTransfer = true) : this(Timeout.InfiniteTimeSpan, log, true)
        {
            _allowChunkedTransfer = allowChunkedTransfer;
        }


        public UntrustedSslHttpClientHandler(TimeSpan customTimeout, ILogWithLevel log, bool allowChunkedTransfer = true)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
            _allowChunkedTransfer = allowChunkedTransfer;

            // Accepts a certificate only when validation found no SslPolicyErrors, so any chain or
            // name error rejects the connection.
            ServerCertificateCustomValidationCallback += (message, certificate, chain, errors) =>
            {
                return errors == System.Net.Security.SslPolicyErrors.None;
            };

            CustomTimeout = customTimeout;
        }


        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Stopwatch sw = null;
            if (LogHttpRequests)
            {
                string requestContent = await request.RequestDescription();
                Log.Info2("Start HttpRequest " + requestContent);
                sw = Stopwatch.StartNew();
            }

            // Buffering the body in memory first lets the content report its length, so it is not
            // streamed in chunks.
            if (!_allowChunkedTransfer)
            {
                if (request.Content != null)
                    await request.Content?.LoadIntoBufferAsync();
            }

            // Null for an infinite timeout; the using statement accepts null and otherwise
            // disposes the linked source once the request ends.
            using (var cts = GetCancellationTokenSource(cancellationToken))
            {
                try
                {
                    if (CustomTimeout == Timeout.InfiniteTimeSpan)
                    {
                        var response = await base.SendAsync(request, cts?.Token ?? cancellationToken);
                        if (LogHttpRequests)
                        {
                            Log.Info2($"Finished HttpRequest '{request.RequestUri}' in {sw?.ElapsedMilliseconds}ms, StatusCode={response.StatusCode}");
                        }

                        return response;
                    }
                    else
                    {
                        // Example: with CustomTimeout of 5 s, the linked source and the delay are
                        // both due at 5 s, and whichever fires first, the caller gets a
                        // TimeoutException.
                        var sendTask = base.SendAsync(request, cts?.Token ?? cancellationToken);
                        // The delay uses only the caller's token; if the caller cancels first, the
                        // delay task completes as cancelled and wins the race, and the caller's
                        // cancellation is rethrown.
                        if ((await Task.WhenAny(sendTask, Task.Delay(CustomTimeout, cancellationToken))) == sendTask)
                        {
                            var response = await sendTask;
                            if (LogHttpRequests)
                            {
                                Log.Info2($"Finished HttpRequest '{request.RequestUri}' in {sw?.ElapsedMilliseconds}ms, StatusCode={response.StatusCode}");
                            }

                            return response;
                        }
                        else
                        {
                            // Rethrows the caller's own cancellation so it is not reported as a
                            // timeout.
                            cancellationToken.ThrowIfCancellationRequested();

                            // timeout is reached
                            if (LogHttpRequests)
                            {
                                Log.Warn2($"HttpRequest '{request.RequestUri}' timed out after {sw?.ElapsedMilliseconds}ms (Task.Delay)");
                            }

                            // Cancels the send that is still running, so it stops once the timeout
                            // is thrown.
                            cts?.Cancel();
                            throw new TimeoutException($"WebApi call '{request.RequestUri}' has timed out (Task.Delay).");
                        }
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    if (LogHttpRequests)
                    {
                        Log.Warn2($"HttpRequest '{request.RequestUri}' timed out after {sw?.ElapsedMilliseconds}ms (cts)");
                    }

                    throw new TimeoutException($"WebApi call '{request.RequestUri}' has timed out (cts).");
                }
            }
        }


        /// <summary>
        /// Returns a source linked to the caller's token that also cancels itself after
        /// CustomTimeout, or null when the timeout is infinite.
        /// </summary>
        private CancellationTokenSource GetCancellationTokenSource(CancellationToken cancellationToken)
        {
            if (CustomTimeout == Timeout.InfiniteTimeSpan)
                return null;

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(CustomTimeout);
            return cts;
        }
    }
}
