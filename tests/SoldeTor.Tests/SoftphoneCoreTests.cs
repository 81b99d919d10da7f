/*
 * Runs the shared call service against interfaces answered by DispatchProxy-based Fake objects,
 * feeds hub events into its queue and watches the states a call goes through. Engine builds the
 * server communication, API client, hub and permission manager, and records every API member name
 * called in ApiCalls, which tests poll to know the service has reached a step. TestService and
 * TestCall supply the platform side, with a fixed SDP offer. Because the permission manager is a
 * static singleton, the class saves it when constructed and puts it back in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using ObjectiveCharlie.PhoneEngine;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;
using WebClientApi.Dto.Telephony;
using CallState = SoldeTor.Utility.Server.Models.CallState;
using Xunit;

namespace SoldeTor.Tests
{
	public class SoftphoneCoreTests : IDisposable
	{
		// The engine here answers permissions with a fake; the app's own manager comes back for the tests after.
		private readonly IPermissionManager permissionManager = PermissionManager.Instance;

		/// <summary>
		/// xUnit makes a class instance per test and disposes it afterwards, so the manager each
		/// Engine replaced is restored after every test.
		/// </summary>
		public void Dispose() => PermissionManager.Instance = permissionManager;

		[Fact]
		public async Task OutboundCall_GoesDialingConnectedDisconnectingIdle()
		{
			var engine = await Engine.InServiceAsync();
			var call = await engine.DialAsync();
			var states = new ConcurrentQueue<MonoState>();
			// Records every State change as it is raised; the queue is concurrent because the
			// handler may run off the test's thread.
			call.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(ICall.State)) states.Enqueue(call.State); };

			// Waiting for ConfirmSdpReceivedApi makes sure the SDP event has been handled before
			// the Connected state arrives.
			engine.Service.AddEventToQueue(EventNames.SdpReceived, new SdpReceivedEvent { CallId = call.Id, EventGuid = Guid.NewGuid(), SdpDataXcc = "v=0" });
			await WaitUntil(() => engine.ApiCalls.Contains(nameof(IApiClient.ConfirmSdpReceivedApi)));
			engine.Service.AddEventToQueue(EventNames.CallStateChanged, new CallStateChangedEvent(call.Id, CallState.Connected, CallCapability.CanDrop));
			await WaitUntil(() => call.State == MonoState.Connected);

			// A local hang-up: the service calls the server's disconnect, and only the server's
			// Disconnected event ends the call and empties Calls.
			engine.Service.TryToDisconnecting(call.Id);
			await WaitUntil(() => engine.ApiCalls.Contains(nameof(IApiClient.DisconnectAsyncApi)));
			engine.Service.AddEventToQueue(EventNames.CallStateChanged, new CallStateChangedEvent(call.Id, CallState.Disconnected, CallCapability.Empty));

			await WaitUntil(() => call.State == MonoState.Idle && !engine.Service.HasCalls);
			// Distinct drops repeated raises of the same state and keeps their order. Dialing is
			// absent because the subscription starts after DialAsync has already reached it.
			Assert.Equal(new[] { MonoState.Connected, MonoState.Disconnecting, MonoState.Idle }, states.Distinct());
		}

		[Fact]
		public async Task Dialing_IgnoresStaleTimeout()
		{
			var engine = await Engine.InServiceAsync();
			var call = await engine.DialAsync();
			// The timeout argument type is not public, so it is loaded by name and built through
			// Activator from the call id and a new Guid. By the test name, Dialing must ignore
			// this timeout.
			var timeoutArgs = typeof(CallService).Assembly
				.GetType("SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.MonoStateTimeoutEventArgs", true);

			engine.Service.AddEventToQueue(EventNames.DialingStateTimeout,
				Activator.CreateInstance(timeoutArgs, call.Id, Guid.NewGuid()));
			engine.Service.AddEventToQueue(EventNames.CallStateChanged, new CallStateChangedEvent(call.Id, CallState.Busy, CallCapability.Empty));

			// The busy event comes after the timeout; Busy is only reached from Dialing.
			await WaitUntil(() => call.State == MonoState.Busy);
		}

		[Fact]
		public async Task ARestartedTimeoutCountsFromTheLastStart()
		{
			int fired = 0;
			// Worked timing: start at 0 ms, restart at 500 ms, check at 1250 ms. Counting from the
			// first start it would have fired at 1000 ms, so fired must still be 0; counting from
			// the restart it fires near 1500 ms.
			var timeout = SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks.DelayedTask.Init(TimeSpan.FromMilliseconds(1000), () => Interlocked.Increment(ref fired));
			timeout.Start();
			await Task.Delay(500);
			timeout.Start();

			await Task.Delay(750);
			Assert.Equal(0, fired);
			await WaitUntil(() => fired == 1);
		}

		/// <summary>
		/// Polls every 10 ms for up to ten seconds; the Assert fails the test with "timed out"
		/// instead of looping for ever.
		/// </summary>
		private static async Task WaitUntil(Func<bool> condition)
		{
			var end = DateTime.UtcNow.AddSeconds(10);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				await Task.Delay(10);
			}
		}

		/// <summary>
		/// The engine as the app joins it, with the server's API and hub answering as a server does.
		/// </summary>
		private class Engine : IDependencyContainer
		{
			/// <summary>
			/// Member names in call order, property getters included as get_ names; it is filled
			/// from whatever thread the service calls on.
			/// </summary>
			public readonly ConcurrentQueue<string> ApiCalls = new ConcurrentQueue<string>();
			public readonly TestService Service;

			public Engine()
			{
				SoldeTor.Softphone.Core.Logging.LogSoftphone.Init(new TestOutput());
				// IsApiStarted and the InService state let the service bring the line up,
				// DialApiAsync hands back a new Guid and GetCallsAsync reports no calls; anything
				// else falls through to Fake's empty defaults.
				var api = Fake<IApiClient>.Create((name, args) =>
				{
					ApiCalls.Enqueue(name);
					return name switch
					{
						"get_IsApiStarted" => true,
						nameof(IApiClient.GetSoftphoneState) => Task.FromResult(SoftphoneState.InService),
						nameof(IApiClient.DialApiAsync) => Task.FromResult(Guid.NewGuid()),
						nameof(IApiClient.GetCallsAsync) => Task.FromResult(new CallInfo[0]),
						_ => null
					};
				});
				// The hub reports itself connected and alive; every other member returns its
				// default.
				var hub = Fake<IEventHub>.Create((name, args) => name is "get_IsHubConnected" or "get_IsAlive" ? true : null);
				ServerCommunication = Fake<IServerCommunicationManagement>.Create((name, args) => name switch
				{
					"get_ApiClient" => api,
					"get_EventHub" => hub,
					_ => null
				});
				// Every permission request and check succeeds.
				PermissionManager.Instance = Fake<IPermissionManager>.Create((name, args) => name switch
				{
					nameof(IPermissionManager.RequestPermissionAsync) => Task.FromResult(true),
					nameof(IPermissionManager.CheckPermissionAsync) => Task.FromResult(Xamarin.Essentials.PermissionStatus.Granted),
					_ => null
				});
				// Service is built last so that everything it may read from this container is
				// already set.
				Service = new TestService(this);
			}

			public static async Task<Engine> InServiceAsync()
			{
				var engine = new Engine();
				// Enabling the softphone starts the line; the engine is returned only once the
				// service reports LineInService.
				engine.Service.SetSoftPhoneForUserIsEnabled(true);
				await WaitUntil(() => engine.Service.CurrentState == MultiState.LineInService);
				return engine;
			}

			/// <summary>
			/// Dials and delivers the hub's call-created and call-initialized events.
			/// </summary>
			public async Task<ICall> DialAsync()
			{
				// The API dial comes first. The hub's OutboundCallCreated with a new call id then
				// moves the call to Dialing. OutboundCallInitialized with an empty server list
				// then makes the call send its WebRTC offer, the fixed text from TestCall.
				Service.Dial("0123456");
				await WaitUntil(() => ApiCalls.Contains(nameof(IApiClient.DialApiAsync)));
				var callId = Guid.NewGuid();
				Service.AddEventToQueue(EventNames.OutboundCallCreated, new OutboundCallCreatedEvent { CallId = callId, CallNumber = "0123456" });
				await WaitUntil(() => Service.Calls.FirstOrDefault()?.State == MonoState.Dialing);
				Service.AddEventToQueue(EventNames.OutboundCallInitialized, new OutboundCallInitializedEvent
				{
					CallId = callId,
					EventGuid = Guid.NewGuid(),
					StunTurnServers = new List<StunTurnServerDto>()
				});
				await WaitUntil(() => ApiCalls.Contains(nameof(IApiClient.SendWebRtcOfferAsync)));
				// Single fails unless the dial left exactly one call.
				return Service.Calls.Single();
			}

			public IServerCommunicationManagement ServerCommunication { get; }
			public ICallService CallService => Service;
			public ILogWithLevel LogSoftphone => SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance;
		}

		/// <summary>
		/// The platform part: plain call objects whose offer is fixed SDP text.
		/// </summary>
		private class TestService : CallService
		{
			public TestService(IDependencyContainer dependencies) : base(new TestCalls(), dependencies)
			{
			}

			/// <summary>
			/// Every call the service creates is a TestCall.
			/// </summary>
			protected override ICall GetCallObject(Guid id, bool incoming, string number, string partner, CallCapability capabilities)
				=> new TestCall(this, Dependencies, id, incoming, number, partner, capabilities);
		}

		private class TestCalls : CallCollection
		{
		}

		private class TestCall : Call
		{
			public TestCall(CallService service, IDependencyContainer dependencies, Guid id, bool incoming, string number, string partner, CallCapability capabilities)
				: base(service, dependencies, id, incoming, number, partner, capabilities)
			{
			}

			/// <summary>
			/// The offer is the bare SDP version line; SendWebRtcOfferAsync gets Fake's default
			/// answer.
			/// </summary>
			public override Task<string> OnInitOutboundAsync() => Task.FromResult("v=0");
		}

		/// <summary>
		/// Logging is enabled but discarded, so logging code paths run without writing anywhere.
		/// </summary>
		private class TestOutput : ILogSoftphoneOutput
		{
			public bool Enabled => true;
			public void Write(string description, string logLevel) { }
			public void Error(string description, Exception ex, string logLevel) { }
		}

		/// <summary>
		/// An interface answered by a function of the member name; other members give their
		/// type's empty value (completed tasks included).
		/// </summary>
		private class Fake<T> : DispatchProxy
		{
			private Func<string, object[], object> _answer;

			public static T Create(Func<string, object[], object> answer)
			{
				// DispatchProxy.Create returns an object implementing T that derives from Fake<T>,
				// which is why the cast through object can set the answer after creation.
				var proxy = DispatchProxy.Create<T, Fake<T>>();
				((Fake<T>)(object)proxy)._answer = answer;
				return proxy;
			}

			protected override object Invoke(MethodInfo targetMethod, object[] args)
			{
				// A non-null answer always wins. Null falls back on the return type: Task gives a
				// completed task, Task<X> a completed task holding X's default, value types their
				// default, and void or reference types null.
				var result = _answer(targetMethod.Name, args);
				if (result != null) return result;
				var type = targetMethod.ReturnType;
				if (type == typeof(Task)) return Task.CompletedTask;
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
				{
					// For example, Task<bool> yields a completed task with false, and
					// Task<CallInfo[]> one with null.
					var value = type.GenericTypeArguments[0].IsValueType ? Activator.CreateInstance(type.GenericTypeArguments[0]) : null;
					return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, new[] { value });
				}

				return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
			}
		}
	}
}
