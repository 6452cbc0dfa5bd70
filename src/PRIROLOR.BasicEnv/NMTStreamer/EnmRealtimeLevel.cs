/*
 * Holds a single timestamped 16-bit level for one of the six real-time types that
 * EnmReportBase.IsRealtime accepts, and serializes it as the time followed by the value.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    /// <summary>
    /// Represents a PNexLTM realtime data object, built smothly.
    /// </summary>
    public class EnmRealtimeLevel : EnmReportBase
    {
        protected long m_TimeBegin;
        protected Int16 m_Value;
        public EnmRealtimeLevel(EnmNoiseTypes ent, long TimeBegin, Int16 Value) : base(ent)
        {
            if (!IsRealtime(ent))
                throw new ArgumentException(ToString() + " " + ent.ToString() + " is not a valid real time data type");
            m_TimeBegin = TimeBegin;
            m_Value = Value;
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
                    // Unlike the report classes, this record includes the timestamp: 8 bytes of
                    // ticks, then 2 bytes of value, 10 bytes in all.
                    bw.Write(m_TimeBegin);
                    bw.Write(m_Value);
                    return ms.ToArray();
                }
            }
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        /// <summary>
        /// A single reading has no span, so the end equals the begin.
        /// </summary>
        public override long TimeEnd()
        {
            return m_TimeBegin;
        } 
    }
}
