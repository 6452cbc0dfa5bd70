/*
 * Runs one background consumer that takes datastore jobs from a locked first-in, first-out list
 * and runs them against SQLite temporal data files and settings. Callers add jobs through Enqueue,
 * which appends under m_jobListLocker and signals m_consumerEvent. The consumer reads the head
 * job, runs it, and removes it only afterwards, so a job that throws stays at the head and is
 * tried again. A null entry is the stop marker used by Pause and Dispose, and Resume starts a new
 * thread and timer. SQLite failures are sorted by error code into a retry, deletion of the data
 * files, or a restart request through Restart.Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Mono.Data.Sqlite;
using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
using SQLiteException = Mono.Data.Sqlite.SqliteException;
using System.IO;
using MelroRen;

namespace NMTStreamer
{
    partial class Datastore : IDisposable, IDatastore
    {
        /// <summary>
        /// Queue length above which the consumer closes its connections and requests a restart; it
        /// is also passed to the datasource as the capacity in every activity report.
        /// </summary>
        private const int m_queueMax = 200;
        private bool m_disposed = false;
        /// <summary>
        /// Auto-reset signal that the idle consumer waits on; a Set with no waiting thread stays
        /// signalled, so a job added just before WaitOne is not missed.
        /// </summary>
        private AutoResetEvent m_consumerEvent;
        /// <summary>
        /// Pending jobs in arrival order, guarded by m_jobListLocker; index 0 is the job being run
        /// and is removed only after it finishes, and a null entry asks the consumer to stop.
        /// </summary>
        private List<DatastoreJob> m_jobList;
        private object m_jobListLocker;
        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread m_consumerThread;
        /// <summary>
        /// Consecutive retries after Error, IOErr or Full SQLite failures; it is reset to 0 after
        /// each successful job and on each consumer start.
        /// </summary>
        private int m_jobRetry;
        /// <summary>
        /// True from an Enqueue until the consumer finds the queue empty; volatile because callers
        /// and the consumer thread both write it and IDatastore.Working reads it.
        /// </summary>
        private volatile bool m_ConsumerWorking;
        private volatile bool m_IsPaused;
        private IDatasourceNotification m_Datasource;
        private System.Threading.Timer m_Timer;
        /// <summary>
        /// Temporal data files keyed by start time; the consumer reloads this from DatastoreCreator
        /// at the start of each pass.
        /// </summary>
        private SortedList<DateTime, TemporalDataInfo> m_temporalDataInfo;
        private IMeasurementUploadStatus m_measurementUploadStatus;
        private int m_slmGeneration;
        /// <summary>
        /// Per-channel reports held in memory until a flush, each SortedList keyed by begin ticks;
        /// collected inserts fill these lists and flush jobs empty them.
        /// </summary>
        private Dictionary<EnmNoiseTypes, SortedList> m_collectedReports = new Dictionary <EnmNoiseTypes,SortedList >();

        /// <summary>
        /// The consumer thread and flush timer start here, so jobs can be queued as soon as the
        /// constructor returns; no datasource is registered yet, so the first activity report is
        /// skipped.
        /// </summary>
        public Datastore(IMeasurementUploadStatus us,int slmGeneration)
        {
            m_measurementUploadStatus = us;
            m_slmGeneration = slmGeneration;
            m_consumerEvent = new AutoResetEvent(false);
            m_jobList = new List<DatastoreJob>();
            m_jobListLocker = new object();
            m_Datasource = null;
            m_temporalDataInfo = null;
            startConsumer();
        }

        bool IDatastore.Working
        {
            get
            {
                return m_ConsumerWorking;
            }
        }


        /// <summary>
        /// Logs free physical memory next to the exception text and the SQLite error code, so
        /// memory pressure can be matched to database failures.
        /// </summary>
        private void logSQLiteException(SQLiteException ex)
        {
            FileLog.WriteLine(this, FileLog.Category.E, "Memory available (KB): " + Memory.AvailablePhysicalKB.ToString());
            FileLog.WriteLine(this, FileLog.Category.E, "ToString: " + ex.ToString());
            FileLog.WriteLine(this, FileLog.Category.E, "ErrorCode: " + ex.ErrorCode.ToString());
        }


        /// <summary>
        /// Reports the queue length from before this job is added, as paused or active according to
        /// m_IsPaused, then appends the job. While paused the job still goes into the list and
        /// waits until Resume starts a new consumer.
        /// </summary>
        void IDatastore.Enqueue(DatastoreJob job)
        {
            m_ConsumerWorking = true;
            int queueItems = 0;
            lock (m_jobListLocker)
            {
                queueItems = m_jobList.Count;
            }
            if (m_Datasource != null)
            {
                if (m_IsPaused)
                    m_Datasource.DatastoreActivity(DatastoreActivity_type.Paused, queueItems, m_queueMax);
                else
                    m_Datasource.DatastoreActivity(DatastoreActivity_type.Active, queueItems, m_queueMax);
            }
            _Enqueue(job);
        }

        /// <summary>
        /// Stops the consumer and waits for it to exit; queued jobs stay in the list for Resume. A
        /// second call while paused does nothing.
        /// </summary>
        void IDatastore.Pause()
        {
            if (!m_IsPaused)
            {
                stopConsumer(pause: true);
                m_IsPaused = true;
            }
        }

        /// <summary>
        /// Creates a new thread object on every start and clears the retry count and the paused
        /// flag before that thread runs.
        /// </summary>
        private void startConsumer()
        {
            m_consumerThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(threadRun);
            m_consumerThread.Name = "NMT Streamer Datastore";
            m_consumerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            m_jobRetry = 0;
            m_ConsumerWorking = true;
            m_IsPaused = false;
            FileLog.WriteLine(this, "Starting consumer thread...");
            int queueItems = 0;
            lock (m_jobListLocker)
            {
                // A stop marker left by a thread that ended without taking it would stop the new thread at once.
                m_jobList.Remove(null);
                queueItems = m_jobList.Count;
            }
            if (m_Datasource != null)
            {
                m_Datasource.DatastoreActivity(DatastoreActivity_type.Active, queueItems, m_queueMax);
            }
            m_consumerThread.Start();
            // Flush timer that fires first after 60 s and then every 20 s; each tick queues a
            // time-based FlushCollectionJob. A new timer is made on each start, and stopConsumer
            // disposes it.
            m_Timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnTimer), null, 60000, 20000 );
        }

	    /// <summary>
	    /// Acts only while paused, so calling it on a running datastore does not start a second
	    /// consumer.
	    /// </summary>
	    void IDatastore.Resume()
        {
	        if (m_IsPaused) 
                startConsumer();
        }
        bool IDatastore.IsPaused {
	        get {
		        return m_IsPaused;
	        }
        }

        private void _Enqueue(DatastoreJob job)
        {
            lock (m_jobListLocker)
            {
                m_jobList.Add(job);
            }
            m_consumerEvent.Set();
        }
        void System.IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Appends the null stop marker and wakes the consumer, then Join blocks the caller until
        /// the thread exits. The consumer checks for the marker before each job, so it stops even
        /// with other jobs queued ahead of the marker. If the thread has already ended, Join
        /// returns at once.
        /// </summary>
        private void stopConsumer(bool pause)
        {
            int queueItems = 0;
            lock (m_jobListLocker)
            {
                queueItems = m_jobList.Count;
            }
            if (m_Datasource != null)
            {
                m_Datasource.DatastoreActivity(DatastoreActivity_type.Paused, queueItems, m_queueMax);
            }
            lock (m_jobListLocker)
            {
                m_jobList.Add(null);
            }
            m_consumerEvent.Set();
            if (m_consumerThread != null)
            {
                m_consumerThread.Join();
            }
            if (m_Timer != null)
            {
                m_Timer.Dispose();
            }
            FileLog.WriteLine(this, "Consumer thread terminated");
        }
        /// <summary>
        /// Only the first call has an effect; Dispose(true) stops the consumer and blocks until it
        /// exits.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    stopConsumer(pause: false);
                }
                m_disposed = true;
            }
        }



        /// <summary>
        /// Dispatches on the concrete job type; any other TemporalDataJob subtype throws, and the
        /// worker's general catch turns that into a restart request.
        /// </summary>
        private void doTemporalDataJob(DatastoreJob job)
        {
            if (job is InsertTemporalDataJob)
            {
                temporalDataInsert((InsertTemporalDataJob)job);
            }
            else if (job is UpdateTemporalDataJob)
            {
                temporalDataUpdate((UpdateTemporalDataJob)job);
            }
            else if (job is DeleteTemporalDataJob)
            {
                temporalDataDelete((DeleteTemporalDataJob)job);
            }
            else if (job is CreateTemporalDataJob)
            {
                temporalDataCreate((CreateTemporalDataJob)job);
            }
            else if (job is SelectTemporalDataJob)
            {
                temporalDataSelect((SelectTemporalDataJob)job);
            }
            else if (job is FlushCollectionJob)
            {
                flushCollection((FlushCollectionJob)job);
            }
            else
            {
                throw new NotImplementedException("Unknown datastore job");
            }
        }

        private void doSettingsJob(DatastoreJob job)
        {
            if (job is InsertSettingJob)
            {
                settingsInsert((InsertSettingJob)job);
            }
            else if (job is SelectSettingByTypeJob)
            {
                settingSelectByType((SelectSettingByTypeJob)job);
            }
            else if (job is DeleteSettingJob)
            {
                settingDelete((DeleteSettingJob)job);
            }
            else if (job is SelectCurrentSettingJob)
            {
                settingSelectCurrent((SelectCurrentSettingJob)job);
            }
            else
            {
                throw new NotImplementedException("Unknown datastore job");
            }
        }

        /// <summary>
        /// Routes by job family; the handlers run on the consumer thread one job at a time, so they
        /// share the connections and collections without locks.
        /// </summary>
        private void doJob(DatastoreJob job)
        {
            if (job is TemporalDataJob)
            {
                doTemporalDataJob(job);
            }
            else if (job is SettingsJob)
            {
                doSettingsJob(job);
            }
            else
            {
                throw new NotImplementedException("Unknown datastore job");
            }
        }

        /// <summary>
        /// The connection is disposed through a cast to Component, and LastUseTickCount is cleared
        /// along with it.
        /// </summary>
        private void closeTemporalDataConnection(TemporalDataInfo tdInfo)
        {
            if (tdInfo.Connection != null)
            {
                ((System.ComponentModel.Component)tdInfo.Connection).Dispose();
                tdInfo.Connection = null;
                tdInfo.LastUseTickCount = 0;
            }
        }

        private void closeTemporalDataConnections()
        {
            foreach (KeyValuePair<DateTime, TemporalDataInfo> kvp in m_temporalDataInfo)
            {
                closeTemporalDataConnection(kvp.Value);
            }
        }
        /// <summary>
        /// Closes connections idle for more than 60 s. The int subtraction stays correct across
        /// Environment.TickCount wraparound in C#'s default unchecked context, and entries with no
        /// connection pass through closeTemporalDataConnection without effect.
        /// </summary>
        private void closeUnusedTemporalDataConnections()
        {
            int ticks = Environment.TickCount;
            foreach (KeyValuePair<DateTime, TemporalDataInfo> kvp in m_temporalDataInfo)
            {
                if (ticks - kvp.Value.LastUseTickCount > 60000)
                {
                    closeTemporalDataConnection(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Opens the connection on first use and reuses it after that; every use refreshes
        /// LastUseTickCount, which the idle sweep compares against.
        /// </summary>
        private void openTemporalDataConnection(TemporalDataInfo tdInfo)
        {
            if (tdInfo.Connection != null)
            {
                tdInfo.LastUseTickCount = Environment.TickCount;
                return;
            }
            tdInfo.Connection = new SQLiteConnection(tdInfo.ConnectionString);
            tdInfo.Connection.Open();
            tdInfo.LastUseTickCount = Environment.TickCount;
        }

        /// <summary>
        /// Each pass reloads the temporal file list, runs the worker, then closes all connections.
        /// A false return after a handled error starts another pass, so the failed head job runs
        /// again against a fresh file list.
        /// </summary>
        private void threadRun()
        {
            bool end_thread = false;
            do
            {
                m_temporalDataInfo = DatastoreCreator.GetTemporalDataInfo();
                foreach (KeyValuePair<DateTime, TemporalDataInfo> kvp in m_temporalDataInfo)
                {
                    FileLog.WriteLine(this, FileLog.Category.I, "Temporal data file " + System.IO.Path.GetFileName(kvp.Value.FilePath));
                }
                end_thread = threadRunWorker();
                closeTemporalDataConnections();
            }
            while (!end_thread);
        }

        /// <summary>
        /// Returns at once when more than 512 KB of physical memory is free. Otherwise it closes
        /// all connections, forces a full garbage collection through GetTotalMemory(true) and
        /// checks again. If free memory is still at or below 512 KB it requests a restart, and it
        /// throws OutOfMemoryException if that request is refused.
        /// </summary>
        private void memoryCheck()
        {
            long memAvailablePhysicalMB = Memory.AvailablePhysicalKB;
            long limitKB = 512;
            if (memAvailablePhysicalMB > limitKB)
            {
                return;
            }
            closeTemporalDataConnections();
            long managed = System.GC.GetTotalMemory(true) / 1024;
            FileLog.WriteLine(this, FileLog.Category.E, string.Format("Available unmanaged {0} KB. Allocated managed {1} KB.", memAvailablePhysicalMB, managed));
            memAvailablePhysicalMB = Memory.AvailablePhysicalKB;
            if (memAvailablePhysicalMB > limitKB)
            {
                FileLog.WriteLine(this, FileLog.Category.I, string.Format("Available unmanaged {0} KB", memAvailablePhysicalMB));
                return;
            }
            FileLog.WriteLine(this, FileLog.Category.E, string.Format("Out of memory. Available unmanaged {0} KB. Limit {1} KB", memAvailablePhysicalMB, limitKB));
            if (!Restart.Reset("Out of memory"))
            {
                throw new System.OutOfMemoryException("Out of memory");
            }
        }

        /// <summary>
        /// Consumer loop. It returns true to end the thread on a stop marker, a missing database
        /// directory or CantOpen, and false after a handled error so that threadRun starts another
        /// pass.
        /// </summary>
        private bool threadRunWorker()
        {
            DatastoreJob job = null;
            int jobCount;
            string msg;
            int queueItems;
            long available;
            long total;
            long diskUsed;
            long diskFree;

            try
            {
                while (true)
                {
                    jobCount = 0;
                    lock (m_jobListLocker)
                    {
                        jobCount = m_jobList.Count;
                        if (m_jobList.Count > 0)
                        {
                            job = m_jobList[0];
                            // The stop marker is honoured wherever it sits in the queue, so the
                            // jobs before it are left for the next consumer.
                            if (m_jobList.Contains(null))
                            {
                                FileLog.WriteLine(this, String.Format("Stopping datastore thread (queue count {0})", jobCount));
                                m_jobList.Remove(null);
                                return true;
                            }
                        }
                    }

                    // Counts above 20 that are multiples of 5 are logged. Other counts above
                    // m_queueMax, such as 201, close the connections and request a restart, and a
                    // refused restart throws OverflowException.
                    if (jobCount > 20 && jobCount % 5 == 0) FileLog.WriteLine(this, String.Format("Queue count {0}", jobCount));
                    else if (jobCount > m_queueMax)
                    {
                        this.closeTemporalDataConnections();
                        msg = "Datastore queue limit " + m_queueMax.ToString();
                        if (!Restart.Reset(msg))
                            throw new System.OverflowException(msg);
                    }

                    // job is still null when the queue was empty, which leads to the wait branch.
                    if (job != null)
                    {
                        memoryCheck();
                        doJob(job);
                        lock (m_jobListLocker)
                        {
                            // The job is removed only after doJob returns, so a job that throws
                            // stays at index 0 and runs again on the next pass.
                            m_jobList.RemoveAt(0);
                        }
                        m_jobRetry = 0;
                        job = null;
                    }
                    else
                    {
                        queueItems = 0;
                        lock (m_jobListLocker)
                        {
                            queueItems = m_jobList.Count;
                        }
                        // Cleared before the wait so that IDatastore.Working reads false while
                        // idle; the next Enqueue sets it again.
                        m_ConsumerWorking = false;
                        if (m_Datasource != null)
                        {
                            m_Datasource.DatastoreActivity(DatastoreActivity_type.InActive, queueItems, m_queueMax);
                        }
                        m_consumerEvent.WaitOne();
                    }
                }
            }
            catch (SQLiteExceptionEx exex)
            {
                closeTemporalDataConnections();
                // A missing database directory ends the thread without any retry.
                if (!Directory.Exists(DatastoreCreator.DatabasePath))
                {
                    // Media disconnected
                    return true;
                }
                // A pending stop takes priority over error recovery.
                lock (m_jobListLocker)
                {
                    if (m_jobList.Contains(null))
                    {
                        FileLog.WriteLine(this, String.Format("Stopping thread"));
                        return true;
                    }
                }
                switch (exex.ErrorCode)
                {
                    case SQLiteErrorCode.CantOpen:
                        this.logSQLiteException(exex.Exception);
                        return true;
                    // A Full error with less than 1 MiB (1048576 bytes) free is rethrown.
                    // Otherwise the head job is retried after a 5 s sleep, and on the tenth
                    // consecutive retry the data files are deleted and a restart is requested.
                    case SQLiteErrorCode.Error:
                    case SQLiteErrorCode.IOErr:
                    case SQLiteErrorCode.Full:
                        available = 0;
                        total = 0;
                        if (!Diskspace.FreeBytesAvailable(DatastoreCreator.DatabasePath, ref available, ref total))
                        {
                            throw new System.InvalidOperationException("Diskspace.FreeBytesAvailable");
                        }
                        if (exex.ErrorCode == SQLiteErrorCode.Full && available < 1024*1024)
                        {
                            this.logSQLiteException(exex.Exception);
                            FileLog.WriteLine(this, FileLog.Category.E, "Insufficient disk space. Bytes available " + available.ToString());
                            throw;
                        }
                        m_jobRetry++;
                        FileLog.WriteLine(this, "Retry count " + m_jobRetry.ToString());
                        // Because the test is equality, deletion runs once, at exactly 10; later
                        // failures keep sleeping and counting.
                        if (m_jobRetry == 10)
                        {
                            this.logSQLiteException(exex.Exception);
                            if (job != null) FileLog.WriteLine(this, FileLog.Category.E, "Job type " + job.ToString());
                            this.closeTemporalDataConnections();
                            DatastoreCreator.DeleteDataFiles(exex);
                            if (!Restart.Reset("Unable to read from datastore"))
                            {
                                throw;
                            }
                        }
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(5000);
                        break;
                    // Corrupt and NotADatabase both delete the data files and request a restart;
                    // here the free-space figure is only logged.
                    case SQLiteErrorCode.Corrupt:
                        this.logSQLiteException(exex.Exception);
                        diskUsed = 0;
                        diskFree = 0;
                        if (Diskspace.FreeBytesAvailable(DatastoreCreator.DatabasePath, ref diskFree, ref diskUsed))
                        {
                            FileLog.WriteLine(this, FileLog.Category.E, "Bytes available " + diskFree.ToString());
                        }
                        closeTemporalDataConnections();
                        DatastoreCreator.DeleteDataFiles(exex);
                        if (!Restart.Reset("Datastore corrupt"))
                        {
                            throw;
                        }
                        break;
                    case SQLiteErrorCode.NotADatabase: // The file opened that isn't a database file.The file is encrypted or is not a database.
                        this.logSQLiteException(exex.Exception);
                        closeTemporalDataConnections();
                        DatastoreCreator.DeleteDataFiles(exex);
                        if (!Restart.Reset("Not a datastore file"))
                        {
                            throw;
                        }
                        break;
                    // Busy waits 3 s and lets threadRun retry the same head job, without raising
                    // the retry counter.
                    case SQLiteErrorCode.Busy:
                        this.logSQLiteException(exex.Exception);
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(3000);
                        break;
                    case SQLiteErrorCode.NoMem:
                        this.logSQLiteException(exex.Exception);
                        closeTemporalDataConnections();
                        if (!Restart.Reset("Out of memory"))
                        {
                            throw;
                        }
                        break;
                    // Any other SQLite code closes the connections and requests a restart,
                    // rethrowing if the request is refused; the general catch below does the same
                    // for non-SQLite exceptions.
                    default:
                        this.logSQLiteException(exex.Exception);
                        closeTemporalDataConnections();
                        if (!Restart.Reset(exex.Message))
                        {
                            throw;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                closeTemporalDataConnections();
                FileLog.WriteLine(this, FileLog.Category.E, ex.ToString());
                if (!Restart.Reset(ex.Message))
                {
                    throw;
                }
            }
            // Reached after a handled error; false makes threadRun start another pass.
            return false;

        }//jobThreadRun

	
	}

}
