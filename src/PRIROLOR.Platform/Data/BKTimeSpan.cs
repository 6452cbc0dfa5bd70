using System;

namespace PRIROLOR.Platform.Data {
    /// <summary>
    /// A time span counted in HrTicks (see BKDateTime), the unit of recording offsets and
    /// period times, convertible to and from System.TimeSpan.
    /// </summary>
    public struct BKTimeSpan {
        private readonly long ticks;

        /// <summary>
        /// ticks is in HrTicks.
        /// </summary>
        public BKTimeSpan(long ticks) {
            this.ticks = ticks;
        }

        public BKTimeSpan(TimeSpan timeSpan) {
            this.ticks = BKDateTime.FromTimeSpan(timeSpan);
        }

        /// <summary>
        /// The span in HrTicks.
        /// </summary>
        public long Ticks {
            get { return ticks; }
        }

        /// <summary>
        /// The span as a System.TimeSpan, rounded to the nearest 100 ns tick.
        /// </summary>
        public TimeSpan TimeSpan {
            get { return BKDateTime.ToTimeSpan(ticks); }
        }

        /// <summary>
        /// The number of HrTicks in the given number of seconds.
        /// </summary>
        public static long FromSeconds(double seconds) {
            return BKDateTime.FromSeconds(seconds);
        }
    }
}
