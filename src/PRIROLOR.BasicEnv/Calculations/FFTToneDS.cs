/*
 * Computes a tone's centre frequency as the mean bin of its level maxima, then accepts it only if
 * a critical band exists there and every maximum lies within that band after partial noise pauses
 * are trimmed. The band indices in m_toneData are read after SetCriticalBandBorders has run for
 * this frequency.
 */
namespace PRIROLOR.BasicEnv.Calculations
{
    public class FFTToneDS : FFTTone
    {
        #region Methods

        /// <summary>
        /// DS-468-2000
        /// </summary>
        protected override bool CalculateCentreFrequency(out float centreFrequency,
            short numberOfTones,
            double[] toneLevelOfNP,
            short[] maxLevelIndexOfNP,
            short startIndex)
        {
            bool retVal = false;
            short numberOfToneGroups = 0;
            short maxIndex = 0;
            short loopStartIndex = 0;
            short loopEndIndex = 0;
            int index = 0;

            double maxSoundPressureLevel = LOWEST_LEVEL_VALUE;

            for (maxIndex = 0; maxIndex < numberOfTones; maxIndex++)
			{
                if (toneLevelOfNP[maxIndex + startIndex] > maxSoundPressureLevel)
                {
                    maxSoundPressureLevel = toneLevelOfNP[maxIndex + startIndex];
                }
            }

            for (maxIndex = 0; maxIndex < numberOfTones; maxIndex++)
            {
                ++numberOfToneGroups;

                // index sums each tone's maximum bin. Example: bins 10 and 14 give 24 over two
                // groups, so the mean bin is 12. With LowestFrequency 20 and resolution 2, the
                // centre is 44.
                index += maxLevelIndexOfNP[maxIndex + startIndex];
            }

            // Calculate from lowest frequency
            centreFrequency = (float)LowestFrequency + (m_frequencyResolution * index) / numberOfToneGroups;

            // If octave frequency in critical band
            retVal = (int)SetCriticalBandBorders(centreFrequency) >= 1;

            loopStartIndex = m_toneData.CriticalBandStartIndex;
            loopEndIndex = m_toneData.CriticalBandEndIndex;
            // The band edges are narrowed here, before the containment test, so maxima falling in
            // skipped pauses count as outside.
            SkipPartialNoisePauses(ref loopStartIndex, ref loopEndIndex); // DS-468-2000 Item 5.5 Note 3

            if (retVal)
            {
                for (maxIndex = 0; maxIndex < numberOfTones; maxIndex++)
                {
                    // If tone maximum value does not found from critical band.
                    if ((loopStartIndex > maxLevelIndexOfNP[maxIndex + startIndex]) ||
                        (loopEndIndex < maxLevelIndexOfNP[maxIndex + startIndex]))
                    {
                        // The loop does not break, so one maximum outside the band makes the
                        // result false even if the others fit.
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        #region Overridden

        /// <summary>
        /// Calculates and returns tone addition
        /// </summary>
        public override float PenaltyFromAudibility(float maxAudibility)
        {
            // DS-468-2000 Item 5.4
            if (maxAudibility > (float)FOUR_AND_HALF_DB)
            {
                // The test is strict, so audibility exactly at the threshold gets no penalty.
                return (float)FIVE_DB;
            }
            else 
            {
                return 0.0F;
            }
        }

        #endregion

        #endregion
    }
}
