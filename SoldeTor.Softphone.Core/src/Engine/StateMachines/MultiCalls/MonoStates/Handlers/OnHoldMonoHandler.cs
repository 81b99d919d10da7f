using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
	internal class OnHoldMonoHandler : MonoStateHandlerBase, IHandleCallPartnerChanged
	{
		public OnHoldMonoHandler(IDependencyContainer dependencies, ICall call) : base(dependencies, call, MonoState.OnHold) { }

		public override async Task<ITransition<MonoState>> EnterAsync(MonoState previous, object param)
		{
			LogInfo($"{nameof(EnterAsync)} in State: {State} from State: {previous} with param: {param?.GetType().ToString() ?? "<null>"}");

			// When standalone transitioning Holding -> OnHold we need to hold the call,
			// but when transitioning Connected -> OnHold the call is already held by another other call in multicall,
			// in this case the event 'CallState (on hold = true)' is already received.
			if (previous == MonoState.Holding || previous == MonoState.Connected)
			{
				// The service is told first so its bookkeeping marks the call held before
				// Call.OnHeld runs.
				CallService.OnCallHeld(Call.Id);
				// Enter success or error is handled within Call.OnHeld().
				try
				{
					await Call.OnHeld();
				}
				catch (Exception ex)
				{
					// A failed hold leaves no usable call, so the only exit is Disconnecting.
					LogError(ex, "Holding the call failed. Disconnecting");
					return MonoTransition.ToDisconnecting();
				}
			}

			// Transition for ICE Connection is repair
			return Call.IsIceConnectionBroken() ? MonoTransition.ToRepair() : MonoTransition.Empty;
		}

		public override Task<ITransition<MonoState>> HandleAsync(EventNames eventName, object param)
		{
			LogInfo($"{nameof(HandleAsync)} in State: {State} with event: {eventName} and param: {param?.GetType().ToString() ?? "<null>"}");

			switch (eventName)
			{
				case EventNames.CallStateChanged:
					if (param is CallStateChangedEvent callStateChangedEvent)
					{
						return Process(callStateChangedEvent);
					}
					else
					{
						throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(CallStateChangedEvent));
					}

				case EventNames.UserHoldedCall:
					// It is an error to request to hold the call, but another call in multi calls signals to hold this call simultaneously.
					// As the call will be in the state OnHold, we simply ignore this event. No State Transition.
					return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);

				case EventNames.UserUnholdedCall:
					// Even if core updates event, this often comes too early (for consult and transfer calls), 
					// so we first transition to Unholding and wait for core to update appropriately
					return MonoTransition.ToUnholdingAsync();

				case EventNames.DisconnectingCall:
					return MonoTransition.ToDisconnectingAsync();

				case EventNames.CallServiceStopped:
				case EventNames.DisposeCall:
					return MonoTransition.ToIdleAsync();

				case EventNames.CallPartnerChanged:
					if (param is CallPartnerChangedEvent callPartnerChangedParam)
					{
						return Task.FromResult(HandleCallPartnerChanged(callPartnerChangedParam));
					}
					else
					{
						throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(CallPartnerChangedEvent));
					}

				case EventNames.CallConnectionStateChanged:
					if (param is IceConnectionStateChangedEventArgs eventArgsIceConnectionStateChanged)
					{
						// The current Call.IceConnectionState is used, not the event args, and any
						// other parameter type falls through to the invalid-event warning below.
						return HandleCallConnectionStateChanged(Call.IceConnectionState);
					}
					break;

				case EventNames.Redirect:
					if (param is RedirectEventArgs redirectEventArgs)
					{
						return HandleRedirect(redirectEventArgs);
					}
					else
					{
						throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(RedirectEventArgs));
					}

				case EventNames.MediaConnectionCancelled:
					// normal disconnect
					return HandleMediaConnectionCancelled();
			}

			return Task.FromResult(HandleInvalidEvent(eventName));
		}

		private Task<ITransition<MonoState>> Process(CallStateChangedEvent callStateChangedEvent)
		{
			LogInfo($"Call state changed: {callStateChangedEvent.State} (Call {callStateChangedEvent.CallId})");
			// Capabilities are copied from every state event, including ones that cause no
			// transition.
			Call.Capabilities = callStateChangedEvent.Capabilities;

			switch (callStateChangedEvent.State)
			{
				case CallState.OnHold:
					// Call stays on Hold at the moment.
					// Hmm... This is not nice. For Blind Transfer, the other call might have not yet been established.
					return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);

				case CallState.Connected:
					// Typically this happens when transfer/consultcall is cancelled and this call processes
					// unhold, for example as a consequence of server response or client logic.
					return MonoTransition.ToConnectedAsync();
				case CallState.Idle:
				case CallState.Failed:
				case CallState.Disconnected:
					// Call is gone already for example if it was disconnected from remote side.
					return MonoTransition.ToIdleAsync();
			}

			return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
		}

		private Task<ITransition<MonoState>> HandleCallConnectionStateChanged(IceConnectionState iceConnectionState)
		{
			// Transition on network interruption
			if (iceConnectionState == IceConnectionState.Disconnected || iceConnectionState == IceConnectionState.Failed)
			{
				return Task.FromResult(MonoTransition.ToRepair());
			}

			return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
		}

		private Task<ITransition<MonoState>> HandleRedirect(RedirectEventArgs redirectEventArgs)
		{
			try
			{
				LogInfo($"Initiating Blind Transfer of call '{redirectEventArgs.CallId}' to '{redirectEventArgs.TargetPhoneNumber}'");
				// The transfer request is not awaited; the state stays OnHold and the outcome only
				// reaches the log. The state change after the transfer comes through later
				// CallStateChanged events.
				ApiClient
					.BlindTransferAsync(redirectEventArgs.CallId, redirectEventArgs.TargetPhoneNumber)
					.ContinueWith(task =>
					{
						switch (task.Status)
						{
							case TaskStatus.RanToCompletion:
								LogInfo($"Blind Transfer of call '{redirectEventArgs.CallId}' to '{redirectEventArgs.TargetPhoneNumber}' Api call finished");
								break;
							case TaskStatus.Faulted:
								// The fault is only logged; no transition or retry follows a
								// failed transfer.
								LogError(task.Exception.GetBaseException());
								break;
						}
					});
			}
			catch (Exception ex)
			{
				// This catches only exceptions thrown while starting the request, not failures of
				// the request itself.
				LogError(ex);
			}

			return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
		}
	}
}
