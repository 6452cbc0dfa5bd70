/*
 * Registers the datasource that receives activity and status callbacks, and flushes the
 * per-channel report collections held in memory to temporal data files. A timer only queues a
 * time-based flush job, and the job runs later on the consumer thread in order with the other
 * jobs. Each flush splits a channel's pending payloads into committed and uncommitted groups and
 * writes each group as one EnmReportCollection row. A time-based flush writes only the oldest
 * window of one channel per job.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NMTStreamer
{
    partial class Datastore
    {
        /// <summary>
        /// Only one datasource is kept; registering replaces the previous one.
        /// </summary>
        void IDatastore.RegisterDatasource(IDatasourceNotification ds)
        {
            m_Datasource = ds;
        }
        void IDatastore.UnregisterDatasource()
        {
            m_Datasource = null;
        }

        /// <summary>
        /// Runs on a timer thread, so it only queues a job; the flush and its access to
        /// m_collectedReports happen later on the consumer thread.
        /// </summary>
        private void OnTimer(object state)
        {
            IDatastore ds = this;
            ds.Enqueue(new FlushCollectionJob(flushCompleted,false));
        }

        /// <summary>
        /// Timer flush jobs need no follow-up, so this callback is empty.
        /// </summary>
        void flushCompleted(DatastoreJob job)
        {
        }

        // Flush all collected payloads to datastore
        void flushAllCollection(FlushCollectionJob job)
        {
            // Each channel's list is cloned and drained front to back into committed and
            // uncommitted groups. The groups go straight to temporalDataInsertToDisk, so they are
            // not collected again. Because the clone ends up empty, writing anything leaves the
            // channel's list empty.
            SortedList sl = null;
            foreach (KeyValuePair<EnmNoiseTypes, SortedList> kvp in m_collectedReports)
            {
                sl = (SortedList)kvp.Value.Clone();
                SortedList sc = new SortedList();
                SortedList su = new SortedList();
                while (sl.Count > 0)
                {
                    CollectedPayload cp = (CollectedPayload)sl.GetByIndex(0);
                    if (cp.Committed)
                    {
                        sc.Add(sl.GetKey(0), cp)  ;
                        sl.RemoveAt(0);
                    }
                    else
                    {
                        su.Add(sl.GetKey(0), cp);
                        sl.RemoveAt(0);
                    }
                }
                if (sc.Count > 0)
                {
                    bool committed = true;
                    EnmReportCollection erc = new EnmReportCollection(kvp.Key, sc, committed,m_slmGeneration);
                    // The row takes its begin and end times from the collection and stores
                    // sc.Count as its payload count.
                    temporalDataInsertToDisk(new InsertTemporalDataJob(InsertJobCompleted, kvp.Key, erc.TimeBegin(), erc.TimeEnd(), erc.ToByteArray(), committed, sc.Count));
                }
                if (su.Count > 0)
                {
                    bool committed = false;
                    EnmReportCollection erc = new EnmReportCollection(kvp.Key, su, committed,m_slmGeneration);
                    temporalDataInsertToDisk(new InsertTemporalDataJob(InsertJobCompleted, kvp.Key, erc.TimeBegin(), erc.TimeEnd(), erc.ToByteArray(), committed, su.Count));
                }
                if (sc.Count > 0 || su.Count > 0)
                {
                    if (sl != null)
                    {
                        kvp.Value.Clear();
                        IDictionaryEnumerator e = sl.GetEnumerator();
                        while (e.MoveNext())
                        {
                            kvp.Value.Add(e.Key, e.Value);
                        }
                    }
                }
            }
            job.Completed(job);
        }

        // Flush payloads to datastore when they no longer fit nicely into a collection window
        void flushByTimeCollection(FlushCollectionJob job)
        {
            SortedList sl = null;
            foreach (KeyValuePair<EnmNoiseTypes, SortedList> kvp in m_collectedReports)
            {
                if (kvp.Value.Count == 0) continue;

                // Keys are begin ticks in ascending order, so index 0 is the oldest pending
                // payload and the last index is the newest.
                long oldTicks = (long)kvp.Value.GetKey(0);
                long currentTicks = (long)kvp.Value.GetKey(kvp.Value.Count - 1);
                int collectMin = EnmReportBase.CollectMinutes(kvp.Key, m_slmGeneration);
                bool measurementUploadStatus = m_measurementUploadStatus.GetMeasurementStatus(DateTime.UtcNow.Ticks, kvp.Key);
                // Flushes when the measurement status is false, or when the pending span exceeds a
                // window of 10 × collectMin minutes; for example, a collectMin of 5 gives a
                // 50-minute window.
                if ((measurementUploadStatus && currentTicks - oldTicks > 10 * TimeSpan.TicksPerMinute * collectMin) || !measurementUploadStatus)
                {


                    sl = (SortedList)kvp.Value.Clone();
                    SortedList sc = new SortedList();
                    SortedList su = new SortedList();

                    // Aligns the window to a multiple of its own length counted from tick 0. With
                    // a 50-minute window and payloads at begin+3, begin+20 and begin+55 minutes,
                    // the first two are flushed and the third stays.
                    long begin = oldTicks - oldTicks % (10 * TimeSpan.TicksPerMinute * collectMin);
                    long end = begin + (10 * TimeSpan.TicksPerMinute * collectMin);
                    long curr = oldTicks;

                    // The first payload always qualifies because oldTicks < end. The loop stops at
                    // the first key at or past end, or when the clone is empty.
                    while (curr < end)
                    {
                        CollectedPayload cp = (CollectedPayload)sl.GetByIndex(0);
                        if (cp.Committed)
                        {
                            sc.Add(sl.GetKey(0), cp);
                            sl.RemoveAt(0);
                        }
                        else
                        {
                            su.Add(sl.GetKey(0), cp);
                            sl.RemoveAt(0);
                        }
                        if (sl.Count <= 0) break;
                        curr = (long)sl.GetKey(0);
                    }
                    if (sc.Count > 0)
                    {
                        bool committed = true;
                        EnmReportCollection erc = new EnmReportCollection(kvp.Key, sc, committed,m_slmGeneration);
                        temporalDataInsertToDisk(new InsertTemporalDataJob(InsertJobCompleted, kvp.Key, erc.TimeBegin(), erc.TimeEnd(), erc.ToByteArray(), committed, sc.Count));
                    }
                    if (su.Count > 0)
                    {
                        bool committed = false;
                        EnmReportCollection erc = new EnmReportCollection(kvp.Key, su, committed,m_slmGeneration);
                        temporalDataInsertToDisk(new InsertTemporalDataJob(InsertJobCompleted, kvp.Key, erc.TimeBegin(), erc.TimeEnd(), erc.ToByteArray(), committed, su.Count));
                    }
                    if (sc.Count > 0 || su.Count > 0)
                    {
                        if (sl != null)
                        {
                            // The channel's list is rebuilt from what remains in the clone, which
                            // keeps the payloads that lie past the window.
                            kvp.Value.Clear();
                            IDictionaryEnumerator e = sl.GetEnumerator();
                            while (e.MoveNext())
                            {
                                kvp.Value.Add(e.Key, e.Value);
                            }
                        }
                        // Leaves the channel loop after the first flush, so one job writes at most
                        // one channel's window; later timer jobs take the rest.
                        break;
                    }
                }
            }
            job.Completed(job);
        }
        void flushCollection(FlushCollectionJob job)
        {
            if (job.FlushAll)
            {
                flushAllCollection(job);
            }
            else
            {
                flushByTimeCollection(job);
            }
            // Every flush job also closes connections idle for over 60 s, so the 20 s timer keeps
            // idle files closed.
            closeUnusedTemporalDataConnections();
        }

        private void InsertJobCompleted(DatastoreJob job)
        {
            InsertTemporalDataJob ij = (InsertTemporalDataJob)job;
            FileLog.WriteLine(this,FileLog.Category.I,string.Format("Collection insert completed. Channel {0} begin {1} committed {2} count {3}",(int)ij.IdChannel,FileLog.DateTimeToString(ij.TimeBegin),ij.Committed,ij.PayloadCount));
        }

    }
}
