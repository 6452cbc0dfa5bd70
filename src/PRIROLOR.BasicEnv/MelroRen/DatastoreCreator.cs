/*
 * Creates, upgrades and checks the SQLite files that hold settings and time-sliced temporal data
 * under one directory. SetStrings must run first, since every path and connection string comes
 * from DatabasePath and the other static fields it sets. CreateDatastore loops over
 * createDatabase, which makes settings.db and its table, upgrades a legacy temporaldata.db (adding
 * payloadCount, moving its Settings rows into settings.db, then renaming it to a dated file), and
 * finally ensures a dated temporal file with a TemporalData table exists. SQLite failures are
 * rethrown wrapped with the connection string involved, so the retry loop can log, wait, delete
 * that file or give up.
 */
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using SQLiteCommand = Mono.Data.Sqlite.SqliteCommand;
using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
using SQLiteDataReader = Mono.Data.Sqlite.SqliteDataReader;
using SQLiteException = Mono.Data.Sqlite.SqliteException;
using SQLiteParameter = Mono.Data.Sqlite.SqliteParameter;
using SQLiteTransaction = Mono.Data.Sqlite.SqliteTransaction;
using System.Collections.Generic;
using System.IO;
using NMTStreamer;

namespace MelroRen
{
    /// <summary>
    /// All members are static and share the path fields set by SetStrings, so the process works
    /// against one database directory at a time.
    /// </summary>
    public class DatastoreCreator
    {
        private static readonly string ThisName = "DatastoreCreator";
        /// <summary>
        /// Dated temporal files are named body, then 14 digits in yyyyMMddHHmmss form, then tail;
        /// GetTemporalDataFilePaths parses those digits back into each file's key.
        /// </summary>
        public static readonly string TemporalDataFileNameBody = "temporaldata";
        public static readonly string TemporalDataFileNameTail = ".db";
        /// <summary>
        /// Legacy single-file name; its presence is what makes each version-update step do any
        /// work.
        /// </summary>
        public static readonly string TemporalDataOldFileName = "temporaldata.db";
        public static readonly string SettingsFileName = "settings.db";

        /// <summary>
        /// Set only by SetStrings and read by every path builder, by Directory.GetFiles and by the
        /// retry loop's directory check.
        /// </summary>
        public static string DatabasePath;
        public static string TemporalDataOldConnectionString;
        public static string TemporalDataOldFilePath;
        public static string SettingsConnectionString;
        public static string SettingsFilePath;

        /// <summary>
        /// Must be called before any other member; the directory is not checked or created here,
        /// and both connection strings use the same options as createTemporalDataConnectionString.
        /// </summary>
        public static void SetStrings(string databasePath)
        {
            DatabasePath = databasePath;
            TemporalDataOldFilePath = Path.Combine(databasePath, TemporalDataOldFileName);
            TemporalDataOldConnectionString = String.Format(
                "Data Source={0};Version=3;Cache Size=200;Synchronous=Full;Pooling=False",
                TemporalDataOldFilePath);

            SettingsFilePath = Path.Combine(databasePath, SettingsFileName);
            SettingsConnectionString = String.Format(
                "Data Source={0};Version=3;Cache Size=200;Synchronous=Full;Pooling=False",
                SettingsFilePath);
        }

