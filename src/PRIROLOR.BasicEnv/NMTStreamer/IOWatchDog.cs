/*
 * Watches a streaming connection and asks for a restart when it stalls. The connection reports
 * running message totals and each connect attempt through the IConnectionInfo methods, which store
 * them under one shared lock. A timer compares those values with the snapshot from its previous
 * check. If both totals grew, or a connect attempt happened since then, it only logs. Otherwise it
 * clears every counter, logs an error and calls the restart delegate.
 */
using System;
using System.Threading;

namespace NMTStreamer
{
    internal class IOWatchDog : IConnectionInfo
    {
        /// <summary>
        /// 300000 ms puts the first check five minutes after construction, and m_Period repeats it
        /// every five minutes after that.
        /// </summary>
        private static readonly int m_DueTime = 300000;
        private static readonly int m_Period = 300000;

           
        bool m_disposed;
        public IOWatchDog(RestartStreamerDelegate rs)
        {
            m_thisLock = new object();

            m_LastMessagesIn = 0;
            m_LastMessagesOut = 0;
            m_MessagesIn = 0;
            m_MessagesOut = 0;

            m_ConnectAttemptTickCount = 0;
            m_LastConnectAttemptTickCount = 0;

            m_fRestartStreamer = rs;

            m_Enabled = true;

            // The timer starts last, after every field it reads has been set; callbacks run on a
            // thread-pool thread, so all shared state goes through m_thisLock.
            m_Timer = new System.Threading.Timer(new TimerCallback(OnTimer), null, m_DueTime, m_Period);
        }
        public void Close() { Dispose(); }
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.m_disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    m_Timer.Dispose();
                }

                // Note disposing has been done.
                m_disposed = true;

            }
        }

        public bool Enable
        {
            get { bool b; lock (m_thisLock) { b = m_Enabled; } return b; }
            set { lock (m_thisLock) { m_Enabled = value; FileLog.WriteLine(this, FileLog.Category.I, "Enabled " + m_Enabled); } }
        }
        private void OnTimer(object state)
        {
            string strReport = String.Empty;
            bool bAction = false;
            lock (m_thisLock)
            {
                // While disabled, the check neither logs nor moves the saved totals, so the first
                // check after re-enabling compares against the totals from before the pause.
                if (!m_Enabled) return;
                // The connection counts as healthy only if both totals rose strictly. With saved
                // totals of 10 in and 4 out, a report of 15/6 passes and becomes the new baseline,
                // while 15/4 falls through to the connect-attempt test.
                if (m_MessagesIn > m_LastMessagesIn && m_MessagesOut > m_LastMessagesOut)
                {
                    strReport = String.Format("Message count OK ({0}>{1} && {2}>{3})", m_MessagesIn, m_LastMessagesIn, m_MessagesOut, m_LastMessagesOut);
                    bAction = false;
                    m_LastMessagesIn = m_MessagesIn;
                    m_LastMessagesOut = m_MessagesOut;
                }
                else if (m_ConnectAttemptTickCount != m_LastConnectAttemptTickCount)
                {
                    // A connect attempt since the last check counts as progress, so no restart
                    // follows. The tick count is compared for change only, so TickCount wrapping
                    // does not matter.
                    strReport = String.Format("Is trying to connect ({0}-{1}>0)", m_ConnectAttemptTickCount, m_LastConnectAttemptTickCount);
                    m_LastConnectAttemptTickCount = m_ConnectAttemptTickCount;
                }
                else
                {
                    // With neither traffic growth nor a connect attempt, everything is zeroed so
                    // the restarted connection starts from a clean baseline. bAction is true here
                    // because the disabled case has already returned.
                    strReport = String.Format("Unexpected state ({0}-{1}<=0)", m_ConnectAttemptTickCount, m_LastConnectAttemptTickCount);
                    bAction = m_Enabled;
                    m_LastMessagesIn = 0;
                    m_LastMessagesOut = 0;
                    m_MessagesIn = 0;
                    m_MessagesOut = 0;
                    m_LastConnectAttemptTickCount = 0;
                    m_ConnectAttemptTickCount = 0;
                }
            }
            // Logging and the restart happen after the lock is released, so m_thisLock is not held
            // while the restart delegate runs.
            if (strReport != string.Empty) FileLog.WriteLine(this, bAction ? FileLog.Category.E : FileLog.Category.I, strReport);
            if (strReport != string.Empty && bAction) m_fRestartStreamer();
        }
        #region IConnectionInfo Members

        void IConnectionInfo.MessageCountIO(uint MessagesIn, uint MessagesOut)
        {
            lock (m_thisLock)
            {
                // These are running totals, not increments; OnTimer finds progress by comparing
                // them with the totals it saved last time.
                m_MessagesIn = MessagesIn;
                m_MessagesOut = MessagesOut;
            }
        }
        void IConnectionInfo.HttpResponse(uint attempts, string response)
        {
            lock (m_thisLock)
            {
                // Stamping the tick count marks a connect attempt for OnTimer. Zeroing the current
                // and saved totals makes the next check compare the new connection's totals
                // against zero.
                m_ConnectAttemptTickCount = System.Environment.TickCount;
                m_LastMessagesIn = 0;
                m_LastMessagesOut = 0;
                m_MessagesIn = 0;
                m_MessagesOut = 0;
            }
        }
        /// <summary>
        /// Round-trip times play no part in the restart decision.
        /// </summary>
        void IConnectionInfo.KeepAliveRoundTrip(int Time_ms) { }
        void IConnectionInfo.WindowsSocket2ErrorCode(uint attempts, int ErrorCode)
        {
            lock (m_thisLock)
            {
                m_ConnectAttemptTickCount = System.Environment.TickCount;
                m_LastMessagesIn = 0;
                m_LastMessagesOut = 0;
                m_MessagesIn = 0;
                m_MessagesOut = 0;
            }
        }
        #endregion
        private object m_thisLock;

        private uint m_MessagesIn;
        private uint m_MessagesOut;

        private uint m_LastMessagesIn;
        private uint m_LastMessagesOut;

        private int m_ConnectAttemptTickCount;
        private int m_LastConnectAttemptTickCount;
        
        private System.Threading.Timer m_Timer;

        private RestartStreamerDelegate m_fRestartStreamer;
        private bool m_Enabled;
    }
}
