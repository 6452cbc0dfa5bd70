/*
 * Asks BACalculation for the minimum frequency range of several standards and tasks, then checks
 * the band labels, the band indices and the bandwidth, which the call may overwrite. Range wraps
 * the call, which reports through ref parameters, and returns the labels joined as
 * "lower..higher".
 */
using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The frequency range each building acoustics standard requires (BACalculation.GetMinimumFrequencyRange), which sets the BA frequency axis.</summary>
    public class BAStandardTests
    {
        private static string Range(BACalculation.SuppStd standard, BACalculation.SuppTask task, ref BandwidthCpb bandwidth, out short first, out short last)
        {
            // The outputs are reset before every call; if the call sets no labels, the result is
            // "..".
            first = 0;
            last = 0;
            string lower = null, higher = null;
            new BACalculation().GetMinimumFrequencyRange(standard, task, ref bandwidth, ref first, ref last, ref lower, ref higher);
            return lower + ".." + higher;
        }

        [Fact]
        public void IsoNeedsThirdOctaves100HzTo3150HzOrOctaves125HzTo2kHz()
        {
            BandwidthCpb bandwidth = BandwidthCpb.ThirdOctaves;
            Assert.Equal("100 Hz..3.15 kHz", Range(BACalculation.SuppStd.ISO, BACalculation.SuppTask.Airborne, ref bandwidth, out short first, out short last));
            // Indices 20 to 35 span 16 third-octave bands, from 100 Hz to 3.15 kHz.
            Assert.Equal(20, first);
            Assert.Equal(35, last);

            // Because bandwidth is passed by ref, the standard's choice is checked after each
            // call.
            bandwidth = BandwidthCpb.Octaves;
            Assert.Equal("125 Hz..2 kHz", Range(BACalculation.SuppStd.ISO, BACalculation.SuppTask.Airborne, ref bandwidth, out first, out last));
            Assert.Equal(BandwidthCpb.Octaves, bandwidth);
        }

        [Fact]
        public void StandardsThatForceTheBandwidthAndAstmShiftAirborneUpOneBand()
        {
            BandwidthCpb bandwidth = BandwidthCpb.Octaves;
            Range(BACalculation.SuppStd.DIN, BACalculation.SuppTask.Impact, ref bandwidth, out short first, out short last);
            Assert.Equal(BandwidthCpb.ThirdOctaves, bandwidth);

            bandwidth = BandwidthCpb.ThirdOctaves;
            Range(BACalculation.SuppStd.NEN, BACalculation.SuppTask.Airborne, ref bandwidth, out first, out last);
            Assert.Equal(BandwidthCpb.Octaves, bandwidth);

            // Here bandwidth still holds Octaves, left by the NEN call. ASTM airborne spans 125 Hz
            // to 4 kHz, one band above its impact range of 100 Hz to 3.15 kHz.
            Assert.Equal("125 Hz..4 kHz", Range(BACalculation.SuppStd.ASTM, BACalculation.SuppTask.Airborne, ref bandwidth, out first, out last));
            Assert.Equal("100 Hz..3.15 kHz", Range(BACalculation.SuppStd.ASTM, BACalculation.SuppTask.Impact, ref bandwidth, out first, out last));
        }
    }
}
