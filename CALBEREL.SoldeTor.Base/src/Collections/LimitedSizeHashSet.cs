/*
 * Keeps at most maxSize distinct elements and forgets the earliest added once full. The HashSet
 * answers Contains, and the Queue keeps the order of insertion so Add knows which element to
 * evict. For example, with size 2, adding a, b, c leaves b and c.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Base.Collections
{
	public class LimitedSizeHashSet<T>
	{
		private readonly int maxSize;
		private HashSet<T> hashSet;
		private Queue<T> queue;

		public LimitedSizeHashSet(int size)
		{
			maxSize = size;
			hashSet = new HashSet<T>();
			queue = new Queue<T>(maxSize);
		}

		public void Add(T element)
		{
			// Re-adding an element that is present does not move it in the queue, so it is still
			// evicted in first-added order.
			if (hashSet.Contains(element))
			{
				return;
			}

			if (hashSet.Count >= maxSize)
			{
				var removedItem = queue.Dequeue();
				hashSet.Remove(removedItem);
			}

			hashSet.Add(element);
			queue.Enqueue(element);
		}

		public bool Contains(T element)
		{
			return hashSet.Contains(element);
		}
	}
}
