/*
 * Wraps one minute of 16-bit level samples at either half-second or one-second spacing and
 * serializes them as raw Int16 values. The constructor picks the sample step from the noise type,
 * requires 120 or 60 values to match it, and derives TimeEnd from TimeBegin. ToByteArray writes
 * only the values and leaves the times to the accessors.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    public class EnmOneMinuteReport : EnmReportBase
    {
        public static readonly int ValuesPerMinute = 60;
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected Int16[] m_Values;
        /// <summary>
        /// Collection of PNexLTM's dB, Peak or second generation SPL (97 - 160) Calibrated Values at 1 second intervals.
        /// </summary>
        /// <param name="ent">OneMinuteValues object which derives from EnmReportBase</param>
        /// <param name="TimeBegin">Begin time in file time zone</param>
        /// <param name="Values">16 bit numbers</param>
        public EnmOneMinuteReport(EnmNoiseTypes ent, long TimeBegin, Int16[] Values) : base(ent)
        {
            // A null array throws before the type check, so it is reported even when the type is
            // also invalid.
            if (Values == null)
                throw new ArgumentNullException("Values");
            if (ent == EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE)
            {
                // Half-second types need 120 samples, two per second.
                if (ValuesPerMinute * 2 != Values.Length)
                    throw new RankException(ToString() + " type " + ent.ToString() + " values Length " + Values.Length.ToString());
                // In ticks, 600,000,000 (60 s) minus 5,000,000 (0.5 s) puts TimeEnd at TimeBegin +
                // 59.5 s, the start of the last sample.
                m_TimeEnd = TimeBegin + 60 * 10000000 - 5 * 1000000;
            }
            else if (ent == EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE 
                )
            {
                if (ValuesPerMinute != Values.Length)
                    throw new RankException(ToString() + " type " + ent.ToString() + " values Length " + Values.Length.ToString());
                // The same rule with a one-second step: 60 s minus 1 s gives TimeBegin + 59 s.
                m_TimeEnd = TimeBegin + 60 * 10000000 - 1 * 10000000; //1 minute
            }
            else
                throw new ArgumentException(ToString() + " illegal noise type");   

             // Reached only after a type branch accepted the length; the array is stored by
             // reference.
             m_TimeBegin = TimeBegin;
             m_Values = Values;
        }
       

        /// <summary>
        /// Binary object
        /// </summary>
        public override Byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Writes 2 bytes per sample in sample order: 240 bytes for half-second data
                    // and 120 for one-second data.
                    for (int i = 0; i < m_Values.Length; i++)
                    {
                        bw.Write(m_Values[i]);
                    }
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
            return m_TimeEnd;
        }
    }
}
