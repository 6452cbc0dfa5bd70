#region Using directives

using System;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// The output parameters of a function block, with the update interval they are published at.
    /// The interval is kept in the same time units as the data buffers use.
    /// </summary>
    public class OutputParameters : ParameterCollection, IOutputParameters
    {
        /// <summary>
        /// The parameter for one signal: name "Signal" and signal 2 give parameter "Signal2".
        /// </summary>
        public IParameter this[string name, int signalNo]
        {
            get { return this[name + signalNo.ToString()]; }
        }

        /// <summary>
        /// Update interval in milliseconds.
        /// </summary>
        public int UpdateInterval
        {
            get { return (int)(updateInterval / BKDateTime.OneMilliSecondAsTimeSpan); }
            set { updateInterval = ((long)value) * BKDateTime.OneMilliSecondAsTimeSpan; }
        }

        public void SetUpdateInterval(int updateInterval)
        {
            UpdateInterval = updateInterval;
        }

        public void SetUpdateInterval(long updateInterval)
        {
            this.updateInterval = updateInterval;
        }

        public void SetUpdateInterval(TimeSpan updateInterval)
        {
            this.updateInterval = updateInterval.Ticks * 23121L;
        }

        private long updateInterval = 0;
    }

} // End of namespace
