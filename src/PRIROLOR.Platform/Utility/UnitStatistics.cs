using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.Win32;
using Debug = PRIROLOR.Platform.Tools.Debug;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Defines UnitStatistics used internally when parsing and evaluating unit expressions
    /// </summary>
    [ComVisible(false)]	// Not intended to be visible to COM
    public class UnitStatistics
    {
        /// <summary>
        /// Size of every per-type array. Each UnitStatisticsType value used must cast to an index
        /// below this.
        /// </summary>
        private const int TypeCount = 18;	// Number of statistics types recorded

        /// <summary>
        /// Counter ticks per second, read once in the static constructor and used to turn tick
        /// differences into seconds.
        /// </summary>
        static private long frequency;			// PerformanceCounterFrequency
        static private long[] count = new long[TypeCount];	// Count the ocurrence
        /// <summary>
        /// One start slot per type, so a nested or overlapping Start of the same type overwrites
        /// the earlier start.
        /// </summary>
        static private long[] startTime = new long[TypeCount];	//Used in conjunction with PerformanceCounter
        static private long[] endTime = new long[TypeCount];	//Used in conjunction with PerformanceCounter
        static private double[] initialTime = new double[TypeCount];
        /// <summary>
        /// Keep the time used
        /// </summary>
        static private double[] time = new double[TypeCount];

        /// <summary>
        /// Ends the recording and adds the statistics
        /// </summary>
        /// <param name="type">Type of unit statistics</param>
        [Conditional("UNIT_STATISTICS")]
        static public void End(UnitStatisticsType type)
        {
            int t = (int)type;

            // -1 marks "not started". End without a preceding Start throws instead of recording a
            // bogus duration.
            if (startTime[t] < 0)
            {
                throw new InvalidOperationException("UnitStatistics.Start not called for: " + type.ToString());
            }
            Time.QueryPerformanceCounter(ref endTime[t]);

            // The first call is recorded apart as the initial time; later calls accumulate in
            // time. For calls of 5, 2 and 4 ms: initial 5, total 6, average 3.
            if (count[t]++ < 1)
            {
                initialTime[t] = (double)(endTime[t] - startTime[t]) / frequency;
            }
            else
            {
                time[t] += (double)(endTime[t] - startTime[t]) / frequency;
            }
            // Resets the slots so a second End without a new Start is detected.
            startTime[t] = -1;
            endTime[t] = -1;
        }

        /// <summary>
        /// Display the current statistics
        /// </summary>
        static public void DisplayStatistics()
        {
            // Not conditional, so it always runs; without UNIT_STATISTICS every count stays 0.
            Debug.Trace("UnitStatistics - Type\tCount\tTime (avg)\tTime (total)\tTime (initial)");
            for (UnitStatisticsType type = UnitStatisticsType.None; (int)type < TypeCount; type++)
            {
                // The average excludes the initial call (time / (count - 1)) and shows -1 when
                // there were fewer than two calls.
                Debug.Trace(String.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    type.ToString(), 
                    count[(int)type],
                        (count[(int)type] > 1) ? time[(int)type] / (count[(int)type] - 1) : -1, 
                    time[(int)type],
                    initialTime[(int)type]));
            }
        }

        /// <summary>
        /// Starts the internal recording of the current event
        /// </summary>
        /// <param name="type">Type of unit statistics statistics</param>
        [Conditional("UNIT_STATISTICS")]
        static public void Start(UnitStatisticsType type)
        {
            // Conditional: calls to Start and End are removed unless UNIT_STATISTICS is defined
            // where they are called.
            Time.QueryPerformanceCounter(ref startTime[(int)type]);
        }

        static UnitStatistics()
        {
            // Sets the -1 "not started" marker for every type before any Start or End can run.
            for (UnitStatisticsType type = UnitStatisticsType.None; (int)type < TypeCount; type++)
            {
                int t = (int)type;
                count[t] = 0;
                startTime[t] = -1;
                endTime[t] = -1;
                time[t] = 0.0;
                initialTime[t] = 0.0;
            }

            Time.QueryPerformanceFrequency(ref frequency);
        }
    }
}
