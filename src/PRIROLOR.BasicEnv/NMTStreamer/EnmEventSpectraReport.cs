/*
 * Holds one checked event-spectra report and turns it into a variable-length little-endian binary
 * record. The constructor sets the row capacity from HalfSecond (181 rows, or 361 when true). It
 * checks the level and spectra arrays against that capacity and against the 33-value spectrum
 * width. It ties SpectraValueCount to NoiseLevelsLength or to 1, depending on IsCompleteSpectra,
 * then stores the arguments as given. ToByteArray writes a fixed header, then only the used part
 * of the level and spectra arrays, so the record grows with NoiseLevelsLength.
 */
using System;
using System.Linq;
using System.IO;
using NMTStreamer;

namespace NMTStreamer
{
    ///<summary>
    ///Report with event level and spectra data, semi-real time level data and weather data;
    ///</summary>
    public class EnmEventSpectraReport : EnmReportBase
    {
        protected Int64 m_TimeBegin, m_TimeEnd, m_MaxTimeSPL;
        protected float m_MaxSPL;
        protected Int64 m_MaxTimeLeq;
        protected float m_MaxLeq;
        protected bool m_HalfSecond;
        protected Int16 m_MinDuration, m_EndDuration, m_MaxDuration;
        protected bool m_RmsTrigger;
        protected float m_SETL;
        /// <summary>
        /// Size of the <see cref="m_LeqEventSpectra"/> array.
        /// </summary>
        public static readonly int LeqEventSpectraDimension0 = 33;//Octave spectra dimension
        /// <summary>
        /// Holds exactly 33 values, and ToByteArray writes all of them.
        /// </summary>
        protected Int16[] m_LeqEventSpectra;
        protected float m_EPNL;
        protected Int16 m_T10;
        protected float m_SelTG, m_SelT10, m_LeqTg;
        /// <summary>
        /// This is the index of the last used entry in m_NoiseLevels, not a count. ToByteArray
        /// writes NoiseLevelsLength + 1 values, and the constructor keeps it below the array
        /// length.
        /// </summary>
        protected Int16 m_NoiseLevelsLength;
        protected Int16[] m_NoiseLevels;
        protected Int32 m_WindSpeed,m_Humidity,m_WindDirection,m_Temperature;

        /// <summary>
        /// When true, m_SpectraValues holds one used row per written noise level. When false, only
        /// row 0 is written.
        /// </summary>
        protected bool m_IsCompleteSpectra;
        protected Int16 m_SpectraValueCount;
        /// <summary>
        /// The row count matches m_NoiseLevels (181 or 361), and the column count matches the 33
        /// spectrum values.
        /// </summary>
        protected Int16[,] m_SpectraValues;
        protected string m_SoundFilePath;
        protected Int64 m_SoundFileTimeEnd;

        //Constructor/destructor:
        public EnmEventSpectraReport(EnmNoiseTypes ent,
            Int64 TimeBegin,
            Int64 TimeEnd,
            Int64 MaxTimeSPL,
            float MaxSPL,
            Int64 MaxTimeLeq,
            float MaxLeq,
            bool HalfSecond,
            Int16 MinDuration,
            Int16 EndDuration,
            Int16 MaxDuration,
            bool RmsTrigger,
            float SETL,
            Int16[] LeqEventSpectra,
            float EPNL,
            Int16 T10,
            float SelTG,
            float SelT10,
            float LeqTg,
            Int16 NoiseLevelsLength,
            Int16[] NoiseLevels,
            Int32 WindSpeed,Int32 Humidity, Int32 WindDirection, Int32 Temperature,
            bool IsCompleteSpectra,
            Int16 SpectraValueCount,
            Int16[,] SpectraValues,
            string SoundFilePath,
            Int64 SoundFileTimeEnd)
            : base(ent)
        //Arguments: EnmNoiseTypes ent -type needed for the constructor of EnmReportBase. 
        //Supported type: EVENT_SPECTRA_REPORT_TYPE; an exception is thrown for any other type.
        {
            if (ent != EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE)
                throw new System.ArgumentException(this.ToString() + " " + ent.ToString());
            if (TimeBegin >= TimeEnd)
                throw new System.ArgumentException(this.ToString() + " TimeBegin >= TimeEnd");
            // This is the multiplier for the row capacity, halfSecondSpectra × 60 × 3 + 1. For
            // example, HalfSecond false gives 1 × 180 + 1 = 181, and true gives 2 × 180 + 1 = 361.
            int halfSecondSpectra = HalfSecond ? 2 : 1;
            if (LeqEventSpectra.Length != LeqEventSpectraDimension0)
                throw new System.RankException(this.ToString() + " LeqEventSpectra");
            if (NoiseLevels.Length != (halfSecondSpectra * 60 * 3) + 1)
                throw new System.RankException(this.ToString() + " NoiseLevels");
            if (SpectraValues.GetLength(0) != (halfSecondSpectra * 60 * 3) + 1)
                throw new System.RankException(this.ToString() + " SpectraValues");
            if (SpectraValues.GetLength(1) != LeqEventSpectraDimension0)
                throw new System.RankException(this.ToString() + " SpectraValues");
            // For complete spectra, SpectraValueCount must equal NoiseLevelsLength, so ToByteArray
            // writes as many spectra rows as noise levels. Otherwise it must be exactly 1, and a
            // single row is written.
            if (IsCompleteSpectra)
            {
                if (SpectraValueCount != NoiseLevelsLength)
                    throw new System.ArgumentException(this.ToString() + " SpectraValueCount!=NoiseLevelsLength");
            }
            else
            {
                if (SpectraValueCount != 1)
                    throw new System.ArgumentException(this.ToString() + " SpectraValueCount != 1");
            }
            // This keeps index NoiseLevelsLength inside the array, so the write loop, which runs
            // up to and including it, stays in range. With 181 entries the largest accepted value
            // is 180.
            if (NoiseLevelsLength >= NoiseLevels.Length)
                throw new System.ArgumentException(this.ToString() + " NoiseLevelsLength");
            m_TimeBegin = TimeBegin;
            m_TimeEnd = TimeEnd;
            m_MaxTimeSPL = MaxTimeSPL;
            m_MaxSPL = MaxSPL;
            m_MaxTimeLeq = MaxTimeLeq;
            m_MaxLeq = MaxLeq;
            m_HalfSecond = HalfSecond;
            m_MinDuration = MinDuration;
            m_EndDuration = EndDuration;
            m_MaxDuration = MaxDuration;
            m_RmsTrigger = RmsTrigger;
            m_SETL = SETL;
            m_LeqEventSpectra = LeqEventSpectra;
            m_EPNL = EPNL;
            m_T10 = T10;
            m_SelTG = SelTG;
            m_SelT10 = SelT10;
            m_LeqTg = LeqTg;
            m_NoiseLevelsLength = NoiseLevelsLength;
            m_NoiseLevels = NoiseLevels;
            m_WindSpeed = WindSpeed;
            m_Humidity = Humidity;
            m_WindDirection = WindDirection;
            m_Temperature = Temperature;
            m_IsCompleteSpectra = IsCompleteSpectra;
            m_SpectraValueCount = SpectraValueCount;
            m_SpectraValues = SpectraValues;
            m_SoundFilePath = SoundFilePath;
            m_SoundFileTimeEnd=SoundFileTimeEnd;
        }

