using System;
using System.Collections.Generic;

namespace NMTStreamer
{
    /// <summary>
    /// Sends again what the datastore holds uncommitted. A pass starts on every connect and on
    /// every change of the upload settings. It walks the report types in resend priority order
    /// (EnmReportBase.AllTypes), reads them newest first in batches of MaxRows, and sends each
    /// record whose upload status is on: sound files through the file sender, all others as a
    /// segment header and segments under the resend message id. The next batch is read once every
    /// record of the batch is committed. When no type has records left, RESEND_COMPLETE is sent.
    /// </summary>
    internal class Resend : IResend
    {
        private static readonly uint MaxRows = 10;
        private static readonly int CommitTimeoutMs = 120000;

        private bool m_disposed;
        private object m_thisLock = new object();
        private IDatastore m_datastore;
        private IMeasurementUploadStatus m_measurementUploadStatus;
        private ISendFile m_SendFile;
        private RestartStreamerDelegate m_restartStreamer;
        private IDatasourceNotification m_Datasource;
        private ISendMessage m_sendMessage;
        private System.Threading.Timer m_Timer;

        private bool m_running;
        private int m_pass;
        private int m_typeIndex;
        private long m_timeEnd;
        private int m_lastActivityTickCount;
        private ushort m_segmentMessageId;
        /// <summary>
        /// Records sent in this batch and not yet committed, keyed by type and begin time, with
        /// their payload count.
        /// </summary>
        private Dictionary<KeyValuePair<EnmNoiseTypes, long>, int> m_pending = new Dictionary<KeyValuePair<EnmNoiseTypes, long>, int>();

        public Resend(IDatastore ds, MeasurementUploadStatus us, ISendFile sf, RestartStreamerDelegate rs, int slmGeneration)
        {
            m_datastore = ds;
            m_measurementUploadStatus = us;
            m_SendFile = sf;
            m_restartStreamer = rs;
            m_segmentMessageId = StreamerConstants.RESEND_SEGMENT_MESSAGE_ID_MIN;
            // Checks every 10 s that the commits of a sent batch keep coming.
            m_Timer = new System.Threading.Timer(onTimer, null, 10000, 10000);
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                m_Timer.Dispose();
                stop(ResendStatus_type.Shutdown);
                m_disposed = true;
            }
        }

        #region IResend
        public void RegisterDatasourceNotification(IDatasourceNotification ds)
        {
            m_Datasource = ds;
        }

        public void UnregisterDatasourceNotification()
        {
            m_Datasource = null;
        }
        #endregion

        #region IStreamerNotification
        void IStreamerNotification.OnConnect(ISendMessage sm)
        {
            m_sendMessage = sm;
            start();
        }

        void IStreamerNotification.OnDisconnect()
        {
            m_sendMessage = null;
            stop(ResendStatus_type.Disconnected);
        }

        void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
        {
        }
        #endregion

        #region IUploadStatusNotification
        void IUploadStatusNotification.OnChange()
        {
            // Other types may be uploaded now: the pass starts over.
            if (stop(ResendStatus_type.SetupChange) || m_sendMessage != null)
                start();
        }
        #endregion

        #region IUpdateCompleteNotification
        /// <summary>
        /// Claims the commit of a record this pass sent and returns its payload count; 0 for any
        /// other commit. The last commit of a batch reads the next one.
        /// </summary>
        int IUpdateCompleteNotification.Completed(uint servicePoint, uint idMessage, long timeBegin)
        {
            int payloadCount;
            bool batchDone;
            lock (m_thisLock)
            {
                KeyValuePair<EnmNoiseTypes, long> key = new KeyValuePair<EnmNoiseTypes, long>((EnmNoiseTypes)idMessage, timeBegin);
                if (StreamerConstants.DATA_SERVICE_POINT != servicePoint || !m_running || !m_pending.TryGetValue(key, out payloadCount))
                    return 0;
                m_pending.Remove(key);
                m_lastActivityTickCount = Environment.TickCount;
                batchDone = (m_pending.Count == 0);
            }
            if (batchDone)
                selectNext();
            return payloadCount;
        }
        #endregion

        private void start()
        {
            lock (m_thisLock)
            {
                m_pass++;
                m_running = true;
                m_typeIndex = 0;
                m_timeEnd = DateTime.UtcNow.Ticks;
                m_pending.Clear();
                m_lastActivityTickCount = Environment.TickCount;
            }
            FileLog.WriteLine(this, FileLog.Category.I, "Resend started");
            notify(ResendStatus_type.Running);
            selectNext();
        }

        /// <summary>
        /// Ends a running pass with the given status; returns whether one was running.
        /// </summary>
        private bool stop(ResendStatus_type status)
        {
            lock (m_thisLock)
            {
                if (!m_running)
                    return false;
                m_running = false;
                m_pending.Clear();
            }
            FileLog.WriteLine(this, FileLog.Category.I, "Resend stopped: " + status.ToString());
            notify(status);
            return true;
        }

        private void notify(ResendStatus_type status)
        {
            IDatasourceNotification ds = m_Datasource;
            if (ds != null)
                ds.ResendStatus(status);
        }

