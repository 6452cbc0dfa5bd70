/*
 * Result of one synchronization: tick deviation, latency, start time, and a flag raised for one
 * Compute cycle.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;

    #endregion

    /// <summary>
    /// TimeSynchronizationInOut
    /// </summary>
    public class TimeSynchronizationInOut
	{
		public bool endOfData;

        public DateTime startTime;

        public long deviation;

        public int latency;
    }
}
