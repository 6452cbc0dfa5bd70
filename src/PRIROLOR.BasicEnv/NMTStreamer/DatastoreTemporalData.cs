/*
 * Reads and writes temporal measurement rows in SQLite files, each keyed in m_temporalDataInfo by
 * its start time. Channels that collect over more than one minute keep inserts and commit updates
 * in m_collectedReports until a flush writes them; other channels write straight to the file that
 * covers the row's time. Selects prefer uncommitted payloads still in memory and fall back to the
 * files. Create and delete jobs add a file once the newest is too old and remove the oldest once
 * it lies before the delete time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using SQLiteException = Mono.Data.Sqlite.SqliteException;
using MelroRen;

namespace NMTStreamer {

    partial class Datastore  {

        /// <summary>
        /// Writes one row to the file chosen by the job's begin time. If no file matches, a new one
        /// keyed TemporalDataLengthMin minutes before the begin time is created and added;
        /// SortedList.Add throws if that key already exists.
        /// </summary>
        private void temporalDataInsertToDisk(InsertTemporalDataJob job)
        {
            // Find correct temporal data file
            TemporalDataInfo tdInfo = DatastoreCreator.GetTemporalDataInfoByDateTime(m_temporalDataInfo, job.TimeBegin);
            if (tdInfo == null)
            {
                FileLog.WriteLine(this, FileLog.Category.I, "temporalDataInsertToDisk: Creating temporal data");
                DateTime dt = new DateTime(job.TimeBegin, DateTimeKind.Utc);
                dt = dt.AddMinutes(-StreamerManager.TemporalDataLengthMin);
                tdInfo = DatastoreCreator.CreateTemporaldata(dt, force: true);
                m_temporalDataInfo.Add(dt, tdInfo);
            }
            if (tdInfo != null)
            {
                // SQLite errors are wrapped with the connection string so that the worker's
                // recovery can read the error code and report which file failed.
                try
                {
                    // Open the database
                    openTemporalDataConnection(tdInfo);

                    // Insert measurement into database
                    using (DbCommand cmd = tdInfo.Connection.CreateCommand())
                    {
                        // The ? placeholders are positional, so the order of the Add calls below
                        // must match the column order.
                        cmd.CommandText = "INSERT INTO TemporalData (idChannel, timeBegin, timeEnd, payload, committed, payloadCount) VALUES (?,?,?,?,?,?)";
                        DbParameter pIdChannel = cmd.CreateParameter();
                        DbParameter pTimeBegin = cmd.CreateParameter();
                        DbParameter pTimeEnd = cmd.CreateParameter();
                        DbParameter pPayload = cmd.CreateParameter();
                        DbParameter pCommitted = cmd.CreateParameter();
                        DbParameter pPayloadCount = cmd.CreateParameter();
                        cmd.Parameters.Add(pIdChannel);
                        cmd.Parameters.Add(pTimeBegin);
                        cmd.Parameters.Add(pTimeEnd);
                        cmd.Parameters.Add(pPayload);
                        cmd.Parameters.Add(pCommitted);
                        cmd.Parameters.Add(pPayloadCount);
                        pIdChannel.Value = (int)job.IdChannel;
                        pTimeBegin.Value = job.TimeBegin;
                        pTimeEnd.Value = job.TimeEnd;
                        pPayload.Value = job.Payload;
                        pCommitted.Value = job.Committed ? (short)1 : (short)0;
                        pPayloadCount.Value = job.PayloadCount;

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException ex)
                {
                    throw new SQLiteExceptionEx(ex, tdInfo.ConnectionString);
                }
            }
            // The datasource receives the written payload count and the current upload status; the
            // job completes even when no file was found.
            if (m_Datasource != null && m_measurementUploadStatus != null)
            {
                m_Datasource.DataStatus(job.IdChannel, 0, job.PayloadCount, m_measurementUploadStatus.GetUploadStatus(DateTime.UtcNow.Ticks, job.IdChannel));
            }

            job.Completed(job);
        }

        private void temporalDataCollectInsert(InsertTemporalDataJob job)
        {
            // The capacity of collect minutes + 5 is only an initial size, and the list still
            // grows past it.
            if (!m_collectedReports.ContainsKey(job.IdChannel))
                m_collectedReports.Add(job.IdChannel,new SortedList(EnmReportBase.CollectMinutes(job.IdChannel,m_slmGeneration)+5));
            SortedList sl = m_collectedReports[job.IdChannel];
            // A second report with the same begin time replaces the first, since SortedList keys
            // must be unique.
            if (sl.Contains(job.TimeBegin))
            {
                FileLog.WriteLine(this,string.Format("Replaced report {0:D2}, begin {1}",((int)job.IdChannel).ToString(),FileLog.DateTimeToString(job.TimeBegin)));
                sl.Remove(job.TimeBegin);
            }
            // New payloads start uncommitted; a later update job sets the flag.
            CollectedPayload cp = new CollectedPayload()
            {
                Committed = false,
                Payload = job.Payload,
                IdChannel = job.IdChannel,
                TimeBegin = job.TimeBegin,
                TimeEnd = job.TimeEnd
            };
            sl.Add(job.TimeBegin, cp);

            // Completed although the data is only in memory; it reaches disk at the flush that
            // takes it.
            job.Completed(job);
        }
        private void temporalDataInsert(InsertTemporalDataJob job)
        {
            // Channels that collect over more than one minute are held in memory; channels with
            // one minute or less go straight to disk.
            if (EnmReportBase.CollectMinutes(job.IdChannel,m_slmGeneration) > 1)
            {
                temporalDataCollectInsert(job);
                return;
            }

            temporalDataInsertToDisk(job);
        }

        private void temporalDataUpdate(UpdateTemporalDataJob job)
        {
            // For collected channels the commit flag is set on the entry in memory with the same
            // begin ticks. If the channel has no list, its list is empty, or no key matches, the
            // row is treated as already flushed and updated on disk.
            if (EnmReportBase.CollectMinutes(job.IdChannel,m_slmGeneration) > 1)
            {
                if (m_collectedReports.ContainsKey(job.IdChannel))
                {
                    SortedList sl = m_collectedReports[job.IdChannel];
                    if (sl.Count == 0)
                    {
                        temporalDataUpdateToDisk(job);
                        return;
                    }
                    bool found = false;

                    foreach (DictionaryEntry dict in sl)
                    {
                        CollectedPayload cp = (CollectedPayload)dict.Value;
                        if ((long)dict.Key == job.TimeBegin)
                        {
                            cp.Committed = true;
                            found = true;
                            break;
                        }
                    }
                    // A found entry needs no disk write, since the flush writes it in the
                    // committed group.
                    if (found)
                        job.Completed(job);
                    else
                        temporalDataUpdateToDisk(job);
                }
                else
                {
                    temporalDataUpdateToDisk(job);
                }
            }
            else
            {
                temporalDataUpdateToDisk(job);
            }
        }

        /// <summary>
        /// With no file for the begin time, the failure is logged and the job still completes.
        /// Matching no row is not an error, because the affected-row count is ignored.
        /// </summary>
        private void temporalDataUpdateToDisk(UpdateTemporalDataJob job)
        {
            // Find correct temporal data file
            TemporalDataInfo tdInfo = DatastoreCreator.GetTemporalDataInfoByDateTime(m_temporalDataInfo, job.TimeBegin);
            if (tdInfo == null)
            {
                FileLog.WriteLine(this, FileLog.Category.E, "Update failed. Time begin " + FileLog.DateTimeToString(job.TimeBegin));
            }
            else
            {
                try
                {
                    // Open the database
                    openTemporalDataConnection(tdInfo);

                    // Update measurement in database
                    using (DbCommand cmd = tdInfo.Connection.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE TemporalData SET committed=1 where idChannel=? and timeBegin=?;";
                        DbParameter pIdChannel = cmd.CreateParameter();
                        DbParameter pTimeBegin = cmd.CreateParameter();

                        cmd.Parameters.Add(pIdChannel);
                        cmd.Parameters.Add(pTimeBegin);
                        pIdChannel.Value = (int)job.IdChannel;
                        pTimeBegin.Value = job.TimeBegin;

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException ex)
                {
                    throw new SQLiteExceptionEx(ex, tdInfo.ConnectionString);
                }
            }

            job.Completed(job);
        }

        /// <summary>
        /// Treats index 0 as the newest file: when it started more than TemporalDataLengthMin
        /// minutes ago, a file keyed at the current time is added. For example, with 60 minutes and
        /// the newest file started 75 minutes ago, a file is created; an empty list creates nothing
        /// here.
        /// </summary>
        private void temporalDataCreate(CreateTemporalDataJob job)
        {
            // Find correct temporal data file
            if (m_temporalDataInfo.Count > 0)
            {
                DateTime firstTemporalFileTime = m_temporalDataInfo.Keys[0];
                TimeSpan age = DateTime.UtcNow - firstTemporalFileTime;
                if (age > TimeSpan.FromMinutes(StreamerManager.TemporalDataLengthMin))
                {
                    FileLog.WriteLine(this, FileLog.Category.I, "temporalDataCreate: Creating new temporal data");
                    DateTime dt = DateTime.UtcNow;
                    TemporalDataInfo tdInfo = DatastoreCreator.CreateTemporaldata(dt, true);
                    m_temporalDataInfo.Add(dt, tdInfo);
                }
            }

            FileLog.WriteLine(this, FileLog.Category.I, "temporalDataCreate: Temporal Data file count " + m_temporalDataInfo.Count.ToString());

            job.Completed(job);
        }

        /// <summary>
        /// Treats the last index as the oldest file and the one before it as the second oldest. The
        /// oldest file is deleted only when more than two files exist and the second oldest starts
        /// at or before DeleteTimeBegin. For example, files at 12:00, 11:00 and 10:00 with a delete
        /// time of 11:30 lose the 10:00 file, while 10:30 removes nothing; at most one file goes
        /// per job.
        /// </summary>
        private void temporalDataDelete(DeleteTemporalDataJob job)
        {
            int temporalDataFileCount = m_temporalDataInfo.Count;
            if (temporalDataFileCount > 2)
            {
                DateTime last = m_temporalDataInfo.Keys[temporalDataFileCount - 1];
                DateTime prev = m_temporalDataInfo.Keys[temporalDataFileCount - 2];
                FileLog.WriteLine(this, FileLog.Category.I, string.Format("temporalDataDelete: Oldest {0} second oldest {1} delete begin {2}", FileLog.DateTimeToString(last), FileLog.DateTimeToString(prev), FileLog.DateTimeToString(job.DeleteTimeBegin)));
                if (prev <= job.DeleteTimeBegin)
                {
                    // Delete file
                    TemporalDataInfo tdInfo = m_temporalDataInfo.Values[temporalDataFileCount - 1];
                    // The connection is closed first so that the file is not held open during the
                    // delete.
                    closeTemporalDataConnection(tdInfo);
                    if (File.Exists(tdInfo.FilePath))
                    {
                        try
                        {
                            try
                            {
                                // Sound recording is switched off for the delete and back on in
                                // the finally block, even when the delete throws.
                                m_Datasource.EnableSoundRecording(false);
                                FileLog.WriteLine(this, FileLog.Category.I, "temporaldataDelete: Deleting " + tdInfo.FilePath);
                                File.Delete(tdInfo.FilePath);
                                // The list entry is removed only after a successful delete; a
                                // missing file or a failed delete leaves it listed.
                                m_temporalDataInfo.RemoveAt(temporalDataFileCount - 1);
                            }
                            catch (Exception ex2)
                            {
                                FileLog.WriteLine(this, FileLog.Category.E, "temporalDataDelete: File.Delete exception " + ex2.ToString());
                            }
                        }
                        finally
                        {
                            m_Datasource.EnableSoundRecording(true);
                        }
                    }
                    else
                    {
                        FileLog.WriteLine(this, FileLog.Category.E, "temporalDataDelete: File does not exist " + System.IO.Path.GetFileName(tdInfo.FilePath));
                    }
                }
                else
                {
                    FileLog.WriteLine(this, FileLog.Category.I, "temporalDataDelete: Nothing to delete");
                }
            }
            else
            {
                FileLog.WriteLine(this, FileLog.Category.I, "temporalDataDelete: Nothing to delete. Count " + temporalDataFileCount.ToString());
            }

            temporalDataFileCount = m_temporalDataInfo.Count;
            FileLog.WriteLine(this, FileLog.Category.I, "temporalDataDelete: Temporal Data file count " + temporalDataFileCount.ToString());

            job.Completed(job);
        }

        private void temporalDataSelect(SelectTemporalDataJob job)
        {
            // A channel that has a collection list, even an empty one, takes the memory path,
            // which falls back to disk when it finds nothing.
            if (m_collectedReports.ContainsKey(job.IdChannel))
                temporalDataSelectFromCollection(job);
            else
                temporalDataSelectFromDisk(job);
        }

        private void temporalDataSelectFromCollection(SelectTemporalDataJob job)
        {
            Queue<TemporalDataEntry> entries = new Queue<TemporalDataEntry>();

            SortedList sl = m_collectedReports[job.IdChannel];
            if (sl.Count == 0)
            {
                temporalDataSelectFromDisk(job);
                return;
            }
            // Walks from newest to oldest, so entries come out newest first like the disk query.
            // It takes uncommitted entries, or all entries with Force, whose begin lies in
            // [TimeBegin, TimeEnd). MaxRows is not applied here, and each entry counts as one
            // payload.
            for (int i = sl.Count-1;i >= 0; i--)
            {
                CollectedPayload cp = (CollectedPayload)sl.GetByIndex(i);
                if (!cp.Committed || job.Force)
                {
                    if (cp.TimeBegin >= job.TimeBegin && cp.TimeBegin < job.TimeEnd)
                    {

                        TemporalDataEntry tde = new TemporalDataEntry(
                            cp.Payload,
                            (EnmNoiseTypes)cp.IdChannel,
                            cp.TimeBegin,
                            cp.TimeEnd,
                            1);
                        entries.Enqueue(tde);
                    }
                }
            }

            // Disk is read only when memory yields nothing, so any match in memory means no rows
            // are read from disk.
            if (entries.Count == 0)
            {
                temporalDataSelectFromDisk(job);
                return;
            }
            job.SelectCompleted(job, entries);
        }
        /// <summary>
        /// Overlap test on closed ranges: true when either end of range 1 lies inside range 2, or
        /// when range 1 strictly surrounds range 2. For example, [5,10] against [10,20] is true
        /// because the ends touch, and [1,4] against [5,9] is false.
        /// </summary>
        private bool intersection(long timeBegin1,long timeEnd1,long timeBegin2,long timeEnd2)
        {
            // true if times intersect

            if (timeBegin1 >= timeBegin2 && timeBegin1 <= timeEnd2 ||
                timeEnd1 >= timeBegin2 && timeEnd1 <= timeEnd2 ||
                timeBegin1 < timeBegin2 && timeEnd1 > timeEnd2
                )
                    return true;

            return false;

        }

        private void temporalDataSelectFromDisk(SelectTemporalDataJob job)
        {
            string connectionString = "";
            try
            {
                Queue<TemporalDataEntry> entries = new Queue<TemporalDataEntry>();


                // Each file's range runs from its start key up to lastMinTicks. lastMinTicks
                // starts at the current time and then takes the start of the last file read, so
                // with newest-first order a file covers up to the next newer file.
                long lastMinTicks = DateTime.UtcNow.Ticks;
                foreach (KeyValuePair<DateTime, TemporalDataInfo> kvp in m_temporalDataInfo)
                {
                    // Continue until we found some rows in previous file
                    if (entries.Count>0) break;

                    if (!intersection(kvp.Key.Ticks, lastMinTicks, job.TimeBegin, job.TimeEnd)) continue;
                    lastMinTicks = kvp.Key.Ticks;
                    TemporalDataInfo tdInfo = kvp.Value;
                    // Kept so that a SQLite error can be reported with the file it came from.
                    connectionString = tdInfo.ConnectionString;
                    openTemporalDataConnection(tdInfo);

                    // Select the rows from the file
                    using (DbCommand cmd = tdInfo.Connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT idChannel, timeBegin, timeEnd, payload, payloadCount FROM TemporalData WHERE ";
                        // Without Force only uncommitted rows are returned, newest first and at
                        // most MaxRows from each file.
                        if (!job.Force) cmd.CommandText += "committed=0 AND ";
                        cmd.CommandText += "idChannel=? AND timeBegin>=? AND timeBegin<?";
                        cmd.CommandText += "ORDER BY timeBegin DESC LIMIT ?";
                        DbParameter pIdChannel = cmd.CreateParameter();
                        DbParameter pTimeBegin = cmd.CreateParameter();
                        DbParameter pTimeEnd = cmd.CreateParameter();
                        DbParameter pMaxRows = cmd.CreateParameter();
                        cmd.Parameters.Add(pIdChannel);
                        cmd.Parameters.Add(pTimeBegin);
                        cmd.Parameters.Add(pTimeEnd);
                        cmd.Parameters.Add(pMaxRows);
                        pIdChannel.Value = (int)job.IdChannel;
                        pTimeBegin.Value = job.TimeBegin;
                        pTimeEnd.Value = job.TimeEnd;
                        pMaxRows.Value = job.MaxRows;

                        // Read rows
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                uint idChannel = (uint)reader.GetInt32(0);
                                long timeBegin = reader.GetInt64(1);
                                long timeEnd = reader.GetInt64(2);
                                // GetBytes with a null buffer returns the blob length, which sizes
                                // the array for the actual read.
                                long payloadCount = reader.GetBytes(3, 0, null, 0, 0);
                                byte[] payload = new byte[payloadCount];
                                reader.GetBytes(3, 0, payload, 0, (int)payloadCount);
                                int storedPayloadCount = reader.GetInt32(4);

                                TemporalDataEntry tde = new TemporalDataEntry(
                                    payload,
                                    (EnmNoiseTypes)idChannel,
                                    timeBegin,
                                    timeEnd,
                                    storedPayloadCount);
                                entries.Enqueue(tde);
                            }
                        }
                    }
                }
                // Only the first overlapping file that returns rows contributes; older files are
                // not read.
                job.SelectCompleted(job, entries);
            }
            catch (SQLiteException exception)
            {
                throw new SQLiteExceptionEx(exception, connectionString);
            }
        }
    }

}
