/*
 * Exercises ApiClient's HTTP behaviour over HttpClientHandlerFactory, replacing only the innermost
 * handler with a function that records each request with its body and returns fixed JSON.
 * StartAsync always answers the version probe at /configuration/getversioninfo so StartApi can
 * complete, and passes every other request to the test's answer. Token renewal is watched through
 * Context, which logs each forceToRenew flag and hands out "stale" until a forced request sets
 * "fresh". Tests check URL, method, header and camel-case body, typed exceptions mapped from error
 * details, one retry on 401 and how cancellation surfaces.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>
	/// ApiClient over the app's handler factory (bearer token, 401 retry, error mapping); only the
	/// transport is replaced by answers given here.
	/// </summary>
	public class WebClientApiTests
	{
		private const string Url = "https://srv.test/WebClientApi";

		/// <summary>
		/// Every request the transport saw, in order, version probe included, with its body read at
		/// send time.
		/// </summary>
		private readonly List<(HttpRequestMessage request, string body)> _sent = new List<(HttpRequestMessage, string)>();
		/// <summary>
		/// The forceToRenew flag of each token request, in order.
		/// </summary>
		private readonly List<bool> _tokenRequests = new List<bool>();

		private async Task<ApiClient> StartAsync(Func<HttpRequestMessage, HttpResponseMessage> answer)
		{
			var log = new NoLog();
			var token = "stale";
			// The closure keeps the current token: a forced request replaces it with "fresh" for
			// good, and a normal one returns whatever is current.
			var context = new Context(force => { _tokenRequests.Add(force); return Task.FromResult(token = force ? "fresh" : token); });
			var api = new ApiClient(context, log, Guid.NewGuid(), null);
			// Only CreateUnSecureHandler is overridden, so whatever the factory builds around it
			// runs unchanged and only the final send reaches this function.
			await api.StartApi(Url, new TransportFactory(log, async request =>
			{
				// The body is captured as text so tests can inspect it afterwards; it is null when
				// the request has no content.
				_sent.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync()));
				return request.RequestUri.AbsolutePath.EndsWith("/configuration/getversioninfo")
					? Json(HttpStatusCode.OK, "{\"result\":0,\"supportedApiVersions\":[\"1.0\"]}")
					: answer(request);
			}));
			return api;
		}

		private static HttpResponseMessage Json(HttpStatusCode status, string json)
		{
			return new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
		}

		[Fact]
		public async Task DialPostsCamelCaseBodyWithTokenAndReadsTheCallGuid()
		{
			var callGuid = Guid.NewGuid();
			var api = await StartAsync(_ => Json(HttpStatusCode.OK, "{\"result\":0,\"callGuid\":\"" + callGuid + "\"}"));

			Assert.Equal(callGuid, await api.DialApiAsync("0815"));

			// _sent[^1] is the last request, the dial itself; it carries the initial stale token
			// since nothing forced a renewal.
			var (request, body) = _sent[^1];
			Assert.Equal(HttpMethod.Post, request.Method);
			Assert.Equal("/WebClientApi/api/v1.0/softphone/dial", request.RequestUri.AbsolutePath);
			Assert.Equal("Bearer stale", request.Headers.Authorization.ToString());
			Assert.Contains("\"number\":\"0815\"", body);
			Assert.Contains("\"clientRequestGuid\":\"", body);
		}

		[Fact]
		public async Task AuthenticationRejectedWith400BecomesWrongUserOrPassword()
		{
			var api = await StartAsync(_ => Json(HttpStatusCode.BadRequest, "{\"detail\":\"WrongUserOrPassword\"}"));

			// A 400 whose detail is WrongUserOrPassword maps to its exception, and authentication
			// is sent with no Authorization header.
			await Assert.ThrowsAsync<ExceptionWrongUserOrPassword>(() => api.ApiAuthenticate("ann", "wrong", Guid.NewGuid().ToString()));
			Assert.Equal("/WebClientApi/api/v1.0/user/authenticateMobileClient", _sent[^1].request.RequestUri.AbsolutePath);
			Assert.Null(_sent[^1].request.Headers.Authorization);
		}

		[Fact]
		public async Task UnauthorizedIsRetriedOnceWithARenewedToken()
		{
			// Answers 401 until a request carries the fresh token. Traced: request 0 is the
			// version probe; request 1, the hold with "stale", gets 401; the token is renewed with
			// force true; request 2 repeats the same URI with "fresh" and succeeds.
			var api = await StartAsync(request => request.Headers.Authorization.Parameter == "fresh"
				? Json(HttpStatusCode.OK, "{\"result\":0}")
				: new HttpResponseMessage(HttpStatusCode.Unauthorized));

			Assert.True(await api.Hold(Guid.NewGuid()));

			Assert.Equal(3, _sent.Count);
			Assert.Equal(_sent[1].request.RequestUri, _sent[2].request.RequestUri);
			// The retried body still begins with {"callGuid", so the content is sent again in
			// full.
			Assert.Equal("{\"callGuid\"", _sent[2].body.Substring(0, 11));
			// One forced renewal sits between two ordinary token requests, and no second renewal
			// happens.
			Assert.Equal(new[] { false, true, false }, _tokenRequests);
		}

		[Fact]
		public async Task ErrorStatusNamingAResultBecomesItsTypedException()
		{
			var api = await StartAsync(_ => Json(HttpStatusCode.NotFound, "{\"detail\":\"CallNotFound\"}"));

			// A 404 whose detail names CallNotFound throws ExceptionCallNotFound, so the detail
			// text picks the exception type.
			await Assert.ThrowsAsync<ExceptionCallNotFound>(() => api.DisconnectAsyncApi(Guid.NewGuid()));
		}

		[Fact]
		public async Task ACancelledRequestIsReportedAsCancelledAndNotAsATimeout()
		{
			// The transport's task never completes, so only the 100 ms cancellation can end the
			// send, well before the handler's 30 s timeout. ThrowsAnyAsync also accepts types
			// derived from OperationCanceledException.
			var handler = new TransportFactory(new NoLog(), _ => new TaskCompletionSource<HttpResponseMessage>().Task)
				.CreateSecureHandler(_ => Task.FromResult("token"), TimeSpan.FromSeconds(30));
			using var cancel = new CancellationTokenSource(100);

			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new HttpMessageInvoker(handler).SendAsync(new HttpRequestMessage(HttpMethod.Get, Url), cancel.Token));
		}

		private class TransportFactory : HttpClientHandlerFactory
		{
			private readonly Func<HttpRequestMessage, Task<HttpResponseMessage>> _answer;

			public TransportFactory(ILogWithLevel log, Func<HttpRequestMessage, Task<HttpResponseMessage>> answer) : base(log)
			{
				_answer = answer;
			}

			/// <summary>
			/// Returns a new Transport on each call and ignores the timeout and cookie settings.
			/// </summary>
			public override HttpMessageHandler CreateUnSecureHandler(TimeSpan customTimeout, bool withCookie = true)
			{
				return new Transport(_answer);
			}
		}

		private class Transport : HttpMessageHandler
		{
			private readonly Func<HttpRequestMessage, Task<HttpResponseMessage>> _answer;

			public Transport(Func<HttpRequestMessage, Task<HttpResponseMessage>> answer)
			{
				_answer = answer;
			}

			protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				var response = await _answer(request);
				// Setting RequestMessage lets code reading the response reach the request that
				// produced it.
				response.RequestMessage = request;
				return response;
			}
		}

		/// <summary>
		/// Only GetAccessToken does anything; the other members return empty values, and the events
		/// are never raised.
		/// </summary>
		private class Context : IServerCommunicationManagement
		{
			private readonly Func<bool, Task<string>> _getToken;

			public Context(Func<bool, Task<string>> getToken)
			{
				_getToken = getToken;
			}

			public event Action ApiInitialized;
			public event Action ApiIsConnected;
			public Task<string> GetAccessToken(bool forceToRenew) => _getToken(forceToRenew);
			public void SetWebServiceUrl(string webServiceUrl) { }
			public Task TryToStarting(bool forceToReStart) => Task.CompletedTask;
			public IApiClient ApiClient => null;
			public IEventHub EventHub => null;
			public Guid SessionId => Guid.Empty;
			public Guid UserId => Guid.Empty;
			public Guid DeviceGuid => Guid.Empty;
			public NamedServer Server => NamedServer.Unknown;
			public void CleanUp() { }
			public void InvokeApiIsConnected() { }
		}

		/// <summary>
		/// Swallows every log call; GetContent and GetLogEntries return empty strings.
		/// </summary>
		private class NoLog : ILogWithLevel
		{
			public event Action Changed;
			public void Write(Func<string> description) { }
			public void Write(Func<string> description, Exception exception) { }
			public void Info(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0) { }
			public void Info2(string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") { }
			public void Warn(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0) { }
			public void Warn2(string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") { }
			public void Error(string tag, Exception ex, string message = "", string callerMemberName = "", int callerLineNumber = 0) { }
			public void Error2(Exception ex, string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") { }
			public string GetContent() => string.Empty;
			public void AddLogEntry(string logEntry) { }
			public string GetLogEntries() => string.Empty;
			public void Clear() { }
		}
	}
}
