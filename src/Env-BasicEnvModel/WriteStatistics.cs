using System;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Do some statistik about the recording. 
    /// For each recorded file, the number of msec the File.Write, File.Open and File.Close
    /// operation is measured and an average is calculated for each 60 file.
    /// 
    /// Information is written to DebugPrint windows.
    /// 
    /// The informations are not used by NMT.
    /// </summary>
    public class WriteStatistics
    {
        /// <summary>
        /// Holds one total per finished file, in milliseconds; the statistics run over exactly 60
        /// slots.
        /// </summary>
        private int[] m_writeFileTotalMs;
        private int m_writeFileTotalCount;
        /// <summary>
        /// Running sum for the file currently being recorded; ClearTicks resets it when a file is
        /// opened.
        /// </summary>
        private int m_writeFileTotalCurrentMs;

        public WriteStatistics()
        {
            m_writeFileTotalMs = new int[60];
            m_writeFileTotalCount = 0;
        }

        /// <summary>Clear ticks</summary>
        public void ClearTicks()
        {
            m_writeFileTotalCurrentMs = 0;
        }

        /// <summary>Add ticks</summary>
        /// <summary>The number of msec the File.Write, File.Open and File.Close operation is.</summary>
        public void AddTicks(int ticks)
        {
            m_writeFileTotalCurrentMs += ticks;
        }

        /// <summary>The recording file is done.
        /// Update statistics.
        /// </summary>
        public void FileDone()
        {
            // On the 60th call the buffer is full: the stats are printed and the count restarts,
            // and the total for this call is not stored.
            if (m_writeFileTotalCount == 60)
            {
                // min, max and average
                int min = int.MaxValue;
                int max = int.MinValue;
                int sum = 0;
                for (int i = 0; i < m_writeFileTotalCount; i++)
                {
                    int val = m_writeFileTotalMs[i];
                    if (val > max) max = val;
                    if (val < min) min = val;
                    sum += val;
                }
                // Example: 60 files summing to 3000 ms give an average of 50 ms, printed rounded
                // to an int.
                double average = (double)sum / (double)m_writeFileTotalCount;

                // prints the statistics
                DebugPrint.Trace(String.Format("WriteToSoundFile (60 files): min {0:D5} ms, max {1:D5}ms, avr {2:D5}ms", min, max, Convert.ToInt32(average)), true);

                // restart
                m_writeFileTotalCount = 0;
            }
            else
            {
                // save
                m_writeFileTotalMs[m_writeFileTotalCount++] = m_writeFileTotalCurrentMs;
            }
        }
    }
}
