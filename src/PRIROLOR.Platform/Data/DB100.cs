using System;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Conversion between levels in hundredths of a dB (dB100, e.g. 8740 for 87.40 dB) and the
    /// linear (energy) domain, where levels are summed and averaged: 10 * log10(value) dB.
    /// </summary>
    public class DB100
    {
        /// <summary>
        /// Level in hundredths of a dB to linear energy value: 10^(dB100 / 1000).
        /// </summary>
        public static double FromdB100(short dB100)
        {
            return Math.Pow(10.0, dB100 / 1000.0);
        }

        /// <summary>
        /// Linear energy value to level in hundredths of a dB, rounded. A value of 0 or less has
        /// no level and gives short.MinValue, which the callers treat as NaN.
        /// </summary>
        public static short TodB100(double value)
        {
            if (value <= 0)
                return short.MinValue;
            return (short)Math.Round(1000.0 * Math.Log10(value));
        }
    }
}
