/*
 * Holds a begin time, an end time and a list of noise types, all read-only through properties. The
 * list is stored as passed, not copied, so later changes to it show through TransmissionStatus.
 */
using System.Collections.Generic;

namespace NMTStreamer
{
    internal class Binding
    {
        private long m_timeBegin;
        private long m_timeEnd;
        private List<EnmNoiseTypes> m_TransmissionStatus;

        public Binding(long timeBegin, long timeEnd, List<EnmNoiseTypes> transmissionStatus)
        {
            m_timeBegin = timeBegin;
            m_timeEnd = timeEnd;
            m_TransmissionStatus = transmissionStatus;
        }

        public List<EnmNoiseTypes> TransmissionStatus
        {
            get { return m_TransmissionStatus; }
        }

        public long TimeBegin
        {
            get { return m_timeBegin; }
        }

        public long TimeEnd
        {
            get { return m_timeEnd; }
        }
    }
}
