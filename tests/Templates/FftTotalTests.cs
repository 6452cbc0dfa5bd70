using System;
using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Templates
{
    /// <summary>
    /// The overall value that the FFT template's post-processing (PostProcessingFFT) computes from a spectrum,
    /// through TotalRMSCalculations: lines leftIndex..rightIndex, corrected by the window's noise bandwidth.
    /// </summary>
    public class FftTotalTests
    {
        readonly TotalRMSCalculations totals = new TotalRMSCalculations();

        public FftTotalTests()
        {
            TotalRMSCalculations.YAxisDisplay = "Engineering";
            TotalRMSCalculations.WindowTypeFactor = 1.5;   // Hanning
        }

        [Fact]
        public void RmsTotalIsTheRootOfTheSquaredLinesOverTheWindowFactor()
        {
            TotalRMSCalculations.Scaling = "RMS";
            double[] spectrum = { 100, 3, 4, 0, 50 };      // DC line 0 and line 4 lie outside 1..3
            Assert.Equal(Math.Sqrt(25 / 1.5), totals.CalculateTotal(spectrum, 1, 3, 1, 1000), 9);
        }

        [Fact]
        public void PowerTotalIsTheSumOfTheLinesOverTheWindowFactor()
        {
            TotalRMSCalculations.Scaling = "Pwr";
            Assert.Equal(6.0, totals.CalculateTotal(new double[] { 0, 3, 6 }, 1, 2, 1, 1000), 9);
        }

        [Fact]
        public void ASpectrumWithoutDataHasNoTotal()
        {
            TotalRMSCalculations.Scaling = "RMS";
            Assert.Equal(double.MinValue, totals.CalculateTotal(new double[] { 0, CalculationSupport.No_Data, 5 }, 1, 2, 1, 1000));
        }
    }
}
