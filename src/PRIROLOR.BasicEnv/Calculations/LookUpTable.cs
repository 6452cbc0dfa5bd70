using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Band lookups for CPB spectra. A third-octave band is known by its frequency index
    /// n = 10 * log10(f) rounded (1 Hz is 0, 6.3 Hz is 8, 12.5 Hz is 11, 1 kHz is 30), the same
    /// numbering as <see cref="FrequencyFromIndex"/>. A spectrum array starts at the band of its
    /// first index, so the id (array position) of a band is its index less the first index.
    /// </summary>
    public class LookUpTable
    {
        /// <summary>
        /// Returns the position in a third-octave spectrum of the band whose nominal centre is
        /// frequency, for a spectrum whose first band has frequency index firstBandIndex; e.g.
        /// 25 Hz in a spectrum starting at 6.3 Hz (index 8) is id 14 - 8 = 6.
        /// </summary>
        public static short FrequencyToId(double frequency, ref short firstBandIndex)
        {
            return (short)(Math.Round(10.0 * Math.Log10(frequency)) - firstBandIndex);
        }
    }
}
