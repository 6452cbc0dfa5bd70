/*
 * Holds one time-sync result, a deviation stored as a long and a latency as an int, for
 * TIMESYNC_REPORT_TYPE only, and serializes just those two numbers.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    /// <summary>
    /// Represents a PNexLTM time sync. report.
    /// </summary>
    public class EnmTimeSyncReport : EnmReportBase
    {
        protected long m_TimeBegin;
        protected long m_Deviation;
        protected Int32 m_Latency;

        public EnmTimeSyncReport(EnmNoiseTypes ent, long TimeBegin, long Deviation, int Latency) : base(ent)
        {
            if (ent != EnmNoiseTypes.TIMESYNC_REPORT_TYPE)
                throw new ArgumentException(ToString() + " " + ent.ToString());
            m_TimeBegin = TimeBegin;
            m_Deviation = Deviation;
            m_Latency = Latency;
        }

        /// <summary>
        /// XmlP binary object.
        /// </summary>
        public override Byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Writes 12 bytes: an 8-byte deviation, then a 4-byte latency; the begin time
                    // is kept only for the accessors.
                    bw.Write(m_Deviation);
                    bw.Write(m_Latency);
                    return ms.ToArray();
                }
            }
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        /// <summary>
        /// The report is a point in time, so the end equals the begin.
        /// </summary>
        public override long TimeEnd()
        {
            return m_TimeBegin;
        }
    }
}
