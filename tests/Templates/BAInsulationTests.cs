using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The receiving room quantities of the BA result (BACalculation): background correction of L2 by B2 and the standardized level difference DnT from T2.</summary>
    public class BAInsulationTests
    {
        [Fact]
        public void L2IsCorrectedBy1_3dBBelow6dBAboveB2AndDnTAdds10LgT2OverT0()
        {
            // ISO field: L2 77 dB with the background B2 77 dB is corrected by the largest 1.3 dB.
            int P = CalculationSupport.DATAPRESENT;
            short[][] l2 = { new short[] { 7700 } };
            int[][] l2Status = { new[] { P } };
            int[] l2PosStatus = { P };
            double[][] l2Exact = { new double[] { 7700 } };
            new BACalculation.Background_Correction_calc().Background_Correction(BACalculation.SuppStd.ISO, BACalculation.LabOrField.Field,
                ref l2, ref l2Status, ref l2PosStatus, new double[] { 7700 }, new[] { P }, P, ref l2Exact);
            Assert.Equal(7570, l2[0][0]);

            // DnT = L1 - L2 + 10 lg(T2 / T0): L1 80 dB, L2 70 dB, T2 1 s, T0 0.5 s.
            short[] dnt = new short[1];
            int[] status = new int[1];
            int posStatus;
            new BACalculation.Sound_Insulation_Calc().Calculate_Airborne_Sound_Insulation(BACalculation.SuppStd.ISO, BACalculation.Airb_Formula.DnT,
                50, 10, 0.5, 20, new[] { new double[] { 8000 } }, new[] { new[] { P } }, new[] { P }, new[] { new double[] { 7000 } }, new[] { new[] { P } }, new[] { P },
                new double[] { 100 }, new[] { P }, P, dnt, status, out posStatus);
            Assert.Equal(1300, dnt[0]);             // 10 + 3.01 dB, to 0.1 dB
        }
    }
}
