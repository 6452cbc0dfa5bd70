/*
 * Holds one minute of band levels, one row per time step and one column per frequency band, for
 * third-octave or octave spectra at half-second or one-second spacing. The constructor checks the
 * row count against the step (120 or 60) and the column count against the band set (33 or 11),
 * then derives TimeEnd. ToByteArray flattens the grid row by row into Int16 values.
 */
using System;
using System.Linq;
using System.IO;

namespace NMTStreamer
{
    public class EnmSpectraReport : EnmReportBase
    {
        public static readonly int ValuesPerMinute = 60;
        /// <summary>
        /// Third-octave band count; octave reports use a third of it, 33 / 3 = 11 columns.
        /// </summary>
        public static readonly int OneThirdOctaveArrayDimension1 = 33;
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected Int16 [,] m_SpectraValues;
        /// <summary>
        /// Collection of PNexLTM's THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE, etc reports.
        /// </summary>
        /// <param name="ent">OneMinuteValues object which derives from EnmReportBase</param>
        /// <param name="TimeBegin">Begin time in file time zone</param>
        /// <param name="SpectraValues">Second dimension with count 33</param>
        public EnmSpectraReport(EnmNoiseTypes ent, long TimeBegin, Int16 [,] SpectraValues) : base(ent)
        {
            // Null is rejected before the type checks, so GetLength below never runs on a null
            // array.
            if (SpectraValues == null)
                throw new ArgumentNullException(ToString() + " SpectraValues");
            if (ent == EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE)
            {
                // Half-second spacing means two rows per second, 120 rows for the minute.
                if (ValuesPerMinute * 2 != SpectraValues.GetLength(0))
                    throw new RankException(ToString() + " SpectraValues dimension 0");
                if (ent == EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE)
                {
                    if (OneThirdOctaveArrayDimension1 != SpectraValues.GetLength(1))
                        throw new RankException(ToString() + " SpectraValues dimension 1");
                }
                else
                {
                    // Integer division gives 11, the octave column count.
                    if (OneThirdOctaveArrayDimension1/3 != SpectraValues.GetLength(1))
                        throw new RankException(ToString() + " SpectraValues dimension 1");
                }
                // The end is the start of the last row: 60 s minus 0.5 s in ticks, TimeBegin +
                // 59.5 s.
                m_TimeEnd = TimeBegin + 60 * 10000000 - 5 * 1000000;
            }
            else if (ent == EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE ||
                ent == EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE)
            {
                if (ValuesPerMinute != SpectraValues.GetLength(0))
                    throw new RankException(ToString() + " SpectraValues dimension 0");
                if (ent == EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE)
                {
                    if (OneThirdOctaveArrayDimension1 != SpectraValues.GetLength(1))
                        throw new RankException(ToString() + " SpectraValues dimension 1");
                }
                else
                {
                    if (OneThirdOctaveArrayDimension1/3 != SpectraValues.GetLength(1))
                        throw new RankException(ToString() + " SpectraValues dimension 1");
                }
                
                // One-second rows end 59 s after TimeBegin.
                m_TimeEnd = TimeBegin + 60 * 10000000 - 1 * 10000000; //1 minute
            }
            else
                throw new ArgumentException(ToString() + " " + ent.ToString() + " is an invalid type");   

             m_TimeBegin = TimeBegin;
             m_SpectraValues = SpectraValues;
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
                    // The grid is written row-major: all bands of one time step, then the next
                    // step. A half-second third-octave grid gives 120 × 33 × 2 = 7,920 bytes, and
                    // a one-second octave grid gives 60 × 11 × 2 = 1,320.
                    for (int i = 0; i < m_SpectraValues.GetLength(0); i++)
                    {
                        for (int j = 0; j < m_SpectraValues.GetLength(1); j++)
                        {
                            bw.Write(m_SpectraValues[i,j]);
                        }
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
