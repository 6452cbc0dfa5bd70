/*
 * Keeps measurement setups in step between the cloud link, the local settings datastore and the
 * registered data source. Incoming setup messages are either deletes (no document) or adds. Adds
 * are checked by ValidateSetupXml against an embedded schema and a set of type and filter rules,
 * then inserted as a datastore job, and every outcome is pushed to noise acquisition as a setup
 * result item. Job completions, a connect, and a one-second timer that reacts to local hour
 * changes all ask for a read of setup settings, which is only queued while a data source is
 * registered. The read callback chooses the applied setting, notifies the data source and the
 * upload status listener, reports when the next setup begins and sends the inventory when flagged.
 * The hour state and time zone bias are shared with the timer thread under one lock, and the
 * cross-thread flags are volatile.
 */
namespace NMTStreamer
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Handles setup settings related messages
    /// </summary>
    public class SetupController : IDisposable, ISetupController, IStreamerNotification
    {
        /// <summary>
        /// Bidirectional messenger
        /// </summary>
        private ISendMessage m_sendMessage;

        /// <summary>
        /// local database interface
        /// </summary>
        private IDatastore m_datastore;

        /// <summary>
        /// Timer for checking setup setting activation
        /// </summary>
        private System.Threading.Timer m_TimerCheck;

        /// <summary>
        /// Lock object for timer
        /// </summary>
        private object m_timerLock;

        /// <summary>
        /// Timer detection of hour change
        /// </summary>
        private int m_lastHour;

        /// <summary>
        /// Measurement upload setup settings status holder.
        /// </summary>
        private IMeasurementUploadStatus m_MeasurementUploadStatus;

        /// <summary>
        /// Notification interface for changes in settings.
        /// </summary>
        private IUploadStatusNotification m_UploadStatusNotification;

        /// <summary>
        /// Notification interface for data source control.
        /// </summary>
        private IDatasourceNotification m_DatasourceNotification;

        /// <summary>
        /// Reference to current setting
        /// </summary>
        private MeasurementUploadSetting m_currentSetting;

        /// <summary>
        /// Connection to noise acquisition block where data is generated.
        /// </summary>
        private INoiseAcquisition m_NoiseAcquisition;

        /// <summary>
        /// Force resource info message to be sent once
        /// </summary>
        private volatile bool m_ForceResourceInfoReport;

        /// <summary>
        /// Send inventory if ready
        /// </summary>
        private volatile bool m_SendInventory;

        /// <summary>
        /// Ongoing setup on timer
        /// </summary>
        private volatile bool m_SetupOnTimer;

        /// <summary>
        /// Object disposed?
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Present setup has been sent to measurement control
        /// </summary>
        private bool m_readyForMeasurementSetup;

        /// <summary>
        /// Time zone bias from setting
        /// </summary>
        private int m_timeZoneBiasMinutes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ds">The database interface</param>
        /// <param name="us">Settings status holder</param>
        /// <param name="na">Noise acquisition producing data</param>
        public SetupController(IDatastore ds, IMeasurementUploadStatus us, INoiseAcquisition na)
        {
            // Stays null until OnConnect supplies a messenger; every send goes through a
            // null-conditional call, so messages built while disconnected are silently skipped.
            m_sendMessage = null;
            m_datastore = ds;
            m_MeasurementUploadStatus = us;
            m_UploadStatusNotification = null;
            m_DatasourceNotification = null;
            m_currentSetting = null;
            // Starts true so that "no setup" notifications to the data source ask for a forced
            // resource info report until the first hour-triggered read has completed.
            m_ForceResourceInfoReport = true;
            // Starts true so the first completed setup read sends the inventory; OnConnect sets it
            // again so each new connection gets one inventory.
            m_SendInventory = true;
            m_SetupOnTimer = false;
            m_timerLock = new object();
            // -1 means no hour has been seen yet, which onTimer treats as a change, so the first
            // tick after ReadyForMeasurementSetup always starts a setup read. The timer created
            // next waits 5000 ms before its first tick and then ticks every 1000 ms on a thread
            // pool thread.
            m_lastHour = -1;
            //check setting state every second
            m_TimerCheck = new System.Threading.Timer(onTimer, null, 5000, 1000);
            // Receives the setup result items that addSetup builds for every incoming setup, valid
            // or not.
            m_NoiseAcquisition = na;
        }

        /// <summary>
        /// Part of IDisposable implementation
        /// </summary>
        void IDisposable.Dispose()
        {
            // Releases managed resources: unregisters the data source and stops the timer.
            Dispose(true);
            // The finalizer run is skipped because everything was already released here.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Part of IDisposable and dispose pattern implementation.
        /// </summary>
        /// <param name="disposing">Flag whether to dispose object</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing, so the timer is disposed only once.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // remove references to callbacks
                    ((ISetupController)this).UnregisterDatasource();
                    // Disposing the timer stops further onTimer callbacks from being scheduled; a
                    // callback already running on a pool thread may still finish.
                    m_TimerCheck.Dispose();
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// Timer callback. Used to check setup activation.
        /// </summary>
        /// <param name="state">Timer state parameter, not used.</param>
        private void onTimer(object state)
        {
            // Only the decision is made under the lock; the setup read is started after the lock
            // is released, so the lock covers just the bias read and the m_lastHour update.
            bool hourChanged = false;

            lock (m_timerLock)
            {
                // system time is utc. Use clk+tzBias as local time
                DateTime now = DateTime.UtcNow.AddMinutes(m_timeZoneBiasMinutes);

                // Until ReadyForMeasurementSetup is called nothing is tracked and m_lastHour stays
                // -1, so no reads are started by the timer.
                if (m_readyForMeasurementSetup)
                {
                    if (m_lastHour == -1)
                    {
                        hourChanged = true; // first time setup
                    }
                    else if (m_lastHour != now.Hour)
                    {
                        // Example with a bias of 60 minutes: at 10:59:59 UTC local time is
                        // 11:59:59 (hour 11); one tick later at 11:00:00 UTC local is 12:00:00,
                        // hour 12 differs from 11 and a read starts. A new bias applied by
                        // selectSetupSettingJobCompleted can also shift the hour and cause a read.
                        hourChanged = true;
                    }
                    // Updated on every tick, so a read starts once per local hour boundary rather
                    // than once per tick.
                    m_lastHour = now.Hour;
                }
            }
            if (hourChanged)
            {
                FileLog.WriteLine(this, FileLog.Category.I, "Retrieving setup");
                // Set before the read is queued so selectSetupSettingJobCompleted sees it and may
                // replace an applied setting with a different id. If no data source is registered
                // no read is queued and the flag stays set until a later read completes.
                m_SetupOnTimer = true;
                ((ISetupController)this).InventoryUpdate();
            }
        }

        /// <summary>
        /// Requests data source notification for current setup and
        /// sends inventory to cloud if connected.
        /// </summary>
        void ISetupController.InventoryUpdate()
        {
            // Without a registered data source nothing is queued, so timer ticks, job completions
            // and connects have no effect until RegisterDatasource; the inventory, sent from the
            // read callback, waits on this too.
            if (m_DatasourceNotification != null)
            {
                // The read runs as a datastore job; selectSetupSettingJobCompleted receives every
                // setting of the setup type that the job found.
                m_datastore.Enqueue(new SelectSettingByTypeJob(selectSetupSettingJobCompleted,
                    StreamerConstants.SETUP_SETTING_TYPE));
            }
        }

        /// <summary>
        /// Detects disconnect.
        /// </summary>
        void IStreamerNotification.OnDisconnect()
        {
            // Later sends of inventory and resource info become no-ops through their
            // null-conditional calls.
            m_sendMessage = null;
        }

        /// <summary>
        /// Detects connect. Sends inventory to cloud.
        /// </summary>
        /// <param name="sm">Interface for sending messages</param>
        void IStreamerNotification.OnConnect(ISendMessage sm)
        {
            // Stored before the reads are queued so their completions have a messenger to send
            // through.
            m_sendMessage = sm;
            // Makes the setup read started just below send the inventory once it completes.
            m_SendInventory = true;
            ((ISetupController)this).InventoryUpdate();
            // The resource info read is queued even when no data source is registered, unlike the
            // setup read in InventoryUpdate.
            m_datastore.Enqueue(new SelectSettingByTypeJob(
                    selectResourceInfoSettingJobCompleted,
                    StreamerConstants.RESOURCE_SETTING_TYPE));
        }

        /// <summary>
        /// Callback for messages received from cloud.
        /// </summary>
        /// <param name="idServicePoint">Service point Id</param>
        /// <param name="idMessage">Message Id</param>
        /// <param name="payload">Message payload if any</param>
        void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
        {
            // Only the setup message on the setup service point is handled; any other service
            // point or message id is ignored without logging.
            if ((StreamerConstants.SETUP_SERVICE_POINT == idServicePoint) &&
                (StreamerConstants.SETUP_I_SETUP_MESSAGE_ID == idMessage))
            {
                Setting setting = new Setting(payload);
                // A setting of any other type is logged as an error and dropped; no result item is
                // pushed for it.
                if (setting.Type != StreamerConstants.SETUP_SETTING_TYPE)
                {
                    FileLog.WriteLine(this, FileLog.Category.E,
                        string.Format("Unexpected setup type {0}", setting.Type));
                    return;
                }
                handleIncomingSetupInfo(setting);
            }
        }

        /// <summary>
        /// Takes action to deal with incoming setup info
        /// </summary>
        /// <param name="s">The setup</param>
        private void handleIncomingSetupInfo(Setting s)
        {
            // A setup without a document is a delete request for that id; one with a document is
            // validated and added.
            if (null == s.Document)
            {
                deleteSetup(s);
                return;
            }
            addSetup(s);
        }

        /// <summary>
        /// Update setup setting upon database read completion.
        /// If setup is found, notify interested parties
        /// If setup is not found, notify interested parties
        /// After updating and notifying active setup, send inventory if requested
        /// </summary>
        /// <param name="job">The job</param>
        /// <param name="result">The settings read</param>
        private void selectSetupSettingJobCompleted(DatastoreJob job, Queue<Setting> result)
        {
            // The status holder is rebuilt from the full read result, and GetCurrent then gives
            // the setting to apply, or null when there is none.
            m_MeasurementUploadStatus.SetStatus(result);
            MeasurementUploadSetting setting = m_MeasurementUploadStatus.GetCurrent();
            if (null != setting)
            {
                FileLog.WriteLine(this, FileLog.Category.I, "Got current setting");
                // Applies the setting when none is applied yet, or during an hour-triggered read
                // when its id differs from the applied one. Reads started by insert, delete or
                // connect never switch an already applied setting; deleteJobCompleted clears
                // m_currentSetting so the next read can apply a new one.
                if (m_currentSetting == null ||
                    (m_SetupOnTimer && (m_currentSetting.Id != setting.Id)))
                {
                    m_currentSetting = setting;
                    // The setting is recorded even when the data source has been unregistered
                    // since the read was queued; only the notifications are skipped.
                    if (m_DatasourceNotification != null)
                    {
                        FileLog.WriteLine(this, FileLog.Category.I,
                            "Notifying data source setup id " + m_currentSetting.Id.ToString() +
                            " time " + FileLog.DateTimeToString(m_currentSetting.TimeBegin));
                        // Updated under the timer lock so onTimer never reads the bias mid-update;
                        // from the next tick local hours are computed with the applied setting's
                        // bias.
                        lock (m_timerLock)
                        {
                            // use the time zone bias of the applied setup for hour detection
                            m_timeZoneBiasMinutes = m_currentSetting.TimeZoneBiasMinutes;
                        }
                        // Passes false for the last argument, which in the no-setup branch carries
                        // the force resource info flag.
                        m_DatasourceNotification.Setup(m_currentSetting.Id, m_currentSetting.TimeBegin,
                            m_currentSetting.TimeEnd, m_currentSetting.Document, false);
                        FileLog.WriteLine(this, FileLog.Category.I,
                            "Applying retrieved upload types and binding period");
                        // Signals the listener given to Register that the applied setting has
                        // changed.
                        m_UploadStatusNotification.OnChange();
                    }
                }
            }
            else
            {
                //no current setup, stop data acquisition
                FileLog.WriteLine(this, FileLog.Category.I, "No setup available");
                if (m_DatasourceNotification != null)
                {
                    // Empty id, begin time now, end 0 and no document describe the absence of a
                    // setup; the last argument carries the force resource info flag.
                    m_DatasourceNotification.Setup(Guid.Empty, DateTime.UtcNow.Ticks, 0, null,
                        m_ForceResourceInfoReport);
                }
            }
            // in case setup was retrieved on hour change, clear flags
            if (m_SetupOnTimer)
            {
                // Cleared only after an hour-triggered read, so force requests go out with every
                // no-setup notification until that first timed read completes.
                m_SetupOnTimer = false;
                m_ForceResourceInfoReport = false;
            }

            if (m_DatasourceNotification != null)
            {
                // Computed after the applied setting is chosen, so the next begin time is measured
                // from the setting that is now current.
                m_DatasourceNotification.NextSetup(determineNextSetup());
            }
            // check inventory
            if (m_SendInventory)
            {
                // Sent after the status holder was refreshed, so the inventory lists the ids of
                // this read.
                sendSetupInventory();
                // Cleared after sending, so each OnConnect or initial start yields one inventory.
                m_SendInventory = false;
            }
        }

        /// <summary>
        /// Determines the begin time of the next setup after this one, which is important
        /// to report spectra data for this setting past the end time.
        /// </summary>
        /// <returns>Time of next setup after present one, 0 if end date of present setup
        /// is the last known setup</returns>
        private long determineNextSetup()
        {
            // Keys are setup begin times and values setup ids, enumerated in the order of the
            // list's comparer.
            SortedList<long, Guid> ids = m_MeasurementUploadStatus.GetIds();
            // 0 is returned when no later setup is found or the list is empty.
            long nextSetup = 0;

            if (null != m_currentSetting)
            {
                foreach (KeyValuePair<long, Guid> kp in ids)
                {
                    // Keeps the last key above TimeBegin seen before the key equal to TimeBegin.
                    // Example: keys enumerated as 300, 200, 100 with TimeBegin 100 set nextSetup
                    // to 300, then 200, and the loop stops at 100, returning 200.
                    if (kp.Key > m_currentSetting.TimeBegin)
                    {
                        nextSetup = kp.Key;
                    }
                    else if (kp.Key == m_currentSetting.TimeBegin)
                    {
                        // Stops at the applied setting's own begin time, so keys enumerated after
                        // it are never considered.
                        break;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<long, Guid> kp in ids)
                {
                    // With no applied setting the key enumerated last is returned, or 0 for an
                    // empty list.
                    nextSetup = kp.Key; // last element will be next setup
                }
            }

            return nextSetup;
        }

        /// <summary>
        /// Add setup to local database and report back in case of success or fail
        /// </summary>
        /// <param name="s">The setup</param>
        void ISetupController.AddSetup(Setting s)
        {
            // Same path as a setup arriving in a cloud message: validate, insert when valid, push
            // a result item either way.
            addSetup(s);
        }

        /// <summary>
        /// Add setup to local database
        /// </summary>
        /// <param name="s">The setup</param>
        private void addSetup(Setting s)
        {
            // Overwritten by ValidateSetupXml with "Success" or the failure message.
            string validationResult = "";
            // Only a setup that passes validation is inserted; a failed one never reaches the
            // datastore.
            if (ValidateSetupXml(s.Document, ref validationResult))
            {
                // The insert runs asynchronously; InsertJobCompleted runs later on the datastore
                // thread and starts a fresh setup read.
                m_datastore.Enqueue(new InsertSettingJob(InsertJobCompleted, s.Id, s.Type, s.TimeBegin,
                    s.TimeEnd, s.Document));
            }
            // Built for valid and invalid setups alike, carrying the setup id, the current UTC
            // ticks and the validation text, so each setup is answered whether or not it was
            // stored.
            Enm2250SetupResult setupResult =
                    new Enm2250SetupResult(EnmNoiseTypes.SETUP_RESULT_TYPE, DateTime.UtcNow.Ticks,
                    s.Id, validationResult);

            // push item into stack with data to upload
            m_NoiseAcquisition.PushData(setupResult);

        }

        /// <summary>
        /// Handles completion of insert setting job. This is called from database thread context.
        /// </summary>
        /// <param name="job">The job</param>
        private void InsertJobCompleted(DatastoreJob job)
        {
            // This callback is only passed with InsertSettingJob, so the cast holds for every job
            // that reaches it.
            InsertSettingJob j = (InsertSettingJob)job;
            FileLog.WriteLine(this, FileLog.Category.I, string.Format(
                "Setting insert completed. Id {0}, TimeBegin {1}, TimeEnd {2}", j.Id,
                FileLog.DateTimeToString(j.TimeBegin), FileLog.DateTimeToString(j.TimeEnd)));
            ((ISetupController)this).InventoryUpdate();
        }

        /// <summary>
        /// Deletes setup from database
        /// </summary>
        /// <param name="s">The setup</param>
        private void deleteSetup(Setting s)
        {
            // Deletes by id and type; InventoryUpdate runs when the job completes.
            m_datastore.Enqueue(new DeleteSettingJob(deleteJobCompleted, s.Id,
                s.Type, true/* apply to all measurement boxes */));
        }

        /// <summary>
        /// Handles completion of delete setting job. This is called from database thread context.
        /// </summary>
        /// <param name="job">The job</param>
        private void deleteJobCompleted(DatastoreJob job)
        {
            // This callback is only passed with DeleteSettingJob, so the cast holds.
            DeleteSettingJob j = (DeleteSettingJob)job;
            FileLog.WriteLine(this, FileLog.Category.I, string.Format(
                "Setting delete completed. Id {0}", j.Id));
            // Clearing the applied setting when it is the deleted one lets the next read apply
            // whatever GetCurrent returns, without the hour-triggered id rule.
            if (m_currentSetting != null && j.Id == m_currentSetting.Id)
            {
                m_currentSetting = null;
                FileLog.WriteLine(this, "Currently applied settings has been deleted");
            }
            ((ISetupController)this).InventoryUpdate();
        }

        /// <summary>
        /// Send resource info upon database read setting by type completion.
        /// </summary>
        /// <param name="job">The job</param>
        /// <param name="result">The settings read</param>
        private void selectResourceInfoSettingJobCompleted(DatastoreJob job, Queue<Setting> result)
        {
            // No resource info setting means no message is sent, only a log line.
            if (result.Count == 0)
            {
                FileLog.WriteLine(this, FileLog.Category.I,
                    "No resource info reports found in settings table");
                return;
            }
            // Keeps the setting with the latest TimeBegin; on equal begin times the one dequeued
            // first wins. Example: begins 5, 9, 7 give 9.
            Setting s = result.Dequeue();
            while (result.Count > 0)
            {
                Setting ts = result.Dequeue();
                if (ts.TimeBegin > s.TimeBegin) s = ts;
            }
            FileLog.WriteLine(this, FileLog.Category.I, "Sending resource info id=" +
                s.Id.ToString());

            // Payload layout: TimeBegin as an 8-byte little-endian integer, then the document
            // bytes with no length prefix, so the receiver takes everything after the first 8
            // bytes as the document.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms))
                {
                    w.Write(s.TimeBegin);
                    w.Write(s.Document);
                    // Taken while the writer is still open; BinaryWriter writes these values
                    // straight into the MemoryStream.
                    byte[] payload = ms.ToArray();
                    // Skipped when disconnected; the read is only queued again on the next
                    // connect.
                    m_sendMessage?.SendMessage(StreamerConstants.SETUP_SERVICE_POINT,
                        StreamerConstants.RESOURCE_INFO_MESSAGE_ID, payload,
                        MessagePriority.Normal);
                }
            }
        }

        /// <summary>
        /// Send to cloud what has been installed in measurement control
        /// </summary>
        private void sendSetupInventory()
        {
            // The same id list that determineNextSetup uses, taken from the status holder just
            // refreshed by the setup read.
            SortedList<long, Guid> ids = m_MeasurementUploadStatus.GetIds();
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms))
                {
                    // Layout: entry count as two little-endian bytes, then for each id the setup
                    // type bytes followed by the 16 bytes of the id.
                    w.Write((ushort)ids.Count);
                    foreach (KeyValuePair<long, Guid> kp in ids)
                    {
                        w.Write(StreamerConstants.SETUP_SETTING_TYPE.ToByteArray());
                        // Each entry repeats the setup type before its id, and entries follow the
                        // list's enumeration order.
                        w.Write(kp.Value.ToByteArray());
                        FileLog.WriteLine(this, FileLog.Category.I,
                            string.Format("Sending Id {0}", kp.Value.ToString().ToLower()));
                    }
                    byte[] payload = ms.ToArray();
                    // Skipped when disconnected; OnConnect sets m_SendInventory so the inventory
                    // goes out after the next setup read.
                    m_sendMessage?.SendMessage(StreamerConstants.SETUP_SERVICE_POINT,
                        StreamerConstants.SETUP_O_INVENTORY_MESSAGE_ID, payload, MessagePriority.Normal);
                }
            }
        }

        /// <summary>
        /// Validates some aspects of the setup Xml against the schema, returns
        /// true if OK and a string containing error message
        /// </summary>
        /// <param name="xmlDoc">The Xml file</param>
        /// <param name="validationResult">Returned validation result message</param>
        /// <returns>True if validation passes</returns>
        public static bool ValidateSetupXml(byte[] xmlDoc, ref string validationResult)
        {
            // Failure is the default; only reaching the end of the try block sets true and
            // "Success".
            bool retVal = false;
            // Any exception below replaces this with its message, so callers always get a text
            // describing the outcome.
            validationResult = "Error";
            // Filled as soon as the first stream is opened, so the document is logged at the end
            // whether validation passed or failed.
            byte[] errorXml = null;

            try
            {
                // Read in schema xsd resource file

                Assembly asm = Assembly.GetExecutingAssembly();
                // The schema comes from a resource embedded in the executing assembly under this
                // name.
                Stream ts = asm.GetManifestResourceStream("NMTStreamer.setup.xsd");

                // Validate Xml against schema
                using (MemoryStream ms = new MemoryStream(xmlDoc))
                {
                    // grab validation text to pass on in case of error
                    errorXml = ms.ToArray();

                    // With schema validation and no ValidationEventHandler set, a schema error
                    // throws an XmlSchemaValidationException, and ill-formed XML throws an
                    // XmlException; both end in the catch block.
                    XmlReaderSettings settings = new XmlReaderSettings
                    {
                        ValidationType = ValidationType.Schema
                    };
                    settings.Schemas.Add(XmlSchema.Read(ts, null));
                    // Reads from the same stream whose bytes were just copied into errorXml.
                    XmlReader reader = XmlReader.Create(ms, settings);

                    // Reading through the whole document is what makes the reader check every node
                    // against the schema.
                    while (reader.Read())
                    {
                        //empty loop to allow validation
                    }
                }

                // check some settings against logic
                bool isAExists = false;
                // These flags record which groups of type ids appear in either control list; the
                // combination rules after the loop test them together.
                bool isBExists = false;
                bool isCExists = false;
                bool isHalfSecondTypeExists = false;
                // Used when the document has no Bandwidth element, so third-octave rules apply by
                // default.
                string bandwidth = "ThirdOctaves";
                bool isOneSecondOctaveExists = false;
                bool isThirdOctaveExists = false;
                bool isHalfSecond = false; // one second by default
                // Empty when absent; the filter combination check below then sees only what was
                // present.
                string filterw = "";
                string filterw2 = "";
                string peakFilterw = "";
                // Type ids from MeasurementControl (mc) and UploadControl (uc), kept with
                // duplicates.
                List<EnmNoiseTypes> mc = new List<EnmNoiseTypes>();
                List<EnmNoiseTypes> uc = new List<EnmNoiseTypes>();
                // A second stream because the first was read to its end; the bytes are copied and
                // the position reset to 0 before loading.
                using (MemoryStream ms = new MemoryStream(xmlDoc.Length))
                {
                    ms.Write(xmlDoc, 0, xmlDoc.Length);
                    ms.Position = 0; // reset for reading

                    XmlDocument doc = new XmlDocument();
                    doc.Load(ms);
                    // Only the first TerminalSetup element is inspected; with none, Item(0)
                    // returns null and the resulting exception becomes the validation message.
                    XmlNodeList nodes = doc.GetElementsByTagName("TerminalSetup");
                    XmlNodeList cn = nodes.Item(0).ChildNodes;
                    foreach (XmlNode parentNode in cn)
                    {
                        // Type entries in both lists feed the same flags, so a type in either list
                        // counts for the combination rules.
                        if (parentNode.Name == "MeasurementControl" ||
                            parentNode.Name == "UploadControl")
                        {
                            foreach (XmlNode n in parentNode.ChildNodes)
                            {
                                // Placeholder until an id attribute is parsed; it is only used
                                // inside that branch.
                                EnmNoiseTypes enmT = EnmNoiseTypes.MAX_TYPE;
                                if (n.Name == "type")
                                {
                                    foreach (XmlNode t in n.Attributes)
                                    {
                                        if (t.Name == "id")
                                        {
                                            // A non-numeric id makes int.Parse throw and fails
                                            // validation; the cast itself does not check that the
                                            // number is a defined type.
                                            enmT = (EnmNoiseTypes)int.Parse(t.InnerText);
                                            if (parentNode.Name == "MeasurementControl")
                                            {
                                                mc.Add(enmT);
                                            }
                                            else if (parentNode.Name == "UploadControl")
                                            {
                                                uc.Add(enmT);
                                            }
                                            // Cases that only break take part in no combination
                                            // rule; the grouped cases below set the flags.
                                            switch (enmT)
                                            {
                                                case EnmNoiseTypes.GPS_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.EVENT_PICTURE_FILE_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.SHORT_PICTURE_FILE_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.MOTION_PICTURE_FILE_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.START_ALARM_REPORT_TYPE:
                                                    break;
                                                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
                                                    break;
                                                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE:
                                                    break;
                                                // Half-second scalar types mark a half-second type
                                                // as present.
                                                case EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE:
                                                    {
                                                        isHalfSecondTypeExists = true;
                                                    }
                                                    break;
                                                // Half-second spectra also note which octave
                                                // resolution they need for the bandwidth checks.
                                                case EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                                                    {
                                                        isHalfSecondTypeExists = true;
                                                        isOneSecondOctaveExists = true;
                                                    }
                                                    break;
                                                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                                                    {
                                                        isHalfSecondTypeExists = true;
                                                        isThirdOctaveExists = true;
                                                    }
                                                    break;
                                                // One-second scalar types set isBExists, which the
                                                // half-second rules below test.
                                                case EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE:
                                                    {
                                                        isBExists = true;
                                                    }
                                                    break;
                                                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                                                    {
                                                        isBExists = true;
                                                        isThirdOctaveExists = true;
                                                    }
                                                    break;
                                                case EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                                                    {
                                                        isBExists = true;
                                                        isOneSecondOctaveExists = true;
                                                    }
                                                    break;
                                                // Both event spectra variants set isAExists.
                                                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE:
                                                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE:
                                                    {
                                                        isAExists = true;
                                                    }
                                                    break;
                                                // Both half-second event variants set isCExists.
                                                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE:
                                                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE:
                                                    {
                                                        isCExists = true;
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (parentNode.Name == "HalfSecond")
                        {
                            // bool.Parse accepts "true" or "false" in any letter case; other text
                            // throws and fails validation.
                            isHalfSecond = bool.Parse(parentNode.FirstChild.Value);
                        }
                        else if (parentNode.Name == "RecordingMode")
                        {
                            string recordingMode = parentNode.FirstChild.Value;
                        }
                        else if (parentNode.Name == "TimeZone")
                        {
                            // throws exception if time zone standard name is invalid
                            BKTimeZone tm = BKTimeZone.GetTimeZoneByName(parentNode.FirstChild.Value);
                            // Also rejects a time zone name that yields null instead of throwing.
                            if (null == tm)
                            {
                                throw new ArgumentException("Invalid Time Zone Standard Name '" +
                                    parentNode.FirstChild.Value + "'");
                            }
                        }
                        else if (parentNode.Name == "Short")
                        {
                            // Child 0 is the duration; children 1 to 5 are five percentage values.
                            // short.Parse throws for values outside the short range, and fewer
                            // than six children makes the indexing throw.
                            short shortDuration = short.Parse(parentNode.ChildNodes[0].FirstChild.Value);
                            float[] percentages =
                                { float.Parse(parentNode.ChildNodes[1].FirstChild.Value),
                                    float.Parse(parentNode.ChildNodes[2].FirstChild.Value),
                                    float.Parse(parentNode.ChildNodes[3].FirstChild.Value),
                                    float.Parse(parentNode.ChildNodes[4].FirstChild.Value),
                                    float.Parse(parentNode.ChildNodes[5].FirstChild.Value) };

                            for (int i = 0; i < percentages.Length; ++i)
                            {
                                // Percentages must not decrease; equal neighbours pass. Example:
                                // 10, 50, 90, 95, 99 passes, while 10, 90, 50 fails at i = 2.
                                if (i > 0 && percentages[i - 1] > percentages[i])
                                {
                                    throw new ArgumentException("Invalid short report setup (LN percentage value)");
                                }
                            }
                        }
                        else if (parentNode.Name == "WeightingFilter")
                        {
                            // Element order does not matter; each value is kept until the checks
                            // after the loop.
                            filterw = parentNode.FirstChild.Value;
                        }
                        else if (parentNode.Name == "WeightingFilter2")
                        {
                            filterw2 = parentNode.FirstChild.Value;
                        }
                        else if (parentNode.Name == "Bandwidth")
                        {
                            bandwidth = parentNode.FirstChild.Value;
                        }
                        else if (parentNode.Name == "PeakWeightingFilter")
                        {
                            peakFilterw = parentNode.FirstChild.Value;
                        }
                    }
                    // Example: HalfSecond true with a one-second type fails; HalfSecond absent or
                    // false with any half-second type also fails.
                    if ((isHalfSecond && isBExists) || (!isHalfSecond && isHalfSecondTypeExists))
                    {
                        throw new ArgumentException("Invalid data type combination in node HalfSecond");
                    }
                    // Half-second and one-second types cannot be mixed, and the isA and isC groups
                    // cannot appear together.
                    if ((isHalfSecondTypeExists && isBExists) || (isCExists && isAExists))
                    {
                        throw new ArgumentException("Invalid data type combination in node MeasurementControl/UploadControl");
                    }
                    // The isA group is accepted only in one-second mode.
                    if (isHalfSecond && isAExists)
                    {
                        throw new ArgumentException("Half second event spectra report is not supported");
                    }
                    // The isC group is accepted only in half-second mode.
                    if (!isHalfSecond && isCExists)
                    {
                        throw new ArgumentException("One second event report is not supported");
                    }
                    // Bandwidth is compared as an exact string; a value that is neither "Octaves"
                    // nor "ThirdOctaves" passes both of these checks.
                    if (isThirdOctaveExists && bandwidth == "Octaves")
                    {
                        throw new ArgumentException("1/3 octave data type is not allowed when Bandwidth is set to 'Octaves'");
                    }
                    if (isOneSecondOctaveExists && bandwidth == "ThirdOctaves")
                    {
                        throw new ArgumentException("1/1 octave data type is not allowed when Bandwidth is set to 'ThirdOctaves'");
                    }
                    // Every upload type must also be measured; a uc entry missing from mc fails
                    // with its numeric id in the message.
                    foreach (EnmNoiseTypes ut in uc)
                    {
                        if (!mc.Contains(ut))
                        {
                            throw new ArgumentException("MeasurementControl does not contain upload type " +
                                (int)ut);
                        }
                    }
                }  // end parse xml document

                // validate filters combinations
                string[] combos = { "A", "B", "C", "Z", "AZ", "AC", "BZ", "BC" };
                // The two filters are joined in document order. Example: "A" and "Z" give "AZ",
                // which is allowed, while "Z" and "A" give "ZA", which is not; both empty give "",
                // which also fails.
                string usedCombo = filterw + filterw2;
                // Array.IndexOf returns -1 when the joined text matches none of the listed
                // combinations.
                if (Array.IndexOf(combos, usedCombo) < 0)
                {
                    throw new ArgumentException(string.Format(
                    "Weighting filter combination {0} is not allowed. Allowed combinations are {1}",
                    filterw + filterw2, string.Join(",", combos)));
                }
                // validate special peak filtering combinations
                if (usedCombo == "AC" || usedCombo == "AZ")
                {
                    // With AC or AZ the peak filter must be A, C or Z; single-filter combinations
                    // put no limit on the peak filter.
                    if (peakFilterw != "A" && peakFilterw != "C" && peakFilterw != "Z")
                    {
                        throw new ArgumentException("Invalid PeakWeightingFilter. " +
                            "A,C or Z is allowed for AC or AZ");
                    }
                }
                else if (usedCombo == "BC" || usedCombo == "BZ")
                {
                    // With BC or BZ the peak filter must be B, C or Z.
                    if (peakFilterw != "B" && peakFilterw != "C" && peakFilterw != "Z")
                    {
                        throw new ArgumentException("Invalid PeakWeightingFilter. " +
                            "B,C or Z is allowed for BC or BZ");
                    }
                }
                // A second weighting filter or 1/1 octave bandwidth rules out the two non-SWP27
                // event types in the measurement list.
                if (filterw2 != "" || bandwidth == "Octaves")
                {
                    if (mc.Contains(EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE))
                    {
                        string errMsg = string.Format(
                            "Noise Event on channel {0} or {1} are invalid in combination " +
                            "with use of WeightingFilter2 or 1/1 Octave Bandwidth",
                            (int)EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE,
                            (int)EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE);
                        throw new ArgumentException(errMsg);
                    }
                }
                // In ThirdOctaves mode 1/1 octave spectra are refused; any other bandwidth value
                // takes the else branch and refuses PNL, PNLT and 1/3 octave types.
                if (bandwidth == "ThirdOctaves")
                {
                    if (mc.Contains(EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE))
                    {
                        throw new ArgumentException("1/1 octave reports are not allowed " +
                            "in 1/3 octave mode");
                    }
                }
                else
                {
                    if (mc.Contains(EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE))
                    {
                        throw new ArgumentException("PNL/PNLT reports are not allowed 1/1 octave mode");
                    }
                    if (mc.Contains(EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE) ||
                        mc.Contains(EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE))
                    {
                        throw new ArgumentException("1/3 octave reports are not allowed 1/1 octave mode");
                    }
                }
                // The SWP27 and plain event spectra types exclude each other in the measurement
                // list.
                if (mc.Contains(EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE) &&
                    mc.Contains(EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE))
                {
                    throw new ArgumentException(string.Format("Data types {0} and {1} " +
                        "are not allowed at the same time",
                        (int)EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE,
                        (int)EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE));
                }
                // Likewise for the SWP27 and plain half-second event types.
                if (mc.Contains(EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE) &&
                    mc.Contains(EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE))
                {
                    throw new ArgumentException(string.Format("Data types {0} and {1} " +
                        "are not allowed at the same time",
                        (int)EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE,
                        (int)EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE));
                }
                // Reached only when every schema and logic check passed.
                retVal = true;
                validationResult = "Success";
            }
            catch (Exception ex)
            {
                // The exception message becomes the text pushed back in the setup result item.
                validationResult = ex.Message;
                FileLog.WriteLine("SetupController", FileLog.Category.E, validationResult);
            }

            if (errorXml != null)
            {
                // The document is logged as UTF-8 text after each validation, passing or failing,
                // once the first stream was created.
                FileLog.WriteLine("SetupController", FileLog.Category.I, System.Text.Encoding.UTF8.GetString(errorXml, 0, errorXml.Length));
            }
            return retVal;
        }

        /// <summary>
        /// Register with setup setting class
        /// </summary>
        /// <param name="usn">Upload status notifier</param>
        void ISetupController.Register(IUploadStatusNotification usn)
        {
            // Stores the listener that selectSetupSettingJobCompleted notifies when the applied
            // setting changes.
            m_UploadStatusNotification = usn;
        }

        /// <summary>
        /// Register with setup datasource notification interface
        /// </summary>
        /// <param name="ds">Notification interface for data source control.</param>
        void ISetupController.RegisterDatasource(IDatasourceNotification ds)
        {
            // Until this is called InventoryUpdate queues nothing, so no setup is applied and no
            // inventory is sent.
            m_DatasourceNotification = ds;
        }

        /// <summary>
        /// Unregister setup datasource notification
        /// </summary>
        void ISetupController.UnregisterDatasource()
        {
            // Also called from Dispose; afterwards InventoryUpdate queues nothing and read
            // callbacks skip the data source notifications.
            m_DatasourceNotification = null;
        }

        /// <summary>
        /// Setup from cloud has been applied to measurement control
        /// </summary>
        void ISetupController.ReadyForMeasurementSetup()
        {
            // Lets onTimer start tracking local hours; its next tick starts a setup read because
            // m_lastHour is still -1.
            m_readyForMeasurementSetup = true;
        }
    }
}
