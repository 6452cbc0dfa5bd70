/*
 * Schedules a daily cleanup of temporal data: after the first delay, and every 24 hours after
 * that, the timer enqueues a delete job for data older than the retention period, and that job's
 * completion enqueues a create job. m_Working is set when a cycle starts and cleared only when the
 * create job completes, so ticks during an unfinished cycle are skipped. The retention value is
 * shared between the timer thread and the property setter under m_thisLock.
 */
using System;
using NMTStreamer;

namespace MelroRen
{
	internal class DatastoreRetention : IDatastoreRetention, IDisposable
	{
		private bool m_disposed = false;
        private uint m_DataRetentionPeriodDays;
        private uint m_FirstDeleteTimeMin;

        private System.Threading.Timer m_Timer = null;

        private IDatastore m_datastore;
        private string m_storagePath;

        /// <summary>
        /// Volatile, so a completion callback clearing it on another thread is seen by the next
        /// tick.
        /// </summary>
        private volatile bool m_Working;

        private object m_thisLock;

		/// <summary>
		/// Zero days disables retention and creates no timer; otherwise days must be 10–100 and the
		/// first delay above zero, or ArgumentException is thrown. A first delay of 5 minutes gives
		/// a due time of 300,000 ms, and the period is 86,400,000 ms.
		/// </summary>
		public DatastoreRetention(IDatastore ds, uint RetentionDays, uint FirstDeleteTimeMin, string StoragePath)
		{
            m_datastore = ds;
            m_DataRetentionPeriodDays = RetentionDays;
            m_FirstDeleteTimeMin = FirstDeleteTimeMin;
            m_storagePath = StoragePath;
            m_Working = false;

            m_thisLock = new object();

            if ( m_DataRetentionPeriodDays == 0 )
            {
                FileLog.WriteLine(this, "Warning: retention is disabled");
            }
            else if ( 100 < m_DataRetentionPeriodDays || 10 > m_DataRetentionPeriodDays )
            {
                throw new ArgumentException("Retention invalid");
            }
            else
            {
                if ( 0 < m_FirstDeleteTimeMin )
                {
                    m_Timer = new System.Threading.Timer(
                        this._OnTimer, 
                        null, 
                        m_FirstDeleteTimeMin * 60 * 1000,           // dueTime in mSec
                        (1000 * 60 * 60 * 24)                       // period in mSec
                    );                   
                }
                else
                {
                    throw new ArgumentException("Invalid argument");
                }
            }
		}

		public void Close()
		{
			this.Dispose() ;
		}
 
        public void Dispose()
        {
            Dispose(true);

            //  indicate that this object no longer needs to be finalized
            GC.SuppressFinalize(this);
        }
 
        /// <summary>
        /// Only the timer is released; a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
             if ( !m_disposed )
             {
                if ( disposing )
                {
                    if ( null != m_Timer )
                    {
                        m_Timer.Dispose() ; 
                    }
                }

                m_disposed = true;
             }
        }

        private void _OnTimer(Object state)
        {
            if ( m_Working )
            {
                FileLog.WriteLine(this, "Already working!");
                return ;
            }

            m_Working = true;

            uint DataRetentionPeriodDays = 0;
            
            lock( m_thisLock )
            {
                DataRetentionPeriodDays = m_DataRetentionPeriodDays;
            }
            
            FileLog.WriteLine(this, FileLog.Category.I, string.Format("Enqueing temporaldata delete job. Retention is {0} days", DataRetentionPeriodDays));
            // Enque the delete job
            DateTime dtExclusive = DateTime.UtcNow.AddDays(-DataRetentionPeriodDays);

            // The cutoff is the tick time minus the retention, so with 30 days the job gets the
            // moment 30 days before this tick.
            m_datastore.Enqueue(
                new DeleteTemporalDataJob(
                    new JobCompleted(DeleteJobCompleted),
                    dtExclusive
                    )
                );
        }

        private void DeleteJobCompleted(DatastoreJob job)
        {
            FileLog.WriteLine(this, FileLog.Category.I, "Enqueing temporaldata create job");
            // enqueue the create job
            m_datastore.Enqueue(
                new CreateTemporalDataJob(
                    new JobCompleted(CreateJobCompleted)
                    )
                );
        }

        private void CreateJobCompleted(DatastoreJob job)
        {
            m_Working = false;
        }

        uint IDatastoreRetention.DatastoreRetention
        {
            get 
            {
                uint retention = 0;
                lock( m_thisLock )
                {
                    retention = m_DataRetentionPeriodDays;
                }
                return retention ;
            }

            // Accepts only 10–100, so retention cannot be switched off here; the new value is read
            // at the next tick.
            set
            {
                if ( 100 < value || 10 > value )
                {
                    throw new ArgumentException("Retention invalid");
                }
                else
                {
                    lock( m_thisLock )
                    {
                        m_DataRetentionPeriodDays = value;
                    }
                    FileLog.WriteLine(this, FileLog.Category.I, string.Format("Temporaldata retention changed to {0} days", value));
                }
            }
        }

    }
}
