/*
 * Wraps one realtime ushort value with its begin time. Serialized, it is 2 bytes, or 10 with the
 * time in front. It is a point in time, so TimeEnd equals TimeBegin.
 */
using System.IO;

namespace NMTStreamer
{
    public class EnmRealtimeLeqSpl : EnmReportBase
    {
        private long m_TimeBegin;
        private ushort m_Value;

        public EnmRealtimeLeqSpl(long TimeBegin, ushort Value)
        {
            m_TimeBegin = TimeBegin;
            m_Value = Value;
        }

        // method converts structure to byte array 
        public override byte[] ToByteArray(bool IncludeTime)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    if (IncludeTime)
                    {
                        writer.Write(m_TimeBegin);
                    }
                    writer.Write(m_Value);

                    return ms.ToArray();
                }
            }
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        public override long TimeEnd()
        {
            return m_TimeBegin;
        }
    }
}
