/*
 * Serializes a point-in-time health sample: free disk space, memory use, virtual memory size and
 * thread count. BinaryWriter writes them in little-endian order, optionally preceded by the 8-byte
 * begin time. TimeBegin and TimeEnd both return the begin time.
 */
using System.IO;

namespace NMTStreamer
{
    public class EnmHealthReport : EnmReportBase
    {
        private long m_TimeBegin;
        private uint m_FreeDiskSpaceMB;
        private ushort m_MemoryUsageMB;
        private ushort m_VirtualMemorySizeMB;
        private ushort m_ThreadCount;

        /// <summary>
        /// Free disk space is widened from ushort to the uint field that gets written.
        /// </summary>
        public EnmHealthReport(long TimeBegin, ushort FreeDiskSpaceMB, ushort MemoryUsageMB, ushort VirtualMemoryUsageMB, ushort ThreadCount)
        {
            m_TimeBegin = TimeBegin;
            m_FreeDiskSpaceMB = FreeDiskSpaceMB;
            m_MemoryUsageMB = MemoryUsageMB;
            m_VirtualMemorySizeMB = VirtualMemoryUsageMB;
            m_ThreadCount = ThreadCount;
        }

        // method converts structure to byte array 
        public override byte[] ToByteArray(bool IncludeTime)
        {
            // The layout is uint (4 bytes) followed by three ushorts (2 bytes each), so the result
            // is 10 bytes, or 18 with the time. Readers depend on this order.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    if (IncludeTime)
                    {
                        writer.Write(m_TimeBegin);
                    }

                    writer.Write(m_FreeDiskSpaceMB);
                    writer.Write(m_MemoryUsageMB);
                    writer.Write(m_VirtualMemorySizeMB);
                    writer.Write(m_ThreadCount);

                    // ToArray is taken while the writer is still open. BinaryWriter writes
                    // straight to the stream, so every value is already in ms.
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
