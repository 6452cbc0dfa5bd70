using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Calculations
{
    /// <summary>
    /// CPB tone assessment (ISO 1996-2 simplified method) on a third-octave spectrum in hundredths of a dB.
    /// </summary>
    public class CpbToneTests
    {
        [Fact]
        public void BandIsToneOnlyWhenItExceedsBothNeighboursByMoreThanTheCriterionOfItsRange()
        {
            CPBToneISO iso = CPBToneISO.ViewerInstance();
            iso.IsExtendedLowFrequencyOn = false;
            iso.LowMidFrequency = 125;
            iso.MidHighFrequency = 400;
            iso.LowBandCriterion = 15;
            iso.MidBandCriterion = 8;
            iso.HighBandCriterion = 5;

            // 33 bands from 12.5 Hz at 40 dB. 1 kHz (id 19) stands 5.5 dB out (high range, 5 dB),
            // 200 Hz (id 12) 7.5 dB (mid range, 8 dB).
            short[] spectrum = new short[33];
            for (int i = 0; i < spectrum.Length; i++)
                spectrum[i] = 4000;
            spectrum[19] = 4550;
            spectrum[12] = 4750;
            short[] toneResult = new short[33];

            Assert.Equal(1, iso.DoToneAssessment(ref toneResult, spectrum));
            Assert.Equal(1, toneResult[19]);
            Assert.Equal(0, toneResult[12]);
        }
    }
}
