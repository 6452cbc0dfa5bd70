/*
 * Computes Zwicker loudness in sone and loudness level in phon from a band spectrum of equivalent
 * levels given in hundredths of a dB. Calculate copies the input, adjusts the first three bands in
 * extended mode according to the weighting letter, and passes the copy to the inherited
 * unweighting routine. It then scales the values to decibels and picks 28 consecutive bands into a
 * 1-based array. CalcZwicker turns those bands into specific loudness per critical band and
 * integrates it along the critical-band scale, sampling it into the shared Ns array at 0.1 steps.
 * It derives the loudness level from the total, and both results come back through the ref
 * parameters.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public class Loudness : NoiseAnalysisWeighting
    {
        #region Global Variables

        /// <summary>
        /// Specific loudness sampled every 0.1 along the critical-band scale, filled by CalcZwicker
        /// from index 1 upward; index 0 stays zero.
        /// </summary>
        double[] Ns = new double[241];
        const double DBL_MIN = 2.2250738585072014e-308;
        public double loudness;
        public double loudnessLevel;
        /// <summary>
        /// One-based band levels in dB handed to CalcZwicker; index 0 is never written, and entries
        /// 1 to 28 are refilled on each call to Calculate.
        /// </summary>
        double[] arrLoudness = new double[29];
        const Int16 NO_OF_BANDS = 28;

        #endregion

        #region Constructor

        public Loudness()
        {
        }

        #endregion

        #region Instance Methods

        /// <summary>
        ///	Unweight the LZeq data
        /// </summary>
        public void Calculate(Int16[] leqInputForLoudnessCalculation, Boolean isExtendedOn, String frequencyWeight, Int16 soundField, string instrumentName,
            ref double loudness, ref double loudnessLevel)  // Loudness values are decided by parameter soundField
        {
            // Works on a copy so the adjustments and unweighting below leave the caller's array as
            // it is.
            Int16[] leqTempArray = new Int16[leqInputForLoudnessCalculation.Length];

            for (int i = 0; i < leqInputForLoudnessCalculation.Length; i++)
            {
                leqTempArray[i] = (Int16)leqInputForLoudnessCalculation[i];
            }

            //To enable third octave data for loudness calculation, below code has been introduced
            int nBand = 0;
            // Extended input carries three more leading bands; in that mode fixed offsets in
            // hundredths of a dB are added to them for weighting A, B or C, and any other letter
            // leaves them unchanged.
            if (isExtendedOn)
            {
                if (frequencyWeight == "A")
                {
                    leqTempArray[0] = (Int16)(leqTempArray[0] + 8593);
                    leqTempArray[1] = (Int16)(leqTempArray[1] + 7833);
                    leqTempArray[2] = (Int16)(leqTempArray[2] + 7093);
                }
                else if (frequencyWeight == "B")
                {
                    leqTempArray[0] = (Int16)(leqTempArray[0] + 4966);
                    leqTempArray[1] = (Int16)(leqTempArray[1] + 4404);
                    leqTempArray[2] = (Int16)(leqTempArray[2] + 3863);
                }
                else if (frequencyWeight == "C")
                {
                    leqTempArray[0] = (Int16)(leqTempArray[0] + 2155);
                    leqTempArray[1] = (Int16)(leqTempArray[1] + 1795);
                    leqTempArray[2] = (Int16)(leqTempArray[2] + 1455);
                }
                nBand = 3;
            }
            UnWeightSpectrumForThirdOctaves(leqTempArray, frequencyWeight, nBand,instrumentName);

            // Input is in hundredths of a dB, so 6523 becomes 65.23 dB.
            double[] Leq = new double[leqTempArray.Length];
            for (int i = 0; i < leqTempArray.Length; i++)
                Leq[i] = leqTempArray[i] / 100d;

            // Extended mode takes Leq[6] to Leq[33], so the input needs at least 34 values;
            // otherwise Leq[3] to Leq[30] are taken, which needs 31.
            if (isExtendedOn)
            {
                for (Int16 i = 1; i < 29; i++)
                {
                    arrLoudness[i] = Leq[i + 5];
                }
            }
            else
            {
                for (Int16 i = 1; i < 29; i++)
                {
                    arrLoudness[i] = Leq[i + 2];
                }
            }
            //Call Zwicker to do loudness calculation
            CalcZwicker(arrLoudness, soundField, 28, ref loudness, ref loudnessLevel, Ns);
        }

        public void CalcZwicker(double[] Leq, Int16 soundField, int NoOfBands, ref double loudness, ref double loudnessLevel, double[] NS)
        {
            double[] bw = new double[4];
            double[] N1 = new double[22];
            double[] N1b = new double[4];
            double[] N = new double[22];
            double[] L = new double[12];
            double N25;
            double z;
            double N23;
            int J;
            int low, k;
            int kk;

            // NS is overwritten on every call, so it must hold at least 241 values.
            for (int i = 0; i < 241; i++)
                NS[i] = 0;

            // For each of the lowest 11 bands, low is the first range from 1 to 7 whose bound
            // RAP[low]-DLL[J,low] the level doesn't exceed, or 8 if none; the corrected level is
            // turned into intensity so the bands can be summed.
            for (J = 1; J <= 11; J++)
            {
                for (low = 1; low < 8; low++)
                {
                    if (Leq[J] <= (LookupTableLoudness.RAP[low] - LookupTableLoudness.DLL[J, low])) break;
                }
                z = Leq[J] + LookupTableLoudness.DLL[J, low];
                L[J] = Math.Pow(10, 0.1 * z);
            }

            // The summed intensities of bands 1-6, 7-9 and 10-11 become the first three critical
            // bands.
            bw[1] = (L[1] + L[2] + L[3] + L[4] + L[5] + L[6]);
            bw[2] = (L[7] + L[8] + L[9]);
            bw[3] = (L[10] + L[11]);

            for (k = 1; k <= 3; k++)
            {
                if (bw[k] > 0)
                {
                    // A group with zero intensity gives 0 dB instead of the logarithm of zero.
                    N1b[k] = 10 * (Math.Log(bw[k]) / Math.Log(10));
                }
                else
                {
                    N1b[k] = 0;
                }
            }

            // Critical bands 1 to 20: the first three use the grouped levels and the rest use
            // Leq[12] to Leq[28]; A0 is subtracted, and DDF is added only when soundField is 1.
            for (k = 1; k <= (NoOfBands - 8); k++)
            {
                N1[k] = Leq[k+8];
                if (k <= 3)
                {
                    N1[k] = N1b[k];
                }

                N1[k] = N1[k] - LookupTableLoudness.A0[k];

                N[k] = 0;

                if (soundField == 1) // Freefield and DiffuseField must be considered for loudness
                    N1[k] = N1[k] + LookupTableLoudness.DDF[k];

                // Below the threshold LTQ, N[k] stays 0. Above it, N =
                // 0.0635·10^(0.025·LTQ)·((0.75+0.25·10^(0.1·(N1−DCB−LTQ)))^0.25−1), so a level
                // equal to LTQ after DCB gives 0, and results at or below zero are clamped.
                if (N1[k] > LookupTableLoudness.LTQ[k])
                {
                    N1[k] = N1[k] - LookupTableLoudness.DCB[k];
                    N25 = 0.25;
                    N23 = 0.0635 * Math.Pow(10, 0.025 * LookupTableLoudness.LTQ[k]);
                    N[k] = 1 - N25 + N25 * Math.Pow(10, 0.1 * (N1[k] - LookupTableLoudness.LTQ[k]));
                    z = Math.Pow(N[k], 0.25) - 1;
                    N[k] = N23 * z;
                    if (N[k] <= 0)
                    {
                        N[k] = 0;
                    }
                }
            }
            // With 28 bands, only band 21 is cleared here.
            for (k = (NoOfBands - 8 + 1); k <= 21; k++)
            {
                N[k] = 0;
            }

            // The lowest band is scaled by 0.4+0.32·N^0.2, capped at 1, with N1[1] reused as
            // scratch; for example, N[1]=1 becomes 0.72.
            N1[1] = 0.4 + 0.32 * Math.Pow(N[1], 0.2);
            if (N1[1] > 1)
            {
                N1[1] = 1;
            }
            N[1] = N[1] * N1[1];

            //Step 4  Accumulate loudness for all Z Calculations

            loudness = 0.0;

            // ZI and NI are the position and specific loudness reached so far, KG is the next NS
            // slot, z1 is the next 0.1 sampling point, and KK is the current row in the RNS/USL
            // tables.
            double ZI = 0.0;
            double NI = 0.0;
            int KG = 1;
            double z1 = 0.1;
            int KK = 1;
            double N5;
            double DNS, Nz, z2;

            double[] ZUP = new double[22];

            // Each band is walked up to its upper edge ZUP, which is raised by 0.0001 so rounding
            // can't stop short; kk picks the USL slope column and is capped at 8.
            for (k = 1; k <= (NoOfBands - 8 + 1); k++)      // originally 1 to 18
            {
                ZUP[k] = LookupTableLoudness.ZUP[k] + 0.0001;
                kk = k - 1;
                if (kk > 8)
                    kk = 8;
                do
                {
                    // When rising or flat, the curve steps straight to N[k] and adds the rectangle
                    // N[k]·(ZUP−ZI) in one go; KK becomes the first row whose RNS is below N[k].
                    if (NI <= N[k])
                    {
                        if (NI != N[k])
                        {
                            KK = 1;
                            for (; KK <= 18; KK++)	// 1 to 18
                            {
                                if (LookupTableLoudness.RNS[KK] < N[k])
                                {
                                    break;
                                }
                            }
                        }

                        Nz = ZUP[k];
                        N5 = N[k];
                        loudness = loudness + N5 * (Nz - ZI);
                        z2 = z1;
                        while (z2 <= Nz)
                        {
                            NS[KG] = N5;
                            KG++;
                            z2 = z2 + 0.1;
                        }
                        z1 = z2;
                    }
                    else
                    {
                        // When falling, the curve descends along slope USL[KK,kk] toward the
                        // larger of RNS[KK] and N[k], cut at the band edge with its end value
                        // recomputed; the trapezoid is then added, so NI 2, N5 1 and width 0.5 add
                        // 0.75.
                        N5 = LookupTableLoudness.RNS[KK];
                        if (N5 < N[k]) N5 = N[k];
                        DNS = (NI - N5) / LookupTableLoudness.USL[KK, kk];
                        Nz = ZI + DNS;
                        if (Nz > ZUP[k])
                        {
                            Nz = ZUP[k];
                            DNS = Nz - ZI;
                            N5 = NI - DNS * LookupTableLoudness.USL[KK, kk];
                        }
                        loudness = loudness + DNS * (NI + N5) / 2;
                        z2 = z1;
                        while (z2 <= Nz)
                        {
                            NS[KG] = NI - (z2 - ZI) * LookupTableLoudness.USL[KK, kk];
                            KG++;
                            z2 = z2 + 0.1;
                        }
                        z1 = z2;
                    }

                    // KK advances to the first row whose RNS lies below the value reached, or to
                    // 18 at most, so the next descent uses the slope for that range.
                    while ((KK < 18) && (N5 <= LookupTableLoudness.RNS[KK]))
                    {
                        KK++;
                    }

                    if (KK > 18)
                    {
                        KK = 18;
                    }

                    ZI = Nz;
                    NI = N5;
                } while (ZI < ZUP[k]);
            }

            if (loudness < 0.0)
            {
                loudness = 0.0;
            }

            // Totals up to 16 sone keep three decimals and larger ones keep two, so 3.14159
            // becomes 3.142.
            if (loudness <= 16)						// Changed the loudness calculation in order to obtain values in desired decimal places
            {
                loudness = Math.Floor((loudness * 1000) + 0.5) / 1000;
            }
            else
            {
                loudness = Math.Floor((loudness * 100) + 0.5) / 100;
            }					//end defines display/printout accuracy

            //calculation of loudness level (phon)

            if (loudness < 1)
            {
                // Under 1 sone, 0 sone gives about 2.8 phon and is raised to the floor of 3, while
                // 0.5 sone gives about 31.4.
                loudnessLevel = 40.0 * Math.Pow(loudness + 0.0005, 0.35);

                if (loudnessLevel < 3.0)
                {
                    loudnessLevel = 3.0;
                }
            }
            else
            {
                // From 1 sone up, each doubling adds 10 phon, so 1 sone gives 40 and 2 sone give
                // 50.
                loudnessLevel = 10 * (Math.Log(loudness) / Math.Log(2)) + 40; //LN(loudness) / LN(2)) * 10 + 40=loudness level
            }
        }


        #endregion
    }
}
