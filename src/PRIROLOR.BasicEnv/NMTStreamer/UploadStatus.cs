/*
 * Keeps the current upload settings: which noise types may be uploaded, a begin/end time binding,
 * and the Id of the setting last applied. One lock guards every read and write, so callers on
 * different threads see a consistent set. A new setting replaces the old one only when its Id
 * differs from the stored one.
 */
using System;
using System.Collections.Generic;

namespace NMTStreamer
{
    internal interface IUploadStatus
{
    bool GetStatusUpload(EnmNoiseTypes type);
    void GetStatusUploadTypes(ref List<EnmNoiseTypes> types);
    void GetBindingTime(out long TimeBegin, out long TimeEnd);
    bool SetUploadStatus(List<EnmNoiseTypes> types, long TimeBegin, long TimeEnd, Guid Id);
}

    internal class UploadStatus  : IUploadStatus
    {
        private object m_locker;
        private long m_TimeBegin;
        private long m_TimeEnd;
        private List<EnmNoiseTypes> m_UploadTypes;
        private Guid m_Id;

        public UploadStatus()
        {
            m_locker = new object();
            m_TimeBegin = 0;
            m_TimeEnd = 0;
            m_Id = Guid.Empty;
            m_UploadTypes = new List<EnmNoiseTypes>();
            // Until SetUploadStatus is applied, only RESOURCE_INFORMATION_TYPE counts as
            // uploadable and both times are 0.
            m_UploadTypes.Add(EnmNoiseTypes.RESOURCE_INFORMATION_TYPE);
        }

        bool IUploadStatus.GetStatusUpload(EnmNoiseTypes type)
        {
            bool ret = false;

            lock (m_locker)
            {
                ret = m_UploadTypes.Contains(type);
            }

            return ret;
        }

        /// <summary>
        /// Copies the types into the caller's list after clearing it. The caller gets a snapshot
        /// that later Set calls do not change. The list passed in must not be null.
        /// </summary>
        void IUploadStatus.GetStatusUploadTypes(ref List<EnmNoiseTypes> types)
        {
            lock (m_locker)
            {
                types.Clear();

                foreach (EnmNoiseTypes type in m_UploadTypes)
                {
                    types.Add(type);
                }
            }
        }

        /// <summary>
        /// Both times are read under the lock, so the pair always comes from the same Set call.
        /// </summary>
        void IUploadStatus.GetBindingTime(out long TimeBegin, out long TimeEnd)
        {        
            lock (m_locker)
            {
                TimeBegin = m_TimeBegin;
                TimeEnd = m_TimeEnd;                 
            }
        }

        /// <summary>
        /// Returns true and replaces types, times and Id only when Id differs from the stored one.
        /// Repeating the same Id returns false and changes nothing. The types are copied, so the
        /// caller's list can be reused afterwards.
        /// </summary>
        bool IUploadStatus.SetUploadStatus(List<EnmNoiseTypes> types, long TimeBegin, long TimeEnd, Guid Id)
        {
            bool retVal = false;

            lock (m_locker)
            {
                if (Id != m_Id)
                {
                    m_UploadTypes.Clear();
                    foreach (EnmNoiseTypes type in types)
                    {
                        m_UploadTypes.Add(type);
                    }
                    m_TimeBegin = TimeBegin;
                    m_TimeEnd = TimeEnd;
                    m_Id = Id;

                    retVal = true;
                }
            }

            return retVal;
        }
    }
}
