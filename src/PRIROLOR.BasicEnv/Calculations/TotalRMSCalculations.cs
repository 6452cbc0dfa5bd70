/*
 * Sums a range of spectrum values from a buffer into one total, in the form chosen by the Scaling
 * setting and divided by the window type factor. YAxisDisplay, Scaling and WindowTypeFactor are
 * static, so all instances share them, and they must be assigned before CalculateTotal runs.
 * Unless the buffer is marked No_Data, a null YAxisDisplay makes the call throw. CalculateTotal
 * keeps no state of its own between calls.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Class used to calculate all kinds of total RMS calculations for a single run from 1/1 or 1/3 octave CPBs
    /// </summary>
    public class TotalRMSCalculations
    {
        #region private fields
        /// <summary>
        /// Display y Axis
        /// </summary>
        private static string yAxisDisplay;
        /// <summary>
        /// Main display (label)
        /// </summary>
        private static string scaling;
        /// <summary>
        /// Window type fact
        /// </summary>
        private static double windowTypeFactor;
        #endregion

        #region accessors
        /// <summary>
        /// yAxisDisplay getter
        /// </summary>
        /// <returns>yAxis</returns>
        public static string YAxisDisplay
        {
            // The backing field is static, so a value assigned here affects every later
            // calculation in the process, whichever instance performs it.
            get
            {
                return yAxisDisplay;
            }
            set
            {
                yAxisDisplay = value;
            }
        }

        /// <summary>
        /// Scaling getter
        /// </summary>
        /// <returns>Scaling</returns>
        public static string Scaling
        {
            get
            {
                return scaling;
            }
            set
            {
                scaling = value;
            }
        }

        /// <summary>
        /// WindowTypeFactor getter
        /// </summary>
        /// <returns>WindowTypeFactor</returns>
        public static double WindowTypeFactor
        {
            get
            {
                return windowTypeFactor;
            }
            set
            {
                windowTypeFactor = value;
            }
        }
        #endregion

        /// <summary>
        /// Main constructor
        /// </summary>
        public TotalRMSCalculations()
        {
        }

        /// <summary>
        /// Calculate Total LCeq, 1/1 OCT CPB
        /// </summary>
        /// <param name="tempBuff"> buffer of sumbands</param>
        /// <param name="leftIndex"> Select band in tempBuff </param>
        /// <param name="rightIndex"> Select interval end in tempBuff</param>
        /// <param name="noiseBandwidth"> Interval end frequency</param>
        /// <param name="AverageTime"> Averge time of total</param>
        public double CalculateTotal(double[] tempBuff, int leftIndex, int rightIndex, double noiseBandwidth, double AverageTime)
        {
            double total = 0;
            double sum = 0;
            // Only element 1 is checked for the No_Data marker; when it matches, the result is
            // double.MinValue and nothing is summed.
            if (tempBuff[1] == (double)CalculationSupport.No_Data)
                total = double.MinValue;
            else
            {
                // rightIndex is inclusive on entry, and the increment turns it into the exclusive
                // loop bound. For example, leftIndex 1 and rightIndex 5 sum elements 1 to 5.
                rightIndex++;
                // With a dB axis and leftIndex 1, the increment is taken back, so the same call
                // sums only elements 1 to 4.
                if (YAxisDisplay.Equals("dB") && leftIndex == 1)
                    rightIndex--;                   // ingen DC ved dB

                switch (Scaling)
                {
                    // Values are squared before summing, and the root is taken after dividing by
                    // WindowTypeFactor. For example, values 3 and 4 with factor 1 give sqrt(25) =
                    // 5.
                    case "RMS":
                        for (int i = leftIndex; i < rightIndex; i++)
                            sum += tempBuff[i]*tempBuff[i] ;

                        total = Math.Sqrt(sum/ WindowTypeFactor);
                        break;

                    // Sums the values without squaring and then divides by WindowTypeFactor. For
                    // example, values 3 and 4 with factor 2 give 3.5.
                    case "Pwr":
                        for (int i = leftIndex; i < rightIndex; i++)
                            sum += tempBuff[i] ;

                        total = sum / WindowTypeFactor ;
                        break;

                    // Uses the same sum as Pwr, but scales it by noiseBandwidth before dividing by
                    // the window factor.
                    case "PSD":
                        for (int i = leftIndex; i < rightIndex; i++)
                            sum += tempBuff[i] ;

                        sum = sum * noiseBandwidth;
                        total = sum / WindowTypeFactor ;
                        break;

                    case "ESD":
                        for (int i = leftIndex; i < rightIndex; i++)
                            sum += tempBuff[i] ;

                        // Dividing by AverageTime / 1000 here and multiplying by it below cancel
                        // out, so the total equals the PSD total apart from rounding. An
                        // AverageTime of zero makes the result NaN.
                        sum = sum * noiseBandwidth / (AverageTime / 1000);
                        total = (sum / WindowTypeFactor) * AverageTime / 1000;
                        break;

                    // Peak and PeakPeak return double.MinValue, the same value as the No_Data
                    // case. Any Scaling string not listed leaves the total at 0.
                    case "Peak":
                        total = double.MinValue;
                        break;

                    case "PeakPeak":
                        total = double.MinValue;
                        break;
                }
            }
            return total;
        }
    }
}