        /// <summary>
        /// Reads the next batch of the current type, older than everything read so far, or ends
        /// the pass when all types are done.
        /// </summary>
        private void selectNext()
        {
            EnmNoiseTypes type;
            long timeEnd;
            int pass;
            lock (m_thisLock)
            {
                if (!m_running)
                    return;
                if (m_typeIndex >= EnmReportBase.AllTypes.Length)
                {
                    m_running = false;
                    type = EnmNoiseTypes.RESEND_COMPLETE;
                }
                else
                {
                    type = EnmReportBase.AllTypes[m_typeIndex];
                }
                timeEnd = m_timeEnd;
                pass = m_pass;
            }
            if (type == EnmNoiseTypes.RESEND_COMPLETE)
            {
                ISendMessage sm = m_sendMessage;
                if (sm != null)
                    sm.SendMessage(StreamerConstants.DATA_SERVICE_POINT, (uint)EnmNoiseTypes.RESEND_COMPLETE, BitConverter.GetBytes(DateTime.UtcNow.Ticks), MessagePriority.Low);
                FileLog.WriteLine(this, FileLog.Category.I, "Resend completed");
                notify(ResendStatus_type.Completed);
                return;
            }
            m_datastore.Enqueue(new SelectTemporalDataJob(
                delegate(DatastoreJob job, Queue<TemporalDataEntry> result) { selectCompleted(pass, result); },
                type, 0, timeEnd, false, MaxRows));
        }

        private void selectCompleted(int pass, Queue<TemporalDataEntry> result)
        {
            List<TemporalDataEntry> toSend = new List<TemporalDataEntry>();
            lock (m_thisLock)
            {
                if (!m_running || pass != m_pass)
                    return;
                m_lastActivityTickCount = Environment.TickCount;
                if (result.Count == 0)
                {
                    // This type is done, the next starts again from now.
                    m_typeIndex++;
                    m_timeEnd = DateTime.UtcNow.Ticks;
                }
                foreach (TemporalDataEntry entry in result)
                {
                    if (entry.TimeBegin < m_timeEnd)
                        m_timeEnd = entry.TimeBegin;
                    if (!m_measurementUploadStatus.GetUploadStatus(entry.TimeBegin, entry.IdChannel))
                        continue;
                    m_pending[new KeyValuePair<EnmNoiseTypes, long>(entry.IdChannel, entry.TimeBegin)] = entry.PayloadCount;
                    toSend.Add(entry);
                }
            }
            foreach (TemporalDataEntry entry in toSend)
            {
                if (!send(entry))
                {
                    stop(ResendStatus_type.Failed);
                    return;
                }
            }
            if (toSend.Count == 0)
                selectNext();
        }

        /// <summary>
        /// Sends one record; false when it could not be handed on.
        /// </summary>
        private bool send(TemporalDataEntry entry)
        {
            ISendMessage sm = m_sendMessage;
            if (sm == null)
                return false;
            EnmNoiseTypes te = entry.IdChannel;
            uint idMessage = StreamerConstants.MessageIdResend(te);
            if ((EnmNoiseTypes.SHORT_FILE_REPORT_TYPE == te) || (EnmNoiseTypes.EVENT_FILE_REPORT_TYPE == te))
            {
                EnmSoundFileReport soundFileReport = new EnmSoundFileReport(te, entry.TimeBegin, entry.TimeEnd, entry.Payload);
                SendFileJob sendFileJob = new SendFileJob(
                    StreamerConstants.DATA_SERVICE_POINT,
                    idMessage,
                    soundFileReport.SoundFilePath,
                    MessagePriority.Low,
                    soundFileReport.TimeBegin(),
                    soundFileReport.TimeEnd(),
                    new SendFileJob.FilePrefix { StatusCode = soundFileReport.StatusCode, FileType = soundFileReport.Type },
                    idMessage,
                    0);
                return SendFileQueueResult_type.Success == m_SendFile.Enqueue(sendFileJob, 10);
            }

            ushort segmentMessageId;
            lock (m_thisLock)
            {
                segmentMessageId = m_segmentMessageId++;
                if (StreamerConstants.RESEND_SEGMENT_MESSAGE_ID_MAX == m_segmentMessageId)
                    m_segmentMessageId = StreamerConstants.RESEND_SEGMENT_MESSAGE_ID_MIN;
            }
            SegmentHeaderMessage header = new SegmentHeaderMessage(StreamerConstants.DATA_SERVICE_POINT, idMessage,
                MessagePriority.Low, segmentMessageId, entry.TimeBegin, entry.TimeEnd, (uint)entry.Payload.Length);
            sm.SendMessage(header);
            int offset = 0;
            for (ushort segment = 0; segment < header.SegmentCount; segment++)
            {
                int length = Math.Min(SegmentHeaderMessage.SegmentDataSize, entry.Payload.Length - offset);
                sm.SendMessage(new SegmentMessage(StreamerConstants.DATA_SERVICE_POINT, idMessage, MessagePriority.Low,
                    segmentMessageId, segment, entry.Payload, offset, length));
                offset += length;
            }
            return true;
        }

        /// <summary>
        /// A batch whose commits stop coming for CommitTimeoutMs ends the pass and restarts the
        /// streamer, which starts a new pass on connect.
        /// </summary>
        private void onTimer(object state)
        {
            bool timeout;
            lock (m_thisLock)
            {
                timeout = m_running && m_pending.Count > 0 && (Environment.TickCount - m_lastActivityTickCount) > CommitTimeoutMs;
            }
            if (timeout && stop(ResendStatus_type.Timeout))
                m_restartStreamer();
        }
    }
}
