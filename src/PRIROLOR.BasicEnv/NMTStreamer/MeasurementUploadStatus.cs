/*
 * Holds the current set of device settings and answers whether a noise type should be uploaded or
 * measured at a given time. SetStatus rebuilds two lists under one lock: settings keyed by Id, and
 * Ids keyed by TimeBegin with the newest first. Each lookup walks the time list and uses the first
 * setting that began at or before the requested time. A few types always answer true, and a time
 * earlier than every setting answers false.
 */
using System;
using System.Collections.Generic;

namespace NMTStreamer
{
    class MeasurementUploadStatus : IMeasurementUploadStatus
    {
        Object m_locker;

        SortedList<Guid, MeasurementUploadSetting> m_measurementUploadSettingsById;
        SortedList<long, Guid> m_measurementUploadSettingsByTimeBegin;
        public MeasurementUploadStatus()
        {
            m_locker = new object();

            m_measurementUploadSettingsById = new SortedList<Guid, MeasurementUploadSetting>();

            // The reversed comparer puts the latest TimeBegin first, so a forward scan meets the
            // most recent setting already in effect before any older one.
            m_measurementUploadSettingsByTimeBegin = new SortedList<long, Guid>(new MostRecentTicksFirstComparer());
        }

        bool IMeasurementUploadStatus.GetUploadStatus(long timeBegin, EnmNoiseTypes type)
        {
            lock (m_locker)
            {
                switch (type)
                {
                    case EnmNoiseTypes.SETUP_RESULT_TYPE:
                    case EnmNoiseTypes.RESOURCE_INFORMATION_TYPE:
                        return true;
                }
                // For example, settings beginning at ticks 100 and 200 are visited as 200, then
                // 100. A query at 150 skips 200 and uses the setting from 100, while a query at 50
                // matches neither and returns false.
                foreach (KeyValuePair<long, Guid> settingEntry in m_measurementUploadSettingsByTimeBegin)
                {
                    if (settingEntry.Key <= timeBegin)
                    {
                        return m_measurementUploadSettingsById[settingEntry.Value].GetUploadStatus(type);
                    }
                }
            }
            return false;
        }
        bool IMeasurementUploadStatus.GetMeasurementStatus(long timeBegin, EnmNoiseTypes type)
        {
            lock (m_locker)
            {
                switch (type)
                {
                    case EnmNoiseTypes.SETUP_RESULT_TYPE:
                    case EnmNoiseTypes.REALTIME_LEQ://required for realtime
                    case EnmNoiseTypes.REALTIME_SPL://required for realtime
                    case EnmNoiseTypes.REALTIME_LPEAK://required for realtime
                    case EnmNoiseTypes.RESOURCE_INFORMATION_TYPE://required for user notification
                    case EnmNoiseTypes.REALTIME_LEQ2://OLD FIRMWARE required for realtime user notification
                    case EnmNoiseTypes.REALTIME_SPL2://OLD FIRMWARE required for realtime user notification
                    case EnmNoiseTypes.REALTIME_LIEQ://OLD FIRMWARE required for realtime user notification
                        return true;
                }
                foreach (KeyValuePair<long, Guid> settingEntry in m_measurementUploadSettingsByTimeBegin)
                {
                    if (settingEntry.Key <= timeBegin)
                    {
                        return m_measurementUploadSettingsById[settingEntry.Value].GetMeasurementStatus(type);
                    }
                }
            }
            return false;
        }
        MeasurementUploadSetting IMeasurementUploadStatus.GetCurrent()
        {
            MeasurementUploadSetting ret = null;
            lock (m_locker)
            {
                // Same newest-first scan, using the current UTC time as the query; the result
                // stays null when no setting has begun yet.
                long now = DateTime.UtcNow.Ticks;
                foreach (KeyValuePair<long, Guid> settingEntry in m_measurementUploadSettingsByTimeBegin)
                {
                    if (settingEntry.Key <= now)
                    {
                        ret = m_measurementUploadSettingsById[settingEntry.Value];
                        break;
                    }
                }
            }

            return ret;
        }

        SortedList<long, Guid> IMeasurementUploadStatus.GetIds()
        {
            // The copy is filled under the lock, so the caller can enumerate it while SetStatus
            // swaps in new live lists.
            SortedList<long, Guid> ids = new SortedList<long,Guid>(new MostRecentTicksFirstComparer());
            lock (m_locker)
            {
                foreach (KeyValuePair<long, Guid> entry in m_measurementUploadSettingsByTimeBegin)
                {
                    ids.Add(entry.Key, entry.Value);
                }
            }
            return ids;
        }

        void IMeasurementUploadStatus.SetStatus(Queue<Setting> list)
        {
            lock (m_locker)
            {
                // Fresh lists replace the old ones, so settings missing from the queue are
                // dropped. Holding the lock keeps lookups from seeing a half-built pair.
                m_measurementUploadSettingsById = new SortedList<Guid, MeasurementUploadSetting>();
                m_measurementUploadSettingsByTimeBegin = new SortedList<long, Guid>(new MostRecentTicksFirstComparer());

                foreach (Setting setting in list)
                {
                    try
                    {
                        // A repeated TimeBegin makes this Add throw, and the setting is skipped. A
                        // repeated Id throws on the next line, after its time entry was added.
                        // Either way the error is logged and the loop continues.
                        m_measurementUploadSettingsByTimeBegin.Add(setting.TimeBegin, setting.Id);
                        m_measurementUploadSettingsById.Add(setting.Id, new MeasurementUploadSetting(setting.Id, setting.Type, setting.TimeBegin, setting.TimeEnd, setting.Document));
                    }
                    catch (ArgumentException ex)
                    {
                        FileLog.WriteLine(this, FileLog.Category.E, "SetStatus " + ex.Message);
                    }
                }
            }
        }
    }
}
