/*
 * Serves the server's on demand commands as a chain of asynchronous datastore reads. OnMessage
 * queues a command and, if none was running, startCommand parses the command's report types.
 * selectNext asks the datastore for up to MaxRows records of the first type. selectCompleted sends
 * those records, moves the time bound back and calls selectNext again, until every type is empty;
 * then the completion is sent and the next queued command starts. All shared state is guarded by
 * m_thisLock, which is never held while messages are sent or jobs are queued.
 */
using System;
using System.Collections.Generic;

namespace NMTStreamer
{
    /// <summary>
    /// Sends stored data on the server's request. The command (ON_DEMAND_I_COMMAND on the on demand
    /// service point) is a Setting of type ON_DEMAND_SETTING_TYPE: its time range selects the
    /// records and its document lists the report types, one UInt32 each. The records, committed or
    /// not, go newest first as a segment header and segments under the resend message id; when all
    /// types are sent, ON_DEMAND_O_COMPLETE carries the command id. Commands are served one at a
    /// time in the order they came.
    /// </summary>
    internal class OnDemand : IUpdateCompleteNotification, IStreamerNotification, IDisposable
    {
        /// <summary>
        /// Rows per datastore read. A report type with more records is read in several batches,
        /// each one ending where the previous one began.
        /// </summary>
        private static readonly uint MaxRows = 10;

        private object m_thisLock = new object();
        private IDatastore m_datastore;
        private ISendFile m_SendFile;
        private ISendMessage m_sendMessage;
        /// <summary>
        /// Pending commands. The head is the command being served and stays queued until its
        /// completion is sent, so an empty queue means idle.
        /// </summary>
        private Queue<Setting> m_commands = new Queue<Setting>();
        /// <summary>
        /// Report types of the current command that are still to be read; the first one is being
        /// read.
        /// </summary>
        private List<EnmNoiseTypes> m_types = new List<EnmNoiseTypes>();
        /// <summary>
        /// Upper time bound of the next read of the current type. It starts at the command's
        /// TimeEnd and moves back to the oldest record of each batch.
        /// </summary>
        private long m_timeEnd;
        /// <summary>
        /// Next segment message id. It cycles from ON_DEMAND_SEGMENT_MESSAGE_ID_MIN up to one below
        /// ON_DEMAND_SEGMENT_MESSAGE_ID_MAX.
        /// </summary>
        private ushort m_segmentMessageId;
        /// <summary>
        /// Records sent on demand whose commit has not come, with their payload count.
        /// </summary>
        private Dictionary<KeyValuePair<EnmNoiseTypes, long>, int> m_sent = new Dictionary<KeyValuePair<EnmNoiseTypes, long>, int>();

        public OnDemand(IDatastore ds, ISendFile sf)
        {
            m_datastore = ds;
            m_SendFile = sf;
            m_segmentMessageId = StreamerConstants.ON_DEMAND_SEGMENT_MESSAGE_ID_MIN;
        }

        public void Dispose()
        {
            // Taken under the lock so the clearing does not interleave with a datastore callback
            // or a commit claim.
            lock (m_thisLock)
            {
                m_commands.Clear();
                m_sent.Clear();
            }
        }

        void IStreamerNotification.OnConnect(ISendMessage sm)
        {
            m_sendMessage = sm;
        }

        void IStreamerNotification.OnDisconnect()
        {
            // The connection is cleared before Dispose. A datastore callback still in flight then
            // sees no connection and ends the chain instead of sending.
            m_sendMessage = null;
            Dispose();
        }

        void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
        {
            // Every other message is ignored here.
            if ((StreamerConstants.ON_DEMAND_SERVICE_POINT != idServicePoint) ||
                (StreamerConstants.ON_DEMAND_I_COMMAND_MESSAGE_ID != idMessage))
                return;
            Setting command = new Setting(payload);
            if (command.Type != StreamerConstants.ON_DEMAND_SETTING_TYPE || command.Document == null)
            {
                FileLog.WriteLine(this, FileLog.Category.E, string.Format("Unexpected on demand type {0}", command.Type));
                return;
            }
            bool idle;
            lock (m_thisLock)
            {
                // Idle is judged before the enqueue. Only a command that finds the queue empty
                // starts the chain; later commands are picked up by selectNext after the running
                // one completes.
                idle = (m_commands.Count == 0);
                m_commands.Enqueue(command);
            }
            if (idle)
                startCommand();
        }

        /// <summary>
        /// Claims the commit of a record sent on demand and returns its payload count; 0 otherwise.
        /// </summary>
        int IUpdateCompleteNotification.Completed(uint servicePoint, uint idMessage, long timeBegin)
        {
            int payloadCount;
            // The message id is taken as the report type, matching the key written in
            // selectCompleted. Removing the entry makes the claim one-shot, so a second call for
            // the same record returns 0.
            KeyValuePair<EnmNoiseTypes, long> key = new KeyValuePair<EnmNoiseTypes, long>((EnmNoiseTypes)idMessage, timeBegin);
            lock (m_thisLock)
            {
                if (!m_sent.TryGetValue(key, out payloadCount))
                    return 0;
                m_sent.Remove(key);
            }
            return payloadCount;
        }

        private void startCommand()
        {
            lock (m_thisLock)
            {
                // Each four bytes of the document are one type, read in machine byte order.
                // Trailing bytes short of four are ignored, e.g. a 10-byte document yields two
                // types. An empty document yields none, and selectNext completes the command at
                // once.
                Setting command = m_commands.Peek();
                m_types.Clear();
                for (int i = 0; i + 4 <= command.Document.Length; i += 4)
                    m_types.Add((EnmNoiseTypes)BitConverter.ToUInt32(command.Document, i));
                m_timeEnd = command.TimeEnd;
            }
            selectNext();
        }

