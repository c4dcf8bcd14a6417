// Stand-in for the maker's serial library, which can't be had: the queue SerialPortHelper puts
// received text into and its reader task takes from.
using System.Collections.Generic;

namespace PELRIFEN.SerialPort
{
    /// <summary>
    /// A thread-safe first-in, first-out queue.
    /// </summary>
    public class BufferMQ<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public int Count
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Takes the oldest item, or the default value when the queue is empty.
        /// </summary>
        public T DeQueue()
        {
            lock (_queue)
            {
                return _queue.Count > 0 ? _queue.Dequeue() : default(T);
            }
        }
    }
}
