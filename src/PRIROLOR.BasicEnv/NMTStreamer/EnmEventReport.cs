/*
 * Holds one checked event report of the half-second type and turns it into a fixed-size
 * little-endian binary record. The constructor rejects a wrong report type, an empty or reversed
 * time span, and spectrum or level arrays of the wrong length, then stores every argument as
 * given. ToByteArray walks those fields in its own fixed order and writes 335 bytes each time. The
 * time span and sound-file details are not written there; they are read back through TimeBegin,
 * TimeEnd and the two properties.
 */
using System;
using System.Linq;
using System.IO;
using NMTStreamer;

namespace NMTStreamer
{
    ///<summary>
    ///Report with statistics about event level and duration of events;
    ///</summary>
    public class EnmEventReport : EnmReportBase
    {
        /// <summary>
        /// Once the constructor returns, m_TimeBegin is strictly less than m_TimeEnd.
        /// </summary>
        protected Int64 m_TimeBegin, m_TimeEnd, m_MaxTimeSPL;
        protected float m_MaxSPL;
        protected Int64 m_MaxTimeLeq;
        protected float m_MaxLeq;
        /// <summary>
        /// These counts are serialized as stored. Nothing checks them against the 101-entry
        /// m_NoiseLevels array, which is always written in full.
        /// </summary>
        protected Int16 m_TimeExceedingSENL, m_NumberOfNoiseLevels, m_NoiseLevelLength;
        protected Int16 m_MinDuration, m_EndDuration, m_MaxDuration, m_T10;
        ///<summary>
        ///Size of the <see cref="m_EventSpectra"/> array.
        ///</summary>
        public static readonly int EventSpectraDimension0 = 33;
        /// <summary>
        /// Holds exactly EventSpectraDimension0 entries. The caller's array is kept by reference,
        /// so changes the caller makes later show up in the serialized output.
        /// </summary>
        protected Int16[] m_EventSpectra;
        ///<summary>
        ///Size of the <see cref="m_NoiseLevels"/> array.
        ///</summary>
        public static readonly int NoiseLevelsDimension0 = 101;
        protected Int16[] m_NoiseLevels;
        protected float m_SENL, m_SETL, m_EPNL, m_SelT10 , m_SelTG, m_Leq,  m_WindSpeed;
        protected bool m_RmsTrigger;
        protected string m_SoundFilePath;
        protected Int64 m_SoundFileTimeEnd;

        //Constructor/destructor:
        public EnmEventReport(EnmNoiseTypes ent,
            Int64 TimeBegin,
            Int64 TimeEnd,
            Int64 MaxTimeSPL,
            float MaxSPL,
            Int64 MaxTimeLeq,
            float MaxLeq,
            Int16 TimeExceedingSENL,
            Int16 NumberOfNoiseLevels,
            Int16 NoiseLevelLength,
            Int16 MinDuration,
            Int16 EndDuration,
            Int16 MaxDuration,
            Int16 T10,
            Int16[] EventSpectra,
            Int16[] NoiseLevels,
            float SENL,
            float SETL,
            float EPNL,
            float SelT10,
            float SelTG,
            float Leq,
            float WindSpeed,
            bool RmsTrigger,
            string SoundFilePath,
            Int64 SoundFileTimeEnd)
            : base(ent)
        //Arguments: EnmNoiseTypes ent -type needed for the constructor of EnmReportBase. 
        //Supported type: EVENT_HALF_SECOND_REPORT_TYPE; an exception is thrown for any other type.
        {
            if (ent != EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE)
                throw new System.ArgumentException(this.ToString() + " " + ent.ToString());
            // Equal begin and end times are rejected as well, so every report spans a positive
            // interval.
            if (TimeBegin >= TimeEnd)
                throw new System.ArgumentException(this.ToString() + " TimeBegin >= TimeEnd");
            // These length checks let ToByteArray loop to the fixed dimensions and stay in bounds.
            // A null array throws NullReferenceException here when Length is read.
            if (EventSpectra.Length != EventSpectraDimension0)
                throw new System.RankException(this.ToString() + " EventSpectra");
            if (NoiseLevels.Length != NoiseLevelsDimension0)
                throw new System.RankException(this.ToString() + " NoiseLevels");
            m_TimeBegin = TimeBegin;
            m_TimeEnd = TimeEnd;
            m_MaxTimeSPL = MaxTimeSPL;
            m_MaxSPL = MaxSPL;
            m_MaxTimeLeq = MaxTimeLeq;
            m_MaxLeq = MaxLeq;
            m_TimeExceedingSENL = TimeExceedingSENL;
            m_NumberOfNoiseLevels = NumberOfNoiseLevels;
            m_NoiseLevelLength = NoiseLevelLength;
            m_MinDuration = MinDuration;
            m_EndDuration = EndDuration;
            m_MaxDuration = MaxDuration;
            m_T10 = T10;
            m_EventSpectra = EventSpectra;
            m_NoiseLevels=NoiseLevels;
            m_SENL=SENL;
            m_SETL = SETL;
            m_EPNL=EPNL;
            m_SelT10=SelT10;
            m_SelTG=SelTG;
            m_Leq = Leq;
            m_WindSpeed = WindSpeed;
            m_RmsTrigger = RmsTrigger;
            m_SoundFilePath = SoundFilePath;
            m_SoundFileTimeEnd = SoundFileTimeEnd;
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
                    // This order is the record layout and differs from declaration order:
                    // m_MaxSPL, m_MaxLeq and m_MaxTimeLeq come after m_Leq. A reader must follow
                    // this exact sequence: 8 + 7×2 + 33×2 + 101×2 + 8×4 + 8 + 4 + 1 = 335 bytes.
                    b.Write(m_MaxTimeSPL);
                    b.Write(m_TimeExceedingSENL);
                    b.Write(m_NumberOfNoiseLevels);
                    b.Write(m_NoiseLevelLength);
                    b.Write(m_MinDuration);
                    b.Write(m_EndDuration);
                    b.Write(m_MaxDuration);
                    b.Write(m_T10);
                    // The loops use the static dimensions instead of the array lengths, which the
                    // constructor made equal.
                    for (int i = 0; i < EventSpectraDimension0; i++)
                        b.Write(m_EventSpectra[i]);
                    for (int i = 0; i < NoiseLevelsDimension0; i++)
                        b.Write(m_NoiseLevels[i]);
                    b.Write(m_SENL);
                    b.Write(m_SETL);
                    b.Write(m_EPNL);
                    b.Write(m_SelT10);
                    b.Write(m_SelTG);
                    b.Write(m_Leq);
                    b.Write(m_MaxSPL);
                    b.Write(m_MaxLeq);
                    b.Write(m_MaxTimeLeq);
                    b.Write(m_WindSpeed);
                    b.Write(m_RmsTrigger);
                    // The bytes are copied out inside both using blocks, before disposing the
                    // writer also closes the stream.
                    return ms.ToArray();
                }
            }
        }
        /// <summary>
        /// Returns the stored begin time, which is not part of the byte record.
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
        /// The sound-file path and end time exist only in memory; ToByteArray leaves them out.
        /// </summary>
        public string SoundFilePath
        {
            get { return m_SoundFilePath; }
        }
        public Int64 SoundFileTimeEnd
        {
            get { return m_SoundFileTimeEnd; }
        }
    }//end of class EnmEventReport
} //end of namespace NMTStreamer