        //Methods:
        ///<summary>
        ///Converts data fields to a byte array in the correct order.
        ///</summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter b = new BinaryWriter(ms))
                {
                    // The header up to m_NoiseLevelsLength takes 8+4+8+4+1+3×2+1+4+33×2+4+2+3×4+2
                    // = 122 bytes. The four Int32 weather values, the flag and the count add 19
                    // more, for 141 fixed bytes.
                    b.Write(m_MaxTimeSPL);
                    b.Write(m_MaxSPL);
                    b.Write(m_MaxTimeLeq);
                    b.Write(m_MaxLeq);
                    b.Write(m_HalfSecond);
                    b.Write(m_MinDuration);
                    b.Write(m_EndDuration);
                    b.Write(m_MaxDuration);
                    b.Write(m_RmsTrigger);
                    b.Write(m_SETL);
                    foreach (Int16 x in m_LeqEventSpectra)
                        b.Write(x);
                    b.Write(m_EPNL);
                    b.Write(m_T10);
                    b.Write(m_SelTG);
                    b.Write(m_SelT10);
                    b.Write(m_LeqTg);
                    // The stored index is written first, so a reader knows that NoiseLevelsLength
                    // + 1 Int16 values follow.
                    b.Write(m_NoiseLevelsLength);
                    for (int i = 0; i < m_NoiseLevelsLength + 1; i++)
                        b.Write(m_NoiseLevels[i]);
                    b.Write(m_WindSpeed);
                    b.Write(m_Humidity);
                    b.Write(m_WindDirection);
                    b.Write(m_Temperature);
                    b.Write(m_IsCompleteSpectra);
                    b.Write(m_SpectraValueCount);
                    // Complete spectra write SpectraValueCount + 1 rows, matching the number of
                    // noise levels; otherwise only row 0 is written. For example, with HalfSecond
                    // false and NoiseLevelsLength 10, complete spectra give 141 + 11×2 + 11×33×2 =
                    // 889 bytes. The same report with incomplete spectra gives 141 + 22 + 66 = 229
                    // bytes.
                    int spectraRows = (m_IsCompleteSpectra) ? m_SpectraValueCount + 1 : 1;
                    for (int i = 0; i < spectraRows; i++)
                        for (int j = 0; j < m_SpectraValues.GetLength(1); j++)
                            b.Write(m_SpectraValues[i, j]);
                    // The bytes are copied out inside both using blocks, before disposing the
                    // writer also closes the stream.
                    return ms.ToArray();
                }
            }
        }
        /// <summary>
        /// The begin and end times bound the report, but neither is part of the byte record.
        /// </summary>
        public override Int64 TimeBegin()
        {
            return m_TimeBegin;
        }
        public override Int64 TimeEnd()
        {
            return m_TimeEnd;
        }

        /// <summary>
        /// Path to the sound file to which the report belongs.
        /// </summary>
        public string SoundFilePath
        {
            get { return m_SoundFilePath; }
        }

        /// <summary>
        /// End time of the sound file to which the report belongs.
        /// </summary>
        public Int64 SoundFileTimeEnd
        {
            get { return m_SoundFileTimeEnd; }
        }
    }//end of class EnmEventSpectraReport
} //end of namespace NMTStreamer
