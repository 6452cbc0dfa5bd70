/*
 * Runs sound file operations for a recording on a dedicated below-normal-priority thread, so the
 * producer that calls AddJob never blocks on file I/O. Jobs go into a lock-guarded list capped at
 * 120 entries, and each add signals an AutoResetEvent that wakes the consumer loop. The loop picks
 * the next job under the lock, merging consecutive WriteFile jobs into one span. It then runs that
 * job outside the lock through the frontend's open, write, flush, append and close calls. A single
 * open file is tracked in m_fileIsOpen, so jobs are expected in the order open, then writes or
 * flushes, then stop or delete. Elapsed milliseconds per file go to WriteStatistics, and Dispose
 * queues a null stop marker and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    // ---------------------------------------------------------------------
    /// <summary>
    /// Sound recording: inputs and output to CreateInputRecordWay()
    /// </summary>
    // ---------------------------------------------------------------------
    public class NMTSoundRecordingInOut
    {
        public string filePath;
        public long timeDuration;
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// Sound recording: elements of consumer queue. One job for sound recording thread.
    /// </summary>
    // ---------------------------------------------------------------------
    public class NMTSoundRecordingJob
    {
        /// <summary>
        /// Selects which file operation executeJob runs; a type outside the five handled ones makes
        /// executeJob throw NotImplementedException on the consumer thread.
        /// </summary>
        public NMTSoundRecordingJobType JobType;

        /// <summary>
        /// StartTime and StopTime are passed by reference to WriteToSoundFile. When processJobList
        /// merges WriteFile jobs, it overwrites the first job's StopTime with a later job's
        /// StopTime, so this object is changed after it has been queued.
        /// </summary>
        public long StartTime;
        public long StopTime;
        public string FilePath;
        /// <summary>
        /// The bkdk and bkex buffers and their lengths are only used by stopFile, which appends the
        /// bkdk chunk and then closes the file with the bkex chunk.
        /// </summary>
        public byte[] BkdkChunk;
        public int BkdkChunkLength;
        public byte[] BkexChunk;
        public int BkexChunkLength;

        public NMTSoundRecordingJob(
            NMTSoundRecordingJobType jobType, 
            long startTime, 
            long stopTime, 
            string filePath, 
            byte[] bkdkChunk, int bkdkChunkLength,
            byte[] bkexChunk, int bkexChunkLength
            )
        {
            JobType = jobType;

            StartTime = startTime;
            StopTime = stopTime;
            FilePath = filePath;
            BkdkChunk = bkdkChunk;
            BkdkChunkLength = bkdkChunkLength;
            BkexChunk = bkexChunk;
            BkexChunkLength = bkexChunkLength;
        }
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// Sound recording. NMTSoundRecordingConsumer.
    /// 
    /// Job ststem
    ///  - Queue is served by a separate thread to do the time consuming file operations. 
    ///  - The queue is filled by the NMT 100ms timer.
    /// </summary>
    // ---------------------------------------------------------------------
    public class NMTSoundRecordingConsumer : IDisposable
    {
        /// <summary>
        /// Frontend calls return an int status; any value other than this counts as failure and
        /// usually leads to deleteFile.
        /// </summary>
        private const int SUCCESS = 0;
        /// <summary>
        /// Minimum number of pending jobs, all of them WriteFile, before processJobList merges them
        /// into one write; fewer are left queued.
        /// </summary>
        const int m_writeSamplesCount = 10;

        /// <summary>
        /// When set, executeJob polls its MeasurementBusy flag and holds each job until the flag
        /// clears; when null, no waiting happens.
        /// </summary>
        ITemplateModel m_templateModel;

        private FrontendBase m_frontEnd;
        private WriteStatistics m_writeStatistics;

        private bool m_disposed = false;
        private Thread m_consumerThread;
        private AutoResetEvent m_consumerEvent;
        /// <summary>
        /// Guards m_jobList: AddJob on the producer side and processJobList on the consumer thread
        /// touch the list only while holding this lock.
        /// </summary>
        private object m_jobListLock;
        private List<NMTSoundRecordingJob> m_jobList;

        /// <summary>
        /// Open-file flag shared by the job methods, all of which run on the consumer thread.
        /// openFile sets it only after a successful open, and deleteFile and stopFile clear it.
        /// </summary>
        private bool m_fileIsOpen;

        /// <summary>
        /// Holds only the file-name part of the last opened path and is used in trace messages.
        /// </summary>
        private string m_fileName = "";

        // -----------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// <summary>
        // -----------------------------------------------------------------
        public NMTSoundRecordingConsumer(ITemplateModel templateModel, FrontendBase frontEnd, WriteStatistics writeStatistics)
        {
            m_frontEnd = frontEnd;
            m_templateModel = templateModel;
            m_writeStatistics = writeStatistics;

            // consumer queue, and event to signal queue changed
            m_jobListLock = new object();
            m_jobList = new List<NMTSoundRecordingJob>();
            // Auto-reset, so a Set made while the consumer is busy stays pending and the next
            // WaitOne returns at once instead of missing the added job.
            m_consumerEvent = new AutoResetEvent(false);

            // start thread
            m_consumerThread = new Thread(new ThreadStart(consumerThreadRun));
            m_consumerThread.Name = "NMT Sound Recording";
            m_consumerThread.Priority = ThreadPriority.BelowNormal;
            DebugPrint.Trace(String.Format("Starting {0} thread...", m_consumerThread.Name), false);
            // Threads created this way are foreground threads, so the consumer keeps running until
            // Dispose posts the stop marker.
            m_consumerThread.Start();
        }

        #region IDisposable Members

        // -----------------------------------------------------------------
        /// <summary>
        /// Dispose
        /// <summary>
        // -----------------------------------------------------------------
        void IDisposable.Dispose()
        {
            // Explicit interface implementation, so callers must go through an IDisposable
            // reference to reach it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        // -----------------------------------------------------------------
        /// <summary>
        /// Function to place job on jobqueue
        /// <summary>
        // -----------------------------------------------------------------
        public void AddJob(NMTSoundRecordingJob job)
        {
            int nbrOf = 0;

            lock (m_jobListLock)
            {
                // The count before adding decides both whether the job is accepted and whether the
                // overflow trace is written.
                nbrOf = m_jobList.Count;
                // Jobs that arrive while 120 are pending are dropped rather than queued, and the
                // producer is not told.
                if (m_jobList.Count < 120)
                {
                    m_jobList.Add(job);
                    m_consumerEvent.Set();
                }
            }

            // Traces only when the count before adding is at least 120 and a multiple of 30; for
            // example, 120 traces and 121 does not. The trace is written after the lock is
            // released.
            if (nbrOf >= 120 && nbrOf % 30 == 0)
            {
                DebugPrint.Trace(String.Format("NMTSoundRecording consumer overflow. Count is " + nbrOf.ToString()), false);
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// Dispose
        /// <summary>
        // -----------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // A null job is the stop marker for processJobList, and the thread ends once
                    // it sees it. It is added regardless of the queue cap.
                    lock (m_jobListLock)
                    {
                        m_jobList.Add(null);
                    }
                    m_consumerEvent.Set();
                    if (m_consumerThread != null)
                    {
                        try
                        {
                            // Blocks until the consumer loop reaches the marker, which it checks
                            // only after the current job finishes. If executeJob is sleeping while
                            // a measurement is busy, or a frontend call is slow, Dispose waits for
                            // it. Exceptions from Join are swallowed.
                            m_consumerThread.Join();
                            DebugPrint.Trace(String.Format("Ended {0} thread...", m_consumerThread.Name), false);
                        }
                        catch { }
                        m_consumerThread = null;
                    }
                }
                // Also set when disposing is false, in which case no marker is queued and the
                // thread is not stopped.
                m_disposed = true;
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// open sound file
        /// <summary>
        // -----------------------------------------------------------------
        private void openFile(NMTSoundRecordingJob job)
        {
            // Starts a new per-file total, which stopFile later reports through FileDone.
            m_writeStatistics.ClearTicks();
            m_fileName = Path.GetFileName(job.FilePath);

            // An already open file is only traced. The flag is reset and the new open still
            // proceeds, so the earlier file is not closed here.
            if (m_fileIsOpen)
            {
                DebugPrint.Trace(String.Format("ERROR OpenSoundFile {0}: Already open", m_fileName), true);
            }
            int iRet = 0;
            m_fileIsOpen = false;

            // Environment.TickCount counts milliseconds; the unchecked int subtraction below gives
            // the elapsed time even if the counter wraps between the two reads.
            int timeStart = System.Environment.TickCount;

            try
            {
                iRet = m_frontEnd.OpenSoundFile(job.FilePath);
                if (iRet != SUCCESS)
                {
                    DebugPrint.Trace(String.Format("ERROR OpenSoundFile {0}: {1}", m_fileName, iRet), true);
                    // On failure, deleteFile closes whatever the frontend holds and removes the
                    // partial file, leaving m_fileIsOpen false.
                    deleteFile(job, true);
                }
                else
                {
                    m_fileIsOpen = true;
                }
            }
            catch (Exception e)
            {
                DebugPrint.Trace(String.Format("ERROR OpenSoundFile {0}: {1}", m_fileName, e.ToString()), true);
                deleteFile(job, true);
            }

            int timeEnd = System.Environment.TickCount;
            // Open time is counted only when the open succeeded.
            if (m_fileIsOpen)
            {
                m_writeStatistics.AddTicks(timeEnd - timeStart);
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// write sound file
        /// <summary>
        // -----------------------------------------------------------------
        private void writeFile(NMTSoundRecordingJob job)
        {
            // Writes are skipped for a file that failed to open or was already deleted, so one
            // failed open turns the rest of that file's writes into no-ops.
            if (!m_fileIsOpen)
            {
                DebugPrint.Trace(String.Format("ERROR writeFile {0}: file not open", m_fileName), false);
                return;
            }

            int timeStart = System.Environment.TickCount;

            int iRet = 0;
            try
            {
                // iRet stays 0 if this throws, so the exception path deletes the file once and the
                // status check below does not delete it again.
                iRet = m_frontEnd.WriteToSoundFile(ref job.StartTime, ref job.StopTime);
            }
            catch (Exception e)
            {
                DebugPrint.Trace(String.Format("ERROR WriteToSoundFile {0}: {1}", m_fileName, e.ToString()), true);
                deleteFile(job, true);
            }

            int timeEnd = System.Environment.TickCount;

            if (iRet != SUCCESS)
            {
                DebugPrint.Trace(String.Format("ERROR WriteToSoundFile {0}: {1}", m_fileName, iRet), true);
                deleteFile(job, true);
            }

            // Elapsed time is added even when the write failed.
            m_writeStatistics.AddTicks(timeEnd - timeStart);
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// Stop file
        /// <summary>
        // -----------------------------------------------------------------
        private void stopFile(NMTSoundRecordingJob job)
        {
            int timeStart = System.Environment.TickCount;

            if (!m_fileIsOpen)
            {
                DebugPrint.Trace(String.Format("ERROR stopFile {0}: file not open", m_fileName), false);
            }
            else
            {
                int iRet = 0;
                try
                {
                    // The bkdk chunk is appended before the close. If the append fails, deleteFile
                    // runs, and the close with the bkex chunk below is still attempted.
                    iRet = m_frontEnd.AppendChunk("bkdk", job.BkdkChunk, job.BkdkChunkLength);
                    if (iRet != SUCCESS)
                    {
                        DebugPrint.Trace(String.Format("ERROR AppendChunk {0}: {1}", m_fileName, iRet), true);
                        deleteFile(job, true);
                    }
                }
                catch (Exception e)
                {
                    DebugPrint.Trace(String.Format("ERROR AppendChunk {0}: {1}", m_fileName, e.ToString()), true);
                    deleteFile(job, true);
                }
                try
                {
                    iRet = m_frontEnd.CloseSoundFile("bkex", job.BkexChunk, job.BkexChunkLength);
                    if (iRet != SUCCESS)
                    {
                        DebugPrint.Trace(String.Format("ERROR CloseSoundFile {0}: {1}", m_fileName, iRet), true);
                    }
                }
                catch (Exception e)
                {
                    DebugPrint.Trace(String.Format("ERROR CloseSoundFile {0}: {1}", m_fileName, e.ToString()), true);
                }
            }

            int timeEnd = System.Environment.TickCount;
            // Cleared whether or not the close succeeded, so the next OpenFile job starts from a
            // closed state.
            m_fileIsOpen = false;

            // Statistics are updated and the file is counted in FileDone unless the tick read was
            // exactly zero. This also happens for a stop on a file that was not open.
            if (timeEnd != 0)
            {
                m_writeStatistics.AddTicks(timeEnd - timeStart);
                m_writeStatistics.FileDone();
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// delete sound file
        /// <summary>
        // -----------------------------------------------------------------
        private void deleteFile(NMTSoundRecordingJob job, bool onError)
        {
            // if file open - cancel chunk writing operation
            int iRet = 0;
            try
            {
                // Closes through the frontend with a two-byte bkex buffer before deleting, since
                // the file may still be held open. This runs even when no file is open, and a
                // failure is only traced.
                iRet = m_frontEnd.CloseSoundFile("bkex", new byte[2], 2);
                if (iRet != SUCCESS)
                {
                    DebugPrint.Trace(String.Format("ERROR CloseSoundFile {0}: {1}", m_fileName, iRet), true);
                }
            }
            catch (Exception e)
            {
                DebugPrint.Trace(String.Format("ERROR CloseSoundFile {0}: {1}", m_fileName, e.ToString()), true);
            }

            // delete
            try
            {
                if (File.Exists(job.FilePath))
                {
                    File.Delete(job.FilePath);
                    // onError only controls the success trace; DeleteFile jobs pass false and so
                    // delete without a trace.
                    if (onError)
                    {
                        DebugPrint.Trace(String.Format("deleteFile {0}: Success", m_fileName), true);
                    }
                }
                else
                {
                    DebugPrint.Trace(String.Format("ERROR File {0}: does not exist", m_fileName), true);
                }
            }
            catch (System.Exception e)
            {
                DebugPrint.Trace(String.Format("ERROR File.Delete {0}: {1}", m_fileName, e.Message), true);
            }

            // Always cleared, including when the close or the delete failed.
            m_fileIsOpen = false;
        }

        // -----------------------------------------------------------------
        // flushFile
        // -----------------------------------------------------------------
        private void flushFile(NMTSoundRecordingJob job)
        {
            if (!m_fileIsOpen)
            {
                DebugPrint.Trace(String.Format("ERROR flushFile {0}: file not open", m_fileName), false);
                return;
            }

            int timeStart = System.Environment.TickCount;

            int timeEnd = 0;
            int iRet = 0;
            try
            {
                // On failure the file is deleted and the method returns without adding time. On
                // success the flag is still set, so the check below holds and the flush time is
                // recorded.
                iRet = m_frontEnd.FlushSoundFile();
                if (iRet != SUCCESS)
                {
                    DebugPrint.Trace(String.Format("ERROR FlushSoundFile {0}: {1}", m_fileName, iRet), true);
                    deleteFile(job, true);
                    return;
                }
            }
            catch (Exception e)
            {
                DebugPrint.Trace(String.Format("ERROR FlushSoundFile {0}: {1}", m_fileName, e.ToString()), true);
                deleteFile(job, true);
                return;
            }

            if (m_fileIsOpen)
            {
                timeEnd = System.Environment.TickCount;
                m_writeStatistics.AddTicks(timeEnd - timeStart);
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// execute job
        /// Wait while measurement busy
        /// <summary>
        // -----------------------------------------------------------------
        private void executeJob(NMTSoundRecordingJob job)
        {
            if (m_templateModel != null)
            {
                int nCount = 0;
                // Polls once per second while a measurement is busy, with no timeout. nCount ends
                // as the number of seconds waited; for example, three polls trace a pause of 3
                // sec.
                while (m_templateModel.MeasurementBusy)
                {
                    nCount += 1;
                    Thread.Sleep(1000);
                }
                if (nCount > 0)
                {
                    DebugPrint.Trace(String.Format("Sound Recording pause in {0} sec", nCount), false);
                }
            }

            // stop working when overloaded, to avoid dead locks, when NMT wait for the end of a file to start the next measurement
            lock (m_jobListLock)
            {
                // With more than 120 pending entries, the job is discarded without running. AddJob
                // stops at 120, so the list only grows past that through the stop marker, which
                // Dispose adds without checking the cap.
                if (m_jobList.Count > 120)
                {
                    DebugPrint.Trace(String.Format("Sound Recording overload"), false);
                    return;
                }
            }


            if (job.JobType == NMTSoundRecordingJobType.OpenFile)
            {
                openFile(job);
            }
            else if (job.JobType == NMTSoundRecordingJobType.WriteFile)
            {
                writeFile(job);
            }
            else if (job.JobType == NMTSoundRecordingJobType.StopFile)
            {
                stopFile(job);
            }
            else if (job.JobType == NMTSoundRecordingJobType.DeleteFile)
            {
                deleteFile(job, false);
            }
            else if (job.JobType == NMTSoundRecordingJobType.FlushFile)
            {
                flushFile(job);
            }
            else
            {
                // The exception is not caught here or in consumerThreadRun.
                throw new NotImplementedException("NMTSoundRecordingJob");
            }
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// Processes job list
        /// Jobs are removed from the jobs lists.
        /// 
        /// For performance reasons, when writing multiple samples (WriteFile job),
        /// samples are collected, if there are more than m_writeSamplesCount (10) jobs pending.
        /// 
        /// Returns
        ///  - end of work, op no jobs pending
        ///  - job, return job
        /// </summary>
        // -----------------------------------------------------------------
        private bool processJobList(ref NMTSoundRecordingJob job)
        {
            // Called only while m_jobListLock is held. The job stays null when nothing is ready,
            // which makes the caller wait for the next signal.
            job = null;

            // A queued null stop marker ends processing at once, even if real jobs are still
            // pending; those jobs are never executed.
            if (m_jobList.Contains(null))
            {
                // end job posted
                return false;
            }

            int nbrOf = m_jobList.Count;
            if (nbrOf > 0)
            {
                NMTSoundRecordingJob j = m_jobList[0];
                if (j.JobType == NMTSoundRecordingJobType.WriteFile)
                {
                    // A single pending WriteFile job is not taken: job stays null and the list is
                    // untouched, so the thread waits until another job arrives.
                    if (nbrOf > 1)
                    {
                        // Only WriteFile jobs?
                        bool isGenericLooptrackWriteSound = true;
                        foreach (NMTSoundRecordingJob j2 in m_jobList)
                        {
                            if (j2.JobType != NMTSoundRecordingJobType.WriteFile)
                            {
                                isGenericLooptrackWriteSound = false;
                                break;
                            }
                        }

                        if (isGenericLooptrackWriteSound)
                        {
                            // ---------------------------------
                            // generic looptrack, only WriteFile jobs
                            // wait until m_writeSamplesCount pending
                            // execute job as one write, because for generic looptrack writing takes to long, because of number of recorded channels
                            // ---------------------------------
                            if (m_jobList.Count >= m_writeSamplesCount)
                            {
                                // Merges every pending write into the first job by extending its
                                // StopTime to the last job's StopTime. For example, ten jobs
                                // covering 0-100, 100-200 and so on up to 900-1000 become one job
                                // from 0 to 1000. With fewer than m_writeSamplesCount jobs,
                                // nothing is taken.
                                foreach (NMTSoundRecordingJob j2 in m_jobList)
                                {
                                    if (job == null)
                                    {
                                        job = j2;
                                    }
                                    else
                                    {
                                        job.StopTime = j2.StopTime;
                                    }
                                }
                                m_jobList.Clear();
                            }
                        }
                        else
                        {
                            // ---------------------------------
                            // normail, group WriteFile jobs
                            // ---------------------------------
                            int nbr = 0;
                            // Mixed queue: the leading run of WriteFile jobs is removed and merged
                            // into the first one, with no m_writeSamplesCount threshold. For
                            // example, W 0-100, W 100-200, StopFile gives one write from 0 to 200
                            // and leaves StopFile for the next call. The loop ends because this
                            // branch is reached only when a later job is not WriteFile.
                            job = j;

                            while (j.JobType == NMTSoundRecordingJobType.WriteFile)
                            {
                                job.StopTime = j.StopTime;
                                m_jobList.RemoveAt(0);
                                nbr += 1;

                                if (m_jobList.Count > 0)
                                {
                                    j = m_jobList[0];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // other job
                    job = j;
                    // Any other job type is taken one at a time, in queue order.
                    m_jobList.RemoveAt(0);
                }
            }

            return true;
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// Thread to process job queue
        /// <summary>
        // -----------------------------------------------------------------
        private void consumerThreadRun()
        {
            while (true)
            {
                NMTSoundRecordingJob job = null;

                lock (m_jobListLock)
                {
                    // Only picking the job happens under the lock; executeJob runs outside it, so
                    // AddJob is not blocked by slow file operations.
                    if (!processJobList(ref job))
                    {
                        break;
                    }
                }

                if (job != null)
                {
                    executeJob(job);
                }
                else
                {
                    // Nothing is ready, so the thread blocks until AddJob or Dispose signals the
                    // event.
                    m_consumerEvent.WaitOne();
                }
            }
        }
    }
}