        /// <summary>
        /// Reads the next batch of the current type, or reports the command complete and starts the
        /// next one.
        /// </summary>
        private void selectNext()
        {
            Setting command;
            // MAX_TYPE marks that no type is left to read.
            EnmNoiseTypes type = EnmNoiseTypes.MAX_TYPE;
            long timeEnd;
            bool more;
            lock (m_thisLock)
            {
                if (m_commands.Count == 0)
                    return;
                command = m_commands.Peek();
                if (m_types.Count > 0)
                    type = m_types[0];
                else
                    m_commands.Dequeue();
                timeEnd = m_timeEnd;
                more = (m_commands.Count > 0);
            }
            if (type != EnmNoiseTypes.MAX_TYPE)
            {
                // The read runs on the datastore's queue, and selectCompleted continues the chain
                // when it finishes.
                m_datastore.Enqueue(new SelectTemporalDataJob(selectCompleted, type, command.TimeBegin, timeEnd, true, MaxRows));
                return;
            }
            ISendMessage sm = m_sendMessage;
            if (sm != null)
                sm.SendMessage(StreamerConstants.ON_DEMAND_SERVICE_POINT, StreamerConstants.ON_DEMAND_O_COMPLETE_MESSAGE_ID, command.Id.ToByteArray(), MessagePriority.Normal);
            FileLog.WriteLine(this, FileLog.Category.I, "On demand completed " + command.Id.ToString());
            if (more)
                startCommand();
        }

        private void selectCompleted(DatastoreJob job, Queue<TemporalDataEntry> result)
        {
            // One snapshot of the connection is used for the whole batch, since OnDisconnect may
            // clear the field meanwhile. With no connection the chain stops here.
            ISendMessage sm = m_sendMessage;
            if (sm == null)
                return;
            lock (m_thisLock)
            {
                // After Dispose the queue is empty and the batch is dropped.
                if (m_commands.Count == 0)
                    return;
                // An empty batch means the current type is exhausted. The next type is taken, and
                // its bound restarts at the command's TimeEnd.
                if (result.Count == 0)
                {
                    m_types.RemoveAt(0);
                    m_timeEnd = m_commands.Peek().TimeEnd;
                }
                foreach (TemporalDataEntry entry in result)
                {
                    // E.g. a batch with TimeBegin values 900, 850 and 820 sets the bound to 820
                    // for the next read.
                    if (entry.TimeBegin < m_timeEnd)
                        m_timeEnd = entry.TimeBegin;
                    // Recorded before sending, so a commit that arrives for an entry while the
                    // batch is still being sent can already be claimed.
                    m_sent[new KeyValuePair<EnmNoiseTypes, long>(entry.IdChannel, entry.TimeBegin)] = entry.PayloadCount;
                }
            }
            foreach (TemporalDataEntry entry in result)
                send(sm, entry);
            // Continues with the next batch, the next type or the completion.
            selectNext();
        }

        private void send(ISendMessage sm, TemporalDataEntry entry)
        {
            EnmNoiseTypes te = entry.IdChannel;
            uint idMessage = StreamerConstants.MessageIdResend(te);
            // Sound file reports are sent as files through the file sender; all other records go
            // as a segmented message.
            if ((EnmNoiseTypes.SHORT_FILE_REPORT_TYPE == te) || (EnmNoiseTypes.EVENT_FILE_REPORT_TYPE == te))
            {
                EnmSoundFileReport soundFileReport = new EnmSoundFileReport(te, entry.TimeBegin, entry.TimeEnd, entry.Payload);
                m_SendFile.Enqueue(new SendFileJob(
                    StreamerConstants.DATA_SERVICE_POINT,
                    idMessage,
                    soundFileReport.SoundFilePath,
                    MessagePriority.Low,
                    soundFileReport.TimeBegin(),
                    soundFileReport.TimeEnd(),
                    new SendFileJob.FilePrefix { StatusCode = soundFileReport.StatusCode, FileType = soundFileReport.Type },
                    idMessage,
                    0), 10);
                return;
            }
            ushort segmentMessageId;
            lock (m_thisLock)
            {
                // The id in use is taken and the counter advanced. Reaching MAX wraps the counter
                // back to MIN, so MAX itself is never sent.
                segmentMessageId = m_segmentMessageId++;
                if (StreamerConstants.ON_DEMAND_SEGMENT_MESSAGE_ID_MAX == m_segmentMessageId)
                    m_segmentMessageId = StreamerConstants.ON_DEMAND_SEGMENT_MESSAGE_ID_MIN;
            }
            SegmentHeaderMessage header = new SegmentHeaderMessage(StreamerConstants.DATA_SERVICE_POINT, idMessage,
                MessagePriority.Low, segmentMessageId, entry.TimeBegin, entry.TimeEnd, (uint)entry.Payload.Length);
            sm.SendMessage(header);
            int offset = 0;
            // Each segment carries at most SegmentDataSize bytes starting at offset; the last one
            // takes what remains.
            for (ushort segment = 0; segment < header.SegmentCount; segment++)
            {
                int length = Math.Min(SegmentHeaderMessage.SegmentDataSize, entry.Payload.Length - offset);
                sm.SendMessage(new SegmentMessage(StreamerConstants.DATA_SERVICE_POINT, idMessage, MessagePriority.Low,
                    segmentMessageId, segment, entry.Payload, offset, length));
                offset += length;
            }
        }
    }
}
