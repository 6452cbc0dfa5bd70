/*
 * Computes reverberation times from measured decay curves and merges decay data from several
 * measurements. Levels are stored as shorts, with short.MinValue marking an unmeasured sample, and
 * converted through DB100 whenever they are averaged. CalculateRTX runs the main path in order: a
 * minimum slope length, a noise-floor search, locating the Y1 and Y2 points, then a least-squares
 * fit whose results go into a caller-supplied regression record. Status is passed through int bit
 * flags from CalculationSupport; a non-zero stop word set by one step makes CalculateRTX skip the
 * later steps. BackwardIntegration rewrites a decay in place, and the two averaging methods fold
 * measurement A into B, which then holds the combined result.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public class Reverberation
    {
        /// <summary>
        /// Offsets of the fields inside the header that precedes the spectral lines in a decay
        /// array; offset 5 has no name here.
        /// </summary>
        public enum DecayHeader
        {
            Version = 0,
            HeaderLength = 1,
            NoEnsembleAverages = 2,
            SamplingInterval = 3,
            NoSpectralLines = 4,
            DecayLength = 6,
            GeneratorOnSamples = 7,
            Bandwidth = 8,
            FirstfrequencyIndex = 9,
        }

        /// <summary>
        /// Offsets of the fields in one regression record inside a regressionData array, counted
        /// from regressionOffset; NoFields equals the count of the fields before it.
        /// </summary>
        public enum RTRegression
        {
            Xi = 0,
            XStart = 1,
            XStop = 2,
            YStart = 3,
            YStop = 4,
            T30T20Deviation = 5,
            NoFields = 6
        }

        /// <summary>
        /// Fits a least-squares line to decay samples t1..t2, where x is the sample index and y the
        /// level. From its slope it derives the 60 dB decay time pT, the fit quality xi and the
        /// fitted levels pY1 and pY2 at t1 and t2. Problems go into pStatus, and the ones that stop
        /// the calculation also go into pStopError.
        /// </summary>
        private int Lin_Regr(int decayStartIndex, int decayLength, short[] decay, int Delta_T, BandwidthCpb BW,
             short FreqIndex, short t1, short t2, ref short pT, ref short xi, ref int pStatus,
             ref short pY1, ref short pY2, ref int pStopError)
        {
            double dtemp;
            double Sxx = 0, Syy = 0, Sxy = 0, Sx = 0, Sy = 0, Sxxx = 0, Syyy = 0;
            double denominator = 0, numerator = 0;
            int i, nSamples = 0;

            // The range is inclusive of t2, and samples equal to short.MinValue are left out of
            // every sum, so nSamples may be smaller than t2 − t1 + 1.
            for (i = t1; i < t2 + 1; i++)
            {
                int y = decay[decayStartIndex + i];
                if (y != short.MinValue)
                {
                    nSamples++;
                    Sx += i;
                    Sy += y;
                    Sxxx += i * i;
                    Syyy += y * y;
                    Sxy += y * i;
                }
            }

            // At least two measured points are needed to define a line; otherwise REGRESPOINTS is
            // set in both status words.
            if (nSamples >= 2)
            {
                // After this step Syy holds n·Σi² − (Σi)², the spread of the indices, Sxx holds
                // n·Σy² − (Σy)², the spread of the levels, and Sxy holds n·Σiy − ΣiΣy.
                Syy = nSamples * Sxxx - Sx * Sx;
                Sxx = nSamples * Syyy - Sy * Sy;
                Sxy = nSamples * Sxy - Sx * Sy;
                numerator = 0;
                denominator = 0;

                // If all indices were equal, numerator stays 0 and the next test treats the slope
                // as positive.
                if (Syy != 0)
                {
                    numerator = Sxy / Syy;		// numerator = b = slope
                    denominator = (Syy * Sy - (Sxy * Sx)) / (nSamples * Syy);// denominator = a = intercept
                }

                // A level that does not fall, or a product of spreads that is not positive (for
                // example, a flat decay with Sxx = 0), cannot give a decay time, so POSSLOPE is
                // flagged and pT is left unchanged.
                if (numerator >= 0 || Syy * Sxx <= 0)			//determine if positive slope or undefined
                {
                    CalculationSupport.Set(ref pStatus, CalculationSupport.POSSLOPE);
                    CalculationSupport.Set(ref pStopError, CalculationSupport.POSSLOPE);
                }
                else
                {
                    // −600 divided by the slope gives the number of samples for the fitted line to
                    // drop by 600 level units, which is then scaled by Delta_T. Example: slope −50
                    // per sample, Delta_T 10 → 600 / 50 · 10 = 120.
                    dtemp = (-60 * 10) / numerator * Delta_T;
                    // The result is capped at 30000 so it fits in the short pT.
                    if (dtemp < 30000)
                    {
                        pT = (short)Math.Round(dtemp);
                    }
                    else
                    {
                        pT = 30000;
                    }
                    // A rounded result of 0 is raised to 1, so a found time is never zero.
                    if (pT == 0)
                    {
                        pT = 1;
                    }

                    CalculationSupport.Set(ref pStatus, CalculationSupport.DATAPRESENT);

                    // xi is computed by interpreting
                    // the squared correlation coefficient as goodness of fit

                    double rxy = Math.Abs(Sxy / Math.Sqrt(Syy * Sxx));
                    // pY1 and pY2 are overwritten with the fitted line evaluated at t1 and t2,
                    // rounded down, and no longer hold the measured levels.
                    pY1 = (short)Math.Floor(numerator * t1 + denominator);
                    pY2 = (short)Math.Floor(numerator * t2 + denominator);
                    // xi = ceil(10000·(1 − r²)). Example: r = 0.9 → 10000 · 0.19 = 1900. Above
                    // 3600, which means |r| below 0.8, CORRCOEFTS is set.
                    xi = (short)Math.Ceiling((10000.0 * (1 - Math.Pow(rxy, 2))));
                    if (xi > 3600)
                    {
                        CalculationSupport.Set(ref pStatus, CalculationSupport.CORRCOEFTS);
                    }
                    // BTLT16 is flagged when the filter bandwidth times pT is below 1600.
                    if ((CalculationSupport.BW_of_Filter(BW, FreqIndex) * pT < 1600))
                    {
                        CalculationSupport.Set(ref pStatus, CalculationSupport.BTLT16);
                    }

                }
            }
            else
            {
                // REGRESPOINTS goes into both words, so CalculateRTX sees the stop error.
                CalculationSupport.Set(ref pStatus, CalculationSupport.REGRESPOINTS);
                CalculationSupport.Set(ref pStopError, CalculationSupport.REGRESPOINTS);
            }
            // The result is always 0; all outcomes travel through the ref parameters.
            return 0;
        }

        /// <summary>
        /// Estimates the noise floor at the tail of the decay. It averages measured samples from
        /// the end backwards until the five samples index..index−4 all lie above that average plus
        /// St_Dev, which marks the point where the decay rises clear of the noise. If no such point
        /// is found before index 5, the error flag goes into all three status words.
        /// </summary>
        private int CalcNoiseFloor(int decayStartIndex, int decayLength, short[] decay, short St_Dev, ref short pNoiseFloor, ref int pT20Status,
                 ref int pT30Status, ref int pStopError)
        {
            short i, index, NofController;
            double ValueAverage;
            byte Cond;
            int Value, wTest;
            i = (short)decayLength;
            index = (short)(i - 1);
            NofController = 0;
            // pNoiseFloor starts as short.MinValue and keeps that value on both early returns.
            ValueAverage = short.MinValue;
            Cond = 0;
            wTest = 0;
            pNoiseFloor = (short)ValueAverage;
            // Walks back from the last sample until two measured samples have been summed, which
            // seeds the average. If index reaches 4 first, too few measured samples exist and
            // ALLUNDER is flagged.
            while (Cond == 0)
            {
                if (index > 4)
                {
                    if (decay[decayStartIndex + index] != short.MinValue)
                    {
                        wTest += decay[decayStartIndex + index];
                        NofController++;
                        if (NofController >= 2)
                        {
                            Cond = 1;
                        }
                    }
                    index--;
                }
                else
                {
                    Cond = 1;
                    CalculationSupport.Set(ref pT20Status, CalculationSupport.ALLUNDER);
                    CalculationSupport.Set(ref pT30Status, CalculationSupport.ALLUNDER);
                    CalculationSupport.Set(ref pStopError, CalculationSupport.ALLUNDER);
                    return 0;
                }
            }

            if (NofController == 0)
            {
                CalculationSupport.Set(ref pT20Status, CalculationSupport.ALLUNDER);
                CalculationSupport.Set(ref pT30Status, CalculationSupport.ALLUNDER);
                CalculationSupport.Set(ref pStopError, CalculationSupport.ALLUNDER);
                return 0;
            }

            // The division is integer division, so the average is truncated. Example: −4000 and
            // −4200 → −4100.
            ValueAverage = wTest / NofController;
            Cond = 0;

            // Each pass tests the current window. If the window is not clear of the noise, the
            // current sample (when measured) joins the average and the window moves one sample
            // earlier.
            while (Cond == 0)
            {
                Value = (int)(ValueAverage + St_Dev);
                // Unmeasured samples equal short.MinValue, so a window that contains one can never
                // pass this test.
                if ((Value < decay[decayStartIndex + index]) && (Value < decay[decayStartIndex + index - 1])
                    && (Value < decay[decayStartIndex + index - 2]) && (Value < decay[decayStartIndex + index - 3])
                    && (Value < decay[decayStartIndex + index - 4]))
                {
                    Cond = 1;
                }
                else
                {
                    if (decay[decayStartIndex + index] != short.MinValue)
                    {
                        wTest += decay[decayStartIndex + index];
                        NofController++;
                        ValueAverage = wTest / NofController;
                    }
                    index--;

                    // Stopping below index 5 keeps index − 4 from going under zero on the next
                    // test; reaching it means the noise covers the whole usable decay.
                    if (index < 5)
                    {
                        Cond = 1;
                        CalculationSupport.Set(ref pT20Status, CalculationSupport.NONOISEFL);
                        CalculationSupport.Set(ref pT30Status, CalculationSupport.NONOISEFL);
                        CalculationSupport.Set(ref pStopError, CalculationSupport.NONOISEFL);
                        return 0;
                    }
                }
            }
            // The floor is the average of all samples taken from the tail, not the threshold that
            // includes St_Dev.
            pNoiseFloor = (short)ValueAverage;
            return 0;
        }

        /// <summary>
        /// Returns the minimum number of samples required between Y1 and Y2. Third-octave indices
        /// are first divided by 3 and rounded, so 13 → 4 → 128 points. Each step up in index halves
        /// the count, from 256 at index 3 down to 4 for index 9 and above and for anything below 3.
        /// </summary>
        private short MinimumPoints(BandwidthCpb BW, short FreqIndex)
        {
            if (BW == BandwidthCpb.ThirdOctaves)	// in case of 1/3 octave band
                FreqIndex = (short)Math.Round((FreqIndex / 3.0));

            short minNoOfPointsInSlope;
            switch (FreqIndex)
            {
                case 3: minNoOfPointsInSlope = 256;
                    break;
                case 4: minNoOfPointsInSlope = 128;
                    break;
                case 5: minNoOfPointsInSlope = 64;
                    break;
                case 6: minNoOfPointsInSlope = 32;
                    break;
                case 7: minNoOfPointsInSlope = 16;
                    break;
                case 8: minNoOfPointsInSlope = 8;
                    break;
                default:minNoOfPointsInSlope = 4;
                    break;
            }
            return minNoOfPointsInSlope;
        }

        /// <summary>
        /// Finds the sample pt1 where the decay first falls below Y1Limit and pt2 where it then
        /// falls below Y2Limit, each time requiring five measured samples below the limit before
        /// accepting the crossing. It reports the levels there and flags limits below the noise
        /// floor, crossings not reached before the end, a Y2 too close to the floor, or too few
        /// points in the slope. It returns 1 only when a limit lies below the noise floor.
        /// </summary>
        private int LocateY1andY2(int decayStartIndex, int decayLength, short[] decay, int genOffSampleNo, short Init_Y_Avg, short Y1Limit, short Y2Limit,
               short NoiseFloor, short FoundY2_NoiseFloor, short MinNoOfPointsinSloope, ref short pt1,
               ref short pt2, ref short pFoundY1, ref short pFoundY2, ref int pStatus, ref int pStopError)
        {
            byte status;
            short last;

            status = 0;
            last = (short)decayLength;
            // The start is clamped to the last sample in case genOffSampleNo lies past the end of
            // the decay.
            pt1 = (short)Math.Min(genOffSampleNo, last - 1);
            int i;
            // Searches from the end back to genOffSampleNo for the latest sample still at or above
            // Init_Y_Avg, so the Y1 search starts after the final point at the initial level.
            for (i = decayLength - 1; i >= genOffSampleNo; i--)
            {
                if (decay[decayStartIndex + i] >= Init_Y_Avg)
                {
                    pt1 = (short)i;
                    break;
                }
            }

            pt2 = pt1;
            pFoundY1 = short.MinValue;
            pFoundY2 = short.MinValue;


            // A limit below the noise floor cannot be located reliably, so the search stops with
            // both Y outputs at short.MinValue.
            if (Y1Limit < NoiseFloor)
            {
                CalculationSupport.Set(ref pStatus, CalculationSupport.Y1LTNOISEFL);
                CalculationSupport.Set(ref pStopError, CalculationSupport.Y1LTNOISEFL);
                return 1;
            }
            // nDelta counts down the measured samples below the limit. A sample at or above the
            // limit resets it to 5, and unmeasured samples neither count nor reset.
            int nDelta = 5;
            while (status == 0)
            {
                if (decay[decayStartIndex + pt1] == short.MinValue)			//skip unmeasured points
                {
                    pt1++;
                }
                else if (decay[decayStartIndex + pt1] >= Y1Limit)
                {
                    nDelta = 5; //initialize nDelta
                    pt1++;
                }
                else
                {
                    nDelta--;
                    if (nDelta == 0)
                    {
                        status = 1; //finish
                        // On the fifth sample below the limit, stepping back 4 returns pt1 to the
                        // first of those five when none of them was skipped.
                        pt1 = (short)(pt1 - 4);
                    }
                    else
                    {
                        pt1++;
                    }
                }
                // Running off the end sets LEVELY1TL and pulls pt1 back to the last valid index.
                if (pt1 >= last)
                {
                    status = 2;//to finsh
                    CalculationSupport.Set(ref pStatus, CalculationSupport.LEVELY1TL);
                    CalculationSupport.Set(ref pStopError, CalculationSupport.LEVELY1TL);
                    pt1 = (short)(pt1 - 1);
                }
            }

            // pFoundY1 is the measured level at pt1, and the Y2 search starts from there.
            pFoundY1 = decay[decayStartIndex + pt1];
            pt2 = pt1;
            status = 0;

            if (Y2Limit < NoiseFloor)
            {
                CalculationSupport.Set(ref pStatus, CalculationSupport.Y2LTNOISEFL);
                CalculationSupport.Set(ref pStopError, CalculationSupport.Y2LTNOISEFL);
                return 1;
            }

            // Same scan as for Y1, except that a sample exactly equal to Y2Limit already counts as
            // below it.
            while (status == 0)
            {
                if (decay[decayStartIndex + pt2] == short.MinValue)	//skip undefined points
                {
                    pt2++;
                }
                else if (decay[decayStartIndex + pt2] > Y2Limit)
                {
                    nDelta = 5;
                    pt2++;
                }
                else
                {
                    nDelta--;
                    if (nDelta == 0)
                    {
                        status = 1;
                        pt2 = (short)(pt2 - 4);
                    }
                    else
                    {
                        pt2++;
                    }
                }
                if (pt2 >= last)
                {
                    status = 1;
                    CalculationSupport.Set(ref pStatus, CalculationSupport.LEVELY2TL);
                    CalculationSupport.Set(ref pStopError, CalculationSupport.LEVELY2TL);
                    pt2 = (short)(pt2 - 1);
                }
            }

            pFoundY2 = decay[decayStartIndex + pt2];
            // FoundY2_NoiseFloor is the required margin above the floor; for example, with floor
            // −6000 and margin 1000, a Y2 level below −5000 sets Y2LTMIN. This is only a warning,
            // so pStopError is not set.
            if (pFoundY2 < NoiseFloor + FoundY2_NoiseFloor && pStopError == 0)
            {
                CalculationSupport.Set(ref pStatus, CalculationSupport.Y2LTMIN);
            }

            // The point count is inclusive: pt1 = 10 and pt2 = 40 give 31 points.
            if (pStopError == 0 && (pt2 - pt1 + 1) < MinNoOfPointsinSloope)
            {
                CalculationSupport.Set(ref pStatus, CalculationSupport.SLOPEPOINTS);
            }
            return 0;
        }

        /// <summary>
        /// Compares the T30 and T20 results of one band. It stores their percentage difference in
        /// both regression records, and if only T20 has data, it copies T20's time and regression
        /// fields into T30 and marks T30 as replaced.
        /// </summary>
        public void CompareT30T20(short pT20, int regressionOffset, short[] regressionDataT20, ref int pT20_Status,
                          ref short pT30, short[] regressionDataT30, ref int pT30_Status)
        {
            // If the deviation cannot be computed, short.MinValue is stored as the deviation.
            double x = short.MinValue;

            if (pT20 != 0 && CalculationSupport.Get(pT20_Status, CalculationSupport.DATAPRESENT) != 0
                && CalculationSupport.Get(pT30_Status, CalculationSupport.DATAPRESENT) != 0)
            {
                // Relative difference in percent, based on T20. Example: T20 100, T30 112 → 12,
                // which is 10 or more, so DIFFGT10PCT is set on both.
                x = ((pT30 - pT20) * 100.0) / pT20;
                if (Math.Abs(x) >= 10)
                {
                    CalculationSupport.Set(ref pT20_Status, CalculationSupport.DIFFGT10PCT);
                    CalculationSupport.Set(ref pT30_Status, CalculationSupport.DIFFGT10PCT);
                }
            }
            // The double is truncated to short, so 12.9 is stored as 12.
            regressionDataT20[regressionOffset + (int)RTRegression.T30T20Deviation] = (short)x;
            regressionDataT30[regressionOffset + (int)RTRegression.T30T20Deviation] = regressionDataT20[regressionOffset + (int)RTRegression.T30T20Deviation];

            // When only T20 succeeded, T30 takes T20's value and regression fields, and the
            // T30T20Deviation field keeps what was written just above.
            if (CalculationSupport.Get(pT20_Status, CalculationSupport.DATAPRESENT) != 0
                && CalculationSupport.Get(pT30_Status, CalculationSupport.DATAPRESENT) == 0)
            {
                pT30 = pT20;
                regressionDataT30[regressionOffset + (int)RTRegression.Xi] = regressionDataT20[regressionOffset + (int) RTRegression.Xi];
                regressionDataT30[regressionOffset + (int)RTRegression.XStart] = regressionDataT20[regressionOffset + (int)RTRegression.XStart];
                regressionDataT30[regressionOffset + (int)RTRegression.XStop] = regressionDataT20[regressionOffset + (int)RTRegression.XStop];
                regressionDataT30[regressionOffset + (int)RTRegression.YStart] = regressionDataT20[regressionOffset + (int)RTRegression.YStart];
                regressionDataT30[regressionOffset + (int)RTRegression.YStop] = regressionDataT20[regressionOffset + (int)RTRegression.YStop];

                CalculationSupport.Set(ref pT30_Status, CalculationSupport.DATAPRESENT);
                CalculationSupport.Set(ref pT30_Status, pT20_Status);
                CalculationSupport.Set(ref pT30_Status, CalculationSupport.T30REPBYT20);
            }
        }

        // decay contains an array with measured levels
        // between Y1 and Y2 the decay curve is approximated by a straight line
        // the Regression analysis determines the least squares fit of the level measurements
        // between Y1 and Y2. The output is the time for a decay of 60 dB
        public int CalculateRTX(short Y1, short Y2, BACalculation.SuppStd Standard, BandwidthCpb BW,
               short FreqIndex, int decayStartIndex, int decayLength, short[] decay, int genOffSampleNo, int Delta_T, short Init_Y_Avg,
               short NoOfEnsAvg, out short pTX, int regressionOffset, short[] regressionData, ref int pTX_Status)
        {
            // status is used as the stop-error word of each step. Any non-zero value skips the
            // remaining steps, and pTX then stays short.MinValue.
            int status = 0;
            pTX = short.MinValue;

            short pXi = short.MinValue;
            short pT1 = short.MinValue;
            short pT2 = short.MinValue;
            short pY1 = short.MinValue;
            short pY2 = short.MinValue;
            short NoiseFloor = 0;
            int gStopError = 0;
            // MinimumPoints depends only on the band and frequency index, so it is computed before
            // any decay data is read.
            short MinNoOfPointsinSloope = MinimumPoints(BW, FreqIndex);
            short FoundY2_NoiseFloor;

            // Margin that the found Y2 level must keep above the noise floor: 500 for the NEN
            // standard, 1000 otherwise.
            if (Standard == BACalculation.SuppStd.NEN)
            {
                FoundY2_NoiseFloor = 500;
            }
            else
            {
                FoundY2_NoiseFloor = 1000;
            }

            // Standard deviation of octave-level sample is 0,4343/SQRT(Nrms) if averaged in dBs
            double var = NoOfEnsAvg * CalculationSupport.BW_of_Filter(BW, FreqIndex) * Delta_T * 0.001;
            // Example: 4 averages, bandwidth 100, Delta_T 10 → var = 4 · 100 · 10 · 0.001 = 4, √4
            // = 2, stDev = 434 / 2 = 217.
            short stDev = (short)(434.0 / Math.Sqrt(var));

            // status is still 0 here, so the noise-floor step always runs.
            if (status == 0)
            {
                // In this call the "T30" status slot receives gStopError, and the stop-error slot
                // receives status, which gates the next steps.
                CalcNoiseFloor(decayStartIndex, decayLength, decay, stDev, ref NoiseFloor, ref pTX_Status, ref gStopError, ref status);
            }

            if (status == 0)
            {
                // Y1 and Y2 are level drops below Init_Y_Avg. Example: Init_Y_Avg −2000 and Y1 500
                // → the Y1 limit is −2500.
                LocateY1andY2(decayStartIndex, decayLength, decay, genOffSampleNo, Init_Y_Avg, (short)(Init_Y_Avg - Y1), (short)(Init_Y_Avg - Y2),
                NoiseFloor, FoundY2_NoiseFloor, MinNoOfPointsinSloope, ref pT1, ref pT2,
                ref pY1, ref pY2, ref pTX_Status, ref status);

                if (status == 0)
                {
                    Lin_Regr(decayStartIndex, decayLength, decay, Delta_T, BW, (short)FreqIndex, pT1, pT2, ref pTX, ref pXi, ref pTX_Status,
                        ref pY1, ref pY2, ref status);
                }
            }

            // copy regression parameters to the array
            regressionData[regressionOffset + (int)RTRegression.Xi] = pXi;
            regressionData[regressionOffset + (int)RTRegression.XStart] = pT1;
            regressionData[regressionOffset + (int)RTRegression.XStop] = pT2;
            regressionData[regressionOffset + (int)RTRegression.YStart] = pY1;
            regressionData[regressionOffset + (int)RTRegression.YStop] = pY2;
            // The deviation field is reset here; CompareT30T20 fills it in later for both records.
            regressionData[regressionOffset + (int)RTRegression.T30T20Deviation] = short.MinValue;

            // Always returns 0; success or failure is read from pTX and pTX_Status.
            return 0;

        }

        // interpolates inside the ensemble to locate the start of the slice
        private int Calc_StartSample(BandwidthCpb BW, short FreqIndex, short[] pSlice, int Delta_T, short NoOfEnsAvg, ref short StartSampleNo)
        {
            // StartSampleNo is both input and output. On entry it is the number of leading samples
            // used to seed the average; on return it is the chosen start sample, or short.MinValue
            // if none is found or the slice has 6 elements or fewer.
            short size = (short)pSlice.Length;
            short countSample = StartSampleNo;
            StartSampleNo = short.MinValue;

            // nothing to do if there are 6 or fewer elements in the array
            if (size > 6)
            {
                double var = NoOfEnsAvg * CalculationSupport.BW_of_Filter(BW, FreqIndex) * Delta_T * 0.001;
                short stDev = (short)(434.0 / Math.Sqrt(var));

                short wPhase = 1;
                // The seed always contains pSlice[0], even when the input count is 0 or 1.
                double sum = PRIROLOR.Platform.Data.DB100.FromdB100(pSlice[0]);
                //	Guess a value for Init_Y_Avg

                for (int i = 1; i < countSample; i++)
                {
                    sum = sum + PRIROLOR.Platform.Data.DB100.FromdB100(pSlice[i]);
                    wPhase++;
                }

                short CurValue;
                short Cond = 1;
                // Each pass compares the next five samples with the running energy average (in dB)
                // minus stDev. While any of them is above that level, the sample at wPhase joins
                // the average and the scan moves on; once all five are below it, the start is the
                // previous sample.
                while (Cond != 0)
                {
                    CurValue = (short)(PRIROLOR.Platform.Data.DB100.TodB100(sum / wPhase) - stDev);
                    if (pSlice[wPhase] > CurValue || pSlice[wPhase + 1] > CurValue || pSlice[wPhase + 2] > CurValue
                        || pSlice[wPhase + 3] > CurValue || pSlice[wPhase + 4] > CurValue)
                    {
                        sum = sum + PRIROLOR.Platform.Data.DB100.FromdB100(pSlice[wPhase]);
                        wPhase++;
                        // The scan stops once fewer than five samples remain ahead, leaving
                        // StartSampleNo at short.MinValue.
                        if (wPhase > size - 5)
                        {
                            Cond = 0;
                        }
                    }
                    else
                    {
                        Cond = 0;
                        StartSampleNo = (short)(wPhase - 1);
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Averages the first StartSampleNo samples through DB100 (FromdB100, mean, TodB100) to
        /// give the initial level used by the Y1 and Y2 search. −1 means no start was found, and
        /// the output then stays short.MinValue.
        /// </summary>
        public int Calc_YAvg(int decayStartIndex, short[] decay, int StartSampleNo, out short Init_Y_Avg)
        {

            Init_Y_Avg = short.MinValue;

            if (StartSampleNo != -1)
            {
                double sum = 0;
                for (int i = 0; i < StartSampleNo; i++)
                {
                    sum = sum + PRIROLOR.Platform.Data.DB100.FromdB100(decay[decayStartIndex + i]);
                }
                Init_Y_Avg = PRIROLOR.Platform.Data.DB100.TodB100(sum / StartSampleNo);
            }
            return 0;
        }

        /// <summary>
        /// Reduces several candidate start times to one value. It repeatedly drops the candidate
        /// farthest from the mean of those left, by overwriting it with −1 in ValArray, until one
        /// remains, and returns the last mean, which is the integer mean of the final two. Example:
        /// {100, 110, 200} → mean 136, 200 dropped → mean 105; 100 and 110 tie, and 100 is dropped
        /// as the first found → returns 105.
        /// </summary>
        private short Calc_BestStartTime(short[] ValArray, short NoOfStartTimes)
        {
            int NofController, i, j, maxIndex, value;

            int sum = short.MinValue;
            NofController = NoOfStartTimes;

            // Counts the valid candidates. With exactly one, sum ends as that value and the loop
            // below does not run; with none, short.MinValue is returned.
            for (i = 0; i < NoOfStartTimes; i++)
            {
                if (ValArray[i] == short.MinValue)
                {
                    NofController--;
                }
                else
                {
                    sum = ValArray[i];
                }
            }

            while (NofController > 1)
            {
                sum = 0;
                maxIndex = -1;
                value = 0;
                for (i = 0; i < NoOfStartTimes; i++)
                {
                    if (ValArray[i] != short.MinValue && ValArray[i] > -1)
                    {
                        sum += ValArray[i];
                    }
                }
                sum /= NofController;

                for (i = 0; i < NoOfStartTimes; i++)
                {
                    if (ValArray[i] != short.MinValue && ValArray[i] > -1)
                    {
                        j = ValArray[i] - sum;
                        if (j < 0)
                        {
                            j *= -1;
                        }

                        if (maxIndex == -1 || j > value)
                        {
                            value = j;
                            maxIndex = i;
                        }
                    }
                }
                // −1 marks a candidate as removed, so later passes skip it.
                ValArray[maxIndex] = -1;
                NofController -= 1;
            }


            return (short)sum;
        }

        /// <summary>
        /// Replaces the decay with a backward-integrated curve, with its tail estimated by a fitted
        /// line. It returns true when the curve cannot be processed (range under 10 dB, fewer than
        /// three fit points, a zero denominator or a slope that does not fall) and leaves the decay
        /// unchanged in those cases; it returns false after rewriting the decay.
        /// </summary>
        public bool BackwardIntegration(int decayStartIndex, int decayLength, short[] decay)
        {
            int gpvstart, gpvstop, minimumIndex;
            int V_maximum = 0;
            int V_minimum = Int32.MinValue;

            // Despite their names, V_minimum ends holding the highest level and V_maximum its
            // index; on ties the first index is kept.
            for (int i = 0; i < decayLength; i++)
            {
                if (decay[decayStartIndex+i] > V_minimum)
                {
                    V_minimum = decay[decayStartIndex+i];
                    V_maximum = i;
                }
            }
            minimumIndex = V_maximum;
            int min = decay[decayStartIndex+V_maximum];
            gpvstart = V_maximum;

            // min and gpvstart become the lowest level at or after the peak and its index.
            int i0 = V_maximum;
            while (i0 <= decayLength - 1)
            {
                if (decay[decayStartIndex+i0] < min)
                {
                    min = decay[decayStartIndex + i0];
                    gpvstart = i0;
                }
                i0++;
            }
            long Dynamiek = V_minimum - min;

            // The dynamic range is in hundredths of dB, so 10·100 is 10 dB.
            if (Dynamiek < 10*100)    // condition if signal is too small
            {
                return true;
            }
            else
            {
                if (Dynamiek > 50 * 100)    // take at most 50dB for calculation
                    Dynamiek = 50 * 100;

                // Fit levels lie 20% and 80% of the range below the peak. Example: peak −1000, min
                // −5000 → range 4000, start −1800, stop −4200.
                int V_level_Start = (int)(V_minimum - (Dynamiek / 5));
                int V_level_Stop = (int)(V_minimum - (Dynamiek * 4 / 5));

                // Both scans begin at the peak and stop at gpvstart. V_start_Index is the first
                // sample at or below the start level, and V_stop_Index the first at or below the
                // stop level.
                int V_start_Index = V_maximum;
                while (V_start_Index <= gpvstart && decay[decayStartIndex+V_start_Index] > V_level_Start)
                {
                    V_start_Index++;
                }

                int V_stop_Index = V_start_Index;
                while (V_stop_Index <= gpvstart && decay[decayStartIndex+V_stop_Index] > V_level_Stop)
                {
                    V_stop_Index++;
                }

                // Step back so that the last fit point is still above the stop level.
                V_stop_Index--;
                if (V_stop_Index - V_start_Index + 1 > 2)
                {   // take at least 3 points for regression
                    int wPhase = 0;
                    double StXY = 0, StY = 0, Xs = 0, Ys = 0, XXs = 0;
                    double a, b, nom;

                    for (int i1 = V_start_Index; i1 < V_stop_Index + 1; i1++)
                    {
                        Xs += i1;
                        StY += decay[decayStartIndex+i1];
                        XXs += (long)i1 * i1;
                        StXY += (long)i1 * decay[decayStartIndex+i1];
                        wPhase++;
                    }
                    nom = XXs * wPhase - Xs * Xs;

                    if (nom > 0.0 || nom < 0.0)	// check for divide by 0
                    {
                        b = (StXY * wPhase - Xs * StY) / nom;
                        a = (XXs * StY - Xs * StXY)/ nom;

                        // Only a falling fit (b < 0) gives a decay to integrate.
                        if (b < 0.0)
                        {
                            gpvstop = decayLength - 1;
                            // gpvstop is the point where integration takes over from the fitted
                            // line. It stays at the last sample unless the fitted line at the end
                            // lies more than 5 dB below the measured minimum, which means the tail
                            // is dominated by noise.
                            if (min - (b * (decayLength - 1) + a) > 500.0)
                            {
                                int waarde = V_stop_Index;
                                // waarde becomes the first index after the fit where the line
                                // reaches the measured minimum, and the samples from there to the
                                // end are averaged into the noise level meting.
                                while (b * waarde + a > min && waarde < decayLength)
                                {
                                    waarde++;
                                }
                                double som = 0;
                                wPhase = 0;
                                for (int i2 = waarde; i2 < decayLength; i2++)
                                {
                                    som = som + PRIROLOR.Platform.Data.DB100.FromdB100(decay[decayStartIndex+i2]);
                                    wPhase++;
                                }
                                short meting = PRIROLOR.Platform.Data.DB100.TodB100(som / wPhase);
                                gpvstop = V_stop_Index;
                                // gpvstop moves to where the fitted line falls to the noise level,
                                // so samples after it are replaced by the line's extrapolation.
                                while (b * gpvstop + a > meting && gpvstop < decayLength)
                                {
                                    gpvstop++;
                                }

                            }

                            // The start is searched at 65% of the range, further down than the 20%
                            // used for the fit.
                            V_level_Stop = V_minimum - (int)(Dynamiek * 0.65);

                            wPhase = minimumIndex;
                            // Walks back from the peak while the previous sample is above that
                            // level. V_start_Index is the earliest sample of the run that leads
                            // into the peak.
                            while (wPhase > 0 && decay[decayStartIndex + wPhase - 1] > V_level_Stop)
                            {
                                wPhase--;
                            }
                            V_start_Index = wPhase;

                            // For a line falling b hundredths of dB per sample, −1000/(b·ln10) is
                            // the factor for summing its remaining geometric tail; e.g. b = −10 →
                            // about 43.4. POWER therefore estimates the energy after gpvstop from
                            // the line's level at gpvstop.
                            double POWER = -10 / ((b / 100) * Math.Log(10)) * PRIROLOR.Platform.Data.DB100.FromdB100((short)(b * gpvstop + a));
                            short waarde2 = PRIROLOR.Platform.Data.DB100.TodB100(POWER);
                            // Every sample from gpvstop to the end gets the same tail value, so
                            // the integrated curve is flat there.
                            for (int i3 = decayLength - 1; i3 >= gpvstop; i3--)
                            {
                                decay[decayStartIndex+i3] = waarde2;
                            }
                            // Backward cumulative sum. Each earlier sample adds its own energy to
                            // POWER, so each stored level is the energy from that sample onward.
                            for (int i4 = gpvstop - 1; i4 >= V_start_Index; i4--)
                            {
                                POWER += PRIROLOR.Platform.Data.DB100.FromdB100(decay[decayStartIndex+i4]);
                                waarde2 = PRIROLOR.Platform.Data.DB100.TodB100(POWER);
                                decay[decayStartIndex+i4] = waarde2;

                            }
                            // Samples before the integration start are filled with the last
                            // integrated value.
                            for (int i5 = V_start_Index - 1; i5 >= 0; i5--)
                            {
                                decay[decayStartIndex+i5] = waarde2;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;	// check for divide by 0
                    }
                }
                else
                {
                    return true;
                }
            }
            // false means the decay was rewritten successfully.
            return false;
        }

        /// <summary>
        /// Merges decay A into decay B sample by sample, as an energy average weighted by each
        /// side's number of averages, and then adds A's count to B's. The same offsets index both
        /// arrays, so B must have A's layout. Example: counts 3 and 1 → B = TodB100((3·EA + 1·EB) /
        /// 4).
        /// </summary>
        public void EnsammbleAveraging(short noSpectralLines, int headerLength, int decayLength,
            int noEnsembleAveragesA, short[] decayA, ref int noEnsembleAveragesB, short[] decayB)
        {
            int totalA_B = noEnsembleAveragesA + noEnsembleAveragesB;
            // wDecayA is the number of slots per spectral line after the header; only the first
            // decayLength of each line are merged.
            int wDecayA = (decayA.Length - headerLength) / noSpectralLines;
            int nJumpA = headerLength;
            //
            //  nJumpX is to adress the right spectral line in the avg decay array
            //  structure of decay    ==>	 [decay header][ Line1 count ][ Line Freq1 ][Line2 count ][Line Freq2 ]......

            for (int line = 0; line < noSpectralLines; line++)
            {
                for (int i = 0; i < decayLength; i++)
                {
                    double sum = 0;
                    // If either side is unmeasured, the merged sample becomes short.MinValue, even
                    // if B had a value.
                    if (decayA[nJumpA + i] != short.MinValue && decayB[nJumpA + i] != short.MinValue)
                    {
                        sum = noEnsembleAveragesA * PRIROLOR.Platform.Data.DB100.FromdB100(decayA[nJumpA + i]);
                        sum += noEnsembleAveragesB * PRIROLOR.Platform.Data.DB100.FromdB100(decayB[nJumpA + i]);

                        decayB[nJumpA + i] = PRIROLOR.Platform.Data.DB100.TodB100(sum / totalA_B);
                    }
                    else
                    {
                        decayB[nJumpA + i] = short.MinValue;
                    }
                }
                nJumpA += wDecayA;
            }
            // B's count becomes the total, so later merges weight it correctly.
            noEnsembleAveragesB = totalA_B;
        }

        /// <summary>
        /// Merges the decays of two measurement positions into B. For each line it forms the
        /// weighted average level, and it shifts each position's decay by its own level minus that
        /// average so both are compared at the same level. The two decays are aligned on their
        /// delays, averaged sample by sample in energy, and the status flags of both are merged
        /// into statusB.
        /// </summary>
        public void EnsembleAveragingPositions(short noSpectralLines, int headerLength, short decayLengthA, int noEnsembleAveragesA,
            short[] levelA, int[] statusA, short[] decayA, int delayA, ref short decayLengthB,
            ref int noEnsembleAveragesB, short[] levelB, int[] statusB, short[] decayB, ref int delayB)
        {
            // Number of slots per spectral line in A and in B, derived from each array's length.
            int decayAheaderLength = (decayA.Length - headerLength) / noSpectralLines;
            int decayBheaderLength = (decayB.Length - headerLength) / noSpectralLines;

            // compute the relative levels
            short[] relativLevelA = new short[noSpectralLines];
            short[] relativLevelB = new short[noSpectralLines];

            for(int i = 0; i < noSpectralLines; i++ )
            {
                // ComputeAveragedSampleLevel
                short level = short.MinValue;
                relativLevelA[i] = 0;
                relativLevelB[i] = 0;
                double sumLevel = 0.0;
                int V_totaal_aantal_meting = 0;
                short lvl_a = levelA[i];
                
                // The line level is the energy mean of both sides, weighted by their number of
                // averages, and it overwrites levelB.
                sumLevel += noEnsembleAveragesA * PRIROLOR.Platform.Data.DB100.FromdB100(lvl_a);
                V_totaal_aantal_meting += noEnsembleAveragesA;
                short lvl_b = levelB[i];
                sumLevel += noEnsembleAveragesB * PRIROLOR.Platform.Data.DB100.FromdB100(lvl_b);
                V_totaal_aantal_meting += noEnsembleAveragesB;

                if (sumLevel > 0 && V_totaal_aantal_meting > 0)
                {
                    level = PRIROLOR.Platform.Data.DB100.TodB100(sumLevel / V_totaal_aantal_meting);
                }

               

                // The relative offsets stay 0 unless both levels and the average are valid.
                if (lvl_a != short.MinValue && lvl_b != short.MinValue && level != short.MinValue)
                {
                    relativLevelA[i] = (short) (lvl_a - level);
                    relativLevelB[i] = (short )(lvl_b - level);
                }

                // store average level in the B array
                levelB[i] = level;
            }

            // now align the levels and create the B array

            // max points = min(max(decay.lengthA, decay.lengthB), decayHeader.lengthB)

            short offsetA, offsetB;
            // The side with the later delay skips the difference at its start. Example: delayA 3,
            // delayB 5 → offsetB 2, delayB becomes 3, and decayLengthB shrinks by 2.
            if(delayB > delayA )
            {
                offsetA = 0;
                offsetB = (short)(delayB - delayA);
                delayB = delayB - offsetB;
                decayLengthB = (short)(decayLengthB - offsetB);
            }
            else
            {
                offsetA = (short)(delayA -delayB);
                offsetB = 0;
                decayLengthA -= offsetA;
                // decayLengthB is OK
            }
            // The result keeps the longer of the two aligned lengths, limited to B's slot count.
            short numPoints = (short)(Math.Min(Math.Max(decayLengthA, decayLengthB), decayBheaderLength )) ;

             // Aligning B
            for (int i = 0; i < noSpectralLines; i++)
            {
                short index_A = offsetA;
                short index_B = offsetB;
                // index_B = offsetB + j is never less than j, so each B sample is read before the
                // write at position j can replace it.
                for (int j = 0; j < decayBheaderLength; j++)
                {
                    double decay_level = 0;
                    int num_point = 0;
                    if (j < decayLengthA)
                    {
                        if (decayA[headerLength + i * decayAheaderLength + index_A] != short.MinValue)
                        {
                            // Subtracting the relative level moves A's decay to the common average
                            // level before the weighted energy sum.
                            decay_level += noEnsembleAveragesA * PRIROLOR.Platform.Data.DB100.FromdB100((short)(decayA[headerLength + i * decayAheaderLength + index_A] - relativLevelA[i]));
                            num_point += noEnsembleAveragesA;
                        }
                        index_A++;
                    }
                    if (j < decayLengthB)
                    {
                        if (decayB[headerLength + i * decayBheaderLength + index_B] != short.MinValue)
                        {
                            decay_level += noEnsembleAveragesB * PRIROLOR.Platform.Data.DB100.FromdB100((short)(decayB[headerLength + i * decayBheaderLength + index_B] - relativLevelB[i]));
                            num_point += noEnsembleAveragesB;
                        }
                        index_B++;
                    }

                    // Slots beyond numPoints are not written and keep their earlier contents;
                    // slots where neither side had a valid sample become short.MinValue.
                    if (j < numPoints )
                    {
                        if (decay_level > 0 && num_point > 0)
                        {
                            decayB[headerLength + i * decayBheaderLength + j] = PRIROLOR.Platform.Data.DB100.TodB100(decay_level / num_point);
                        }
                        else
                        {
                            decayB[headerLength + i * decayBheaderLength + j] = short.MinValue;
                        }
                    }

                }
            }
            
            decayLengthB = numPoints;

            // set status of B
            int maskForOrFilter = CalculationSupport.DATAPRESENT | CalculationSupport.BACKGRUNACC | CalculationSupport.BACKGRCORR |
                                  CalculationSupport.OVERLOADED | CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL |
                                  CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL |
                                  CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL | CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS | CalculationSupport.POSSLOPE |
                                  CalculationSupport.REGRESPOINTS | CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT |
                                  CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20 | CalculationSupport.SERIALMEAS | CalculationSupport.TASKDIFFSER;
            // Flags in the OR mask are set if any included input has them. EXCLUDED and UNDERRANGE
            // are kept only if every included input has them.
            int maskForAndFilter = CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE;

            for (int line = 0; line < noSpectralLines; line++)
            {
                int newStatus = 0;
                // newStatus starts with both AND-mask flags set, and each included input clears
                // those it lacks; if both inputs are excluded, both flags stay set.
                CalculationSupport.Set(ref newStatus, maskForAndFilter);

                for (int arrayNo = 0; arrayNo < 2; arrayNo++)
                {
                    int oldStatus = (arrayNo == 0) ? statusA[line] : statusB[line];
                    if (CalculationSupport.Get(oldStatus, CalculationSupport.EXCLUDED) == 0)
                    {
                        // Excluded inputs are skipped; MANUAL or MANUALAFF on an input becomes
                        // MANUALAFF, and COPIED becomes COPIEDAFF.
                        newStatus |= oldStatus & maskForOrFilter;
                        newStatus &= oldStatus | ~maskForAndFilter;
                        if (CalculationSupport.Get(oldStatus, CalculationSupport.MANUAL) != 0 ||
                            CalculationSupport.Get(oldStatus, CalculationSupport.MANUALAFF) != 0)
                        {
                            CalculationSupport.Set(ref newStatus, CalculationSupport.MANUALAFF);
                        }
                        if (CalculationSupport.Get(oldStatus, CalculationSupport.COPIED) != 0)
                        {
                            CalculationSupport.Set(ref newStatus, CalculationSupport.COPIEDAFF);
                        }
                    }
                }

                int oldStatusB = statusB[line];
                // A line marked MANUAL keeps its old B flags and gains the merged ones; any other
                // line is replaced by the merged flags.
                if ((statusB[line] & CalculationSupport.MANUAL) == 0)
                {
                    statusB[line] = 0;
                }
                statusB[line] |= newStatus;

                // When only one of the two inputs was a serial measurement, SERIALMEAS is removed
                // and TASKDIFFSER set.
                if (((statusA[line] | oldStatusB) & CalculationSupport.SERIALMEAS) != 0 &&
                    (((statusA[line] & oldStatusB) & CalculationSupport.SERIALMEAS) == 0))
                {
                    statusB[line] &= ~CalculationSupport.SERIALMEAS;
                    statusB[line] |= CalculationSupport.TASKDIFFSER;
                }
                if (((statusA[line] | statusB[line]) & CalculationSupport.OVERLOADED) != 0)
                {
                    statusB[line] |= CalculationSupport.OVERLOADED;
                }
            } // end set staus B

            // B's count becomes the total of both positions, as in EnsammbleAveraging.
            noEnsembleAveragesB = noEnsembleAveragesB + noEnsembleAveragesA;
        }

        /// <summary>
        /// Estimates one delay for all spectral lines. For each line it takes the time for the T20
        /// slope to go from the start level to the y-interception, minus that filter's delay. It
        /// then averages the lines within 2.5% of the median and converts the result into a count
        /// of sampling intervals.
        /// </summary>
        public void CalculateDelay(BandwidthCpb BW, short firstfrequencyIndex, int samplingInterval, 
                                   short[] startLevel, float[] yInterception, short[] t20, out int delay )
        {
            int noSpectralLines = startLevel.Length;
            double[] timeSlices = new double[noSpectralLines];
            double sample2Sec = 1.0 / 600000.0;
            int filterDelayIndex = 0;
            double[] cpbDelay;
            // filterDelayIndex moves the per-line index into the delay table, counted from the
            // 31.5 index for third octaves or the 1000 index for octaves.
            if (BW == BandwidthCpb.ThirdOctaves)
            {
                 filterDelayIndex = firstfrequencyIndex - (int)FrequencyIndex.Frqi31_5;
                 cpbDelay = CalculationSupport.cpbFilterDelay_3oct;
            }
            else
            {
                filterDelayIndex = firstfrequencyIndex - (int)FrequencyIndex.Frqi1000;
                cpbDelay = CalculationSupport.cpbFilterDelay_1oct;
            }
            
            for (int i = 0; i < noSpectralLines; i++)
            {
                // Lines without T20 or with a y-interception that is not positive get −1, which
                // sorts them to the front and excludes them from the average.
                if (t20[i] != short.MinValue && yInterception[i] > 0)
                {
                    timeSlices[i] = (yInterception[i] - startLevel[i]) * t20[i] * sample2Sec;
                    timeSlices[i] -= cpbDelay[i + filterDelayIndex];
                }
                else
                {
                    timeSlices[i] = -1.0;
                }
            }

            // After sorting, the middle element serves as the median; invalid −1 entries count
            // toward it.
            Array.Sort(timeSlices);
            double val = timeSlices[timeSlices.Length / 2];
            double sum = 0;
            int count = 0;
            for(int i = 0; i < noSpectralLines; i++)
            {
                // Only times within 2.5% of the median are averaged. Example: median 0.200 →
                // values between 0.195 and 0.205.
                if (timeSlices[i] >= 0 && Math.Abs(timeSlices[i] - val ) < 0.025 * val )
                {
                    sum += timeSlices[i];
                    count++;
                }
            }
            if (count > 0)
            {
                sum /= count;
            }
            else
            {
                sum = 0.0;
            }
            // If no line qualifies, the delay is 0. Otherwise the mean time times 1000, divided by
            // samplingInterval and rounded, gives the delay; e.g. 0.2 · 1000 / 10 = 20.
            delay = (int) (Math.Round(1000.0 * sum / samplingInterval));
        }
    }
}
