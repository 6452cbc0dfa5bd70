/*
 * Turns a measurement setup into one compensation factor, stored as an integer in hundredths of a
 * dB of amplitude. The steps are bandwidth from window and resolution, then scaling, optional
 * leakage correction, multiplication by dBRefCompensation, and finally 2000·log10 rounded.
 */
using System;

namespace  PRIROLOR.BasicEnv.Application
{
    public class CompensationValue
    {
        private double factor;         /**< Compensation factor used in dB conversion */
        internal int dB100Value;

        public CompensationValue()
        {
        }

        public void Compute(double dBRefCompensation, Scaling scaling, TLeakageCompensation isOn,
            double frequencyResolution, WindowType timeWindow, double effectiveTime)
        {
            factor = 1;
            double noiseBandwidth = CalculateCompensation.NoiseBandwidth(timeWindow, frequencyResolution);

            CalculateCompensation.ScalingCompensation(ref factor, scaling, noiseBandwidth, effectiveTime);

            if (TLeakageCompensation.On == isOn) 
                CalculateCompensation.LeakageCompensation(ref factor, timeWindow);

            factor *= dBRefCompensation;


            // E.g. Peak scaling, leakage off and reference 1 give factor √2, hence 301.03, stored
            // as 301.
            double val = 2000 *
                         Math.Log10(factor);
            dB100Value = (int)(val + 0.5);
        }
    }
}
