/*
 * Keeps a single shared connection to the "SoldeTorEvents" channel of EventObserver and turns its
 * callback API into app-level operations: subscribing and unsubscribing, sending commands,
 * acknowledging events, and a background receive loop. StartWaitingForEvents runs WaitForEvents
 * again and again on a long-running task. Each pass parks on a TaskCompletionSource until
 * EventObserver answers or the timeout passes, then updates the NavigationManager connection state
 * and raises OnEvent on the main thread. StopWaitingForEvents shares the waitingForEvents flag,
 * the current completion source and the generation counter with that loop, so it can end the loop
 * from any thread. Callbacks passed to the public methods are marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.UI.Navigation;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Net
{
    public class EventController : IEventController, IDisposable
    {
        /// <summary>
        /// Created once in the static constructor and exposed through Instance; the private
        /// constructor leaves no other way to get an EventController.
        /// </summary>
        private static readonly IEventController instance;
        /// <summary>
        /// Completion source of the wait in progress; it is kept in a field so StopWaitingForEvents
        /// can cancel it and wake the blocked loop thread.
        /// </summary>
        TaskCompletionSource<Result> taskCompletionSource;
        /// <summary>
        /// Written by callers and read by the background loop on another thread, hence volatile.
        /// </summary>
        private volatile bool waitingForEvents;
        /// <summary>
        /// Incremented by each real start. A loop exits when its captured value no longer matches,
        /// so after Stop then Start (generation 1 to 2), the old loop ends even though
        /// waitingForEvents is true again.
        /// </summary>
        private volatile int loopGeneration;


        static EventController()
        {
            instance = new EventController();
        }

        private EventController()
        {
            taskCompletionSource = null;
            waitingForEvents = false;
        }

        /// <summary>
        /// Stops outstanding requests and the receive loop if the object is ever finalized.
        /// </summary>
        ~EventController()
        {
            CancelAllRequests();
            StopWaitingForEvents();
        }

        public static IEventController Instance
        {
            get
            {
                return instance;
            }
        }

        public event EventHandler<Result> OnEvent;


        /// <summary>
        /// Both the asynchronous outcome and any synchronous exception from EventObserver are only
        /// written to the server-event log; nothing is rethrown to the caller.
        /// </summary>
        public void AcknowledgeEvents<T>(
            IEnumerable<T> eventIds,
            Action<Result> onAcknowledgeEventsSucceeded = null,
            Action<Exception> onAcknowledgeEventsFailed = null)
        {
            LogServerEvents.Instance.Write(() => string.Concat("EventController.AcknowledgeEvents"));
            try
            {
                EventObserver.Instance.AcknowledgeEvents(eventIds,
                (result) =>
                {
                    LogServerEvents.Instance.Write(() => string.Concat("EventController.AcknowledgeEvents.AcknowledgeEvents succeeded"), result);
                },
                (exception) =>
                {
                    LogServerEvents.Instance.Write(() => string.Concat("EventController.AcknowledgeEvents.AcknowledgeEvents failed"), exception);
                }
                );
            }

            catch (Exception exception)
            {
                LogServerEvents.Instance.Write(() => string.Concat("EventController.AcknowledgeEvents failed"), exception);
            }
        }

        public void CancelAllRequests()
        {
            EventObserver.Instance.CancelAllRequests();
        }

        public void Dispose()
        {
            EventObserver.Instance.Dispose();
        }

        public void Init()
        {
            EventObserver.Instance.Init();
        }

        public void SendCommand(
            string commandName,
            string commandArgument = null,
            Action<Result> onSendCommandSucceeded = null,
            Action<Exception> onSendCommandFailed = null
        )
        {
            // The argument is logged only for Dial and SendTextMessage, and only shortened; for
            // every other command the log shows NULL in its place.
            string commandArgumentLog = null;
            if (commandArgument != null)
            {
                if (string.Equals(commandName, "Dial", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(commandName, "SendTextMessage", StringComparison.OrdinalIgnoreCase)
                )
                {
                    // For example, "abcdef" is logged as "abc...".
                    commandArgumentLog = this.Shorten(commandArgument, "...");
                }
            }

            LogServerEvents.Instance.Write(() => string.Concat("EventController.SendCommand: commandName = [", commandName ?? "NULL", "], commandArgument = [", commandArgumentLog ?? "NULL", "]"));
            try
            {
                // Success and failure callbacks are posted to the main thread, so callers may
                // touch the UI from them.
                EventObserver.Instance.SendCommand(
                    "SoldeTorEvents",
                    commandName,
                    commandArgument,
                    (result) =>
                    {
                        LogServerEvents.Instance.Write(
                        () => (string.Concat("EventController.SendCommand.SendCommand succeeded. commandName = [", commandName ?? "NULL", "], commandArgument = [", commandArgumentLog ?? "NULL", "]")),
                        result
                        );
                        if (onSendCommandSucceeded != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onSendCommandSucceeded.Invoke(result));
                        }
                    },
                    (exception) =>
                    {
                        LogServerEvents.Instance.Write(
                        () => (string.Concat("EventController.SendCommand.SendCommand failed. commandName = [", commandName ?? "NULL", "], commandArgument = [", commandArgumentLog ?? "NULL", "]")),
                        exception
                        );
                        if (onSendCommandFailed != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onSendCommandFailed.Invoke(exception));
                        }
                    }
                );
            }
            catch (Exception exception)
            {
                LogServerEvents.Instance.Write(() => string.Concat("EventController.SendCommand failed"), exception);
                if (onSendCommandFailed != null)
                {
                    Device.BeginInvokeOnMainThread(() => onSendCommandFailed.Invoke(exception));
                }
            }
        }

        public void StartWaitingForEvents()
        {
            // A second call while the loop runs does nothing, so only one loop per generation is
            // started.
            if (waitingForEvents)
            {
                return;
            }

            waitingForEvents = true;
            int generation = ++loopGeneration;

            // LongRunning asks for a dedicated thread, because each pass blocks on Task.Wait and
            // Thread.Sleep.
            Task.Factory.StartNew(
                () =>
                {
                    LogServerEvents.Instance.Write(() => (string.Concat("EventController.StartWaitingForEvents started")));
                    // Ends when StopWaitingForEvents clears the flag or a newer
                    // StartWaitingForEvents has bumped the generation.
                    while (waitingForEvents && generation == loopGeneration)
                    {
                        WaitForEvents();
                    }
                    LogServerEvents.Instance.Write(() => (string.Concat("EventController.StartWaitingForEvents stopped")));
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// One receive pass. It blocks until an answer, a timeout or a cancel, and on any failure
        /// sleeps the error delay before returning so the loop retries at that pace.
        /// </summary>
        private void WaitForEvents()
        {
            // Once the app is no longer running, the loop is stopped instead of issuing another
            // request.
            if (App.Running == false)
            {
                StopWaitingForEvents();
                return;
            }

            // The local copy makes the callbacks complete this pass's source even after a later
            // pass has replaced the field.
            TaskCompletionSource<Result> taskCompletionSource = this.taskCompletionSource = new TaskCompletionSource<Result>();

            EventObserver.Instance.WaitForEvents(
                (res) =>
                {
                    // TrySet rather than Set, so an answer arriving after StopWaitingForEvents has
                    // cancelled the source does not throw.
                    taskCompletionSource.TrySetResult(res);
                },
                (exception) =>
                {
                    taskCompletionSource.TrySetException(exception);
                }
            );


            bool hasSucceededInTimespan;
            try
            {

                // Returns false on timeout. A faulted or cancelled task makes Wait throw
                // AggregateException instead.
                hasSucceededInTimespan = taskCompletionSource.Task.Wait(Base.Net.REQUEST_TIMEOUT_EVENTS);
            }
            catch (AggregateException)
            {
                // A throw means the task finished, so the checks below tell fault from result.
                hasSucceededInTimespan = true;
            }

            // After a stop, the pass ends without changing connection state or sleeping.
            if (waitingForEvents == false)
            {
                return;
            }

            // Timeout: the state shows Connecting and the loop waits REQUEST_TIMEOUT_EVENTS_ERROR
            // before the next request.
            if (hasSucceededInTimespan == false)
            {
                NavigationManager.Instance.SetConnectionState(ConnectionStates.Connecting);

                LogServerEvents.Instance.Write(() => string.Concat("EventController.StartWaitingForEvents.WaitForEvents timed out. Retrying in ", String.Format("{0} seconds", Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalSeconds)));
                Thread.Sleep((int)Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalMilliseconds);
            }
            else
            {
                if (taskCompletionSource.Task.IsFaulted)
                {
                    NavigationManager.Instance.SetConnectionState(ConnectionStates.Connecting);

                    // Wait wraps the failure, so the inner exception is the one EventObserver
                    // reported.
                    LogServerEvents.Instance.Write(() => string.Concat("EventController.StartWaitingForEvents.WaitForEvents failed. Retrying in ", String.Format("{0} seconds", Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalSeconds)), taskCompletionSource.Task.Exception.InnerException);
                    Thread.Sleep((int)Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalMilliseconds);
                }

                else if (taskCompletionSource.Task.IsCompleted)
                {
                    // Builds a new Result from the four fields of the received one before it is
                    // handed to handlers.
                    var result = new Result(taskCompletionSource.Task.Result.ResultType, taskCompletionSource.Task.Result.ResultCode, taskCompletionSource.Task.Result.ResultData, taskCompletionSource.Task.Result.ResultMessage);
                    // An Error result from the server is handled like a transport failure:
                    // Connecting state, then the retry delay.
                    if (result.ResultType == ResultTypes.Error)
                    {
                        NavigationManager.Instance.SetConnectionState(ConnectionStates.Connecting);

                        LogServerEvents.Instance.Write(() => string.Concat("EventController.StartWaitingForEvents.WaitForEvents failed. Retrying in ", String.Format("{0} seconds", Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalSeconds)), result);
                        Thread.Sleep((int)Base.Net.REQUEST_TIMEOUT_EVENTS_ERROR.TotalMilliseconds);
                    }

                    else
                    {
                        NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);

                        LogServerEvents.Instance.Write(() => string.Concat("EventController.StartWaitingForEvents.WaitForEvents succeeded"), result);
                        // Handlers run on the main thread. The loop thread does not wait for them
                        // and goes on to the next request.
                        Device.BeginInvokeOnMainThread(
                            () =>
                            {
                                // Copying the delegate first means handlers removed meanwhile
                                // cannot make it null between the check and the call.
                                EventHandler<Result> onEvent = OnEvent;
                                if (onEvent != null)
                                {
                                    foreach (EventHandler<Result> observer in onEvent.GetInvocationList())
                                    {
                                        observer(this, result);
                                    }
                                }
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// The input must be non-null; SendCommand checks this before calling. Text longer than
        /// three characters becomes its first three plus ending, so "abcd" gives "abc..." and "abc"
        /// is returned unchanged.
        /// </summary>
        private string Shorten(string input, string ending)
        {
            if (input.Length > 3)
            {
                return input.Substring(0, 3) + ending;
            }

            return input;
        }


        public void StopWaitingForEvents()
        {
            // The flag is cleared before cancelling, so the woken loop sees it at the check after
            // Wait and returns quietly.
            waitingForEvents = false;
            try
            {
                // SetCanceled throws if the source already completed; that case is ignored,
                // because the loop will still see the cleared flag.
                this.taskCompletionSource?.SetCanceled();
            }
            catch { }
        }

        /// <summary>
        /// Sends the subscription with a JSON argument such as {"resumed":true}, taken from
        /// App.Resumed. Start and end of the subscription are also recorded in the app-start log
        /// collection.
        /// </summary>
        public void SubscribeEvents(Action<Result> onSubscribeEventsSucceeded, Action<Exception> onSubscribeEventsFailed)
        {
            LogServerEvents.Instance.Write(() => string.Concat("EventController.SubscribeEvents"));

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start initialize model", "SubscribeEvents", 292);
            try
            {
                // As in SendCommand, both callbacks are posted to the main thread, and a
                // synchronous throw goes to the failure callback.
                EventObserver.Instance.SubscribeEvent(
                    "SoldeTorEvents",
                    "Events",
                    JsonConvert.SerializeObject(new { resumed = App.Resumed }),
                    (result) =>
                    {
                        LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End initialize model", "SubscribeEvents", 308);
                        LogServerEvents.Instance.Write(() => string.Concat("EventController.SubscribeEvents.SubscribeEvent succeeded"), result);
                        if (onSubscribeEventsSucceeded != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onSubscribeEventsSucceeded.Invoke(result));
                        }
                    },
                    (exception) =>
                    {
                        LogServerEvents.Instance.Write(() => string.Concat("EventController.SubscribeEvents.SubscribeEvent failed"), exception);
                        if (onSubscribeEventsFailed != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onSubscribeEventsFailed.Invoke(exception));
                        }
                    }
                );
            }

            catch (Exception exception)
            {
                LogServerEvents.Instance.Write(() => string.Concat("EventController.SubscribeEvents failed"), exception);
                if (onSubscribeEventsFailed != null)
                {
                    Device.BeginInvokeOnMainThread(() => onSubscribeEventsFailed.Invoke(exception));
                }
            }
        }

        /// <summary>
        /// Mirror of SubscribeEvents for the same channel and event name. It sends no argument and
        /// records unload start and end in the app-start log collection.
        /// </summary>
        public void UnsubscribeEvents(
            Action<Result> onUnsubscribeEventsSucceeded = null,
            Action<Exception> onUnsubscribeEventsFailed = null
        )
        {
            LogServerEvents.Instance.Write(() => string.Concat("EventController.UnsubscribeEvents"));

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start unload model", "UnsubscribeEvents", 333);
            try
            {
                // Outcome and synchronous exceptions reach the optional callbacks on the main
                // thread, the same as for subscribing.
                EventObserver.Instance.UnsubscribeEvent(
                    "SoldeTorEvents",
                    "Events",
                    (result) =>
                    {
                        LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End unload model", "UnsubscribeEvents", 343);
                        LogServerEvents.Instance.Write(() => string.Concat("EventController.UnsubscribeEvents.UnsubscribeEvent succeeded"), result);
                        if (onUnsubscribeEventsSucceeded != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onUnsubscribeEventsSucceeded.Invoke(result));
                        }
                    },
                    (exception) =>
                    {
                        LogServerEvents.Instance.Write(() => string.Concat("EventController.UnsubscribeEvents.UnsubscribeEvent failed"), exception);
                        if (onUnsubscribeEventsFailed != null)
                        {
                            Device.BeginInvokeOnMainThread(() => onUnsubscribeEventsFailed.Invoke(exception));
                        }
                    }
                );
            }

            catch (Exception exception)
            {
                LogServerEvents.Instance.Write(() => string.Concat("EventController.UnsubscribeEvents failed"), exception);
                if (onUnsubscribeEventsFailed != null)
                {
                    Device.BeginInvokeOnMainThread(() => onUnsubscribeEventsFailed.Invoke(exception));
                }
            }
        }
    }
}
