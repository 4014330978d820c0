using System.Collections.Generic;
using System.Threading;

namespace Assets._Others.Tools
{
    /// <summary>
    /// Bounded queue where enqueue never blocks and drops items when full, while Dequeue blocks
    /// until an item arrives. All access locks on the inner queue.
    /// </summary>
    internal class BlockingQueue<T>
    {
        private readonly int maxSize;
        private readonly Queue<T> queue = new Queue<T>();

        /// <summary>
        /// With maxSize of zero or less, every enqueued item is dropped.
        /// </summary>
        public BlockingQueue(int maxSize)
        {
            this.maxSize = maxSize;
        }

        /// <summary>
        /// Attempts to enqueue an item. If the queue is full,
        /// the item is dropped.
        /// </summary>
        public void TryEnqueue(T item)
        {
            lock (queue)
            {
                // Returns at once instead of waiting, so a full queue silently loses the item.
                while (queue.Count >= maxSize)
                {
                    return;
                }
                queue.Enqueue(item);
                // Consumers wait only while the count is zero, so only the move from empty to one
                // item needs a wake-up.
                if (queue.Count == 1)
                {
                    // wake up consumer if queue were empty
                    Monitor.PulseAll(queue);
                }
            }
        }

        /// <summary>
        /// Dequeues an item.
        /// </summary>
        /// <returns>
        /// The dequeued item. 
        /// </returns>
        public T Dequeue()
        {
            lock (queue)
            {
                while (queue.Count == 0)
                {
                    // Wait releases the lock and takes it back on waking; the loop checks again
                    // because another consumer may have taken the item.
                    Monitor.Wait(queue);
                }
                T item = queue.Dequeue();
                if (queue.Count == maxSize - 1)
                {
                    // wake up producer if our queue were full 
                    Monitor.PulseAll(queue);
                }
                return item;
            }
        }

        /// <summary>
        /// Attempts to dequeue an item. Returns false if the
        /// queue were empty.
        /// </summary>
        /// <returns>
        /// Attempt successful
        /// </returns>
        public bool TryDequeue(out T value)
        {
            lock (queue)
            {
                while (queue.Count == 0)
                {
                    value = default(T);
                    return false;
                }
                value = queue.Dequeue();
                if (queue.Count == maxSize - 1)
                {
                    // wake up producer if our queue were full 
                    Monitor.PulseAll(queue);
                }
                return true;
            }
        }
    }
}
