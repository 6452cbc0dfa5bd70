using System;
using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Calculations
{
    /// <summary>
    /// Calculations that the measurement jobs rest on. Levels are in hundredths of a dB.
    /// </summary>
    public class CalculationsTests
    {
        static readonly int Present = CalculationSupport.DATAPRESENT;

        [Fact]
        public void BackgroundIsSubtractedByPowerAboveSixDbAndLimitedBelow()
        {
            // ISO field measurement: 8 dB above the background is corrected by power subtraction,
            // 4 dB above it only by the fixed 1.3 dB and flagged as background-limited.
            var l2 = new[] { new short[] { 5000, 5000 } };
            var l2Exact = new[] { new double[] { 5000, 5000 } };
            var l2Status = new[] { new[] { Present, Present } };
            var l2PosStatus = new[] { Present };

            new BACalculation.Background_Correction_calc().Background_Correction(BACalculation.SuppStd.ISO, BACalculation.LabOrField.Field,
                ref l2, ref l2Status, ref l2PosStatus, new double[] { 4200, 4600 }, new[] { Present, Present }, Present, ref l2Exact);

            Assert.Equal(1000 * Math.Log10(Math.Pow(10, 5.0) - Math.Pow(10, 4.2)), l2Exact[0][0], 3);
            Assert.Equal(4925, l2[0][0]);
            Assert.NotEqual(0, l2Status[0][0] & CalculationSupport.BACKGRCORR);
            Assert.Equal(4870, l2[0][1]);
            Assert.NotEqual(0, l2Status[0][1] & CalculationSupport.BACKGRUNACC);
        }

        [Fact]
        public void LnValuesInterpolateWithinTheLevelClassAndKeepTheAskedOrder()
        {
            // 1 dB classes from 30 dB: 50 counts at 40 dB and 50 at 60 dB. L90 lies 1/5 into the
            // 40 dB class from its bottom, L10 1/5 below the top of the 60 dB class.
            var counters = new int[40];
            counters[10] = 50;
            counters[30] = 50;

            short[] ln = Statistics.LnValues(new short[] { 9000, 1000 }, counters, 0, counters.Length, 100, 0, 0, 3000, 7000, 100);

            Assert.Equal(new short[] { 4020, 6080 }, ln);
        }

        [Fact]
        public void StdDevIsTheSampleDeviationOfTheClassCentresAndNeedsTwoCounts()
        {
            // Two counts at 40 dB and two at 42 dB: sqrt(4 * 1 dB² / 3) = 1.15 dB.
            Assert.Equal(115, Statistics.StdDev(new[] { 2, 0, 2 }, 0, 3, 4000, 100));
            Assert.Equal(CalculationSupport.No_Data, Statistics.StdDev(new[] { 0, 1, 0 }, 0, 3, 4000, 100));
        }

        /// <summary>80 dB held for 11 samples of 10 ms, then a straight fall of 'rate' per sample to a 20 dB floor.</summary>
        static short[] Decay(int rate)
        {
            var decay = new short[300];
            for (int i = 0; i < decay.Length; i++)
                decay[i] = (short)Math.Max(2000, 8000 - rate * Math.Max(0, i - 10));
            return decay;
        }

        static short T20(short[] decay, out int status)
        {
            short t;
            status = 0;
            // 1 kHz third octave (frequency index 30), from 5 dB to 25 dB below the initial level.
            new Reverberation().CalculateRTX(500, 2500, BACalculation.SuppStd.ISO, BandwidthCpb.ThirdOctaves, 30, 0, decay.Length, decay, 10, 10, 8000,
                1, out t, 0, new short[(int)Reverberation.RTRegression.NoFields], ref status);
            return t;
        }

        [Fact]
        public void ReverberationTimeIsTheTimeOfA60DbFallOfTheRegressionLine()
        {
            // 0.4 dB per 10 ms is 40 dB/s: 60 dB take 1.50 s.
            int status;
            Assert.Equal(150, T20(Decay(40), out status));
            Assert.NotEqual(0, status & CalculationSupport.DATAPRESENT);
            Assert.Equal(0, status & (CalculationSupport.POSSLOPE | CalculationSupport.CORRCOEFTS | CalculationSupport.BTLT16));
        }

        [Fact]
        public void DecayEndingInTheNoiseFloorBeforeY2GivesNoReverberationTime()
        {
            // The floor at 60 dB lies above the 25 dB point (55 dB) of the evaluation range.
            short[] decay = Decay(40);
            for (int i = 0; i < decay.Length; i++)
                decay[i] = Math.Max(decay[i], (short)6000);

            int status;
            Assert.Equal(short.MinValue, T20(decay, out status));
            Assert.NotEqual(0, status & CalculationSupport.Y2LTNOISEFL);
            Assert.Equal(0, status & CalculationSupport.DATAPRESENT);
        }

        [Fact]
        public void WeightedSoundReductionIndexShiftsTheReferenceCurveUntil32DbOfUnfavourableDeviations()
        {
            // ISO 717-1, third octaves 100 Hz (band 20) to 3150 Hz (band 35), a flat 40 dB curve:
            // the reference curve moved down 12 dB leaves 26 dB of unfavourable deviations, 11 dB
            // would leave 35 dB. Rw is the moved curve at 500 Hz: 52 - 12 = 40 dB.
            var result = new short[16];
            var status = new int[16];
            for (int i = 0; i < 16; i++)
            {
                result[i] = 4000;
                status[i] = Present;
            }
            short start, stop, rw, maxDev, maxDevBand, offset;

            new BACalculation.Sound_Insulation_Calc().Calc_Airborne_SingleValue(BACalculation.SuppStd.ISO, BACalculation.Airb_SingleVal.Rw, 50, 10, 0.5, 0,
                BandwidthCpb.ThirdOctaves, result, status, 20, 35, Present, new short[16],
                out start, out stop, out rw, out maxDev, out maxDevBand, out offset);

            Assert.Equal(4000, rw);
            Assert.Equal(-1200, offset);
        }

        /// <summary>A 1 kHz third-octave record, 10 ms samples: 80 dB, the generator off at 'off' and a fall of 0.4 dB per sample from 'off' + 10.</summary>
        static short[] Record(short off, out short[] regression)
        {
            var decay = new short[210];
            decay[1] = 10; decay[2] = 1; decay[3] = 10; decay[4] = 1; decay[6] = 200; decay[7] = off; decay[9] = 30;
            for (int i = 0; i < 200; i++)
                decay[10 + i] = (short)Math.Max(2000, 8000 - 40 * Math.Max(0, i - off - 10));
            short t, level;
            int status = 0;
            regression = new short[(int)Reverberation.RTRegression.NoFields];
            new Reverberation().Calc_YAvg(10, decay, off, out level);
            new Reverberation().CalculateRTX(500, 2500, BACalculation.SuppStd.ISO, BandwidthCpb.ThirdOctaves, 30, 10, 200, decay, off, 10, level,
                1, out t, 0, regression, ref status);
            return decay;
        }

        [Fact]
        public void AnEnsembleShiftedEarlierMovesItsGeneratorOffByTheDelayDifference()
        {
            // The second decay comes 20 samples earlier; the running ensemble is moved onto it.
            short[] regression, decay;
            var average = new RoomAverageRT();
            decay = Record(60, out regression);
            average.InitAverageRTEnsemble(regression, decay, new int[1]);
            decay = Record(40, out regression);
            average.AverageRTEnsemble(regression, decay, new int[1]);

            short[][] rt, regressions;
            double[][] exact;
            int[][] status;
            short[] ensemble;
            average.GetAverageRTEnsemble(out rt, out exact, out status, out regressions, out ensemble);
            Assert.Equal(40, ensemble[7]);
        }

        [Fact]
        public void AnAverageFetchedOverAnOldManualValueKeepsTheFlagsOfItsMeasurements()
        {
            // An overloaded measurement, fetched over an old manual T30; the old value dropped, one more measurement.
            var average = new RoomAverageRT();
            average.InitAverageRT(1, 1);
            average.AverageRT(0, new short[] { 100 }, new[] { CalculationSupport.OVERLOADED });
            average.SetManualAverageRT(0, new short[] { 200 }, new[] { CalculationSupport.MANUAL });
            short[][] rt;
            double[][] exact;
            int[][] status;
            average.GetAverageRT(out rt, out exact, out status);
            Assert.Equal(CalculationSupport.MANUAL, status[0][0]);
            average.SetManualAverageRT(0, null, null);
            average.AverageRT(0, new short[] { 120 }, new[] { 0 });
            average.GetAverageRT(out rt, out exact, out status);
            Assert.Equal(110, rt[0][0]);
            Assert.Equal(CalculationSupport.OVERLOADED, status[0][0]);
        }

        [Fact]
        public void OutdoorIndoorTransmissionClassReadsTheResultFrom125Hz()
        {
            // ASTM facade, third octaves: a flat 30 dB result from 125 Hz (band 21) to 4 kHz (band
            // 36) rates the same whether the result starts there or at 100 Hz (band 20).
            Assert.NotEqual(short.MinValue, Oitc(21));
            Assert.Equal(Oitc(21), Oitc(20));
        }

        static short Oitc(short start)
        {
            var result = new short[37 - start];
            for (int i = 0; i < result.Length; i++)
                result[i] = (short)(i + start < 21 ? 0 : 3000);
            short refStart, refStop, oitc, maxDev, maxDevBand, offset;
            new BACalculation.Sound_Insulation_Calc().Calc_Facade_SingleValue(BACalculation.SuppStd.ASTM, BACalculation.Facade_SingleVal.OITC, 50, 10, 0.5,
                BACalculation.TrafficType.road, 0, BandwidthCpb.ThirdOctaves, result, new int[result.Length], start, 36, Present, new short[result.Length],
                out refStart, out refStop, out oitc, out maxDev, out maxDevBand, out offset);
            return oitc;
        }

        [Fact]
        public void RepeatabilityDoseIsAddedToTheCallersSums()
        {
            // 90 dB of sound power flowing outwards, on a segment flagged as not repeatable.
            object[] args = { 1, StatusBit.Repeatability, 0.0, 0.0, new short[] { 9000, 0 } };
            typeof(SICalculation).GetMethod("CalculateRepeatabilitySoundPowerDose").Invoke(null, args);
            Assert.Equal(1e9, (double)args[2], 0);
            Assert.Equal(0.0, (double)args[3]);
        }

        [Fact]
        public void ImpactGradeIsTheClassOfTheCnsClassification()
        {
            // CNS 8465, octaves 63 Hz (band 6) to 4 kHz (band 12): a flat 60 dB curve lies 1 dB
            // under the weighting at its lowest, the class of 60 to 65 dB, grade 6.
            var result = new short[7];
            var status = new int[7];
            for (int i = 0; i < 7; i++)
            {
                result[i] = 6000;
                status[i] = Present;
            }
            short start, stop, grade, maxDev, maxDevBand, offset;
            new BACalculation.Impact_calc().Calc_Impact_SingleValue(BACalculation.SuppStd.ISO, BACalculation.Impact_SingleVal.Ll_Grade, 50, 0.5,
                BandwidthCpb.Octaves, false, BACalculation.FloorType.stone, result, status, 6, 12, Present, new short[7],
                out start, out stop, out grade, out maxDev, out maxDevBand, out offset);
            Assert.Equal(600, grade);
        }

        [Fact]
        public void NoiseRatingIsTheLowestCurveNoBandExceeds()
        {
            // Octaves 16 Hz to 16 kHz; the NR bands 31.5 Hz to 8 kHz lie on NR 30 (L = a + b * NR)
            // except 1 kHz at 40.5 dB, which needs NR 41.
            double[] a = { 55.4, 35.5, 22.0, 12.0, 4.8, 0, -3.5, -6.1, -8.0 };
            double[] b = { 0.681, 0.790, 0.870, 0.930, 0.974, 1, 1.015, 1.025, 1.030 };
            var leq = new short[11];
            for (int k = 0; k < 9; k++)
                leq[k + 1] = (short)Math.Round(100 * (a[k] + b[k] * 30));
            leq[6] = 4050;

            short nr = 0;
            double decisiveBand = 0;
            ValueOutsideLUTForParameter error = 0;
            short[] curve = new NoiseRating().Calculate(leq, false, "Octaves", "Z", 1, "Type2270", ref nr, ref decisiveBand, ref error);

            Assert.Equal(4100, nr);
            Assert.Equal(1000, decisiveBand);
            Assert.Equal(0, (int)error);
            Assert.Equal(short.MinValue, curve[0]);
            for (int k = 0; k < 9; k++)
                Assert.Equal((short)Math.Round(100 * (a[k] + b[k] * 41)), curve[k + 1]);
        }

        [Fact]
        public void ToneAssessmentRatesTheMostProminentToneByItsAudibilityAboveTheMaskingNoise()
        {
            // ISO 1996-2: 3.125 Hz lines at 30 dB and one 52 dB line at 1 kHz. The masking noise is
            // the power sum of the 65 lines of the 200 Hz critical band, the audibility
            // Lpt - Lpn + 2 + log10(1 + (fc / 502)^2.5) dB, and the adjustment audibility - 4 dB.
            var spectrum = new double[6401];
            for (int i = 0; i < spectrum.Length; i++)
                spectrum[i] = 3000;
            spectrum[320] = 5200;
            var tone = new FFTToneISO();

            tone.DoToneAssessment(spectrum, false);

            Assert.Equal(1, tone.ToneObject.ToneCount);
            var found = (FFTToneData)tone.ToneObject.ToneResultData[0];
            Assert.True(found.IsMostProminentTone);
            Assert.Equal(1000f, found.ToneFrequency);
            Assert.Equal(3000 + 1000 * Math.Log10(65), found.MaskingNoiseLevel, 0);
            double audibility = found.TotalToneLevel - found.MaskingNoiseLevel + 100 * (2 + Math.Log10(1 + Math.Pow(1000 / 502.0, 2.5)));
            Assert.Equal(audibility, found.Audibility, 1);
            Assert.Equal(audibility - 400, tone.ToneObject.ToneAdjustment, 1);
        }
    }
}
