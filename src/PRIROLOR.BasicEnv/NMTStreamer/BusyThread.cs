/*
 * Keeps one named thread busy in a loop. Each pass spins on Environment.TickCount for about 10 ms,
 * then sleeps 5 ms, until Close clears the volatile flag and joins the thread.
 */
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using System;
using System.Threading;
namespace NMTStreamer
{
    public class BusyThread
    {
        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread m_thread;
        private volatile bool m_running;

        public BusyThread(int i, ThreadPriority tp)
        {
            m_running = true;
            m_thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(Run);
            m_thread.Name = String.Format("BusyThread {0}", i);
            m_thread.Start();
            // Priority is set after Start, so the loop can begin running at the default priority.
            m_thread.Priority = tp;
            m_thread.SetThreadQuantum(0);
        }

        public void Close()
        {
            m_running = false;

            if (m_thread != null)
                m_thread.Join();
        }

        private void Run()
        {
            // The flag is read once per spin-and-sleep pass, so Close can block for roughly 15 ms
            // before Join returns.
            while (m_running)
            {
                int utc = Environment.TickCount;
                int end = utc + 10;
                while (utc < end)
                {
                    utc = Environment.TickCount;
                }
                PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(5);
            }
        }
    }
}
