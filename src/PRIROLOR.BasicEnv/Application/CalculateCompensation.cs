/*
 * Static helpers that each multiply a ref double by a factor picked from an enum, so a caller
 * starts from 1 and chains them. CompensationValue runs NoiseBandwidth, ScalingCompensation and,
 * optionally, LeakageCompensation. CompensationSpectrum runs PostWeightingFactor and
 * IntegrationOrDifferentiation for each line with squared set. The methods share no state; only
 * the two constants tie NoiseBandwidth to LeakageCompensation.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    public class CalculateCompensation
    {
        private const double rectangularNoiseBWFactor = 1;
        private const double hanningNoiseBWFactor = 1.5;



        /// <summary>
        /// Returns the resolution times the window's factor, e.g. Hanning at resolution 2 gives 3;
        /// any other window value returns the resolution unchanged.
        /// </summary>
        internal static double NoiseBandwidth(WindowType timeWindow, double frequencyResolution)
        {

            double noiseBandWidth = frequencyResolution;
            switch (timeWindow)
            {
                case WindowType.Hanning:
                    noiseBandWidth = frequencyResolution * hanningNoiseBWFactor;
                    break;

                case WindowType.Rectangular:
                    noiseBandWidth = frequencyResolution * rectangularNoiseBWFactor;
                    break;

            }
            return noiseBandWidth;
        }
        /// <summary>
        /// PSD divides by the square root of the bandwidth (bandwidth 4 gives factor 0.5); ESD
        /// multiplies by sqrt(effectiveTime / noiseBandWidth); an unlisted scaling keeps factor 1.
        /// </summary>
        internal static void ScalingCompensation(ref double paramValue, Scaling scaling, double noiseBandWidth,
            double effectiveTime)
        {
            double factorScaling = 1;

            switch (scaling)
            {
                case Scaling.RMS:
                    factorScaling = 1;
                    break;

                case Scaling.Peak:
                    factorScaling = Math.Sqrt(2);
                    break;

                case Scaling.PeakPeak:
                    factorScaling = 2 * Math.Sqrt(2);
                    break;

                case Scaling.Pwr:
                    factorScaling = 1;
                    break;

                case Scaling.PSD:
                    factorScaling = 1 / Math.Sqrt(noiseBandWidth);
                    break;

                case Scaling.ESD:
                    factorScaling = 1 / Math.Sqrt(noiseBandWidth / effectiveTime);
                    break;
            }

            paramValue *= factorScaling;
        }
        internal static void LeakageCompensation(ref double paramValue, WindowType timeWindow)
        {
            // Starts at 0, so a window type not handled below zeroes paramValue; Hanning uses the
            // reciprocal square root of the same 1.5 that NoiseBandwidth applies, about 0.816.
            double factorLeakage = 0;

            switch (timeWindow)
            {
                case WindowType.Hanning:
                    factorLeakage = 1 / Math.Sqrt(hanningNoiseBWFactor);
                    break;

                case WindowType.Rectangular:
                    factorLeakage = 1;
                    break;
            }

            paramValue *= factorLeakage;
        }
        /// <summary>
        /// Each differentiation step multiplies by omega scaled by 1e-3 and each integration step
        /// divides by omega scaled by 1e3, so DispToAcc and AccToDisp use omega squared; e.g.
        /// DispToVel with omega 2000 gives factor 2, or 4 when squared.
        /// </summary>
        internal static void IntegrationOrDifferentiation(ref double paramValue, double omega,
            TIntOrDifOption intOrDiff, bool squared)
        {
            // Starts at 0, so an option not handled below zeroes paramValue.
            double factorIntOrDiff = 0;

            switch (intOrDiff)
            {
                case TIntOrDifOption.DispToAcc:
                    factorIntOrDiff = omega * omega * 1e-6;
                    break;

                case TIntOrDifOption.DispToVel:
                    factorIntOrDiff = omega * 1e-3;
                    break;

                case TIntOrDifOption.VelToAcc:
                    factorIntOrDiff = omega * 1e-3;
                    break;

                case TIntOrDifOption.NoIntOrDif:
                    factorIntOrDiff = 1;
                    break;

                case TIntOrDifOption.AccToVel:
                    // Integration at omega 0 would divide by zero, so the value is pinned to
                    // double.MaxValue and returned before the squaring below; callers see
                    // MaxValue, not 0, at that line.
                    if (0 == omega)
                    {
                        paramValue = double.MaxValue;
                        return;
                    }
                    factorIntOrDiff = 999.9999999999999 / omega;
                    break;

                case TIntOrDifOption.VelToDisp:
                    if (0 == omega)
                    {

                        paramValue = double.MaxValue;
                        return;
                    }
                    factorIntOrDiff = 1000.0000000000001 / omega;
                    break;

                case TIntOrDifOption.AccToDisp:
                    if (0 == omega)
                    {
                        paramValue = double.MaxValue;
                        return;
                    }
                    factorIntOrDiff = 1e6 / (omega * omega);
                    break;
            }

            if (squared) 
                paramValue *= factorIntOrDiff * factorIntOrDiff;
            else 
                paramValue *= factorIntOrDiff;
        }
        /// <summary>
        /// A multiplies by the A-weighting gain computed from f², squared when asked; at frequency
        /// 0 that gain is 0. Z and any other option leave paramValue untouched.
        /// </summary>
        internal static void PostWeightingFactor(ref double paramValue, double frequency,
            PostWeighting postWeightingOption, bool squared)
        {

            switch (postWeightingOption)
            {
                case PostWeighting.A:
                    {
                        double freqSquare = frequency * frequency;
                        double factorAweighting = 1.87374174e8 * freqSquare * freqSquare /
                            ((freqSquare + 424.36) * (freqSquare + 1.4884e8) *
                            Math.Sqrt((freqSquare + 11599.29) * (freqSquare + 544496.41)));

                        if (squared)
                            paramValue *= factorAweighting * factorAweighting;
                        else
                            paramValue *= factorAweighting;
                     }
                    break;

                default: //Z weighting don't bother
                    break;
            }
        }
    }
}
