/*
 * Handles the Rejecting state of a call. On entry it sends the reject request to the server, then
 * waits for the call to end, with a 10-second state timeout passed to the base class that raises
 * RejectingStateTimeout. Entry is accepted only from Signaling or Error; any other previous state
 * leads to Error with the reject-failed code. After a successful request the handler stays in
 * Rejecting until a Disconnected call state, the timeout, disposal, a service stop or a
 * wrong-state report moves it to Idle.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
	internal class RejectingMonoHandler : TimeOutMonoHandlerBase
	{
		private static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(10);
		/// <summary>
		/// Upper bound on attempts in TryRejectAsync. Each attempt follows the previous failure at
		/// once, with no delay between them.
		/// </summary>
		private const int MAX_RETRIES = 3;

		public RejectingMonoHandler(IDependencyContainer dependencies, ICall call) : base(dependencies, call, MonoState.Rejecting, StateTimeout, EventNames.RejectingStateTimeout) { }

		protected internal override async Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object param)
		{
			LogInfo($"{nameof(OnEnterAsync)} in State: {State} from State: {previous} with param: {param?.GetType().ToString() ?? "<null>"}");

			// In case the call is disposed before the state Connecting has been reached there is nothing to reject.
			if (previous != MonoState.Signaling && previous != MonoState.Error)
			{
				LogWarn($"Unexpected transition from {previous} to {State}");
				// The error parameter carries the reject-failed message code and a MaxRetry of 0.
				return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id) { ErrorCode = MessageCode.ExceptionManager_RejectFailed, MaxRetry = 0 });
			}

			CallService.AddLogEntry("User rejected the call", Call?.Id);
			return await TryRejectAsync();
		}

		protected internal override Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
		{
			LogInfo($"{nameof(HandleAsync)} in State: {State} with event: {eventName} and param: {param?.GetType().ToString() ?? "<null>"}");

			switch (eventName)
			{
				case EventNames.CallStateChanged:
					if (param is CallStateChangedEvent callstateChangedEvent)
					{
						return Task.FromResult(Process(callstateChangedEvent));
					}
					else
					{
						throw new InvalidEventParameterException<MonoState>(EventNames.CallStateChanged, param, State, typeof(CallStateChangedEvent));
					}

				case EventNames.RejectingStateTimeout:
					return Task.FromResult(MonoTransition.ToIdle());

				// Normal disconnect case, will happen as a result of reject
				case EventNames.MediaConnectionCancelled:
					// Media is disconnected but the handler stays in Rejecting. Idle follows from
					// a later call-state, timeout or dispose event.
					return HandleMediaConnectionCancelled();

				case EventNames.DisposeCall:
					return Task.FromResult(MonoTransition.ToIdle());

				case EventNames.CallServiceStopped:
				case EventNames.CallInWrongStateOnServer:
					return Task.FromResult(MonoTransition.ToIdle());

				case EventNames.CallConnectionStateChanged:
					// Network connection changes are ignored while rejecting, so no repair is
					// attempted for a call being torn down.
					return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
			}

			return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
		}

		private async Task<ITransition<MonoState>> TryRejectAsync()
		{
			// Try sending POST reject until we are successful
			for (int tryCount = 1; tryCount <= MAX_RETRIES; tryCount++)
			{
				try
				{
					// Success returns an empty transition, so the handler remains in Rejecting
					// until a Disconnected state, the timeout or another ending event arrives.
					await ApiClient.RejectApiAsync(Call.Id);
					LogInfo($"RejectApiAsync finished.");
					return MonoTransition.Empty;
				}
				catch (ExceptionCallNotFound exceptionId)
				{
					// Answers saying the call or softphone is not found or not in service end
					// rejecting at once with Idle, without further attempts.
					LogError(exceptionId);
					return MonoTransition.ToIdle();
				}
				catch (ExceptionSoftphoneNotFound exceptionSoftphone)
				{
					LogError(exceptionSoftphone);
					return MonoTransition.ToIdle();
				}
				catch (ExceptionSoftphoneNotInService exceptionSoftphone)
				{
					LogError(exceptionSoftphone);
					return MonoTransition.ToIdle();
				}
				catch (Exception ex)
				{
					// Any other failure is logged and falls through to the next attempt. With
					// MAX_RETRIES 3, tries 1, 2 and 3 run before the loop gives up.
					LogError(ex);
				}
			}

			// When every attempt has failed, this path still goes to Idle instead of waiting for
			// the state timeout.
			LogInfo($"{nameof(ApiClient.RejectApiAsync)} no success after {MAX_RETRIES} retries");
			return MonoTransition.ToIdle();
		}

		private ITransition<MonoState> Process(CallStateChangedEvent callstateChangedEvent)
		{
			LogInfo($"Call state changed: {callstateChangedEvent.State} (Call {callstateChangedEvent.CallId})");
			// Capabilities are copied from every call-state event, including those that do not end
			// rejecting.
			Call.Capabilities = callstateChangedEvent.Capabilities;

			// Only Disconnected ends rejecting. Other states keep waiting until the state timeout.
			if (callstateChangedEvent.State == CallState.Disconnected)
			{
				return MonoTransition.ToIdle();
			}

			return MonoTransition.Empty;
		}
	}
}
