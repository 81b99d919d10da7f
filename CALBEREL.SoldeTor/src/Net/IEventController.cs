/*
 * Contract for a disposable server event channel: events arrive through OnEvent as Result objects,
 * while subscribe, unsubscribe, acknowledge and command calls report through success and failure
 * callbacks, optional on all but SubscribeEvents. Init, subscription, and starting or stopping the
 * wait for events are separate calls.
 */
using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Web.ServerPush.Base;

namespace CALBEREL.SoldeTor.Net {
	public interface IEventController : IDisposable {
		
		event EventHandler<Result> OnEvent;
		
		void AcknowledgeEvents<T>(IEnumerable<T> eventIds, Action<Result> onAcknowledgeEventsSucceeded = null, Action<Exception> onAcknowledgeEventsFailed = null);
		void CancelAllRequests();
		void Init();
		void SendCommand(string commandName, string commandArgument = null, Action<Result> onSendCommandSucceeded = null, Action<Exception> onSendCommandFailed = null);
		void StartWaitingForEvents();
		void StopWaitingForEvents();
		void SubscribeEvents(Action<Result> onSubscribeEventsSucceeded, Action<Exception> onSubscribeEventsFailed);
		void UnsubscribeEvents(Action<Result> onUnsubscribeEventsSucceeded = null, Action<Exception> onUnsubscribeEventsFailed = null);
	}
}
