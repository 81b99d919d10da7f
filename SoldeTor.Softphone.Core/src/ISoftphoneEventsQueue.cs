/*
 * Disposable queue that accepts items of type T one at a time.
 */
using System;
using System.Collections.Concurrent;

namespace SoldeTor.Softphone.Core
{
    public interface ISoftphoneEventsQueue<T> : IDisposable
    {
        void AddItem(T item);
    }
}
