using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIROLOR.Platform.Data {
    /// <summary>
    /// This class provides static methods for converting between various precision date/time
    /// representations. We do this to avoid using double, which has limits as a date/time representation 
    /// and loss of precision that can accumulate over time and over many measurements. We also avoid using
    /// the resulting class for precise computations, although it may be used for coarser computations
    /// that are not accumlated to yield measurements.
    /// </summary>
    [Guid("53F11951-6628-40ae-8EAB-261A94D006B4")]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("Represents an instant in time with a resolution of (2^22 * 3^2 * 5^3 * 7^2)^-1 seconds - approximately 4.33 picoseconds")]
    [ProgId("BKPlatform.BKDateTime")]
    public static class BKDateTime {
        /// <summary>
        /// timeSpan is in HrTicks and startTime is in milliseconds; both are converted to seconds
        /// before they are added.
        /// </summary>
        public static String ToString(Int64 timeSpan, Int64 startTime) {
            return (ToSeconds(timeSpan) + startTime / 1000d).ToString();
        }

        public static double ToSeconds(long time) {
            return (double)time / OneSecondAsTimeSpan;
        }

        public static long FromSeconds(double seconds) {
            // Adding 0.5 and truncating rounds to the nearest HrTick for non-negative values.
            return (long) (seconds * OneSecondAsTimeSpan + 0.5);
        }

        public static long FromSeconds(int seconds) {
            // Integer input needs no rounding: a 2 second input gives 462422016000 HrTicks
            // exactly.
            return seconds * OneSecondAsTimeSpan;
        }

        public static double ToMilliSeconds(long time) {
            return (double)time / OneMilliSecondAsTimeSpan;
        }

        public static long FromMilliSeconds(double milliseconds) {
            return (long)(milliseconds * OneMilliSecondAsTimeSpan + 0.5);
        }

        public static long FromMilliSeconds(int milliseconds) {
            return milliseconds * OneMilliSecondAsTimeSpan;
        }

        public static double ToFrequency(long time) {
            // A zero period gives infinity under double division instead of throwing.
            return (double)OneSecondAsTimeSpan / time;
        }

        public static long FromFrequency(double frequency) {
            return (long) (OneSecondAsTimeSpan / frequency + 0.5);
        }

        public static long FromFrequency(int frequency) {
            // Integer division truncates. It is exact whenever the frequency divides 231211008000,
            // as 44100 and 48000 do (44100 gives 5242880).
            return OneSecondAsTimeSpan / frequency;
        }

        public static TimeSpan ToTimeSpan(long time) {
            // Conversion rounds to the nearest 100 ns tick, so sub-tick precision is lost.
            return new TimeSpan(HrTicksToSystemTicks(time)); 
        }

        public static long FromTimeSpan(TimeSpan time) {
            // The limit is Int64.MaxValue / 231211008000, about 39.9 million seconds (roughly 461
            // days). Longer spans would overflow the HrTick count.
            if (time.TotalSeconds > Int64.MaxValue / OneSecondAsTimeSpan) {
                throw new ArgumentOutOfRangeException("time");
            }

            return SystemTicksToHrTicks(time.Ticks);
        }

        private static long HrTicksToSystemTicks(long hrTicks) {
            // Start with simple integer conversion from HrTicks to SystemTicks.
            long systemTicks = systemTicksPerMilliSecond * (hrTicks / OneMilliSecondAsTimeSpan);

            // Round to nearest valid SystemTicks.
            long truncatedHrTicks = hrTicks % OneMilliSecondAsTimeSpan;
            // One system tick is 231211008000 / 10^7 = 23121.1008 HrTicks, which is not a whole
            // number, so only the sub-millisecond remainder goes through floating point. Whole
            // milliseconds convert exactly, because one millisecond is exactly 10000 system ticks.
            double hrTicksPerSystemTick = OneSecondAsTimeSpan / (double)systemTicksPerSecond;
            systemTicks += (long) (0.5 + truncatedHrTicks / hrTicksPerSystemTick);

            return systemTicks;
        }

        private static long SystemTicksToHrTicks(long systemTicks) {
            // Start with simple integer conversion from SystemTicks to HrTicks.
            long hrTicks = OneMilliSecondAsTimeSpan * (systemTicks / systemTicksPerMilliSecond);

            // Round to nearest valid HrTicks.
            long truncatedSystemTicks = systemTicks % systemTicksPerMilliSecond;
            // Mirror of HrTicksToSystemTicks: whole milliseconds convert exactly and only the
            // remainder below 10000 system ticks is scaled and rounded.
            double systemTicksPerHrTick = systemTicksPerSecond / (double) OneSecondAsTimeSpan;
            hrTicks += (long) (0.5 + truncatedSystemTicks / (double) systemTicksPerHrTick);

            return hrTicks;
        }

        // Time span of 1 second
        public static readonly long OneSecondAsTimeSpan = (long)
            (4194304.0 * 9 * 125 * 49 + 0.5);

        // Time span of 1 millisecond
        public static readonly long OneMilliSecondAsTimeSpan = (long)
            (524288.0 * 9 * 49 + 0.5);

        // Time span of a 44.1 kHz clock period.
        public static readonly long T44100HzAsTimeSpan = (long)
            (1.0 * 231211008000 / 44100 + 0.5);

        // Time span of a 48 kHz clock period.
        public static readonly long T48000HzAsTimeSpan = (long)
            (1.0 * 231211008000 / 48000 + 0.5);

        // Time span of a 51.2 kHz clock period.
        public static readonly long T51200HzAsTimeSpan = (long)
            (1.0 * 231211008000 / 51200 + 0.5);

        // Time span of a 65.536 kHz clock period.
        public static readonly long T65536HzAsTimeSpan = (long)
            (1.0 * 231211008000 / 65536 + 0.5);
        
        // The system TimeSpan class has ticks with a resolution of 100 nanoseconds (10 ^ -7).
        private static readonly long systemTicksPerSecond = (long) (10000000 + 0.5);
        private readonly static long systemTicksPerMilliSecond = (long)(10000 + 0.5);
    }
}
