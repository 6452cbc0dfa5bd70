/*
 * Runs the settings-database jobs on the consumer thread: it inserts setup and other settings,
 * selects all settings of a type or the current one, and deletes by id. Every handler that touches
 * the database opens its own connection from DatastoreCreator.SettingsConnectionString and
 * disposes it before the job's Completed or SelectCompleted callback runs. The callback is skipped
 * if a SQLiteException escapes. That exception is rethrown wrapped in SQLiteExceptionEx, and the
 * worker's ErrorCode switch then chooses the recovery, such as a 3 s sleep and retry on Busy. No
 * state is kept between calls, so these jobs work the same after a worker restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
using SQLiteException = Mono.Data.Sqlite.SqliteException;
using SQLiteTransaction = Mono.Data.Sqlite.SqliteTransaction;
using MelroRen;

namespace NMTStreamer
{
    partial class Datastore
    {

        /// <summary>
        /// Setup settings replace any stored setup with the same timeBegin. Other types are
        /// inserted as they are.
        /// </summary>
        private void settingsInsert(InsertSettingJob job)
        {
            if (job.Type == StreamerConstants.SETUP_SETTING_TYPE)
                setupSettingInsert(job);
            else
                nonSetupSettingsInsert(job);
        }

        /// <summary>
        /// Each settings job opens its own connection to the settings database. A constraint
        /// violation on insert is ignored and the job still completes. Any other SQLite error is
        /// wrapped, and the job stays queued for a retry.
        /// </summary>
        private void nonSetupSettingsInsert(InsertSettingJob job)
        {
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(DatastoreCreator.SettingsConnectionString))
                {
                    cnn.Open();
                    // The inner try covers only the command. A Constraint error raised by Open
                    // would reach the outer catch and be wrapped, not ignored.
                    try
                    {
                        using (DbCommand cmd = cnn.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO Settings (id,type,timeBegin,timeEnd,doc) VALUES (?,?,?,?,?)";
                            DbParameter pId = cmd.CreateParameter();
                            DbParameter pType = cmd.CreateParameter();
                            DbParameter pTimeBegin = cmd.CreateParameter();
                            DbParameter pTimeEnd = cmd.CreateParameter();
                            DbParameter pDoc = cmd.CreateParameter();

                            cmd.Parameters.Add(pId);
                            cmd.Parameters.Add(pType);
                            cmd.Parameters.Add(pTimeBegin);
                            cmd.Parameters.Add(pTimeEnd);
                            cmd.Parameters.Add(pDoc);

                            // id and type are stored as ToString().ToLower() text. SQLite compares
                            // text case-sensitively by default, so every query must convert them
                            // the same way.
                            pId.Value = job.Id.ToString().ToLower();
                            pType.Value = job.Type.ToString().ToLower();
                            pTimeBegin.Value = job.TimeBegin;
                            pTimeEnd.Value = job.TimeEnd;
                            pDoc.Value = job.Document;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SQLiteException ex1)
                    {
                        if (ex1.ErrorCode != SQLiteErrorCode.Constraint)
                        {
                            throw;
                        }
                    }
                }
                // This runs both after a successful insert and after a swallowed constraint error,
                // so the callback cannot tell the two apart.
                job.Completed(job);
            }
            catch (SQLiteException ex)
            {
                // The connection string travels with the error, and the worker decides from
                // ErrorCode whether to retry, delete files or request a restart.
                throw new SQLiteExceptionEx(ex, DatastoreCreator.SettingsConnectionString);
            }
        }
        /// <summary>
        /// Insert setup setting to database. Delete existing setup settings with the same time begin.
        /// </summary>
        private void setupSettingInsert(InsertSettingJob job)
        {
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(DatastoreCreator.SettingsConnectionString))
                {
                    cnn.Open();
                    // The delete and the insert share one transaction. On a constraint error
                    // Commit is skipped, and disposing the transaction rolls back the earlier
                    // delete as well. The job still completes.
                    using (SQLiteTransaction t = cnn.BeginTransaction())
                    {
                        try
                        {
                            int count = 0;
                            using (DbCommand cmd = cnn.CreateCommand())
                            {
                                // timeBegin and type are matched together, so setups at other
                                // times, and other setting types at this time, are kept.
                                cmd.CommandText = "DELETE FROM Settings WHERE timeBegin=? AND type=?";
                                DbParameter p1 = cmd.CreateParameter();
                                DbParameter p2 = cmd.CreateParameter();
                                cmd.Parameters.Add(p1);
                                cmd.Parameters.Add(p2);
                                // Parameters are positional. p1 fills the first ? (timeBegin) and
                                // p2 the second (type), so swapping them would match nothing.
                                p1.Value = job.TimeBegin;
                                p2.Value = job.Type.ToString().ToLower();
                                count = cmd.ExecuteNonQuery();
                                // count is the number of rows removed. It is 0 when no earlier
                                // setup shares this timeBegin, and then nothing is logged.
                                if (count > 0)
                                {
                                    FileLog.WriteLine(this, FileLog.Category.I,
                                        String.Format("Deleted {0} existing setup with same time begin {1}", count, FileLog.DateTimeToString(job.TimeBegin)));
                                }
                            }

                            using (DbCommand cmd = cnn.CreateCommand())
                            {
                                cmd.CommandText = "INSERT INTO Settings (id,type,timeBegin,timeEnd,doc) VALUES (?,?,?,?,?)";
                                DbParameter p1 = cmd.CreateParameter();
                                DbParameter p2 = cmd.CreateParameter();
                                DbParameter p3 = cmd.CreateParameter();
                                DbParameter p4 = cmd.CreateParameter();
                                DbParameter p5 = cmd.CreateParameter();
                                cmd.Parameters.Add(p1);
                                cmd.Parameters.Add(p2);
                                cmd.Parameters.Add(p3);
                                cmd.Parameters.Add(p4);
                                cmd.Parameters.Add(p5);
                                p1.Value = job.Id.ToString().ToLower();
                                p2.Value = job.Type.ToString().ToLower();
                                p3.Value = job.TimeBegin;
                                p4.Value = job.TimeEnd;
                                p5.Value = job.Document;
                                cmd.ExecuteNonQuery();
                            }
                            // Commit is the last step. If the insert fails with any other error,
                            // the rethrow leaves the using without a commit, the delete is rolled
                            // back, and the old setup stays while the worker retries both steps.
                            t.Commit();
                        }
                        catch (SQLiteException e)
                        {
                            if (e.ErrorCode != SQLiteErrorCode.Constraint)
                            {
                                throw;
                            }
                        }
                    }
                }
                job.Completed(job);
            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, DatastoreCreator.SettingsConnectionString);
            }
        }

        /// <summary>
        /// Returns every setting of the type, in no fixed order since the query has no ORDER BY.
        /// The queue is empty if there are none.
        /// </summary>
        private void settingSelectByType(SelectSettingByTypeJob job)
        {
            try
            {
                // The queue is built before the query, so SelectCompleted gets an empty queue, not
                // null, when no row matches.
                Queue<Setting> q = new Queue<Setting>();
                using (DbConnection cnn = new SQLiteConnection(DatastoreCreator.SettingsConnectionString))
                {
                    cnn.Open();

                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT id,type,timeBegin,timeEnd,doc FROM Settings WHERE type=?";
                        DbParameter pType = cmd.CreateParameter();
                        cmd.Parameters.Add(pType);
                        pType.Value = job.Type.ToString().ToLower();

                        // Read rows
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                // Columns are read by index, so this order must match the SELECT
                                // list: id, type, timeBegin, timeEnd, doc.
                                Guid id = reader.GetGuid(0);
                                Guid type = reader.GetGuid(1);
                                long timeBegin = reader.GetInt64(2);
                                long timeEnd = reader.GetInt64(3);
                                long docLength = reader.GetBytes(4, 0, null, 0, 0);
                                // A zero-length doc gives an empty array and a copy of zero bytes.
                                byte[] doc = new byte[docLength];
                                reader.GetBytes(4, 0, doc, 0, (int)docLength);
                                q.Enqueue(new Setting(id,type, timeBegin,timeEnd, doc));
                            }
                        }
                    }
                }
                // Results are handed over only after the reader and connection are disposed.
                job.SelectCompleted(job, q);

            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, DatastoreCreator.SettingsConnectionString);
            }
        }//settingSelectByType


        /// <summary>
        /// Equal deletes the row with this id. Otherwise every other row of the type is deleted,
        /// keeping only this id.
        /// </summary>
        private void settingDelete(DeleteSettingJob job)
        {
            try
            {
                using (DbConnection cnn = new SQLiteConnection(DatastoreCreator.SettingsConnectionString))
                {
                    cnn.Open();

                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        // With Equal false, an id that is not stored matches no row to keep, so
                        // every setting of the type is deleted.
                        if (job.Equal)
                            cmd.CommandText = "DELETE FROM Settings WHERE id=? AND type=?";
                        else
                            cmd.CommandText = "DELETE FROM Settings WHERE id<>? AND type=?";

                        DbParameter pId = cmd.CreateParameter();
                        DbParameter pType = cmd.CreateParameter();

                        cmd.Parameters.Add(pId);
                        cmd.Parameters.Add(pType);

                        // The same lowercase text as the inserts is required. Otherwise id=?
                        // deletes nothing and id<>? deletes the row meant to be kept.
                        pId.Value = job.Id.ToString().ToLower();
                        pType.Value = job.Type.ToString().ToLower();

                        cmd.ExecuteNonQuery();
                    }
                }
                // The number of deleted rows is discarded, so the job completes even when nothing
                // matched.
                job.Completed(job);

            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, DatastoreCreator.SettingsConnectionString);
            }
        }//settingDelete

        /// <summary>
        /// Picks the latest setting of the type whose timeBegin is at or before job.TimeBegin. The
        /// queue holds one setting or none.
        /// </summary>
        private void settingSelectCurrent(SelectCurrentSettingJob job)
        {
            try
            {
                Queue<Setting> q = new Queue<Setting>();
                using (DbConnection cnn = new SQLiteConnection(DatastoreCreator.SettingsConnectionString))
                {
                    cnn.Open();

                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        // E.g. rows at timeBegin 100, 200 and 300 with job.TimeBegin 250 return
                        // the 200 row, and job.TimeBegin 50 returns an empty queue. Because of
                        // LIMIT 1 the read loop runs at most once.
                        cmd.CommandText = "SELECT id,type,timeBegin,timeEnd,doc FROM Settings WHERE type = ? AND timeBegin <= ? ORDER BY timeBegin DESC LIMIT 1";
                        DbParameter pType = cmd.CreateParameter();
                        DbParameter pTimeBegin = cmd.CreateParameter();
                        cmd.Parameters.Add(pType);
                        cmd.Parameters.Add(pTimeBegin);
                        pType.Value = job.Type.ToString().ToLower();
                        pTimeBegin.Value = job.TimeBegin;

                        // Read rows
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                Guid id = reader.GetGuid(0);
                                Guid type = reader.GetGuid(1);
                                long timeBegin = reader.GetInt64(2);
                                long timeEnd = reader.GetInt64(3);
                                long docLength = reader.GetBytes(4, 0, null, 0, 0);
                                byte[] doc = new byte[docLength];
                                reader.GetBytes(4, 0, doc, 0, (int)docLength);
                                q.Enqueue(new Setting(id, type, timeBegin,timeEnd, doc));
                            }
                        }
                    }
                }
                job.SelectCompleted(job, q);

            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, DatastoreCreator.SettingsConnectionString);
            }
        }
    }
}
