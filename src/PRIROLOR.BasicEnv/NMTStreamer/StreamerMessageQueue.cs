using System.Collections.Generic;

namespace NMTStreamer
{
    /// <summary>
    /// Outgoing messages ordered by priority (Max first); messages of equal priority leave in the
    /// order they came.
    /// </summary>
    public class StreamerMessageQueue : IStreamerMessageQueue
    {
        private SortedDictionary<MessagePriority, Queue<StreamerMessage>> m_queues = new SortedDictionary<MessagePriority, Queue<StreamerMessage>>();
        private int m_count;

        public void Enqueue(StreamerMessage sm)
        {
            Queue<StreamerMessage> queue;
            if (!m_queues.TryGetValue(sm.Priority, out queue))
            {
                queue = new Queue<StreamerMessage>();
                m_queues.Add(sm.Priority, queue);
            }
            queue.Enqueue(sm);
            m_count++;
        }

        /// <summary>
        /// Throws InvalidOperationException when the queue is empty.
        /// </summary>
        public StreamerMessage Dequeue()
        {
            foreach (Queue<StreamerMessage> queue in m_queues.Values)
            {
                if (queue.Count > 0)
                {
                    m_count--;
                    return queue.Dequeue();
                }
            }
            throw new System.InvalidOperationException("Queue empty");
        }

        public void Clear()
        {
            m_queues.Clear();
            m_count = 0;
        }

        public int Count
        {
            get { return m_count; }
        }
    }
}
