/*
 * Queues messages from any thread and sends them one at a time on its own background thread. Add
 * and the worker share the queue under its lock: Add enqueues and pulses, while Run waits while
 * the queue is empty, takes one message and runs Execute outside the lock.
 */
using System;
using System.Collections;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// Sends the queued messages one after the other in the thread "MessageHandler". A message
    /// whose Execute fails goes to the end of the queue again while its Retry count lasts.
    /// </summary>
    public class MessageHandler : IDisposable
    {
        private readonly Model model;
        private readonly Queue queue = new Queue();
        private readonly Thread thread;
        private bool stop;

        public MessageHandler(Model model)
        {
            this.model = model;
            thread = new Thread(new ThreadStart(Run));
            thread.Name = "MessageHandler";
            thread.IsBackground = true;
            thread.Start();
        }

        public void Add(MessageBase message)
        {
            lock (queue)
            {
                queue.Enqueue(message);
                Monitor.Pulse(queue);
            }
        }

        public void EmptyQueue()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        private void Run()
        {
            while (true)
            {
                MessageBase message;
                lock (queue)
                {
                    // Wait releases the lock, so Add can enqueue while the thread sleeps.
                    while (queue.Count == 0 && !stop)
                        Monitor.Wait(queue);
                    // Stopping wins over waiting messages; Dispose has already cleared the queue.
                    if (stop)
                        return;
                    message = (MessageBase)queue.Dequeue();
                }

                bool sent;
                try
                {
                    // Executed outside the lock so a slow send never blocks Add; an exception
                    // counts as a failure.
                    sent = message.Execute();
                }
                catch (Exception)
                {
                    sent = false;
                }

                // A message with Retry 2 is tried up to three times, and each retry goes behind
                // the messages already waiting.
                if (!sent && message.Retry > 0)
                {
                    message.Retry--;
                    Add(message);
                }
            }
        }

        public void Dispose()
        {
            lock (queue)
            {
                // The thread ends at its next check, and a message that is already executing still
                // finishes.
                stop = true;
                queue.Clear();
                Monitor.Pulse(queue);
            }
        }
    }
}
