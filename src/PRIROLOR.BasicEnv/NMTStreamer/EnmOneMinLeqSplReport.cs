/*
 * Holds one minute of LEQ or SPL data as 120 half-second short values with a begin time. The
 * length is checked on construction, and the values are serialized in order after an optional
 * 8-byte time.
 */
using System;
using System.IO;
namespace NMTStreamer
{
    public class EnmOneMinLeqSplReport : EnmReportBase
    {
        private long m_TimeBegin;
        private short[] m_HalfSecondValues;
        public static readonly int ValueSize = 120;

        public EnmOneMinLeqSplReport(long TimeBegin, short[] HalfSecondValues)
        {
            // A null array throws ArgumentNullException; any length other than 120 throws
            // ArgumentException.
            if (HalfSecondValues == null)
            {
                throw new System.ArgumentNullException("HalfSecondValues");
            }

            if (ValueSize != HalfSecondValues.Length)
            {
                throw new System.ArgumentException("HalfSecondValues Length");
            }

            m_TimeBegin = TimeBegin;
            // The caller's array is kept, not copied, so changes made to it later show up in
            // ToByteArray.
            m_HalfSecondValues = HalfSecondValues;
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

                    // 120 shorts give 240 bytes, or 248 with the time.
                    for (int i = 0; i < m_HalfSecondValues.Length; i++)
                    {
                        writer.Write(m_HalfSecondValues[i]);
                    }

                    return ms.ToArray();
                }
            }
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        /// <summary>
        /// End is the start of the last half second value: begin + 59.5 s.
        /// </summary>
        public override long TimeEnd()
        {
            // The int product 600,000,000 minus 5,000,000 gives 595,000,000 ticks. That fits in
            // int before it is added to the long begin time.
            return m_TimeBegin + 60 * 10000000 - 5 * 1000000;
        }
    }
}
