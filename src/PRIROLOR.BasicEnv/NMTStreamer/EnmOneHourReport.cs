/*
 * Holds one hourly summary of sound levels and turns it into a flat binary record. The constructor
 * accepts only the two hourly report types. It checks that the end time falls on second 59, with
 * milliseconds matching the half-second flag, and that there are exactly 110 distribution bins,
 * before storing every value. ToByteArray writes the bins, then the level metrics and the overload
 * flag, and appends two more floats only for the SWP27 variant. TimeBegin and TimeEnd return the
 * stored tick values, which are not part of the byte record.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    public class EnmOneHourReport : EnmReportBase
    {
        /// <summary>
        /// Fixed bin count for the distribution; the constructor rejects any other length with a
        /// RankException, so ToByteArray writes exactly 110 Int16 values (220 bytes).
        /// </summary>
        public static readonly int DistributionDimension0 = 110;
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected Int16 [] m_Distribution;
        protected float m_OverRangePercentile;
        protected float m_UnderRangePercentile;
        protected float m_StartLevel;
        protected float m_Deviation;
        protected float m_MaxLEQ;
        protected float m_MinLEQ;
        protected float m_MaxSPL;
        protected float m_MinSPL;
        protected float m_MeanLevel;
        protected float m_LeqTotal;
        protected float m_BackgroundLeq;
        protected float m_EventLeq;
        protected bool m_Overload;
        /// <summary>
        /// Every accepted constructor call sets LIeq and Leq2, but only ONE_HOUR_REPORT_SWP27_TYPE
        /// writes them out.
        /// </summary>
        protected float m_LIeq = 0;
        protected float m_Leq2 = 0;

        /// <summary>
        /// Collection of basic real time averages calculated once per hour.
        /// </summary>
        /// <param name="ent">EnmReportBase derived enum type</param>
        /// <param name="HalfSecond">Calculated every half second</param>
        /// <param name="TimeBegin">Begin collection GMT time</param>
        /// <param name="TimeEnd">End collection GMT time</param>
        /// <param name="Distribution">Minute occurences at 110 1/2 dB centered levels</param>
        /// <param name="OverRangePercentile">NoData metric</param>
        /// <param name="UnderRangePercentile">NoData metric</param>
        /// <param name="StartLevel">Uncleared calibration</param>
        /// <param name="Deviation">Uncleared calibration</param>
        /// <param name="MaxLEQ">Averaging metric</param>
        /// <param name="MinLEQ">Averaging metric</param>
        /// <param name="MaxSPL">Averaging metric</param>
        /// <param name="MinSPL">Averaging metric</param>
        /// <param name="MeanLevel">Averaging metric</param>
        /// <param name="LeqTotal">Averaging metric</param>
        /// <param name="BackgroundLeq">Background event excludes noise</param>
        /// <param name="EventLeq">All averaged events</param>
        /// <param name="Overload">Error occurance</param>
        /// <param name="Leq2">Not avialable until 3rd generation</param>
        public EnmOneHourReport(EnmNoiseTypes ent, Boolean HalfSecond, long TimeBegin, long TimeEnd, Int16 [] Distribution, float OverRangePercentile, float UnderRangePercentile,
                float StartLevel, float Deviation, float MaxLEQ, float MinLEQ, float MaxSPL, float MinSPL, float MeanLevel, float LeqTotal, float BackgroundLeq,
                float EventLeq, Boolean Overload, float LIeq, float Leq2) : base(ent)
        {
            // Any other type reaches default and throws, so every instance carries one of the two
            // hourly types.
            switch (ent)
            {
                case EnmNoiseTypes.ONE_HOUR_REPORT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE:
                    // Times are DateTime ticks (100 ns units); an empty or reversed span is
                    // refused.
                    if (TimeBegin >= TimeEnd)
                        throw new ArgumentException(ToString() + " TimeBegin >= TimeEnd");
                    // Tick values outside DateTime's range make this constructor throw
                    // ArgumentOutOfRangeException before the seconds check runs.
                    DateTime dtEnd = new DateTime(TimeEnd, DateTimeKind.Utc);
                    // The end stamp marks the last second of the span: an hour ending at 10:59:59
                    // passes, while 11:00:00 throws.
                    if (dtEnd.Second != 59)
                        throw new ArgumentException(ToString() + "Time End Seconds");
                    // With HalfSecond true the end must be at .500, e.g. 10:59:59.500; with it
                    // false it must be at .000, and anything else throws.
                    if ((HalfSecond && dtEnd.Millisecond != 500) || (!HalfSecond && dtEnd.Millisecond != 0))
                        throw new ArgumentException(ToString() + "Time End Milliseconds");
                    if (DistributionDimension0 != Distribution.Length)
                        throw new RankException(ToString() + " Distribution Length");
                    m_TimeBegin = TimeBegin;
                    m_TimeEnd = TimeEnd;
                    // The array is kept by reference, so changes the caller makes afterwards
                    // appear in ToByteArray.
                    m_Distribution = Distribution;
                    m_OverRangePercentile = OverRangePercentile;
                    m_UnderRangePercentile = UnderRangePercentile;
                    m_StartLevel = StartLevel;
                    m_Deviation = Deviation;
                    m_MaxLEQ = MaxLEQ;
                    m_MinLEQ = MinLEQ;
                    m_MaxSPL = MaxSPL;
                    m_MinSPL = MinSPL;
                    m_MeanLevel = MeanLevel;
                    m_LeqTotal = LeqTotal;
                    m_BackgroundLeq = BackgroundLeq;
                    m_EventLeq = EventLeq;
                    m_Overload = Overload;
                    m_LIeq = LIeq;
                    m_Leq2 = Leq2;
                    break;
                default:
                    throw new ArgumentException(ToString() + " " + ent.ToString());
            }
        }
       

        /// <summary>
        /// Binary object
        /// </summary>
        public override Byte[] ToByteArray()
        {
            // Little-endian layout as BinaryWriter writes it: 110 Int16 bins (220 bytes), 12
            // floats (48 bytes) and one bool byte, 269 bytes in all, or 277 with the two SWP27
            // floats.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    for (int i = 0; i < m_Distribution.Length; i++)
                    {
                        bw.Write(m_Distribution[i]);
                    }
                    bw.Write(m_OverRangePercentile);
                    bw.Write(m_UnderRangePercentile);
                    bw.Write(m_StartLevel);
                    // The floats follow this fixed order, not the constructor's parameter order;
                    // MinLEQ comes before Deviation and MaxLEQ here, so reordering these lines
                    // changes the record.
                    bw.Write(m_MinLEQ);
                    bw.Write(m_MaxSPL);
                    bw.Write(m_MinSPL);
                    bw.Write(m_MeanLevel);
                    bw.Write(m_Deviation);
                    bw.Write(m_MaxLEQ);
                    bw.Write(m_LeqTotal);
                    bw.Write(m_BackgroundLeq);
                    bw.Write(m_EventLeq);
                    bw.Write(m_Overload);
                    // The type stored by the base constructor selects the layout; for
                    // ONE_HOUR_REPORT_TYPE the LIeq and Leq2 values are left out.
                    if (GetEnmNoiseType == EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE)
                    {
                        bw.Write(m_LIeq);
                        bw.Write(m_Leq2);
                    }
                    // ToArray is read inside both using blocks, before the writer and stream are
                    // disposed.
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
