using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Powers of ten for turning dB values into absolute values without Math.Pow per value:
    /// AntiLogValues[i, j] = 10^((10 i + j) / 1000) for the fraction of a decade in thousandths,
    /// AntiLogRealValues[k] = 10^-k for whole decades.
    /// </summary>
    public static class LookupTable
    {
        public static readonly double[,] AntiLogValues = new double[100, 10];
        public static readonly double[] AntiLogRealValues = new double[309];

        static LookupTable()
        {
            for (int i = 0; i < 100; i++)
            {
                for (int j = 0; j < 10; j++)
                    AntiLogValues[i, j] = Math.Pow(10.0, (10 * i + j) / 1000.0);
            }
            for (int k = 0; k < AntiLogRealValues.Length; k++)
                AntiLogRealValues[k] = Math.Pow(10.0, -k);
        }
    }
}