        /// <summary>
        /// Repeats createDatabase until it completes, choosing a reaction from the wrapped SQLite
        /// error code; any exception other than SQLiteExceptionEx leaves the loop at once.
        /// </summary>
        public static void CreateDatastore()
        {
            bool createSuccess = false;
            // Counts only I/O and disk-full retries; the corrupt-file branch loops again without
            // counting.
            int retry = 0;

            // At the tenth I/O or disk-full retry, the file named in the error is deleted and
            // Restart.Reset is called; the test is equality, so this fires once per call.
            const int logRetryCount = 10;

            while (!createSuccess)
            {
                try
                {
                    createDatabase();
                    createSuccess = true;
                }
                catch (SQLiteExceptionEx ex)
                {
                    // This break sits outside the switch, so a missing directory ends the while
                    // loop and the method returns with nothing created and nothing logged.
                    if (!Directory.Exists(DatabasePath))
                    {
                        break;
                    }

                    FileLog.WriteLine(ThisName, ex.ToString());
                    switch (ex.ErrorCode)
                    {
                        // Returns without retrying, leaving the datastore uncreated after the log
                        // line above.
                        case SQLiteErrorCode.CantOpen:
                            return;
                        case SQLiteErrorCode.IOErr:
                        case SQLiteErrorCode.Full:
                            // I/O error or database full, check disk space
                            long freeBytesAvailable = 0;
                            long totalBytes = 0;
                            // If free space cannot be determined, the method returns rather than
                            // retrying.
                            if (!Diskspace.FreeBytesAvailable(DatabasePath, ref freeBytesAvailable, ref totalBytes))
                            {
                                return;
                            }

                            if (ex.ErrorCode == SQLiteErrorCode.Full)
                            {
                                // A full disk with under 1 MiB (1,048,576 bytes) free is rethrown:
                                // 500,000 bytes free ends the loop with the exception, while
                                // 2,000,000 bytes free falls through to a counted retry.
                                if (freeBytesAvailable < (1024 * 1024))
                                {
                                    FileLog.WriteLine(ThisName, "Insufficient disk space");
                                    throw ex;
                                }
                            }

                            ++retry;
                            FileLog.WriteLine(ThisName, String.Format("Retry count {0}", retry));

                            // Reset app if we are not resolving the issue
                            if (retry == logRetryCount)
                            {
                                DeleteDataFiles(ex);
                                Restart.Reset("Datastore create/open retry limit");
                            }

                            // The break after the pause leaves only the switch, so the while loop
                            // calls createDatabase again one second later.
                            System.Threading.Thread.Sleep(1000);   // wait 1 second and continue
                            break;
                        case SQLiteErrorCode.Error:
                        case SQLiteErrorCode.Corrupt:
                        case SQLiteErrorCode.NotADatabase:
                            // invalid datastore; delete and re-create
                            DeleteDataFiles(ex);
                            Restart.Reset("Corrupt or invalid datastore file");
                            break;
                        case SQLiteErrorCode.Internal:
                        default:
                            // Internal and every unlisted code propagate to the caller.
                            throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// True only when settings.db has a settings table, at least one dated temporal file
        /// exists, and every such file has a temporaldata table; zero dated files or any exception
        /// gives false.
        /// </summary>
        public static bool CheckTableNames()
        {
            bool result = false;

            try
            {
                if (getTableNames(SettingsConnectionString).Contains("settings"))
                {
                    // Settings table exists, check the temporaldata
                    var TemporaldataInfo = GetTemporalDataFilePaths();
                    if (TemporaldataInfo.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, string> kvp in TemporaldataInfo)
                        {
                            string connectionString = createTemporalDataConnectionString(kvp.Value);
                            // One file lacking the table ends the check early with false; names
                            // are compared in lowercase because getTableNames lowercases them.
                            if (!getTableNames(connectionString).Contains("temporaldata"))
                            {
                                return false;
                            }
                        }

                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Lists every table in the file, lowercased, so callers compare against lowercase names; a
        /// SqliteException is rewrapped with the connection string so CreateDatastore can find
        /// which file to delete.
        /// </summary>
        private static List<string> getTableNames(string connectionString)
        {
            try
            {
                var tableNames = new List<string>();

                using (SQLiteConnection cnn = new SQLiteConnection(connectionString))
                {
                    cnn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name;";
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                tableNames.Add(reader.GetString(0).ToLower());
                            }
                        }
                    }
                }

                return tableNames;
            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, connectionString);
            }
        }

        /// <summary>
        /// True if at least one Settings row has the setup type; any failure, including a missing
        /// file or table, gives false instead of throwing.
        /// </summary>
        public static bool CheckSetupAvailable()
        {
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection())
                {
                    cnn.ConnectionString = SettingsConnectionString;
                    cnn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = "SELECT id FROM Settings WHERE type=?";
                        SQLiteParameter type = cmd.CreateParameter();
                        cmd.Parameters.Add(type);
                        // Matched as lowercase text, the form in which moveSettings writes Guid
                        // values.
                        type.Value = StreamerConstants.SETUP_SETTING_TYPE.ToString().ToLower();
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            return reader.Read();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes only the path taken from the exception's connection string; an empty result
        /// deletes nothing, and delete errors are logged, not thrown. For the joined string built
        /// in moveSettings, the first Data Source, the legacy file, is the one removed.
        /// </summary>
        public static void DeleteDataFiles(SQLiteExceptionEx ex)
        {
            string filePath = GetConnectionStringFilePath(ex.ConnectionString);
            FileLog.WriteLine(ThisName, "Deleting " + filePath);
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception eDF)
            {
                FileLog.WriteLine(ThisName, "DeleteDataFiles: " + eDF.ToString());
            }
        }

        /// <summary>
        /// Renames the legacy file to a dated name stamped with the earliest timeBegin it holds, so
        /// its data joins the dated-file set. Once moved, the legacy path no longer exists, which
        /// turns this step and both SWP24 steps into no-ops on later starts.
        /// </summary>
        private static void versionUpdateSWP25()
        {
            // temporaldata.db needs to be rolled into new temporaldata file,
            // get first record

            // first check to see if file needs upgrading
            if (!File.Exists(TemporalDataOldFilePath))
            {
                // already upgraded or no data file
                return;
            }

            try
            {

                // Fallback for an empty table: min() then yields NULL, which is not a long, so the
                // file is stamped with the current UTC time.
                DateTime minTimeBegin = DateTime.UtcNow;

                using (SQLiteConnection cnn = new SQLiteConnection(TemporalDataOldConnectionString))
                {
                    cnn.Open();
                    using (DbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT min(timeBegin) FROM TemporalData";
                        using (DbDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                object minValue = rdr.GetValue(0);
                                if (minValue is long)
                                {
                                    // timeBegin is stored as DateTime ticks and read back as UTC,
                                    // matching the UTC keys parsed from file names.
                                    minTimeBegin = new DateTime((long)minValue, DateTimeKind.Utc);
                                }
                            }
                        }
                    }
                }

                string newFilePath = createTemporalDataFilePath(minTimeBegin);
                FileLog.WriteLine(ThisName, FileLog.Category.I, String.Format("versionUpdateSWP25: Moving {0} to {1}", TemporalDataOldFilePath, newFilePath));

                File.Move(TemporalDataOldFilePath, newFilePath);
            }
            catch (Exception e)
            {
                // Any failure while reading or moving ends with the legacy file deleted, so the
                // upgrade is not attempted again.
                FileLog.WriteLine(ThisName, FileLog.Category.E, "versionUpdateSWP25: " + e.ToString());
                // delete current datastore
                File.Delete(TemporalDataOldFilePath);
            }
        }

        /// <summary>
        /// Order matters: the SWP24 steps work on the legacy file in place, and SWP25 then moves it
        /// to its dated name.
        /// </summary>
        private static void versionUpdate()
        {
            versionUpdateSWP24();
            versionUpdateSWP25();
        }

        /// <summary>
        /// Adds the payloadCount column and moves settings out while the legacy file still has its
        /// old name.
        /// </summary>
        private static void versionUpdateSWP24()
        {
            addColumnPayloadCount();
            moveSettings();
        }

        /// <summary>
        /// Returns dated temporal files keyed by the UTC time parsed from their names, ordered by
        /// MostRecentDateTimeFirstComparer; a missing directory gives an empty list.
        /// </summary>
        public static SortedList<DateTime, string> GetTemporalDataFilePaths()
        {
            SortedList<DateTime, string> TemporalDataFiles = new SortedList<DateTime, string>(new MostRecentDateTimeFirstComparer());

            string[] filePaths = null;

            try
            {
                // The 14 '?' wildcards stand for the yyyyMMddHHmmss digits written by
                // createTemporalDataFilePath.
                filePaths = Directory.GetFiles(DatabasePath, TemporalDataFileNameBody + "??????????????" + TemporalDataFileNameTail);
            }
            catch (DirectoryNotFoundException)
            {
                return TemporalDataFiles;
            }

            // The body 'temporaldata' is 12 characters, so the digits start at index 12: year
            // 12–15, month 16–17, day 18–19, hour 20–21, minute 22–23, second 24–25.
            int prefixLength = TemporalDataFileNameBody.Length;

            foreach (string filePath in filePaths)
            {
                try
                {
                    string fileName = Path.GetFileName(filePath);
                    int accum = 0;
                    int year = Int32.Parse(fileName.Substring(prefixLength + accum, 4));
                    accum += 4;
                    int month = Int32.Parse(fileName.Substring(prefixLength + accum, 2));
                    accum += 2;
                    int day = Int32.Parse(fileName.Substring(prefixLength + accum, 2));
                    accum += 2;
                    int hr = Int32.Parse(fileName.Substring(prefixLength + accum, 2));
                    accum += 2;
                    int min = Int32.Parse(fileName.Substring(prefixLength + accum, 2));
                    accum += 2;
                    int sec = Int32.Parse(fileName.Substring(prefixLength + accum, 2));
                    DateTime dt = new DateTime(year, month, day, hr, min, sec, 0, DateTimeKind.Utc);

                    TemporalDataFiles.Add(dt, filePath);
                }
                catch (Exception e)
                {
                    // A name whose digits don't parse or don't form a valid date, or whose key the
                    // list already holds, is logged and skipped rather than failing the whole
                    // scan.
                    FileLog.WriteLine(ThisName, FileLog.Category.E, "GetTemporalDataFilePaths " + e.ToString());
                }
            }
            return TemporalDataFiles;
        }

        /// <summary>
        /// Keeps the keys and order of GetTemporalDataFilePaths, pairing each file with a
        /// connection string; Connection is left unset for the caller.
        /// </summary>
        public static SortedList<DateTime, TemporalDataInfo> GetTemporalDataInfo()
        {
            SortedList<DateTime, string> TemporalDataFiles = GetTemporalDataFilePaths();
            SortedList<DateTime, TemporalDataInfo> result = new SortedList<DateTime, TemporalDataInfo>(new MostRecentDateTimeFirstComparer());

            foreach (KeyValuePair<DateTime, string> kvp in TemporalDataFiles)
            {
                result.Add(
                    kvp.Key,
                    new TemporalDataInfo
                    {
                        ConnectionString = createTemporalDataConnectionString(kvp.Value),
                        FilePath = kvp.Value
                    });
            }

            return result;
        }

        /// <summary>
        /// Returns the first entry, in the list's order, whose key is not after timeBegin (DateTime
        /// ticks, read as UTC). With keys listed 12:00 then 10:00, a time of 11:00 skips 12:00 and
        /// returns the 10:00 file, while 09:00 matches none and gives null.
        /// </summary>
        public static TemporalDataInfo GetTemporalDataInfoByDateTime(
            SortedList<DateTime, TemporalDataInfo> tdInfo,
            long timeBegin)
        {
            DateTime timeBeginUtc = new DateTime(timeBegin, DateTimeKind.Utc);

            foreach (KeyValuePair<DateTime, TemporalDataInfo> kvp in tdInfo)
            {
                if (timeBeginUtc >= kvp.Key)
                {
                    return kvp.Value;
                }
            }

            // return null, not found
            return null;
        }

        /// <summary>
        /// Uses dt's fields as given, without converting time zones; callers pass UTC values, which
        /// match the UTC parsing in GetTemporalDataFilePaths.
        /// </summary>
        private static string createTemporalDataFilePath(DateTime dt)
        {
            string filename =
                TemporalDataFileNameBody +
                String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) +
                TemporalDataFileNameTail;
            return Path.Combine(DatabasePath, filename);
        }

        /// <summary>
        /// Same options as the connection strings built in SetStrings.
        /// </summary>
        private static string createTemporalDataConnectionString(string filePath)
        {
            return "Data Source=" + filePath + ";Version=3;Cache Size=200;Synchronous=Full;Pooling=False";
        }

        /// <summary>
        /// Splits on both '=' and ';' and returns the token after an exact 'Data Source': 'Data
        /// Source=/d/settings.db;Version=3' yields 'Data Source', '/d/settings.db', 'Version', '3'
        /// and returns '/d/settings.db'. With no such key it returns an empty string.
        /// </summary>
        public static string GetConnectionStringFilePath(string connectionString)
        {
            string[] split = connectionString.Split(new char[] { '=', ';' });
            for (int i = 0; i < split.Length; ++i)
            {
                if (split[i] == "Data Source" &&
                    i + 1 < split.Length)
                {
                    return split[i + 1];
                }
            }
            return "";
        }

        public static TemporalDataInfo CreateTemporaldata(DateTime dt, bool force)
        {
            bool createFile = false;
            string filePath = "";

            if (!force)
            {
                // check how many temporaldata files there are
                SortedList<DateTime,string> TemporalDataFiles = GetTemporalDataFilePaths();
                if (TemporalDataFiles.Count == 0)
                {
                    // no files, must create one
                    createFile = true;
                }
                else
                {
                    filePath = TemporalDataFiles.Values[0];
                }
            }
            else
            {
                createFile = true;
            }

            if (createFile)
            {
                filePath = createTemporalDataFilePath(dt);
                FileLog.WriteLine(ThisName, "Creating file " + filePath);
                SQLiteConnection.CreateFile(filePath);
            }


            // open the connection
            string connectionString = createTemporalDataConnectionString(filePath);
            using (SQLiteConnection cnn = new SQLiteConnection())
            {
                try
                {
                    cnn.ConnectionString = connectionString;
                    cnn.Open();

                    // create table if needed
                    if (createFile || !tableExist(cnn, "TemporalData"))
                    {
                        // A new file gets the table without a lookup; a reused file gets it only
                        // when the lookup finds none.
                        createTableTemporalData(cnn);
                    }
                    // set default_cache_size explicitly
                    defaultCacheSize(cnn);

                }
                catch (SQLiteException ex)
                {
                    throw new SQLiteExceptionEx(ex, cnn.ConnectionString);
                }
            }

            return new TemporalDataInfo
            {
                FilePath = filePath,
                ConnectionString = connectionString,
                Connection = null
            };
        }

        private static void createSettings()
        {
            bool createFile = false;

            if (!File.Exists(SettingsFilePath))
            {
                SQLiteConnection.CreateFile(SettingsFilePath);
                createFile = true;
            }


            // open the connection
            using (SQLiteConnection cnn = new SQLiteConnection(SettingsConnectionString))
            {
                try
                {
                    cnn.Open();

                    // create table if needed
                    if (createFile || !tableExist(cnn, "Settings"))
                    {
                        createTableSettings(cnn);
                    }

                    // set default_cache_size explicitly
                    defaultCacheSize(cnn);
                }
                catch (SQLiteException ex)
                {
                    throw new SQLiteExceptionEx(ex, cnn.ConnectionString);
                }
            }
        }

        /// <summary>
        /// Copies every Settings row from the legacy file into settings.db in one transaction, then
        /// drops the table in the legacy file, so a later run finds no table and copies nothing
        /// twice.
        /// </summary>
        private static void moveSettings()
        {
            // first check to see if file needs upgrading
            if (!File.Exists(TemporalDataOldFilePath))
            {
                // already upgraded or no data file
                return;
            }

            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(TemporalDataOldConnectionString))
                {
                    using (SQLiteConnection settingsCnn = new SQLiteConnection(SettingsConnectionString))
                    {
                        cnn.Open();
                        settingsCnn.Open();

                        // check for "settings" table in old temporal datastore

                        if (getTableNames(TemporalDataOldConnectionString).Contains("settings"))
                        {
                            // Reached only when the legacy file has a settings table;
                            // getTableNames checked that through its own connection and returns
                            // lowercase names, hence 'settings'.
                            Queue<Setting> settingsList = new Queue<Setting>();

                            using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                            {
                                cmd.CommandText = "SELECT id,type,timeBegin,timeEnd,doc FROM Settings";
                                using (SQLiteDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Guid id = reader.GetGuid(0);
                                        Guid type = reader.GetGuid(1);
                                        long timeBegin = reader.GetInt64(2);
                                        long timeEnd = reader.GetInt64(3);
                                        // GetBytes with a null buffer returns the blob's length,
                                        // which sizes the buffer for the second call that copies
                                        // the bytes.
                                        long docLen = reader.GetBytes(4, 0, null, 0, 0);    // Pass a buffer that is null
                                        byte[] buf = new Byte[docLen];
                                        reader.GetBytes(4, 0, buf, 0, (int)docLen);     // Now, read the data.

                                        settingsList.Enqueue(new Setting(id, type, timeBegin, timeEnd, buf));
                                    }
                                }
                            }

                            // copy settings to settings database
                            if (settingsList.Count > 0)
                            {
                                // If an insert throws, for example on an id already in settings.db
                                // since id is UNIQUE, the transaction is disposed uncommitted and
                                // the drop below is not reached, so the legacy rows remain.
                                using (SQLiteTransaction transaction = settingsCnn.BeginTransaction())
                                {
                                    using (SQLiteCommand cmd = new SQLiteCommand(settingsCnn))
                                    {
                                        cmd.CommandText = "INSERT INTO Settings (id,type,timeBegin,timeEnd,doc) VALUES (?,?,?,?,?)";
                                        SQLiteParameter id = cmd.CreateParameter();
                                        SQLiteParameter type = cmd.CreateParameter();
                                        SQLiteParameter timeBegin = cmd.CreateParameter();
                                        SQLiteParameter timeEnd = cmd.CreateParameter();
                                        SQLiteParameter doc = cmd.CreateParameter();
                                        cmd.Parameters.Add(id);
                                        cmd.Parameters.Add(type);
                                        cmd.Parameters.Add(timeBegin);
                                        cmd.Parameters.Add(timeEnd);
                                        cmd.Parameters.Add(doc);

                                        while (settingsList.Count > 0)
                                        {
                                            Setting setting = settingsList.Dequeue();
                                            // Guids are written as lowercase text, the form
                                            // CheckSetupAvailable matches against.
                                            id.Value = setting.Id.ToString().ToLower();
                                            type.Value = setting.Type.ToString().ToLower();
                                            timeBegin.Value = setting.TimeBegin;
                                            timeEnd.Value = setting.TimeEnd;
                                            doc.Value = setting.Document;

                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    transaction.Commit();
                                }
                            }

                            // drop settings table in tempral datastore
                            dropTable(cnn, "Settings");
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                throw new SQLiteExceptionEx(ex, TemporalDataOldConnectionString + ";" + SettingsConnectionString);
            }
        }

        /// <summary>
        /// Upgrades run before the temporal data creation so that the legacy file is renamed, and
        /// not hidden, by a freshly created dated file.
        /// </summary>
        private static void createDatabase()
        {
            // moveSettings inserts into settings.db, so its table is made first; on a first
            // upgrade there is no settings.db yet.
            createSettings();
            versionUpdate();

            // With force false this reuses an existing dated file, including one just renamed from
            // the legacy file, and stamps a new file with the current UTC time only when none
            // exist.
            CreateTemporaldata(DateTime.UtcNow, false);
        }

        /// <summary>
        /// Quotes the name as an identifier, doubling any embedded double quote, so it is read as
        /// one name; errors are logged and then rethrown.
        /// </summary>
        private static void dropTable(SQLiteConnection cnn, string tableName)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                {
                    cmd.CommandText = "DROP TABLE IF EXISTS \"" + tableName.Replace("\"", "\"\"") + "\"";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                FileLog.WriteLine(ThisName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// True only if sqlite_master holds a table whose name equals the argument as exact text,
        /// letter case included.
        /// </summary>
        private static bool tableExist(SQLiteConnection cnn, string table)
        {
            bool result = false;

            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText =
                        "SELECT name FROM sqlite_master WHERE (type='table') AND name=@name ORDER BY name";
                    cmd.Parameters.AddWithValue("@name", table);

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            result = (rdr.GetString(0) == table);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileLog.WriteLine(ThisName, e.ToString());
                throw;
            }

            return result;
        }

        /// <summary>
        /// id is UNIQUE, so inserting an existing id fails; the second index orders rows by type,
        /// then by timeBegin descending.
        /// </summary>
        private static void createTableSettings(SQLiteConnection cnn)
        {
            FileLog.WriteLine("DatastoreCreator", "Creating Settings table");
            using (SQLiteCommand cmd = new SQLiteCommand(cnn))
            {
                cmd.CommandText = "CREATE TABLE Settings (" +
                    "id TEXT UNIQUE NOT NULL," +
                    "type TEXT NOT NULL," +
                    "timeBegin INTEGER," +
                    "timeEnd INTEGER," +
                    "doc BLOB);" +
                    "CREATE INDEX idxSetId ON Settings (id DESC);" +
                    "CREATE INDEX idxSetCurrent ON Settings (type, timeBegin DESC);";

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Run on every open in createSettings and CreateTemporaldata, with the same value as Cache
        /// Size=200 in the connection strings.
        /// </summary>
        private static void defaultCacheSize(SQLiteConnection cnn)
        {
            FileLog.WriteLine("DatastoreCreator", "Setting default_cache_size");
            using (SQLiteCommand cmd = new SQLiteCommand(cnn))
            {
                cmd.CommandText = "PRAGMA default_cache_size=200;";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// payloadCount defaults to 1, the same default addColumnPayloadCount gives when adding it
        /// to a legacy file; committed defaults to 0.
        /// </summary>
        private static void createTableTemporalData(SQLiteConnection cnn)
        {
            FileLog.WriteLine(ThisName, "Creating TemporalData table");
            using (SQLiteCommand cmd = new SQLiteCommand(cnn))
            {
                cmd.CommandText = "CREATE TABLE TemporalData (" +
                    "id INTEGER CONSTRAINT PK_ENMTEMPORALDATA PRIMARY KEY AUTOINCREMENT," +
                    "idChannel INTEGER CONSTRAINT NN_TemporalData_idChannel NOT NULL," +
                    "timeBegin INTEGER CONSTRAINT NN_TemporalData_timeBegin NOT NULL," +
                    "timeEnd INTEGER CONSTRAINT NN_TemporalData_timeEnd NOT NULL," +
                    "payload BLOB CONSTRAINT NN_TemporalData_blob NOT NULL," +
                    "committed INTEGER DEFAULT 0," +
                    "payloadCount INTEGER DEFAULT 1);" +
                    "CREATE INDEX idxTprChannel ON TemporalData (idChannel DESC);" +
                    "CREATE INDEX idxTprTimeBegin ON TemporalData (timeBegin DESC);" +
                    "CREATE INDEX idxTprCommitted ON TemporalData (committed, idChannel, timeBegin DESC);" +
                    "CREATE INDEX idxTprChannelTimeBegin ON TemporalData (idChannel, timeBegin DESC);";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs only while the legacy file exists; an older table without the column gets it added
        /// with default 1, so existing rows read 1.
        /// </summary>
        private static void addColumnPayloadCount()
        {
            // first check to see if file needs upgrading
            if (!File.Exists(TemporalDataOldFilePath))
            {
                // already upgraded or no data file
                return;
            }
            using (SQLiteConnection cnn = new SQLiteConnection(TemporalDataOldConnectionString))
            {
                try
                {
                    cnn.Open();

                    string tableSql = "";

                    // check if column needs to be added
                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = "SELECT sql FROM sqlite_master WHERE tbl_name='TemporalData' AND type='table'";
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                tableSql = rdr.GetString(0).ToLower();
                            }
                        }
                    }

                    // Detects the column by searching the lowercased CREATE TABLE text; with no
                    // TemporalData table the text is empty, the ALTER runs, and its
                    // SqliteException is rethrown wrapped.
                    if (!tableSql.Contains("payloadcount"))
                    {
                        FileLog.WriteLine(ThisName, FileLog.Category.I, "Adding payloadCount column to TemporalData table");
                        // add column
                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            cmd.CommandText = "ALTER TABLE TemporalData ADD COLUMN payloadCount INTEGER DEFAULT 1;";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    throw new SQLiteExceptionEx(ex, cnn.ConnectionString);
                }
            }
        }
    }
}
