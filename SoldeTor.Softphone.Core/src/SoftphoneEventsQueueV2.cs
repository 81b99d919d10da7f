using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core;

namespace ObjectiveCharlie.PhoneEngine
{
    /// <summary>
    /// Hands the items to the handler one after another, in the order they were added; an item is
    /// started only when the previous one has finished. A failing item is logged and the next one
    /// runs. After Dispose, waiting and new items are dropped; a running item finishes.
    /// </summary>
    public class SoftphoneEventsQueueV2<T> : ISoftphoneEventsQueue<T>
    {
        private readonly Func<T, Task> _handler;
        private readonly ILogWithLevel _log;
        private readonly Queue<T> _items = new Queue<T>();
        private readonly object _lock = new object();
        private bool _running;
        private bool _disposed;

        public SoftphoneEventsQueueV2(Func<T, Task> handler, ILogWithLevel log)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _log = log;
        }

        public void AddItem(T item)
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _items.Enqueue(item);
                if (_running)
                {
                    return;
                }

                _running = true;
            }

            Task.Run(RunAsync);
        }

        private async Task RunAsync()
        {
            while (true)
            {
                T item;
                lock (_lock)
                {
                    if (_disposed || _items.Count == 0)
                    {
                        _running = false;
                        return;
                    }

                    item = _items.Dequeue();
                }

                try
                {
                    await _handler(item);
                }
                catch (Exception e)
                {
                    _log?.Error2(e, $"Handling of {item} failed");
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _items.Clear();
            }
        }
    }
}
