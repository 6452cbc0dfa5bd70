/*
 * Wraps one calibration measurement for the instrument's report stream. The constructor rejects
 * every noise type but the calibration one before storing anything, and ToByteArray later writes
 * the stored levels. The timestamp never enters the payload; callers reach it only through
 * TimeBegin and TimeEnd.
 */
using System;
using System.IO;

namespace NMTStreamer
{
    /// <summary>
    /// Represent the binary container format for the instrument.
    /// </summary>
    public class EnmCalibrationReport : EnmReportBase
    {
        protected long m_TimeBegin;
        protected float m_InsertLevel;
        protected float m_ProbeLevel;
        protected float m_LevelBefore;
        protected float m_LevelAfter;

        /// <summary>
        /// A calibration is a single instant, so TimeEnd equals TimeBegin. The payload is four
        /// floats, 16 bytes, in constructor argument order.
        /// </summary>
        public EnmCalibrationReport(EnmNoiseTypes ent,
                                    long timeBegin,
                                    float insertLevel,
                                    float probeLevel,
                                    float levelBefore,
                                    float levelAfter) : base(ent)
        {
            // The type is checked before any field is assigned, so a rejected call never yields a
            // partly filled report.
            if (ent != EnmNoiseTypes.CALIBRATION_REPORT_TYPE)
            {
                throw (new ArgumentException(ToString() + " " + ent));
            }
            m_TimeBegin = timeBegin;
            m_InsertLevel = insertLevel;
            m_ProbeLevel = probeLevel;
            m_LevelBefore = levelBefore;
            m_LevelAfter = levelAfter;
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        public override long TimeEnd()
        {
            // No separate end time is stored, so the span has zero length.
            return m_TimeBegin;
        }

        public override byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // BinaryWriter writes each float as 4 little-endian bytes, so the levels sit at byte
            // offsets 0, 4, 8 and 12.
            bw.Write(m_InsertLevel);
            bw.Write(m_ProbeLevel);
            bw.Write(m_LevelBefore);
            bw.Write(m_LevelAfter);

            return ms.ToArray();
        }
    }
}
