/*
 * Builds a correction curve, one short per line, for a spectrum with a fixed number of lines, from
 * the A-weighting and integration/differentiation gains in CalculateCompensation. Line i sits at
 * lowFrequency + i·zoomFactor/lines. Each line's squared gain goes through DB100.TodB100,
 * optionally plus an offset. The three Compute overloads share one cache of the last inputs and
 * result in the old* fields, so a repeat call with the same key only copies oldSpectrum into
 * spectrum. The no-attenuation shortcuts fill spectrum directly and leave the cache as it was.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    public class CompensationSpectrum 
    {
        /// <summary>
        /// Approximation of π used to form omega = 2π·frequency.
        /// </summary>
        private const double PI = 3.141592654;
        /// <summary>
        /// Stored for lines whose gain is exactly 0, where a log would be undefined; it fits in a
        /// short.
        /// </summary>
        private const int underRange_dB = -32700;
        public const double resolutionAtMaxSpan = 46.875;

        private int numberOfLines;         /**< Number of lines */

        // We remember stuff from last compensation so we can possibly avoid recomputing ourselfs dead
        private int oldOffset;
        private float oldLowFrequency;
        private int oldZoomFactor;
        private TIntOrDifOption oldIntOrDifOption;
        private PostWeighting oldPostWeightingOption;
        /// <summary>
        /// Result of the last full computation, reused on cache hits; spectrum is what callers read
        /// after Compute.
        /// </summary>
        private short[] oldSpectrum;      /**< Old spectrum */

        // Resulting spectrum
        internal short[] spectrum;        /**< Spectrum */

        /// <summary>
        /// Both arrays get one entry per line; the cache keys start at their default values.
        /// </summary>
        public CompensationSpectrum(int lines)
        {
            numberOfLines = lines;
            spectrum = new short[numberOfLines];
            oldSpectrum = new short[numberOfLines];
        }

        public CompensationSpectrum()
        {
            spectrum = new short[1];
            oldSpectrum = new short[1];
            numberOfLines = 1;
        }

        public void Compute(int offset, float lowFrequency, int zoomFactor, TIntOrDifOption intOrDifOption, PostWeighting postWeightingOption)
        {
            int i;

            // No attenuation
            if ((TIntOrDifOption.NoIntOrDif == intOrDifOption) && (PostWeighting.Z == postWeightingOption))
            {
                // Returns without touching the cache fields, so a later call can still hit the
                // previously cached curve.
                for (i = 0; i < numberOfLines; i++)
                {
                    spectrum[i] = (short)offset;
                }
                return;
            }

            // Check if the compensation needs to be recomputed
            if ((offset == oldOffset) && (lowFrequency == oldLowFrequency) && (zoomFactor == oldZoomFactor) &&
                (intOrDifOption == oldIntOrDifOption) && (postWeightingOption == oldPostWeightingOption))
            {
                for (i = 0; i < numberOfLines; i++)
                {
                    spectrum[i] = oldSpectrum[i];
                }
                return;
            }
            // Keys are stored before the loop fills oldSpectrum, so the next call with the same
            // arguments takes the copy path.
            oldOffset = offset;
            oldLowFrequency = lowFrequency;
            oldZoomFactor = zoomFactor;
            oldIntOrDifOption = intOrDifOption;
            oldPostWeightingOption = postWeightingOption;

            double absOfFactors = 0; // At i=0 we would get log(0) so we start underrange !!!
            double frequencyResolution = ((double)zoomFactor / (double)numberOfLines);
            double frequency = lowFrequency; // Start at i=0
            double omega = 2 * PI;

            for (i = 0; i < numberOfLines; i++)
            {
                absOfFactors = 1;

                // Both helpers are asked for squared factors and multiply into the same product
                // starting at 1; e.g. VelToAcc at frequency 100 gives omega·1e-3 ≈ 0.628, squared
                // ≈ 0.395.
                CalculateCompensation.PostWeightingFactor(ref absOfFactors, frequency, postWeightingOption, true);
                CalculateCompensation.IntegrationOrDifferentiation(ref absOfFactors, frequency * omega, intOrDifOption, true);

                // Exactly 0 arises with A-weighting or a differentiation option at frequency 0;
                // integration at frequency 0 yields double.MaxValue instead.
                if (0 == absOfFactors)
                {
                    oldSpectrum[i] = underRange_dB;
                }
                else
                {
                    oldSpectrum[i] = (short)(offset + Platform.Data.DB100.TodB100(absOfFactors));
                }
                spectrum[i] = oldSpectrum[i];

                frequency += frequencyResolution;
            }
        }

        /// <summary>
        /// Computes A-weighting only, with no offset. It shares the cache with the other overloads,
        /// keyed as offset 0, no integration and A-weighting.
        /// </summary>
        public void Compute(float lowFrequency, int zoomFactor)
        {
            // Check if the spectrum needs to be recomputed
            short i;
            // Matches only when the cache was last filled for offset 0, NoIntOrDif and A, so a
            // five-argument call with those arguments and this overload reuse each other's curve.
            if ((lowFrequency == oldLowFrequency) && (zoomFactor == oldZoomFactor) && (0 == oldOffset) &&
                (TIntOrDifOption.NoIntOrDif == oldIntOrDifOption) && (PostWeighting.A == oldPostWeightingOption))
            {
                for (i = 0; i < numberOfLines; i++)
                {
                    spectrum[i] = oldSpectrum[i];
                }
                return;
            }

            oldLowFrequency = lowFrequency;
            oldZoomFactor  = zoomFactor;
            oldOffset = 0;
            oldIntOrDifOption = TIntOrDifOption.NoIntOrDif;
            oldPostWeightingOption = PostWeighting.A;

            double absOfFactors = 0; // At i=0 we would get log(0) so we start underrange !!!
            double frequencyResolution = ((double)zoomFactor / (double)numberOfLines);
            double frequency = lowFrequency; // Start at i=0

            for (i = 0; i < numberOfLines; i++)
            {
                absOfFactors = 1;

                CalculateCompensation.PostWeightingFactor(ref absOfFactors, frequency, PostWeighting.A, true);
                if (0 == absOfFactors)
                {
                    oldSpectrum[i] = underRange_dB;
                }
                else
                {
                    // Unlike the other overloads, no offset is added here.
                    oldSpectrum[i] = Platform.Data.DB100.TodB100(absOfFactors);
                }
                spectrum[i] = oldSpectrum[i];
                frequency += frequencyResolution;
            }
        }
   
        /// <summary>
        /// Same as the five-argument overload but without weighting; the cache is keyed with
        /// postWeighting Z.
        /// </summary>
        public void Compute(int offset, float lowFrequency, int zoomFactor, TIntOrDifOption intOrDifOption)
        {
            int i;

            // No attenuation
            if (TIntOrDifOption.NoIntOrDif == intOrDifOption)
            {
                // Any NoIntOrDif request returns a flat offset line here and leaves the cache
                // untouched.
                for (i = 0; i < numberOfLines; i++)
                {
                    spectrum[i] = (short)offset;
                }
                return;
            }

            // Check if the compensation needs to be recomputed
            if ((offset == oldOffset) && (lowFrequency == oldLowFrequency) && (zoomFactor == oldZoomFactor) &&
                (intOrDifOption == oldIntOrDifOption) && (PostWeighting.Z == oldPostWeightingOption))
            {
                for (i = 0; i < numberOfLines; i++)
                {
                    spectrum[i] = oldSpectrum[i];
                }
                return;
            }
            oldOffset = offset;
            oldLowFrequency = lowFrequency;
            oldZoomFactor = zoomFactor;
            oldIntOrDifOption = intOrDifOption;
            // Recorded as Z so the five-argument overload does not take this curve for a weighted
            // one.
            oldPostWeightingOption = PostWeighting.Z;

            double absOfFactors = 0; // At i=0 we would get log(0) so we start underrange !!!
            double frequencyResolution = ((double)zoomFactor / (double)numberOfLines);
            double frequency = lowFrequency; // Start at i=0
            double omega = 2 * PI;

            for (i = 0; i < numberOfLines; i++)
            {
                absOfFactors = 1;
                CalculateCompensation.IntegrationOrDifferentiation(ref absOfFactors, frequency * omega, intOrDifOption,
                                                                               true);
                if (0 == absOfFactors)
                {
                    oldSpectrum[i] = underRange_dB;
                }
                else
                {
                    oldSpectrum[i] = (short)(offset + Platform.Data.DB100.TodB100(absOfFactors));
                }
                spectrum[i] = oldSpectrum[i];
                frequency += frequencyResolution;
            }
        }

        /// <summary>
        /// Nulls both arrays, so any Compute call after Dispose throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);

            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                spectrum = null;
                oldSpectrum = null;
            }
        }
    }
}
