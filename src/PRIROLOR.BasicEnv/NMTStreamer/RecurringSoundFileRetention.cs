using System;

namespace NMTStreamer
{
    /// <summary>
    /// Runs a SoundFileRetention pass over the sound folder of the storage path FirstDeleteTimeMin
    /// minutes after creation and then every PeriodMin minutes. A retention of zero days disables
    /// it. Dispose stops the timer and aborts a pass in progress.
    /// </summary>
    internal class RecurringSoundFileRetention : IRecurringSoundFileRetention
    {
        private bool m_disposed = false;
        private uint m_retentionDays;
        private string m_storagePath;
        private System.Threading.Timer m_Timer = null;
        private SoundFileRetention m_current = null;
        private object m_thisLock = new object();

        public RecurringSoundFileRetention(uint RetentionDays, int PeriodMin, int FirstDeleteTimeMin, string StoragePath)
        {
            m_retentionDays = RetentionDays;
            m_storagePath = StoragePath;
            if (m_retentionDays == 0)
            {
                FileLog.WriteLine(this, "Warning: sound file retention is disabled");
            }
            else
            {
                m_Timer = new System.Threading.Timer(this._OnTimer, null, FirstDeleteTimeMin * 60 * 1000, PeriodMin * 60 * 1000);
            }
        }

        public uint RetentionDays
        {
            get
            {
                lock (m_thisLock)
                {
                    return m_retentionDays;
                }
            }
            set
            {
                lock (m_thisLock)
                {
                    m_retentionDays = value;
                }
                FileLog.WriteLine(this, FileLog.Category.I, string.Format("Sound file retention changed to {0} days", value));
            }
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                if (m_Timer != null)
                    m_Timer.Dispose();
                lock (m_thisLock)
                {
                    if (m_current != null)
                        m_current.Abort();
                }
                m_disposed = true;
            }
        }

        private void _OnTimer(Object state)
        {
            SoundFileRetention retention;
            lock (m_thisLock)
            {
                // A pass still running makes this tick do nothing.
                if (m_current != null || m_disposed)
                    return;
                m_current = new SoundFileRetention(m_retentionDays, m_storagePath);
                retention = m_current;
            }
            try
            {
                retention.Start();
            }
            catch (Exception)
            {
                // Start has logged it; the next tick tries again.
            }
            finally
            {
                lock (m_thisLock)
                {
                    m_current = null;
                }
            }
        }
    }
}
