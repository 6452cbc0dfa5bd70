/*
 * Overrides two tone steps of FFTTone. CalculateCentreFrequency derives a tone's centre frequency
 * and checks that its strong lines sit inside the critical band set around it, and
 * PenaltyFromAudibility maps audibility to an adjustment.
 */
namespace PRIROLOR.BasicEnv.Calculations
{
    public class FFTToneISO : FFTTone
    {
        public FFTToneISO()
        {
        }

        protected override bool CalculateCentreFrequency(out float centreFrequency, short numberOfTones, double[] toneLevelOfNP,
            short[] maxLevelIndexOfNP, short startIndex)
        {
            bool test = false;
            short cnt = 0;
            short i = 0;
            short k = 0;
            short critBandEnd = 0;
            int index = 0;
            double maximum;

            maximum = LOWEST_LEVEL_VALUE;
            for (i = 0; i < numberOfTones; i++)
            {
                if (toneLevelOfNP[i + startIndex] > maximum)
                {
                    maximum = toneLevelOfNP[i + startIndex];
                }
            }

            for (i = 0; i < numberOfTones; i++)
            {
                if ((toneLevelOfNP[i + startIndex] + 1000 >= maximum) || (m_toneData.ToneLineIndex == maxLevelIndexOfNP[i + startIndex]))
                {
                    cnt++;
                    index = index + maxLevelIndexOfNP[i + startIndex];
                }
            }

            centreFrequency = (float)LowestFrequency + m_frequencyResolution * index / cnt;

            test = (int)SetCriticalBandBorders(centreFrequency) >= 1;

            k = m_toneData.CriticalBandStartIndex;
            critBandEnd = m_toneData.CriticalBandEndIndex;
            SkipPartialNoisePauses(ref k, ref critBandEnd);

            // Any line within 1000 of the maximum that lies outside the adjusted band borders
            // makes the result false.
            if (test)
            {
                for (i = 0; i < numberOfTones; i++)
                {
                    if ((toneLevelOfNP[i + startIndex] + 1000) >= maximum)
                    {
                        if (k > maxLevelIndexOfNP[i + startIndex] || critBandEnd < maxLevelIndexOfNP[i + startIndex])
                        {
                            test = false;
                        }
                    }
                }
            }

            return test;
        }

        public override float PenaltyFromAudibility(float maxAudibility)
        {
            // Zero below FOUR_DB, audibility minus FOUR_DB up to and including TEN_DB, and SIX_DB
            // above that.
            if (maxAudibility < FOUR_DB)
            {
                return 0.0F;
            }
            if (maxAudibility <= TEN_DB)
            {
                return maxAudibility - FOUR_DB;
            }
            
            return SIX_DB;
        }
    }
}
