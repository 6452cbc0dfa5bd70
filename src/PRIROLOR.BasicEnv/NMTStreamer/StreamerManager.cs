/*
 * Builds the whole streamer in its constructor and exposes it through IStreamerManager. The
 * constructor sets up logging and the datastore files and creates the components in dependency
 * order, sharing one datastore, one measurement upload status and one SendFile among them. It then
 * registers them with the ClientStreamer, optionally starts it, and writes streamer.ini last.
 * Pause and resume of disk use run on thread-pool threads and report through a callback, and
 * resume first checks streamer.ini against the current analyzer identity. Dispose releases the
 * components once.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using MelroRen;

namespace NMTStreamer
{
    public class StreamerManager : IStreamerManager, IDisposable
    {
        /// <summary>
        /// Read by SoundFileRetention to build its free-space limit; 1.0 GB contributes 1048576 KB
        /// to it.
        /// </summary>
        public static double AvailableFreeSpaceRequiredGB = 1.0;
        public static double TotalSpaceRequiredGB = 7;

        /// <summary>
        /// Evaluates to 14400.
        /// </summary>
        public static readonly int TemporalDataLengthMin = 4 * 60 * 60;

        private bool m_disposed = false;
        private static UInt32 LogFileDays = 7;
        /// <summary>
        /// 10 × 1024 = 10240 KB, passed with LogFileDays to every FileLogCleanup created here.
        /// </summary>
        private static Int64 LogFileDayMaxKB = 10*1024;

        private FileLogCleanup m_FileLogCleanup = null;

        private MeasurementUploadStatus m_MeasurementUploadStatus = null;
        private IDatastore m_datastore = null;
        private IDatastoreRetention m_DatastoreRetention = null;
        private IRecurringSoundFileRetention m_RecurringSoundFileRetention = null;
        private IOWatchDog m_IOWatchDog = null;
        private ClientStreamer m_clientStreamer = null;
        private ISendFile m_SendFile = null;
        private IResend m_Resend = null;
        private NoiseAcquisition m_NoiseAcquisition = null;
        private ISetupController m_SetupController = null;
        private TimeSync m_TimeSync = null;
        private OnDemand m_OnDemand = null;
        private IAudioOnDemand m_AudioOnDemand = null;
        private bool m_autoConnect;

        private VersionInfo m_versionInfo;
        
        /// <summary>
        /// Set only at the end of a successful pause and cleared only at the end of a successful
        /// resume. BeginPauseDiskUsage and BeginResumeDiskOperations queue work only in the
        /// matching state.
        /// </summary>
        private bool m_DiskOperationsPaused = false;

        private uint m_retentionDays;
        private bool m_enableLogging;
        private string m_databasePath;

        /// <summary>
        /// Logging is configured before anything else is logged. With enableLogging false,
        /// LogFilePath is set to null and no FileLogCleanup is created, so m_FileLogCleanup stays
        /// null.
        /// </summary>
        public StreamerManager(string serverName, int port, string instanceName,
                        uint bkType, char bkSubType, ulong bkSerialNumber, string databasePath, IStreamerNotification sn, IConnectionInfo ci,
                        bool start, uint retentionDays, bool enableLogging, bool autoConnect, int slmGeneration)
        {

            // Make sure streamer path exists
            if (enableLogging)
            {
                FileLog.LogFilePath = Path.Combine(databasePath, FileLog.LogFolderName);
                Directory.CreateDirectory(FileLog.LogFilePath);
                FileLog.LogStartup("Starting");
            }
            else
                FileLog.LogFilePath = null;

            FileLog.WriteLine(this, FileLog.Category.I, ">>>>>>>>>> STARTING >>>>>>>>>>");

            // Prepare Streamer
            m_versionInfo = new VersionInfo();
            m_enableLogging = enableLogging;
            m_retentionDays = retentionDays;
            m_databasePath = databasePath;
            m_autoConnect = autoConnect;
            FileLog.WriteLine(this, FileLog.Category.I, String.Format("Version: " + m_versionInfo.GetVersion));
            FileLog.WriteLine(this, FileLog.Category.I, String.Format("Retention: {0} days", retentionDays));

            if (enableLogging)
                m_FileLogCleanup = new FileLogCleanup(LogFileDays, 1, LogFileDayMaxKB);

            // Make sure database exists
            DatastoreCreator.SetStrings(databasePath);
            // SetStrings receives the path before CreateDatastore runs; ResumeDiskUsage later
            // queries the same static DatastoreCreator.
            DatastoreCreator.CreateDatastore();

            // Create Datastore and measurement upload status
            m_MeasurementUploadStatus = new MeasurementUploadStatus();
            // This single MeasurementUploadStatus is shared with Resend, NoiseAcquisition and
            // SetupController, and the MeasurementUploadStatus property returns it.
            m_datastore = new Datastore(m_MeasurementUploadStatus, slmGeneration);

            // Create datastore retention
            m_DatastoreRetention = new DatastoreRetention(
                            m_datastore,
                            retentionDays,
                            7,
                            databasePath);

            // Create sound file retention
            m_RecurringSoundFileRetention = new RecurringSoundFileRetention(retentionDays, 60, 8, databasePath);

            // Create IOWatchDog
            m_IOWatchDog = new IOWatchDog(new RestartStreamerDelegate(restartStreamer));
            // The watchdog holds restartStreamer as its callback and is also handed to
            // ClientStreamer as a second IConnectionInfo next to ci. It is enabled only when start
            // is true.
            m_IOWatchDog.Enable = start;

            // Create streamer
            m_clientStreamer = new ClientStreamer(
                new IConnectionInfo[] { ci, m_IOWatchDog }, bkType, bkSubType, bkSerialNumber, serverName, port, instanceName, m_versionInfo);

            // SendFile
            m_SendFile = new SendFile();

            // Create Resend
            m_Resend = new Resend(
                                    m_datastore, 
                                    m_MeasurementUploadStatus,
                                    m_SendFile,
                                    new RestartStreamerDelegate(restartStreamer),
                                    slmGeneration);

            // Create On Demand
            m_OnDemand = new OnDemand(m_datastore, m_SendFile);
            
            // Create Audio On Demand
            m_AudioOnDemand = new AudioOnDemand(m_SendFile, databasePath);

            // Create NoiseAcquisition
            m_NoiseAcquisition = new NoiseAcquisition(
                                                        new IUpdateCompleteNotification[] { m_Resend, m_OnDemand }, 
                                                        m_datastore, 
                                                        m_MeasurementUploadStatus, 
                                                        m_SendFile);

            // Create SetupController
            m_SetupController = new SetupController(m_datastore, m_MeasurementUploadStatus, m_NoiseAcquisition);

            // Create TimeSync
            m_TimeSync = new TimeSync(m_NoiseAcquisition);

            // Register to ClientStreamer
            if (sn != null)
                m_clientStreamer.Register(sn);
            // Resend and OnDemand are created before NoiseAcquisition, which takes them as
            // completion notifications. NoiseAcquisition is created before SetupController and
            // TimeSync, which take it. SendFile and SetupController are cast because their fields
            // are typed as ISendFile and ISetupController. The caller's sn, when given, is
            // registered first.
            m_clientStreamer.Register((IStreamerNotification)m_SendFile);
            m_clientStreamer.Register(m_NoiseAcquisition);
            m_clientStreamer.Register(m_TimeSync);
            m_clientStreamer.Register((IStreamerNotification)m_SetupController);
            m_clientStreamer.Register(m_Resend);
            m_clientStreamer.Register(m_OnDemand);
            // After registration, the client starts only when both autoConnect and start are true.
            // streamer.ini is written last because it reads the serial number and type back from
            // m_clientStreamer.
            m_clientStreamer.Register(m_AudioOnDemand);

            // Register to SetupController
            m_SetupController.Register(m_Resend);

            // Autoconnect
            if (m_autoConnect)
                if (start)
                    m_clientStreamer.Start();


            // Finally, write the streamer.ini file - only data files are used from now on
            WriteStreamerIni();

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads streamer.ini from the constructor's databasePath. It returns true only if
        /// SerialNumber and TypeNumber equal the current BKSerialNumber and BKType as strings and
        /// AnalyzerTypeNumber is 2250. The local bkType holds AnalyzerTypeNumber and dsType holds
        /// TypeNumber, matching the keys WriteStreamerIni writes.
        /// </summary>
        bool CheckStreamerSettings()
        {
            string pathname = Path.Combine(m_databasePath, "streamer.ini");

            string serialNo = "";
            IniFileReader.GetString(out serialNo, "Identity", "SerialNumber", pathname);

            string bkType = "";
            IniFileReader.GetString(out bkType, "Identity", "AnalyzerTypeNumber", pathname);

            string dsType = "";
            IniFileReader.GetString(out dsType, "Identity", "TypeNumber", pathname);

            if (serialNo == ((IStreamerManager)this).BKSerialNumber.ToString())
                if (dsType == ((IStreamerManager)this).BKType.ToString())
                    if (bkType == "2250")
                        return true;

            return false;
        }

        /// <summary>
        /// Returns false when IniFileReader.GetString returns 0 for Identity/SerialNumber in
        /// simulator.ini under path, and true otherwise; serialNo is whatever GetString produced.
        /// </summary>
        public static bool GetSimulatorSerialNo(string path, out string serialNo)
        {
            string pathname = Path.Combine(path, "simulator.ini");

            if (IniFileReader.GetString(out serialNo, "Identity", "SerialNumber", pathname) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Replaces streamer.ini with an ASCII file holding the analyzer identity, the build
        /// version and the protocol GUID in braces ("B") format; CheckStreamerSettings reads these
        /// keys back on resume. A failure is only logged, so the constructor and the identity
        /// setters that call this carry on.
        /// </summary>
        void WriteStreamerIni()
        {
            // Store PRIROLOR information
            string pathname = Path.Combine(m_databasePath, "streamer.ini");

            try
            {
                if (File.Exists(pathname))
                    File.Delete(pathname);

                using (StreamWriter sw = new StreamWriter(pathname, false, System.Text.Encoding.ASCII, 1024))
                {
                    sw.WriteLine("[Identity]");
                    sw.WriteLine("SerialNumber=" + ((IStreamerManager)this).BKSerialNumber.ToString());
                    sw.WriteLine("TypeNumber=" + ((IStreamerManager)this).BKType.ToString());
                    sw.WriteLine("AnalyzerTypeNumber=2250");
                    sw.WriteLine(String.Format("BuildVersion=" + m_versionInfo.GetVersion));
                    sw.WriteLine("Protocol=" + ClientStreamer.Protocol.ToString("B"));
                }
            }
            catch (Exception)
            {
                FileLog.WriteLine(this, FileLog.Category.E, "Failed to write " + pathname);
            }
        }

        /// <summary>
        /// m_disposed makes any later call do nothing. SendFile is disposed last. Each field is
        /// null-checked; for example, m_FileLogCleanup is null when logging was off at
        /// construction.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_TimeSync != null)
                        m_TimeSync.Dispose();
                    if (m_SetupController != null)
                        m_SetupController.Dispose();
                    if (m_Resend != null)
                        m_Resend.Dispose();
                    if (m_OnDemand != null)
                        m_OnDemand.Dispose();
                    if (m_AudioOnDemand != null)
                        m_AudioOnDemand.Dispose();
                    if (m_clientStreamer != null)
                        m_clientStreamer.Dispose();
                    if (m_DatastoreRetention != null)
                        m_DatastoreRetention.Dispose();
                    if (m_RecurringSoundFileRetention != null)
                        m_RecurringSoundFileRetention.Dispose();
                    if (m_IOWatchDog != null)
                        m_IOWatchDog.Dispose();
                    if (m_datastore != null)
                        m_datastore.Dispose();
                    if (m_FileLogCleanup != null)
                        m_FileLogCleanup.Dispose();
                    if (m_SendFile != null)
                        m_SendFile.Dispose();

                    FileLog.WriteLine(this, FileLog.Category.I, "<<<<<<<<<< ENDED <<<<<<<<<<");
                }
                m_disposed = true;
            }
        }

        #region Implementation of IStreamerManager

        // Noise Acquisition options
        INoiseAcquisition IStreamerManager.NoiseAcquisition
        {
            get { return m_NoiseAcquisition; }
        }

        // Datastore options
        IDatastore IStreamerManager.Datastore
        {
            get { return m_datastore; }
        }

        // Disk operations

        void PauseDiskUsage(Object state)
        {
            // Runs on a thread-pool thread with the completion callback as state. While
            // auto-connect is on, the pause is refused with ErrorAutoConnectOn. Otherwise
            // LogFilePath is set to null first, then the datastore and sending are paused and the
            // sound-file and log cleanups are stopped. A 5000 ms sleep follows, and only then is
            // m_DiskOperationsPaused set; any exception gives ErrorFatal and leaves the flag
            // false.
            PauseResumeErrorCode errorCode = PauseResumeErrorCode.Success;

            try
            {
                if (m_autoConnect)
                    errorCode = PauseResumeErrorCode.ErrorAutoConnectOn;
                else
                {
                    // Close log file
                    FileLog.LogFilePath = null;

                    // Pause datastore
                    m_datastore.Pause();

                    // Stop file sending
                    m_SendFile.Pause();

                    // Clear sound files
                    m_RecurringSoundFileRetention.Dispose();

                    // Stop removing log files
                    if (m_FileLogCleanup != null)
                    {
                        m_FileLogCleanup.Close();
                        m_FileLogCleanup.Dispose();
                    }

                    // Sleep a bit to allow file operations to complete
                    Thread.Sleep(5000);

                    m_DiskOperationsPaused = true;
                }
            }
            catch (Exception)
            {
                errorCode = PauseResumeErrorCode.ErrorFatal;
            }

            // The callback runs on this pool thread, also after an error, and is skipped when
            // null.
            if (state != null)
                ((OnPauseResumeDiskCompleteDelegate)state)(errorCode);
            
        }

        /// <summary>
        /// When disk use is already paused nothing is queued, so onComplete is never called. The
        /// flag is set only when the worker finishes, so a second call made before then queues
        /// another pause.
        /// </summary>
        public void BeginPauseDiskUsage(OnPauseResumeDiskCompleteDelegate onComplete)
        {
            if (!m_DiskOperationsPaused)
                ThreadPool.QueueUserWorkItem(new WaitCallback(PauseDiskUsage), onComplete);
        }

        void ResumeDiskUsage(Object state)
        {
            // Checks run in order, and the first failure decides the code: streamer.ini must match
            // the current identity, then the datastore tables, then a setup must be present. Only
            // when all pass are the datastore and sending resumed, a new
            // RecurringSoundFileRetention and log cleanup created under
            // DatastoreCreator.DatabasePath, InventoryUpdate called and the flag cleared.
            PauseResumeErrorCode errorCode = PauseResumeErrorCode.Success;

            try
            {
                // Check setup
                if (!CheckStreamerSettings())
                    errorCode = PauseResumeErrorCode.ErrorIncorrectDisk;
                else
                {
                    // Check disk
                    if (!DatastoreCreator.CheckTableNames())
                        errorCode = PauseResumeErrorCode.ErrorDatastoreMissing;
                    else if (!DatastoreCreator.CheckSetupAvailable())
                        errorCode = PauseResumeErrorCode.ErrorSetupMissing;
                    else
                    {
                        // Resume datastore
                        m_datastore.Resume();

                        // Start file sending
                        m_SendFile.Resume();

                        // Restart clearing sound files
                        m_RecurringSoundFileRetention = new RecurringSoundFileRetention(m_retentionDays, 60, 8, DatastoreCreator.DatabasePath);

                        // Restart log
                        if (m_enableLogging)
                        {
                            FileLog.LogFilePath = Path.Combine(DatastoreCreator.DatabasePath, FileLog.LogFolderName);
                            Directory.CreateDirectory(FileLog.LogFilePath);
                            m_FileLogCleanup = new FileLogCleanup(LogFileDays, 1, LogFileDayMaxKB);
                        }

                        // Inventory update
                        m_SetupController.InventoryUpdate();

                        // Resume
                        m_DiskOperationsPaused = false;
                    }
                }
            }
            catch (Exception)
            {
                errorCode = PauseResumeErrorCode.ErrorFatal;
            }

            if (state != null)
                ((OnPauseResumeDiskCompleteDelegate)state)(errorCode);
        }

        /// <summary>
        /// Queues the resume only while paused; otherwise onComplete is never called.
        /// </summary>
        void IStreamerManager.BeginResumeDiskOperations(OnPauseResumeDiskCompleteDelegate onComplete)
        {
            if (m_DiskOperationsPaused)
                ThreadPool.QueueUserWorkItem(new WaitCallback(ResumeDiskUsage), onComplete);
        }

        // Datasource notification
        void IStreamerManager.RegisterDatasource(IDatasourceNotification ds)
        {
            // The same datasource goes to SetupController, TimeSync, Resend, NoiseAcquisition and
            // the datastore. The null check throws before any of them is registered.
            if (m_SetupController == null ||
                    m_TimeSync == null ||
                    m_Resend == null ||
                    m_NoiseAcquisition == null)
                throw new InvalidOperationException("Unable to register datasource");
            m_SetupController.RegisterDatasource(ds);
            m_TimeSync.RegisterDatasource(ds);
            m_Resend.RegisterDatasourceNotification(ds);
            m_NoiseAcquisition.RegisterDatasource(ds);
            m_datastore.RegisterDatasource(ds);
        }

        void IStreamerManager.UnregisterDatasource()
        {
            // Undoes RegisterDatasource on the same five components in the same order.
            m_SetupController.UnregisterDatasource();
            m_TimeSync.UnregisterDatasource();
            m_Resend.UnregisterDatasourceNotification();
            m_NoiseAcquisition.UnregisterDatasource();
            m_datastore.UnregisterDatasource();
        }

        // Measurement setup read
        void IStreamerManager.ReadyForMeasurementSetup()
        {
            if (m_SetupController == null)
                throw new NullReferenceException("SetupController");
            m_SetupController.ReadyForMeasurementSetup();
        }

        // Analyzer properties
        uint IStreamerManager.BKType
        {
            get
            {
                return m_clientStreamer.BKType;
            }
            set
            {
                // The three identity setters rewrite streamer.ini so that CheckStreamerSettings on
                // resume compares against the new values. The subtype is not written to the file,
                // but its setter still rewrites it. ServerName, InstanceName and Port leave the
                // file alone.
                m_clientStreamer.BKType = value;
                WriteStreamerIni();
            }
        }

        char IStreamerManager.BKSubType
        {
            get
            {
                return m_clientStreamer.BKSubType;
            }
            set
            {
                m_clientStreamer.BKSubType = value;
                WriteStreamerIni();
            }
        }

        ulong IStreamerManager.BKSerialNumber
        {
            get
            {
                return m_clientStreamer.BKSerialNumber;
            }
            set
            {
                m_clientStreamer.BKSerialNumber = value;
                WriteStreamerIni();
            }
        }

        string IStreamerManager.ServerName
        {
            get
            {
                return m_clientStreamer.ServerName;
            }
            set
            {
                m_clientStreamer.ServerName = value;
            }
        }

        string IStreamerManager.InstanceName
        {
            get
            {
                return m_clientStreamer.InstanceName;
            }
            set
            {
                m_clientStreamer.InstanceName = value;
            }
        }

        int IStreamerManager.Port
        {
            get
            {
                return m_clientStreamer.Port;
            }
            set
            {
                m_clientStreamer.Port = value;
            }
        }

        bool IStreamerManager.AutoConnect
        {
            get
            {
                return m_autoConnect;
            }
            set
            {
                // Only enables or disables the watchdog; a running client is neither started nor
                // stopped here.
                m_autoConnect = value;
                m_IOWatchDog.Enable = m_autoConnect;
            }
        }

        void IStreamerManager.StartStreamer()
        {
            // Does nothing while auto-connect is off, so neither StartStreamer nor restartStreamer
            // starts the client in that state.
            if (m_autoConnect)
            {
                m_IOWatchDog.Enable = true;
                m_clientStreamer.Start();
            }
        }

        void IStreamerManager.StopStreamer()
        {
            // Stop IOWatchdog
            m_IOWatchDog.Enable = false;
            m_clientStreamer.Stop();
        }

        bool IStreamerManager.StreamerIsRunning
        {
            get 
            {
                return m_clientStreamer.IsRunning;
            }
        }

        private void restartStreamer()
        {
            // Passed as the callback to IOWatchDog and Resend. An exception from StopStreamer is
            // logged and StartStreamer still runs from finally; an exception from StartStreamer
            // reaches the caller.
            try
            {
                ((IStreamerManager)this).StopStreamer();
            }
            catch (Exception e)
            {
                FileLog.WriteLine(this, FileLog.Category.E, e.ToString());
            }
            finally
            {
                ((IStreamerManager)this).StartStreamer();
            }
        }

        void IStreamerManager.RestartStreamer()
        {
            restartStreamer();
        }

        bool IStreamerManager.DatastoreWorking()
        {
            return m_datastore.Working;
        }

        // Measurement setups
        void IStreamerManager.AddSetup(byte[] setupXml)
        {
            // Each setup gets a new GUID and SETUP_SETTING_TYPE, with the current UTC time minus
            // one day and DateTime.MinValue (0 ticks) as its two tick values.
            m_SetupController.AddSetup(new Setting(Guid.NewGuid(), StreamerConstants.SETUP_SETTING_TYPE, (DateTime.UtcNow.AddDays(-1.0)).Ticks, DateTime.MinValue.Ticks, setupXml));
        }

        // Storage parameters

        uint IStreamerManager.SoundFileRetention
        {
            get
            {
                // ResumeDiskUsage builds a new instance from m_retentionDays, which this setter
                // leaves unchanged, so a value set here does not carry across a pause and resume.
                return m_RecurringSoundFileRetention.RetentionDays;
            }
            set
            {
                m_RecurringSoundFileRetention.RetentionDays = value;
            }
        }
 
        uint IStreamerManager.DatastoreRetention
        {
            get
            {
                return m_DatastoreRetention.DatastoreRetention;
            }
            set
            {
                m_DatastoreRetention.DatastoreRetention = value;
            }
        }

        // Audio On demand
        void IStreamerManager.ContinuousRecordingMode(bool enabled)
        {
            m_AudioOnDemand.ContinuousRecordingMode(enabled);
        }

        // Measurement upload status
        IMeasurementUploadStatus IStreamerManager.MeasurementUploadStatus
        {
            get
            {
                return m_MeasurementUploadStatus;
            }
        }

        #endregion
    }
}
