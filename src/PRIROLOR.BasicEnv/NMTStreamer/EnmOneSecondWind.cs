/*
 * Holds one minute of per-second wind direction and speed readings for the single wind report type
 * and serializes them as two consecutive blocks. The constructor checks the type, null arrays and
 * that each array has exactly 60 entries, then sets TimeEnd 59 seconds after TimeBegin.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    public class EnmOneSecondWind : EnmReportBase
    {
        public static readonly int ValuesPerMinute = 60;
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected Int16[] m_WindDirection;
        protected Int16[] m_WindSpeed;
        
        public EnmOneSecondWind(EnmNoiseTypes ent,long TimeBegin, Int16[] WindDirection, Int16[] WindSpeed) : base(ent)
        {
            if (ent != EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE)
                throw new ArgumentException(ToString() + " illegal noise type");
            if (WindDirection == null)
                throw new ArgumentNullException("WindDirection");
            if (WindDirection.Length != ValuesPerMinute)
                throw new RankException("WindDirection");
            if (WindSpeed == null)
                throw new ArgumentNullException("WindSpeed");
            if (WindSpeed.Length != ValuesPerMinute)
                throw new RankException("WindSpeed");
             m_TimeBegin = TimeBegin;
             // 60 s minus 1 s in 100 ns ticks puts the end at the start of the 60th reading,
             // TimeBegin + 59 s.
             m_TimeEnd = TimeBegin + 60 * 10000000 - 1 * 10000000; //1 minute
             m_WindDirection = WindDirection;
             m_WindSpeed = WindSpeed;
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
                    // All 60 directions come first, then all 60 speeds, 240 bytes in total; the
                    // two arrays are not interleaved.
                    foreach (Int16 val in m_WindDirection)
                    {
                        bw.Write(val);
                    }
                    foreach (Int16 val in m_WindSpeed)
                    {
                        bw.Write(val);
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
