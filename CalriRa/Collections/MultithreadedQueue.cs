/*
 * A Queue<T> shared between threads: all item access happens under one lock object, and a positive
 * maximum size makes enqueues drop the oldest items from the front instead of refusing new ones.
 * Each enqueue wakes every thread waiting in a blocking dequeue through Monitor.PulseAll, and
 * Monitor.Wait releases the lock while such a thread waits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
namespace CalriRa.Collections
{
    public class MultithreadedQueue<T>
    {
        readonly object _lock;
        readonly Queue<T> _queue;

        /// <summary>
        /// Only a positive value trims the queue.
        /// </summary>
        int _maxSize;

        public MultithreadedQueue()
        {
            _lock = new object();
            _queue = new Queue<T>();
            _maxSize = -1; // No max size
        }

        public MultithreadedQueue(int maxSize)
        {
            _lock = new object();
            _queue = new Queue<T>();
            _maxSize = maxSize;
        }

        public int MaxSize
        {
            get => _maxSize;
            // Passing zero items to add trims the queue to the new limit at once.
            set
            {
                lock (_lock)
                {
                    _maxSize = value;
                    EnsureSizeFor(0);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Trims before each item, so under a limit the last items of the sequence survive; the
        /// sequence is enumerated while the lock is held, and waiters are pulsed once at the end.
        /// </summary>
        public void Enqueue(IEnumerable<T> items)
        {
            lock (_lock)
            {
                foreach (var item in items)
                {
                    EnsureSizeFor(1);
                    _queue.Enqueue(item);
                }

                Monitor.PulseAll(_lock);
            }
        }

        public void Enqueue(T[] items)
        {
            lock (_lock)
            {
                // Room for the whole array is capped at the limit; e.g. limit 3 with 2 queued and
                // 5 added: the queue is emptied, grows to 5, and RemoveAnyExtra cuts it to the
                // last 3.
                EnsureSizeFor(items.Length);

                for (int i = 0; i < items.Length; i++)
                {
                    _queue.Enqueue(items[i]);
                }

                RemoveAnyExtra();
                Monitor.PulseAll(_lock);
            }
        }

        public void Enqueue(T item)
        {
            lock (_lock)
            {
                // With limit 3 and 3 queued, one item is dropped so the new one makes 3 again.
                EnsureSizeFor(1);

                _queue.Enqueue(item);
                Monitor.PulseAll(_lock);
            }
        }

        public bool TryPeek(out T result)
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    result = _queue.Peek();
                    return true;
                }

                result = default(T);
                return false;
            }
        }

        public bool TryDequeue(out T result)
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    result = _queue.Dequeue();
                    return true;
                }

                result = default(T);
                return false;
            }
        }

        /// <summary>
        /// The copy and the clear run under one lock, so no other call runs between them; an empty
        /// queue gives null, not an empty array.
        /// </summary>
        public bool TryDequeueAll(out T[] result)
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    result = _queue.ToArray();
                    _queue.Clear();

                    return true;
                }

                result = null;
                return false;
            }
        }

        public T BlockingDequeue()
        {
            lock (_lock)
            {
                // A loop, not an if: PulseAll wakes every waiter, and another may take the item
                // before this thread gets the lock back. There is no timeout.
                while (_queue.Count <= 0)
                {
                    Monitor.Wait(_lock);
                }

                return _queue.Dequeue();
            }
        }

        public T[] BlockingDequeueAll()
        {
            lock(_lock)
            {
                while(_queue.Count <= 0)
                {
                    Monitor.Wait(_lock);
                }

                var values = _queue.ToArray();

                _queue.Clear();

                return values;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
            }
        }

        public T[] ToArray()
        {
            lock (_lock)
            {
                return _queue.ToArray();
            }
        }

        private void EnsureSizeFor(int numItemsToAdd)
        {
            if (_maxSize > 0)
            {
                // Capping keeps the bound below at zero or more; without it the loop would keep
                // dequeuing an empty queue, which throws.
                if (numItemsToAdd > _maxSize)
                {
                    numItemsToAdd = _maxSize;
                }

                // Remove items from the front until the items to add fit within the max size
                while (_queue.Count > _maxSize - numItemsToAdd)
                {
                    _queue.Dequeue();
                }
            }
        }

        /// <summary>
        /// Needed after a bulk array enqueue, which may overshoot the limit.
        /// </summary>
        private void RemoveAnyExtra()
        {
            if (_maxSize > 0)
            {
                while (_queue.Count > _maxSize)
                {
                    _queue.Dequeue();
                }
            }
        }
    }
}
