/*
 * Captures a measurement setup: a reference level, four short settings and five per-channel arrays
 * of exactly 24 entries each. ToByteArray writes the scalars, then each array in turn, with
 * BinaryWriter, optionally after the 8-byte begin time. The report is a point in time, so TimeEnd
 * returns the begin time.
 */
using System;
using System.IO;

namespace NMTStreamer
{
    public class EnmSetupReport : EnmReportBase
    {
        private long m_timeBegin;
        private float m_refLevel;
        private short m_filterOn;
        private short m_filter2;
        private short m_detector;
        private short m_correction;
        private float[] m_SETL;
        private short[] m_minDur;
        private short[] m_endDur;
        private short[] m_maxDur;
        private short[] m_trigger;
        /// <summary>
        /// Every array passed to the constructor must have this length, so the serialized size is
        /// fixed.
        /// </summary>
        public static readonly int arrayLength = 24;

        public EnmSetupReport(long timeBegin, float refLevel, short filterOn, short filter2, short detector, short corretion, float[] SETL, short[] minDur, short[] endDur, short[] maxDur, short[] trigger)
        {
            // Lengths are checked in the order SETL, minDur, endDur, maxDur, trigger. The first
            // mismatch throws ArgumentException naming that array, before any field is set.
            if (arrayLength != SETL.Length)
            {
                throw new System.ArgumentException("SETL");
            }

            if (arrayLength != minDur.Length)
            {
                throw new System.ArgumentException("minDur");
            }

            if (arrayLength != endDur.Length)
            {
                throw new System.ArgumentException("endDur");
            }

            if (arrayLength != maxDur.Length)
            {
                throw new System.ArgumentException("maxDur");
            }

            if (arrayLength != trigger.Length)
            {
                throw new System.ArgumentException("trigger");
            }

            m_timeBegin = timeBegin;
            m_refLevel = refLevel;
            m_filterOn = filterOn;
            m_filter2 = filter2;
            m_detector = detector;
            m_correction = corretion;
            // The arrays are stored by reference, so later changes by the caller alter the
            // serialized output.
            m_SETL = SETL;
            m_minDur = minDur;
            m_endDur = endDur;
            m_maxDur = maxDur;
            m_trigger = trigger;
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
                        writer.Write(m_timeBegin);
                    }

                    // Layout: float 4 bytes, four shorts 8 bytes, 24 floats 96 bytes, then four
                    // arrays of 24 shorts at 48 bytes each, 192 bytes. That is 300 bytes, or 308
                    // with the time. Readers depend on this order.
                    writer.Write(m_refLevel);
                    writer.Write(m_filterOn);
                    writer.Write(m_filter2);
                    writer.Write(m_detector);
                    writer.Write(m_correction);
                    foreach (float SETL in m_SETL)
                    {
                        float value = (float)SETL;
                        writer.Write(value);
                    }
                    foreach (short minDur in m_minDur)
                    {
                        writer.Write(minDur);
                    }
                    foreach (short endDur in m_endDur)
                    {
                        writer.Write(endDur);


                    }
                    foreach (short maxDur in m_maxDur)
                    {
                        writer.Write(maxDur);
                    }
                    foreach (short trigger in m_trigger)
                    {
                        writer.Write(trigger);
                    }

                    return ms.ToArray();
                }
            }
        }

        public override long TimeBegin()
        {
            return m_timeBegin;
        }
        public override long TimeEnd()
        {
            return m_timeBegin;
        }

    }
}
