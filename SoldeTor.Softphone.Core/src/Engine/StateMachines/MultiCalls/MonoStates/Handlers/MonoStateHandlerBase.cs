/*
 * Shared base for the mono-state handlers of one call. It stores the call, its fixed state and a
 * dependency container, and gives subclasses services that are looked up in that container each
 * time they are read; a missing service throws NotResolvedException. Subclasses implement
 * EnterAsync and HandleAsync and return an ITransition, where MonoTransition.Empty means staying
 * in the current state. The helpers cover common event work: logging tagged with the call id,
 * invalid-event warnings, a retry wrapper for timeouts only, partner updates and media
 * cancellation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
	/// <summary>
	/// We cannot derive State from ITransitionController, so instead we use a MonoStateHandlerFactory to create concrete state handler instances.
	/// </summary>
	abstract class MonoStateHandlerBase : IStateHandler<MonoState>
	{
		/// <summary>
		/// Each service property reads this container afresh rather than caching its result, so
		/// every access sees the container's current value.
		/// </summary>
		private readonly IDependencyContainer _dependencies;

		public virtual MonoState State { get; }

		protected ICall Call { get; }

		/// <summary>
		/// All three log helpers below go through this getter, so a missing logger makes every
		/// LogInfo, LogWarn and LogError call throw.
		/// </summary>
		protected ILogWithLevel LogSoftphone
		{
			get
			{
				ILogWithLevel logSoftphone = _dependencies?.LogSoftphone;
				if (logSoftphone == null)
				{
					throw new NotResolvedException(nameof(_dependencies.LogSoftphone), typeof(ILogWithLevel));
				}
				return logSoftphone;
			}
		}

		protected ICallService CallService
		{
			get
			{
				ICallService callService = _dependencies.CallService;
				if (callService == null)
				{
					throw new NotResolvedException(nameof(_dependencies.CallService), typeof(ICallService));
				}
				return callService;
			}
		}

		protected IEventHub EventHub
		{
			get
			{
				IEventHub eventHub = _dependencies.ServerCommunication.EventHub;
				if (eventHub == null)
				{
					throw new NotResolvedException(nameof(_dependencies.ServerCommunication.EventHub), typeof(IEventHub));
				}
				return eventHub;
			}
		}

		protected IApiClient ApiClient
		{
			get
			{
				IApiClient apiClient = _dependencies.ServerCommunication.ApiClient;
				if (apiClient == null)
				{
					throw new NotResolvedException(nameof(_dependencies.ServerCommunication.ApiClient), typeof(IApiClient));
				}
				return apiClient;
			}
		}

		protected IServerCommunicationManagement ServerManagement
		{
			get
			{
				IServerCommunicationManagement serverCommunication = _dependencies.ServerCommunication;
				if (serverCommunication == null)
				{
					throw new NotResolvedException(nameof(_dependencies.ServerCommunication), typeof(IServerCommunicationManagement));
				}
				return serverCommunication;
			}
		}

		/// <summary>
		/// Prefixes each message with the call id. The caller attributes are filled in at the call
		/// site, so callers pass only the message.
		/// </summary>
		protected void LogInfo(string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "") 
		{
			LogSoftphone.Info2($"CallId:{Call?.Id} {message}", callerMemberName, callerLineNumber, filePath);
		}

		protected void LogWarn(string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "") 
		{
			LogSoftphone.Warn2($"CallId:{Call?.Id} {message}", callerMemberName, callerLineNumber, filePath);
		}

		protected void LogError(Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
		{
			LogSoftphone.Error2(ex, $"CallId:{Call?.Id} {message}", callerMemberName, callerLineNumber, filePath);
		}

		protected MonoStateHandlerBase(IDependencyContainer dependencies, ICall call, MonoState state) 
		{
			_dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
			// MonoState.None is rejected, so every handler is bound to a real state. The checks
			// run in the order dependencies, state, call, so the first bad argument decides which
			// exception is thrown.
			State = state != MonoState.None ? state : throw new ArgumentOutOfRangeException(nameof(state)); 
			Call = call ?? throw new ArgumentNullException(nameof(call));
		}

		protected Task<ITransition<MonoState>> HandleInvalidEventAsync(EventNames eventName)
		{
			return Task.FromResult(HandleInvalidEvent(eventName));
		}

		/// <summary>
		/// An unexpected event is logged together with the current state and answered with an empty
		/// transition, so the state machine stays where it is.
		/// </summary>
		protected ITransition<MonoState> HandleInvalidEvent(EventNames eventName)
		{
			LogWarn($"Invalid Event: {eventName} by State: {State}");
			return MonoTransition.Empty;
		}

		public abstract Task<ITransition<MonoState>> EnterAsync(MonoState previous, object param);
		public virtual Task ExitAsync()
		{
			return Task.CompletedTask;
		}
		public abstract Task<ITransition<MonoState>> HandleAsync(EventNames eventName, object param);

		/// <summary>
		/// Counts tryCount down and recurses only on TimeoutException; any other exception
		/// propagates. With tryCount 3 and three timeouts, the action runs three times. The fourth
		/// pass then sees 0 and returns default(T), for example null or 0, instead of throwing.
		/// </summary>
		protected async Task<T> RunInRetry<T>(Func<Task<T>> action, int tryCount)
		{
			try
			{
				if (tryCount <= 0) return default(T);
				tryCount--;

				return await action.Invoke();
			}
			catch (TimeoutException e)
			{
				LogError(e);
				return await RunInRetry(action, tryCount);
			}
		}

		protected ITransition<MonoState> HandleCallPartnerChanged(CallPartnerChangedEvent callPartnerChangedParam)
		{
			// Mask phone number for logging
			string partnerName = callPartnerChangedParam.PartnerName?.Substring(0, Math.Min(3, callPartnerChangedParam.PartnerName.Length));
			// Only the first three characters of the name and the last three of the number reach
			// the log. Name "Abcdef" logs "Abc" and number "0123456789" logs "789"; shorter values
			// are kept whole and null stays null.
			string partnerNumber = callPartnerChangedParam.PartnerNumber?.Substring(Math.Max(0, callPartnerChangedParam.PartnerNumber.Length - 3));
			LogInfo($"CallPartnerChanged CallId:{callPartnerChangedParam.CallId}, PartnerName:{partnerName}, PartnerNumber:{partnerNumber}");

			// Is this event from midcall or a queued event from an inboundcall
			if (CallService.IsEarlyCall(Call))
			{
				// If we get this event and the popup is still creating we are an inboundcall (or openmedia) and just update the call's data
				CallService.CreateSingleActiveCall(
						callId: Call.Id,
						isInbound: Call.IsInbound,
						clientLookup: string.IsNullOrEmpty(callPartnerChangedParam.PartnerNumber) ? Texts.Call_UnknownNumber : callPartnerChangedParam.PartnerNumber,
						partnerName: callPartnerChangedParam.PartnerName,
						capabilities: Call.Capabilities | CallCapability.CanUnhold | CallCapability.CanBlindTransfer | CallCapability.CanDrop);
			}
			else
			{
				// Outside the early phase, the existing partner is updated in place. Whether the
				// change is accepted is decided inside TryToChange.
				Call.Partner.TryToChange(callPartnerChangedParam.PartnerName, callPartnerChangedParam.PartnerNumber);
			}

			// Runs after either branch, so the contact id is copied in both the early and the
			// mid-call case.
			Call.Partner.ContactId = callPartnerChangedParam.ContactId;
			return MonoTransition.Empty;
		}

		protected async Task<ITransition<MonoState>> HandleMediaConnectionCancelled(bool disconnectMedia = true)
		{
			// With the default true the media is disconnected; false resets it instead. Either way
			// the handler returns an empty transition and keeps its state.
			if (disconnectMedia)
			{
				await Call.DisconnectMediaAsync();
			}
			else
			{
				await Call.ResetMediaAsync();
			}

			return MonoTransition.Empty;
		}
	}
}
