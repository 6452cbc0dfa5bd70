/*
 * Serves requests for one-minute audio recordings over a streamer connection. The connect and
 * disconnect callbacks store or clear the message sender under a lock. Once continuous recording
 * mode is on and a sender exists, one ready message is sent, and it is sent again after each
 * reconnect. A request carries a UTC start time in ticks, which must fall on a whole minute and
 * end at least five seconds in the past. The start time is mapped to a wave file under Sound and
 * queued for sending, and each rejection is answered with an error message when a sender is
 * connected.
 */
using System;
using System.IO;
 
namespace NMTStreamer
{
    internal class AudioOnDemand: IAudioOnDemand, IStreamerNotification, IDisposable
    {
        /// <summary>
        /// Null until OnConnect supplies a sender, and set back to null by OnDisconnect; outgoing
        /// messages are skipped while it is null.
        /// </summary>
        private ISendMessage m_sendMessage;
        private ISendFile    m_SendFile;

        private bool m_disposed;

        private string m_soundStoragePath;

        // records only during Continuous Recording mode
        private volatile bool m_continunousRecordingMode;

        // continuous mode enabled, but ready not sent
        private volatile bool m_readySent;

        private Object m_thisLock;

        public AudioOnDemand(ISendFile sf, string storagePath)
        {
            m_sendMessage = null;
            m_SendFile    = sf;

            // Recordings are looked up below this folder, in one subfolder per day.
            m_soundStoragePath = Path.Combine(storagePath, "Sound");

            m_continunousRecordingMode = false;
            m_readySent = false;

            m_thisLock = new Object();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag, so a second call does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!m_disposed)
            {
                m_disposed = true;
            }
        }

        void IStreamerNotification.OnDisconnect()
        {
            lock(m_thisLock)
            {
                m_sendMessage = null;
                // Clearing the flag makes the next OnConnect announce readiness again to the new
                // peer.
                m_readySent = false;
            }
        }

        void IStreamerNotification.OnConnect(ISendMessage sm)
        {
            lock(m_thisLock)
            {
                m_sendMessage = sm;
                sendReady();
            }
        }

        /// <summary>
        /// Sends the ready message at most once per connection, and only while continuous mode is
        /// on and a sender exists. Otherwise the flag stays false, so a later connect or mode
        /// change sends it.
        /// </summary>
        private void sendReady()
        {
            if(m_continunousRecordingMode && m_readySent == false)
            {
                // Copied to a local so the null check and the send use the same reference.
                ISendMessage sendMsg = m_sendMessage;

                if(sendMsg != null)
                {
                    sendMsg.SendMessage(StreamerConstants.AUDIO_ON_DEMAND_SERVICE_POINT,
                                        StreamerConstants.AUDIO_ON_DEMAND_READY_MESSAGE_ID,
                                        new byte[1],
                                        MessagePriority.Normal);
                    // Set only after the send call returns, so a send that throws leaves it false.
                    m_readySent = true;
                }
            }
        }

        void IAudioOnDemand.ContinuousRecordingMode(bool enabled)
        {
            // Turning the mode off does not reset m_readySent, so re-enabling it on the same
            // connection sends no second ready message.
            m_continunousRecordingMode = enabled;
            sendReady();
        }

        void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
        {
            DateTime timeBegin;
            lock(m_thisLock)
            {
                if(StreamerConstants.AUDIO_ON_DEMAND_SERVICE_POINT == idServicePoint)
                {
                    if(StreamerConstants.AUDIO_ON_DEMAND_REQUEST_MESSAGE_ID == idMessage)
                    {
                        if(m_continunousRecordingMode == false)
                        {
                            sendError(0, EnmStreamerErrorCode.Error_NotContinuousRecordingMode);
                            return;
                        }

                        try
                        {
                            // The payload must start with an 8-byte little-endian Int64 of ticks,
                            // read as UTC, and any further bytes are ignored. A null or shorter
                            // payload, or ticks outside the DateTime range, throws and is answered
                            // with an unexpected-message error.
                            using(MemoryStream ms = new MemoryStream(payload))
                            using(BinaryReader br = new BinaryReader(ms))
                            timeBegin = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
                        }
                        catch
                        {
                            sendError(0, EnmStreamerErrorCode.Error_UnexpectedMessage);
                            return;
                        }

                        // Only whole-minute starts are accepted, matching the one-minute span used
                        // below. For example, 12:34:00 passes, while 12:34:30 leaves 30 seconds of
                        // ticks and is rejected.
                        if(timeBegin.Ticks % TimeSpan.TicksPerMinute != 0)
                        {
                            sendError(timeBegin.Ticks, EnmStreamerErrorCode.Error_UnexpectedTimeBegin);
                            return;
                        }
                        // A start of 12:34:00 maps to 123400.wav inside that day's yyyyMMdd
                        // folder.
                        string sFile = Path.Combine(Path.Combine(m_soundStoragePath, String.Format("{0:yyyyMMdd}", timeBegin)), String.Format("{0:HHmmss}.wav", timeBegin));

                        DateTime timeEnd = timeBegin.AddMinutes(1.0);
                        // The minute must have ended at least five seconds ago, so a start of
                        // 12:34:00 is refused until 12:35:05 UTC.
                        if(DateTime.UtcNow < timeEnd.AddSeconds(5.0)) // still recording or too soon
                        {
                            sendError(timeBegin.Ticks, EnmStreamerErrorCode.Error_TimeTooSoon);
                            return;
                        }

                        // The job carries the file path and the start and end ticks of the
                        // requested minute.
                        SendFileJob job = new SendFileJob(
                            StreamerConstants.AUDIO_ON_DEMAND_SERVICE_POINT,
                            120u,
                            sFile,
                            MessagePriority.Low,
                            timeBegin.Ticks,
                            timeEnd.Ticks,
                            null,
                            StreamerConstants.AUDIO_ON_DEMAND_ERROR_REPONSE_MESSAGE_ID,
                            960044L);

                        // Any result other than Success is reported as a queuing error with the
                        // request's start ticks.
                        SendFileQueueResult_type result = m_SendFile.Enqueue(job, 2);
                        if(result != SendFileQueueResult_type.Success)
                        {
                            sendError(timeBegin.Ticks, EnmStreamerErrorCode.Error_SendFileQueuing);
                        }

                    }
                    else // unknown message
                    {
                        // Any other message id on this service point is rejected; messages for
                        // other service points get no reply.
                        sendError(0, EnmStreamerErrorCode.Error_UnexpectedMessageId);
                    }
                }
            }
        }

        /// <summary>
        /// The error payload is 9 bytes: the 8-byte little-endian start ticks, then the error code
        /// cast to one byte. The ticks are 0 when the request was rejected before its time was
        /// read. The message is dropped when no sender is connected.
        /// </summary>
        private void sendError(long TimeBegin, EnmStreamerErrorCode errorCode)
        {
            ISendMessage sendMsg = m_sendMessage;
            if(sendMsg == null)
            {
                return;
            }

            byte[] payload;
            using(MemoryStream ms = new MemoryStream())
            using(BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(TimeBegin);
                writer.Write((byte)errorCode);
                payload = ms.ToArray();
            }

            sendMsg.SendMessage(StreamerConstants.AUDIO_ON_DEMAND_SERVICE_POINT,
                                    StreamerConstants.AUDIO_ON_DEMAND_ERROR_REPONSE_MESSAGE_ID,
                                    payload,
                                    MessagePriority.Normal);
        }
    }
}
