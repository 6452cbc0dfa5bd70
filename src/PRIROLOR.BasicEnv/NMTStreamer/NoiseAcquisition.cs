/*
 * Moves noise measurement reports between a local datastore and a streaming connection. PushData
 * sends realtime levels straight to the realtime service point and queues other reports as insert
 * jobs. The insert callback streams each stored report on the data service point as one message,
 * as a header plus segments, or as a queued file transfer for sound file reports. Commit messages
 * from the data service point become update jobs, whose callback informs the completion handlers
 * and the registered data source. The realtime stop times are shared between the message handler
 * and PushData under one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using MelroRen;

namespace NMTStreamer
{
	internal class NoiseAcquisition : IStreamerNotification, INoiseAcquisition
    {
        ISendMessage m_sendMessage;
        /// <summary>
        /// Handlers are asked in array order by UpdateJobCompleted, and the first one that returns
        /// a positive state decides what the data source is told.
        /// </summary>
        IUpdateCompleteNotification [] m_updateCompleteNotificationArray;
        IDatastore m_datastore;
        IMeasurementUploadStatus m_measurementUploadStatus ;

        IDatasourceNotification m_Datasource;
        ISendFile m_SendFile;

        /// <summary>
        /// Tags the header and all segments of one oversized payload. It is advanced after each
        /// segmented send and reset to MIN on reaching MAX, so MAX itself is never used as a tag.
        /// </summary>
        ushort m_SegmentMessageId;

        /// <summary>
        /// Set by the first LEQ half-second or one-second report so that the start alarm is pushed
        /// only once per instance.
        /// </summary>
        bool m_startUpPushed = false;
        object m_RealTimeLevelStopLock = new object();
        /// <summary>
        /// For each realtime type, the tick time up to which reports are sent without asking the
        /// measurement and upload status again.
        /// </summary>
        SortedList<EnmNoiseTypes, long> m_RealTimeLevelStop = new SortedList<EnmNoiseTypes, long>();

        public NoiseAcquisition(IUpdateCompleteNotification [] ucnArray, IDatastore ds, IMeasurementUploadStatus us, ISendFile sn)
        {
            m_sendMessage = null;
            m_updateCompleteNotificationArray = ucnArray;
            m_datastore = ds;
            m_measurementUploadStatus = us;
            m_Datasource = null;
            m_SendFile = sn;
            m_SegmentMessageId = StreamerConstants.NOISE_ACQUISITION_SEGMENT_MESSAGE_ID_MIN;

            // Each realtime type needs an entry because PushData reads it with the indexer, which
            // throws for a missing key. A start value of 0 forces a status check on the first
            // report with a positive time.
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_LEQ, 0);
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_LEQ2, 0);
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_SPL, 0);
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_SPL2, 0);
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_LPEAK, 0);
            m_RealTimeLevelStop.Add(EnmNoiseTypes.REALTIME_LIEQ, 0);
        }

        #region IStreamerNotification
        void IStreamerNotification.OnDisconnect()
        {
            // Clearing the sender makes later sends skip silently through their null checks.
            m_sendMessage = null;
         }

        void IStreamerNotification.OnConnect(ISendMessage sm)
        {
            m_sendMessage = sm ;
         }
        void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
        {
            //only receive from 'commit channel' that is data service point
            if (StreamerConstants.DATA_SERVICE_POINT == idServicePoint)
            {
                // Only a commit whose State is 1 produces an update job. Any other state is only
                // logged with its state string.
                CommitMessage commit = new CommitMessage(payload, idMessage, idServicePoint);
                if (1 == commit.State)
                {
                    //data channel
                    if (Enum.IsDefined(typeof(EnmNoiseTypes), (int)idMessage))
                    {
                        // The job's completion runs UpdateJobCompleted, which passes the commit on
                        // to the notification handlers and the data source.
                        m_datastore.Enqueue(new UpdateTemporalDataJob(new JobCompleted(UpdateJobCompleted),
                                                                      (EnmNoiseTypes)commit.IdMessage, commit.TimeBegin, idServicePoint));
                    }
                    else
                    {
                        // An id outside EnmNoiseTypes is only logged and no job is queued.
                        FileLog.WriteLine(this, FileLog.Category.E, "Unknown channel " + idMessage.ToString());
                    }
                }
                else
                {
                    FileLog.WriteLine(this, FileLog.Category.E, String.Format("CommitMessage {0} channel {1} begin {2}",
                                                                              commit.GetStateString, idMessage, commit.TimeBegin));
                }
            }
            else if ((StreamerConstants.REALTIME_SERVICE_POINT == idServicePoint) && (8 == payload.Length))
            {
                lock (m_RealTimeLevelStopLock)
                {
                    // The 8-byte payload is read as a tick timestamp in BitConverter's machine
                    // byte order.
                    long timeStamp = BitConverter.ToInt64(payload, 0);
                    EnmNoiseTypes realTime = (EnmNoiseTypes)idMessage;
                    // Ids that are not realtime types are ignored.
                    if (EnmReportBase.IsRealtime(realTime))
                    {
                        // The peer's timestamp replaces the stop time only while measuring is on
                        // at that time, so the window can be shortened as well as extended.
                        if (m_measurementUploadStatus.GetMeasurementStatus(timeStamp, realTime))
                            m_RealTimeLevelStop[realTime] = timeStamp;
                    }
                }
            }
        }
        #endregion
        #region INoiseAcquisition
        /// <summary>
        /// Dispatches by noise type. Derived reports (sound file reports and the start alarm) are
        /// fed back through this same method, so they take their own case.
        /// </summary>
        void INoiseAcquisition.PushData(EnmReportBase EnmData)
        {
            switch (EnmData.GetEnmNoiseType)
            {
                case EnmNoiseTypes.REALTIME_LEQ:
                case EnmNoiseTypes.REALTIME_SPL:
                case EnmNoiseTypes.REALTIME_LPEAK:
                case EnmNoiseTypes.REALTIME_LEQ2:
                case EnmNoiseTypes.REALTIME_SPL2:
                case EnmNoiseTypes.REALTIME_LIEQ:
                    lock (m_RealTimeLevelStopLock)
                    {
                        // A report inside the open window is sent directly. Otherwise both
                        // statuses must hold, and the window is reopened for 10 minutes, i.e.
                        // 6,000,000,000 ticks: with TimeBegin T, reports up to T+10 min pass
                        // unchecked.
                        if (m_RealTimeLevelStop[EnmData.GetEnmNoiseType] < EnmData.TimeBegin())
                        {
                            if (m_measurementUploadStatus.GetMeasurementStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                            {
                                if (m_measurementUploadStatus.GetUploadStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                                    m_RealTimeLevelStop[EnmData.GetEnmNoiseType] = EnmData.TimeBegin() + TimeSpan.TicksPerMinute * 10;
                                else
                                    return;
                            }
                            else
                                return;
                        }
                    }
                    {
                        // The sender is copied to a local so that a concurrent OnDisconnect cannot
                        // null it between the check and the call.
                        ISendMessage sm = m_sendMessage;
                        if (sm != null)
                            sm.SendMessage(StreamerConstants.REALTIME_SERVICE_POINT, (uint)EnmData.GetEnmNoiseType, EnmData.ToByteArray(), MessagePriority.High);
                    }
                    break;

                // Event reports are stored only while measuring. The cast requires the object to
                // be an EnmNoiseEventReport and throws otherwise.
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE:
                    if (m_measurementUploadStatus.GetMeasurementStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                    {
                        m_datastore.Enqueue(new InsertTemporalDataJob(new JobCompleted(InsertJobCompleted), EnmData.GetEnmNoiseType,
                                                                      EnmData.TimeBegin(), EnmData.TimeEnd(), EnmData.ToByteArray()));
                        EnmNoiseEventReport enr = (EnmNoiseEventReport)EnmData;
                        if (enr.SoundFilePath != null)
                        {
                            // The file report spans from the event's begin to the sound file's
                            // end. Its type has no case of its own, so it is stored through the
                            // default branch and later sent as a file by InsertJobCompleted.
                            EnmSoundFileReport fileReport = new EnmSoundFileReport(
                                EnmNoiseTypes.EVENT_FILE_REPORT_TYPE,
                                enr.TimeBegin(),
                                enr.SoundFileTimeEnd,
                                0, 1,
                                enr.SoundFilePath);
                            ((INoiseAcquisition)this).PushData(fileReport);
                        }
                    }
                    break;

                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE:
                    if (m_measurementUploadStatus.GetMeasurementStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                    {
                        m_datastore.Enqueue(new InsertTemporalDataJob(new JobCompleted(InsertJobCompleted), EnmData.GetEnmNoiseType,
                                                                      EnmData.TimeBegin(), EnmData.TimeEnd(), EnmData.ToByteArray()));
                        // Same flow as for half-second events, but the cast requires an
                        // EnmNoiseEventSpectraReport.
                        EnmNoiseEventSpectraReport enr = (EnmNoiseEventSpectraReport)EnmData;
                        if (enr.SoundFilePath != null)
                        {
                            EnmSoundFileReport fileReport = new EnmSoundFileReport(
                                EnmNoiseTypes.EVENT_FILE_REPORT_TYPE,
                                enr.TimeBegin(),
                                enr.SoundFileTimeEnd,
                                0, 1,
                                enr.SoundFilePath);
                            ((INoiseAcquisition)this).PushData(fileReport);
                        }
                    }
                    break;

                case EnmNoiseTypes.SHORT_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
                    if (m_measurementUploadStatus.GetMeasurementStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                    {
                        m_datastore.Enqueue(new InsertTemporalDataJob(new JobCompleted(InsertJobCompleted), EnmData.GetEnmNoiseType,
                                                                      EnmData.TimeBegin(), EnmData.TimeEnd(), EnmData.ToByteArray()));
                        // Short reports produce a SHORT_FILE_REPORT_TYPE file report, which
                        // InsertJobCompleted also routes to the file sender.
                        EnmShortReport enr = (EnmShortReport)EnmData;
                        if (enr.SoundFilePath != null)
                        {
                            EnmSoundFileReport fileReport = new EnmSoundFileReport(
                                EnmNoiseTypes.SHORT_FILE_REPORT_TYPE,
                                enr.TimeBegin(),
                                enr.SoundFileTimeEnd,
                                0, 1,
                                enr.SoundFilePath);
                            ((INoiseAcquisition)this).PushData(fileReport);
                        }
                    }
                    break;

                default:
                    // The start alarm is pushed before this report is queued, so its insert job is
                    // ahead in the datastore queue. It is stored via the default branch only if
                    // measuring is on at that time.
                    if (EnmData.GetEnmNoiseType == EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE || EnmData.GetEnmNoiseType == EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE)
                        if (!m_startUpPushed)
                        {
                            m_startUpPushed = true;
                            EnmAlarmReport alarm = new EnmAlarmReport(EnmNoiseTypes.START_ALARM_REPORT_TYPE, EnmData.TimeBegin(), false);
                            ((INoiseAcquisition)this).PushData(alarm);
                        }

                    if (m_measurementUploadStatus.GetMeasurementStatus(EnmData.TimeBegin(), EnmData.GetEnmNoiseType))
                    {
                        m_datastore.Enqueue(new InsertTemporalDataJob(new JobCompleted(InsertJobCompleted), EnmData.GetEnmNoiseType,
                                                                      EnmData.TimeBegin(), EnmData.TimeEnd(), EnmData.ToByteArray()));
                    }
                    break;
            }

        }
        #endregion

        /// <summary>
        /// Builds the layout: an 8-byte TimeBegin, then an 8-byte TimeEnd for channels that include
        /// it, then the report bytes. For example, 100 report bytes give 116 bytes with TimeEnd and
        /// 108 without.
        /// </summary>
        byte[] prepareStreamPayload(InsertTemporalDataJob insertJob)
        {
            byte[] payload;
            if (EnmReportBase.IncludeTimeEnd(insertJob.IdChannel))
            {
                payload = new byte[16 + insertJob.Payload.Length];
                Array.Copy(BitConverter.GetBytes(insertJob.TimeBegin), 0, payload, 0, 8);
                Array.Copy(BitConverter.GetBytes(insertJob.TimeEnd), 0, payload, 8, 8);
                Array.Copy(insertJob.Payload, 0, payload, 16, insertJob.Payload.Length);
            }
            else
            {
                payload = new byte[8 + insertJob.Payload.Length];
                Array.Copy(BitConverter.GetBytes(insertJob.TimeBegin), 0, payload, 0, 8);
                Array.Copy(insertJob.Payload, 0, payload, 8, insertJob.Payload.Length);
            }
            return payload;
        }
		void SettingDeleteJobCompleted(DatastoreJob job)
		{
			DeleteSettingJob del = (DeleteSettingJob) job ;
			FileLog.WriteLine(this, FileLog.Category.I, String.Format("Deleted resource settings with id<>{0} and type={1}", del.Id, del.Type));
		}
		/// <summary>
		/// After a resource setting is stored, queues a delete keyed on its new id and type. The
		/// delete callback's log describes this as removing settings whose id differs.
		/// </summary>
		void SettingInsertJobCompleted(DatastoreJob job)
		{
			InsertSettingJob c = (InsertSettingJob) job ;
			m_datastore.Enqueue(new DeleteSettingJob(new JobCompleted(SettingDeleteJobCompleted), c.Id, c.Type, false)) ;
		}

        /// <summary>
        /// Runs after a report is stored. It throws ArgumentException for an undefined channel and
        /// streams the report only if upload is on at its TimeBegin.
        /// </summary>
        void InsertJobCompleted(DatastoreJob job)
        {
            InsertTemporalDataJob insertJob = (InsertTemporalDataJob)job;
            if (!Enum.IsDefined(typeof(EnmNoiseTypes), (int)insertJob.IdChannel))
                throw new ArgumentException("EnmNoiseTypes");

            EnmNoiseTypes te = insertJob.IdChannel;

			// Resource information is also kept as a setting under a fresh Guid, regardless of the
			// upload status.
			if (te == EnmNoiseTypes.RESOURCE_INFORMATION_TYPE)
				m_datastore.Enqueue(new InsertSettingJob (new JobCompleted(SettingInsertJobCompleted), Guid.NewGuid(), StreamerConstants.RESOURCE_SETTING_TYPE, insertJob.TimeBegin, insertJob.TimeEnd, insertJob.Payload)) ;

            if (m_measurementUploadStatus.GetUploadStatus(insertJob.TimeBegin, te))
            {
                if ((EnmNoiseTypes.SHORT_FILE_REPORT_TYPE == te) ||
                    (EnmNoiseTypes.EVENT_FILE_REPORT_TYPE == te))
                {
                    // The file report is rebuilt from the stored bytes to recover the path, status
                    // code and type for the file prefix.
                    EnmSoundFileReport soundFileReport = new EnmSoundFileReport(te, insertJob.TimeBegin, insertJob.TimeEnd, insertJob.Payload);
                    SendFileJob sendFileJob = new SendFileJob(
						StreamerConstants.DATA_SERVICE_POINT,
						StreamerConstants.MessageIdResend(te),
						soundFileReport.SoundFilePath,
						MessagePriority.Low,
						soundFileReport.TimeBegin(),
						soundFileReport.TimeEnd(),
						new SendFileJob.FilePrefix { StatusCode = soundFileReport.StatusCode, FileType = soundFileReport.Type },
						StreamerConstants.MessageIdResend(te),
						0);
                    m_SendFile.Enqueue(sendFileJob, 10);
                }
                else
                {
                    // Only payloads larger than one segment are split. The segmented path carries
                    // the times in the header instead of prefixing them as prepareStreamPayload
                    // does.
                    if (insertJob.Payload.Length > SegmentHeaderMessage.SegmentDataSize)
                    {
                        ushort Segments = 0 ;
                        _SendHeader(insertJob, ref Segments, m_SegmentMessageId);
                        _SendSegments(insertJob, Segments, m_SegmentMessageId);

                        // The tag changes only after a segmented send, so consecutive large
                        // payloads get distinct tags until the range wraps.
                        m_SegmentMessageId++ ;
                        if (StreamerConstants.NOISE_ACQUISITION_SEGMENT_MESSAGE_ID_MAX == m_SegmentMessageId)
                            m_SegmentMessageId = StreamerConstants.NOISE_ACQUISITION_SEGMENT_MESSAGE_ID_MIN;
                    }
                    else
                    {
                        byte[] payload = prepareStreamPayload(insertJob);
                        ISendMessage sm = m_sendMessage;
                        if (sm != null)
                            sm.SendMessage(StreamerConstants.DATA_SERVICE_POINT, (uint)insertJob.IdChannel, payload, MessagePriority.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// The header is built even when disconnected. Segments receives the count that the header
        /// computes from the payload length.
        /// </summary>
        void _SendHeader(InsertTemporalDataJob job, ref ushort Segments, ushort SegmentMessageId)
        {
            SegmentHeaderMessage m = new SegmentHeaderMessage(StreamerConstants.DATA_SERVICE_POINT, StreamerConstants.MessageIdResend(job.IdChannel),
                MessagePriority.Low, SegmentMessageId, job.TimeBegin, job.TimeEnd, (uint)job.Payload.Length );

            Segments = m.SegmentCount;
            ISendMessage sm = m_sendMessage;
                if (sm != null)
                      sm.SendMessage(m);
        }


        void _SendSegments(InsertTemporalDataJob job, ushort Segments, ushort SegmentMessageId)
        {
            //send all segments
            int payloadOfs = 0;
            ushort currentSegment = 0;
            // Walks the payload in steps of SegmentDataSize, numbering segments from 0.
            while (payloadOfs < job.Payload.Length)
            {
                int payloadLeft = SegmentHeaderMessage.SegmentDataSize;
                // Only the final short piece uses the remainder. With a size of 1000 and 2500
                // bytes, the pieces are 1000, 1000 and 500. An exact multiple keeps full-size
                // pieces, so the length is never 0.
                if (payloadOfs + SegmentHeaderMessage.SegmentDataSize > job.Payload.Length)
                    payloadLeft = job.Payload.Length % SegmentHeaderMessage.SegmentDataSize;

                SegmentMessage m = new SegmentMessage(StreamerConstants.DATA_SERVICE_POINT,
                                                      StreamerConstants.MessageIdResend(job.IdChannel), MessagePriority.Low, SegmentMessageId, 
                                                      currentSegment, 
                                                      job.Payload, payloadOfs, payloadLeft);
                ISendMessage sm = m_sendMessage;
                if (sm != null)
                    sm.SendMessage(m);
                else
                    break;

                payloadOfs += SegmentHeaderMessage.SegmentDataSize;
                currentSegment++;
            }
        }

        /// <summary>
        /// The data source and handler array are read once into locals. Null handlers are skipped,
        /// and the loop stops at the first positive state, which is reported with the upload status
        /// at the current UTC time.
        /// </summary>
        void UpdateJobCompleted(DatastoreJob job)
        {
            UpdateTemporalDataJob updateJob = (UpdateTemporalDataJob)job;
            IDatasourceNotification ds = m_Datasource;
            IUpdateCompleteNotification[] ucnArray = m_updateCompleteNotificationArray;
            if (ucnArray == null)
                return;
            int messageState = 0 ;
            foreach (IUpdateCompleteNotification ucn in ucnArray)
            {
                if (ucn != null)
                {
                    messageState = ucn.Completed(updateJob.ServicePoint, (uint)updateJob.IdChannel, updateJob.TimeBegin);
                    if (messageState > 0)
                    {
                        if (ds != null)
                            ds.DataStatus(updateJob.IdChannel, messageState, 0, m_measurementUploadStatus.GetUploadStatus(DateTime.UtcNow.Ticks, updateJob.IdChannel));
                        break;
                    }
                }
            }

            // After the loop, messageState holds the last handler's value. State 1 is reported
            // when that value is 0, and nothing is reported when it is negative.
            if ((0 == messageState) && (ds != null))
                ds.DataStatus(updateJob.IdChannel, 1, 0, m_measurementUploadStatus.GetUploadStatus(DateTime.UtcNow.Ticks, updateJob.IdChannel));

            // LastCommit is not reached when the handler array is null, because of the early
            // return.
            if (ds != null)
                ds.LastCommit();
        }

        /// <summary>
        /// The data source can be swapped at any time. UpdateJobCompleted reads it once per job, so
        /// a job uses the source current at its start.
        /// </summary>
        public void RegisterDatasource(IDatasourceNotification ds)
        {
            m_Datasource = ds;
        }

        public void UnregisterDatasource()
        {
            m_Datasource = null;
        }
    }
}
