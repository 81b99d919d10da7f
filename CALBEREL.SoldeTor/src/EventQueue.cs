/*
 * Collects items from any thread and hands them to subscribers in batches on a background task.
 * Enqueue adds an item under a lock on the queue and, when enabled and no worker is running,
 * starts a worker that runs RaiseOnDequeueEvent with a new cancellation source as its state. The
 * worker may first wait EventCollectionTime milliseconds. It then copies and empties the queue and
 * its companion set, and passes the batch to each handler, repeating until it finds the queue
 * empty. Clear and Dispose cancel the worker through the source held in the task's AsyncState, and
 * Force drains the queue once on demand.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace CALBEREL.SoldeTor
{
    public class EventQueue<T> : IDisposable
    {
        #region Delegates

        /// <summary>
        /// Each batch is a new list, and every handler gets that same list instance.
        /// </summary>
        public delegate void DequeueEventsDelegate(List<T> eventDatas);

        #endregion


        #region Public Events

        public event DequeueEventsDelegate OnDequeueEvents;

        #endregion


        #region Private Fields

        private bool disposed;
        /// <summary>
        /// Volatile because other threads read these without taking the queue lock, for example the
        /// worker reading eventCollectionTime.
        /// </summary>
        private volatile bool enabled;
        private volatile int eventCollectionTime;
        /// <summary>
        /// Holds the same items as the queue, so membership can be checked without scanning it;
        /// both are always cleared together.
        /// </summary>
        private HashSet<T> hashSet;
        private Queue<T> queue;

        /// <summary>
        /// The running worker, or null when none is running. Every write to it happens under the
        /// queue lock, either in Enqueue, in Clear, or in the worker when it finds the queue empty.
        /// </summary>
        private Task task;

        #endregion


        #region Constructors

        public EventQueue()
        {
            disposed = false;
            enabled = true;
            // -1 means the worker does not wait before draining.
            eventCollectionTime = -1;
            hashSet = new HashSet<T>();
            queue = new Queue<T>();

            task = null;
        }

        #endregion


        #region Public Properties

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public int EventCollectionTime
        {
            get { return eventCollectionTime; }
            set
            {
                // Any non-positive value is stored as -1, so 0 becomes -1 (no wait) and 500 stays
                // 500 ms.
                if ((value > 0).Equals(false))
                {
                    eventCollectionTime = -1;
                }
                else
                {
                    eventCollectionTime = value;
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Empties the pending items. With resetOnDequeueEvents it also cancels a running worker
        /// and forgets it, so the next Enqueue starts a new one.
        /// </summary>
        public void Clear(bool resetOnDequeueEvents = false)
        {
            if (disposed.Equals(false))
            {
                lock (queue)
                {
                    hashSet.Clear();
                    queue.Clear();

                    if (resetOnDequeueEvents)
                    {
                        var task = this.task;
                        if (task is not null)
                        {
                            if (task.IsCompleted.Equals(false))
                            {
                                CancellationTokenSource cancellationTokenSource;
                                // AsyncState is the CancellationTokenSource passed as state when
                                // Enqueue built the task.
                                if ((cancellationTokenSource = (CancellationTokenSource)task.AsyncState) is not null && cancellationTokenSource.IsCancellationRequested.Equals(false))
                                {
                                    cancellationTokenSource.Cancel();
                                }
                            }

                            // Cleared even if the cancelled worker is still finishing, so a
                            // following Enqueue does not wait on it.
                            this.task = null;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public void Enqueue(T eventData, bool replaceExistingEventData = false)
        {
            if (disposed.Equals(false))
            {
                lock (queue)
                {
                    // When replaceExistingEventData is true and the item is already pending, it is
                    // not added again. When the flag is false, it is always queued, and the queue
                    // can then hold duplicates.
                    if ((replaceExistingEventData && hashSet.Contains(eventData)).Equals(false))
                    {
                        hashSet.Add(eventData);
                        queue.Enqueue(eventData);
                    }

                    // A worker is started only if none is running. While Enabled is false, items
                    // still accumulate and are drained by the first Enqueue after it is set back
                    // to true.
                    if (enabled && (task is not null).Equals(false))
                    {
                        var cancellationTokenSource = new CancellationTokenSource();
                        // LongRunning is chosen only when a collection time is set, because the
                        // worker then blocks in WaitOne.
                        task = new Task((obj) =>
                                        {
                                            RaiseOnDequeueEvent(((CancellationTokenSource)obj).Token);
                                        }, cancellationTokenSource, cancellationTokenSource.Token, EventCollectionTime.Equals(-1) ? TaskCreationOptions.None : TaskCreationOptions.LongRunning);
                        // Disposes the source once the task ends, whether it ran to completion or
                        // was cancelled.
                        task.ContinueWith(t =>
                                          {
                                              ((CancellationTokenSource)t.AsyncState).Dispose();
                                          }, TaskScheduler.Default);

                        task.Start(TaskScheduler.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Drains whatever is pending once on the thread pool, with no wait. It does not touch the
        /// task field, so it runs alongside any timed worker.
        /// </summary>
        public void Force()
        {
            if (disposed.Equals(false) && enabled)
            {
                lock (queue)
                {
                    Task.Run(() =>
                             {
                                 RaiseOnDequeueEvent(CancellationToken.None);
                             });
                }
            }
        }

        #endregion


        #region Private Methods

        private void Dispose(bool disposing)
        {
            if (disposed.Equals(false))
            {
                // Set first so that a second Dispose call does nothing. Enqueue, Clear and Force
                // are no-ops from here on.
                disposed = true;

                if (disposing)
                {
                    try
                    {
                        Delegate[] delegates;
                        if (OnDequeueEvents is not null)
                        {
                            if ((delegates = OnDequeueEvents.GetInvocationList()) is not null)
                            {
                                foreach (var del in delegates)
                                {
                                    // Detaches every subscriber so that no further batches reach
                                    // them.
                                    OnDequeueEvents -= (DequeueEventsDelegate)del;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        Task task;
                        if ((task = this.task) is not null && task.IsCompleted.Equals(false))
                        {
                            CancellationTokenSource cancellationTokenSource;
                            if ((cancellationTokenSource = (CancellationTokenSource)task.AsyncState) is not null && cancellationTokenSource.IsCancellationRequested.Equals(false))
                            {
                                // Cancelling also signals the token's wait handle, which ends a
                                // pending WaitOne early.
                                cancellationTokenSource.Cancel();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs once for CancellationToken.None (Force). For a real token (the worker), it loops
        /// until the queue is empty or the token is cancelled.
        /// </summary>
        private void RaiseOnDequeueEvent(CancellationToken cancellationToken)
        {
            List<T> eventDatas = null;
            do
            {
                if (cancellationToken.Equals(CancellationToken.None).Equals(false) && cancellationToken.IsCancellationRequested.Equals(false))
                {
                    if (EventCollectionTime.Equals(-1).Equals(false))
                    {
                        // Items enqueued during this wait join the same batch. For example, with
                        // 200 ms, three Enqueue calls within that window reach handlers as one
                        // list of three.
                        cancellationToken.WaitHandle.WaitOne(EventCollectionTime);
                    }
                }

                if (cancellationToken.Equals(CancellationToken.None) || cancellationToken.IsCancellationRequested.Equals(false))
                {
                    lock (queue)
                    {
                        if (queue.Count.Equals(0))
                        {
                            if (cancellationToken.Equals(CancellationToken.None).Equals(false))
                            {
                                // Only the worker clears the field. Because this happens under the
                                // same lock that Enqueue uses to check it, an item added before
                                // this point is seen by this worker, and one added after it starts
                                // a new worker.
                                task = null;
                            }
                            break;
                        }
                        else
                        {
                            // Copied in queue order before clearing, so handlers run outside the
                            // lock and Enqueue is not blocked while they execute.
                            eventDatas = new List<T>(queue);
                            hashSet.Clear();
                            queue.Clear();
                        }
                    }

                    if (eventDatas.Count > 0)
                    {
                        Delegate[] delegates;
                        if (OnDequeueEvents is not null)
                        {
                            if ((delegates = OnDequeueEvents.GetInvocationList()) is not null)
                            {
                                foreach (var del in delegates)
                                {
                                    // After cancellation, the remaining handlers are skipped for
                                    // this batch.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // A throwing handler is ignored, so the handlers after it
                                        // still receive the batch.
                                        try
                                        {
                                            ((DequeueEventsDelegate)del).Invoke(eventDatas);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            while (cancellationToken.Equals(CancellationToken.None).Equals(false) && cancellationToken.IsCancellationRequested.Equals(false) && (eventDatas.Count > 0));
        }

        #endregion
    }
}
