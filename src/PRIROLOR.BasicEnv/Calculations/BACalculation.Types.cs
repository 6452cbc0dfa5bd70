/*
 * Defines the enumerations, a status struct and two calculation helpers nested in BACalculation;
 * levels throughout are short or double values in hundredths of a decibel, so 1 dB is stored as
 * 100. Background_Correction_calc first looks up per-standard limits with
 * StandardDeterminedValues. It then compares each L2 band level with the B2 level, per position
 * and band, and corrects or flags it. Last, it rebuilds the status words and rounds the exact
 * levels back into the short array. Impact_calc holds fixed reference and weighting tables. Its
 * Calc_Impact_SingleValue resets every output to short.MinValue markers and then picks the
 * curve-fitting, weighting or classification routine for the requested single value.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        /// <summary>
        /// Members are numbered from 0 in declaration order, so the trailing NoOfTasks equals the
        /// count of members before it (3), and inserting a member ahead of it shifts that count.
        /// </summary>
        public enum SuppTask
        {
            Airborne,
            Impact,
            Facade,
            NoOfTasks
        }

        /// <summary>
        /// NoOfFuncs comes out as 5, the number of members declared before it.
        /// </summary>
        public enum SuppFunc
        {
            L1,
            L2,
            B2,
            T2,
            L1andL2,
            NoOfFuncs
        }

        public enum LabOrField
        {
            Lab,
            Field
        }

        public enum TrafficType
        {
            road,
            rail,
            air,
            other
        }

        /// <summary>
        /// None is 0 and NoOfStds is 16. StandardDeterminedValues groups these members into
        /// threshold sets, and any value outside those cases, NoOfStds included, gets no
        /// thresholds.
        /// </summary>
        public enum SuppStd
        {
            None,
            ISO,
            SS,
            DIN,
            OeNORM,
            BS,
            Sia,
            UNI,
            NF,
            NBE,
            BREW,
            NEN,
            NEN2006,
            ASTM,
            CNS,
            CTE,
            NoOfStds
        }

        /// <summary>
        /// NoOfThirdOctaveBands is derived from the octave count, 3 × 8 = 24, so changing
        /// NoOfOctaveBands moves both values.
        /// </summary>
        private enum NoOfOctaves
        {
            NoOfOctaveBands = 8,
            NoOfThirdOctaveBands = 3 * NoOfOctaveBands
        }

        /// <summary>
        /// A value type, so assigning or passing it copies all fourteen fields, and a change made
        /// to a copy does not reach the original.
        /// </summary>
        public struct POSSTAT
        {
            public int PosStatus;
            public int AvgTime;
            public short NoOfAvg;
            public short MaxRange;
            public short MinRange;
            public short AutoRangeOutcome;
            public short AutoBuildUpOutcome;
            public int StartDateTime;
            public int OverloadUpdates;
            public double OverloadSum;
            public short CalSens;
            public int CalDate;
            public short CalLevel;
            public short CalChannel;
        }

        /// <summary>
        /// NoOfAirb_Formulas equals 9, the count of formula members before it.
        /// </summary>
        public enum Airb_Formula
        {
            D,
            Dn,
            DnT,
            R_,
            R,
            NR,
            NNR,
            FTL,
            TL,
            NoOfAirb_Formulas
        }

        /// <summary>
        /// NoOfAirb_SingleVals equals 64; SumUnfDev, Off and DnA sit inside that range and are
        /// counted.
        /// </summary>
        public enum Airb_SingleVal
        {
            Dw,
            Dnw,
            DnTw,
            DnTwC,
            DnTwCtr,
            DnATrose,
            DnATroute,
            DnAT,
            Ilu,
            DnTA,
            DnTAk,
            Rw,
            RwC,
            RwCtr,
            RwC50_5000,
            RwC100_5000,
            RwCtr100_5000,
            RwCtr50_5000,
            Rw8,
            Rrose,
            Rroute,
            RA,
            R_w,
            R_wC,
            R_wCtr,
            R_wC50_5000,
            R_wC100_5000,
            R_wCtr100_5000,
            R_wCtr50_5000,
            R_w8,
            Dw8,
            DnTw8,
            Iluk,
            NIC,
            NNIC,
            FSTC,
            RwC50_3150,
            RwCtr50_3150,
            R_wC50_3150,
            R_wCtr50_3150,
            DA,
            R_A,
            DnTwC50_3150,
            DnTwC50_5000,
            DnTwC100_5000,
            DnTwCtr50_3150,
            DnTwCtr100_5000,
            DnTwCtr50_5000,
            DwC,
            DwCtr,
            DnwC,
            DnwCtr,
            DnTwCCv,
            D_Classification,
            D_Grade,
            D_Window_Grade,
            D_Door_Grade,
            TL_Classification,
            TL_Grade,
            TL_Window_Grade,
            TL_Door_Grade,
            SumUnfDev,
            Off,
            DnA,
            NoOfAirb_SingleVals
        }

        /// <summary>
        /// NoOfFacade_Formulas equals 14.
        /// </summary>
        public enum Facade_Formula
        {
            Gi,
            R_45,
            R_trs,
            Dls2mnT,
            Dls2mn,
            Dls2m,
            Dtr2mnT,
            Dtr2mn,
            Dtr2m,
            DnT45,
            D45nT,
            DnTtr,
            OITL,
            OILR,
            NoOfFacade_Formulas
        }

        /// <summary>
        /// NoOfFacade_SingleVals equals 65, so appending a member before it raises every array
        /// sized by it.
        /// </summary>
        public enum Facade_SingleVal
        {
            GA,
            GAk,
            GA2006,
            GAk2006,
            R_45w,
            R_45wC,
            R_45wCtr,
            R_A45,
            R_45wC50_3150,
            R_45wC50_5000,
            R_45wC100_5000,
            R_45wCtr50_3150,
            R_45wCtr100_5000,
            R_45wCtr50_5000,
            R_trsw,
            R_trswC,
            R_trswCtr,
            R_trswC50_3150,
            R_trswC50_5000,
            R_trswC100_5000,
            R_trswCtr50_3150,
            R_trswCtr100_5000,
            R_trswCtr50_5000,
            Dls2mnTw,
            Dls2mnTwC,
            Dls2mnTwCtr,
            Dls2mnAT,
            Dls2mnw,
            Dls2mw,
            Dls2mA,
            Dtr2mnTw,
            Dtr2mnTwC,
            Dtr2mnTwCtrCv,
            Dtr2mnTwCtr,
            Dtr2mnAT,
            Dtr2mnw,
            Dtr2mw,
            Dtr2mA,
            DnATroute45,
            DnATroute_f,
            D45nTCtrCv,
            OITC,
            Dls2mnwC,
            Dls2mnwCtr,
            Dls2mnTwCtrCv,
            SumUnfDev,
            Off,
            R_A,
            R_Atr,
            R_45A,
            R_45Atr,
            D2mA,
            D2mAtr,
            D2mnA,
            D2mnAtr,
            D2mnTA,
            D2mnTAtr,
            R_45Aav,
            D2mAav,
            D2mnAav,
            D2mnTAav,
            R_45Aef,
            D2mAef,
            D2mnAef,
            D2mnTAef,
            NoOfFacade_SingleVals
        }

        public enum FloorType
        {
            wood,
            stone
        }

        /// <summary>
        /// Background-noise correction: a static threshold lookup plus two instance overloads, the
        /// first of which only looks the thresholds up and forwards to the second.
        /// </summary>
        public class Background_Correction_calc
        {
            /// <summary>
            /// Returns the upper and lower limits for the level-minus-background difference and the
            /// flat correction MaxCorr, all in hundredths of dB, for the chosen standard and for
            /// lab or field use.
            /// </summary>
            public static void StandardDeterminedValues(SuppStd Standard, LabOrField labOrField, out double L2_B2_Max, out double L2_B2_Min, out short MaxCorr)
            {
                // Starting from NaN and short.MinValue means any Standard not named in a case
                // below, such as NoOfStds, comes back with these markers instead of numbers.
                L2_B2_Min = Double.NaN;
                L2_B2_Max = Double.NaN;
                MaxCorr = short.MinValue;

                switch (Standard)
                {
                    case SuppStd.None:
                    case SuppStd.ISO:
                    case SuppStd.SS:
                    case SuppStd.OeNORM:
                    case SuppStd.BS:
                    case SuppStd.Sia:
                    case SuppStd.UNI:
                    case SuppStd.NBE:
                    case SuppStd.BREW:
                    case SuppStd.CTE:
                        // In this group only the upper limit depends on the lab or field choice:
                        // 1500 (15 dB) in the lab, 1000 (10 dB) in the field.
                        if (labOrField == LabOrField.Lab)
                            L2_B2_Max = 15 * 100;
                        else
                            L2_B2_Max = 10 * 100;
                        L2_B2_Min = 6 * 100;
                        // The +0.0001 keeps the truncating cast from dropping a product that lands
                        // just below a whole number, so 1.3 dB is stored as 130.
                        MaxCorr = (short)(1.3 * 100 + 0.0001);
                        break;
                    case SuppStd.DIN:
                    case SuppStd.CNS:
                        L2_B2_Max = 10 * 100;
                        // 299.9999999 rather than 300 lets the strict d > L2_B2_Min test accept a
                        // difference of exactly 300 (3 dB) for energy correction; in the ISO
                        // group, d = 600 against a minimum of 600 falls through to the flat
                        // MaxCorr instead.
                        L2_B2_Min = 299.9999999;
                        MaxCorr = (short)(3 * 100 + 0.0001);
                        break;
                    case SuppStd.ASTM:
                        L2_B2_Max = 10 * 100;
                        // Likewise set just under 500, so a difference of exactly 5 dB still gets
                        // the energy correction.
                        L2_B2_Min = 499.9999999;
                        MaxCorr = (short)(2 * 100 + 0.0001);
                        break;
                    case SuppStd.NF:
                        L2_B2_Max = 15 * 100;
                        // Here the minimum is exactly 300, so unlike DIN a difference of exactly 3
                        // dB gets the flat 300 subtraction rather than the energy one.
                        L2_B2_Min = 3 * 100;
                        MaxCorr = (short)(3 * 100 + 0.0001);
                        break;
                    case SuppStd.NEN:
                    case SuppStd.NEN2006:
                        L2_B2_Max = 10 * 100;
                        L2_B2_Min = 3 * 100;
                        MaxCorr = (short)(3 * 100 + 0.0001);
                        break;
                }
            }

            /// <summary>
            /// Convenience overload that derives the three thresholds from the standard and
            /// lab/field choice and runs the threshold-based overload on the same arrays.
            /// </summary>
            public void Background_Correction(SuppStd Standard, LabOrField labOrField, ref short[][] L2_Avg, ref int[][] L2_Status, ref int[] L2_PosStatus, double[] B2_AvgExact, int[] B2_Status, int B2_PosStatus, ref double[][] L2_AvgExact)
            {
                double L2_B2_Max, L2_B2_Min;
                short MaxCorr;

                StandardDeterminedValues(Standard, labOrField, out L2_B2_Max, out L2_B2_Min, out MaxCorr);

                Background_Correction(L2_B2_Max, L2_B2_Min, MaxCorr, ref L2_Avg, ref L2_Status, ref L2_PosStatus, B2_AvgExact, B2_Status, B2_PosStatus, ref L2_AvgExact);
            }


            /// <summary>
            /// L2_Avg, L2_Status and L2_AvgExact are indexed [position][band]. NoOfBands comes from
            /// row 0, so L2_Avg needs at least one row, and B2_AvgExact and B2_Status need at least
            /// that many bands. When correction runs, L2_AvgExact changes in place, L2_Avg is
            /// re-rounded from it and both status parameters are replaced by new arrays.
            /// </summary>
            public void Background_Correction(double L2_B2_Max, double L2_B2_Min, short MaxCorr, ref short[][] L2_Avg, ref int[][] L2_Status, ref int[] L2_PosStatus, double[] B2_AvgExact, int[] B2_Status, int B2_PosStatus, ref double[][] L2_AvgExact)
            {
                int NoOfNoisearrs = L2_Avg.Length;
                int NoOfBands = L2_Avg[0].Length;
                short nNoBand, n;
                int k;
                double d;
                // Output status words start at 0 and are built up flag by flag, while every test
                // reads the caller's arrays, so flags set here never feed back into later tests.
                int[][] o_L2_Status = new int[L2_Avg.Length][];
                int[] o_L2_PosStatus = new int[L2_Avg.Length];

                // With no background data at all, nothing is corrected or rounded; every position
                // and band that holds data only gains MISSINGB2, written straight into the
                // caller's arrays.
                if (B2_AvgExact == null || B2_Status == null || CalculationSupport.Get(B2_PosStatus, CalculationSupport.DATAPRESENT) == 0)
                {
                    for (nNoBand = 0; nNoBand < NoOfNoisearrs; nNoBand++)
                    {
                        if (CalculationSupport.Get(L2_PosStatus[nNoBand], CalculationSupport.DATAPRESENT) != 0)
                            L2_PosStatus[nNoBand] |= CalculationSupport.MISSINGB2;

                        for (n = 0; n < NoOfBands; n++)
                        {
                            if (CalculationSupport.Get(L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT) != 0)
                                L2_Status[nNoBand][n] |= CalculationSupport.MISSINGB2;
                        }
                    }
                }
                else
                {
                    // We use full check on all parameters to see what is relevant!
                    for (nNoBand = 0; nNoBand < NoOfNoisearrs; nNoBand++)
                    {
                        // Allocated for every position, including those copied unchanged below, so
                        // the replacement array has no null rows.
                        o_L2_Status[nNoBand] = new int[NoOfBands];

                        // Correction runs only when the position and the background position both
                        // carry data and neither is excluded; otherwise the position's words are
                        // copied across unchanged.
                        if (CalculationSupport.Get(L2_PosStatus[nNoBand], CalculationSupport.DATAPRESENT) != 0 &&
                            CalculationSupport.Get(L2_PosStatus[nNoBand], CalculationSupport.EXCLUDED) == 0 &&
                            CalculationSupport.Get(B2_PosStatus, CalculationSupport.DATAPRESENT) != 0 &&
                            CalculationSupport.Get(B2_PosStatus, CalculationSupport.EXCLUDED) == 0)
                        {
                            for (n = 0; n < NoOfBands; n++)
                            {
                                // A band without background data gets only MISSINGB2 in its fresh
                                // status word: its level is left uncorrected and DATAPRESENT is
                                // not set for it.
                                if (CalculationSupport.Get(B2_Status[n], CalculationSupport.DATAPRESENT) == 0)
                                    o_L2_Status[nNoBand][n] |= CalculationSupport.MISSINGB2;
                                else
                                {
                                    // Quality flags found on either the level band or the
                                    // background band are carried into the result, so a band
                                    // inherits, for example, OVERLOADED from its background.
                                    int Propagate = CalculationSupport.MANUALAFF |
                                            CalculationSupport.BACKGRUNACC |
                                            CalculationSupport.BACKGRCORR |
                                            CalculationSupport.UNDERRANGE |
                                            CalculationSupport.OVERLOADED |
                                            CalculationSupport.COPIEDAFF |
                                            CalculationSupport.ALLUNDER |
                                            CalculationSupport.NONOISEFL |
                                            CalculationSupport.Y1LTNOISEFL |
                                            CalculationSupport.LEVELY1TL |
                                            CalculationSupport.Y2LTNOISEFL |
                                            CalculationSupport.LEVELY2TL |
                                            CalculationSupport.Y2LTMIN |
                                            CalculationSupport.SLOPEPOINTS |
                                            CalculationSupport.POSSLOPE |
                                            CalculationSupport.REGRESPOINTS |
                                            CalculationSupport.BTLT16 |
                                            CalculationSupport.DIFFGT10PCT |
                                            CalculationSupport.CORRCOEFTS |
                                            CalculationSupport.T30REPBYT20 |
                                            CalculationSupport.STANDARDDEVIATIONEXCEEDED |
                                            CalculationSupport.TASKDIFFSER |
                                            CalculationSupport.L1L2DIFFSER;

                                    o_L2_Status[nNoBand][n] |= (L2_Status[nNoBand][n] | B2_Status[n]) & (Propagate);

                                    // Raw MANUAL and COPIED markers on either input are not copied
                                    // themselves but become MANUALAFF and COPIEDAFF on the result.
                                    if (CalculationSupport.Get(L2_Status[nNoBand][n], CalculationSupport.MANUAL) != 0 ||
                                        CalculationSupport.Get(B2_Status[n], CalculationSupport.MANUAL) != 0)
                                        CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.MANUALAFF);

                                    if (CalculationSupport.Get(L2_Status[nNoBand][n], CalculationSupport.COPIED) != 0 ||
                                        CalculationSupport.Get(B2_Status[n], CalculationSupport.COPIED) != 0)
                                        CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.COPIEDAFF);

                                    // The level itself must be usable (present, not excluded, not
                                    // under range) before any correction is considered; otherwise
                                    // the band is only marked present, with its inherited flags
                                    // and no level change.
                                    if (CalculationSupport.Get(L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT) != 0 &&
                                        CalculationSupport.Get(L2_Status[nNoBand][n], CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE) == 0 &&
                                        CalculationSupport.Get(B2_Status[n], CalculationSupport.DATAPRESENT) != 0)
                                    {
                                        // A background band that is under range or excluded is not
                                        // subtracted. The level is kept, and UNDERRANGE and
                                        // EXCLUDED, which Propagate may have copied from the
                                        // background, are cleared again.
                                        if (CalculationSupport.Get(B2_Status[n], CalculationSupport.UNDERRANGE | CalculationSupport.EXCLUDED) != 0)
                                        {
                                            CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT);
                                            CalculationSupport.Clr(ref o_L2_Status[nNoBand][n], CalculationSupport.UNDERRANGE);
                                            CalculationSupport.Clr(ref o_L2_Status[nNoBand][n], CalculationSupport.EXCLUDED);
                                        }
                                        else
                                        {
                                            // The difference picks one of three cases. With the
                                            // ISO field limits (max 1000, min 600): d = 1200
                                            // leaves the level alone, d = 800 subtracts energies,
                                            // and d = 500 subtracts the flat MaxCorr of 130.
                                            d = L2_AvgExact[nNoBand][n] - B2_AvgExact[n];
                                            if (d >= L2_B2_Max)
                                                CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT);
                                            else if (d > L2_B2_Min)
                                            {
                                                // Dividing hundredths of dB by 1000 makes
                                                // 10^(x/1000) equal to 10^(dB/10). For 6000 against
                                                // 5200 (60 and 52 dB) that gives 10^6 − 10^5.2 ≈
                                                // 841511, which corresponds to about 59.25 dB; Log10
                                                // turns this energy back into the stored level.
                                                L2_AvgExact[nNoBand][n] = Log10(Math.Pow(10, L2_AvgExact[nNoBand][n] / 1000.0d) - Math.Pow(10, B2_AvgExact[n] / 1000.0));
                                                CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.BACKGRCORR);
                                                CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT);
                                            }
                                            else
                                            {
                                                // The level is too close to the background for the
                                                // energy formula, so the flat MaxCorr is taken off,
                                                // and BACKGRUNACC records that this path was used.
                                                L2_AvgExact[nNoBand][n] -= MaxCorr;
                                                CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.BACKGRUNACC);
                                                CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT);
                                            }
                                        }
                                    }
                                    else
                                        CalculationSupport.Set(ref o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT);
                                }
                            }

                            if (CalculationSupport.Get(B2_PosStatus, CalculationSupport.DATAPRESENT) == 0)
                                o_L2_PosStatus[nNoBand] = L2_PosStatus[nNoBand] | CalculationSupport.MISSINGB2;
                            else
                            {
                                int Propagate = CalculationSupport.MANUALAFF |
                                        CalculationSupport.BACKGRUNACC |
                                        CalculationSupport.BACKGRCORR |
                                        CalculationSupport.UNDERRANGE |
                                        CalculationSupport.OVERLOADED |
                                        CalculationSupport.COPIEDAFF |
                                        CalculationSupport.ALLUNDER |
                                        CalculationSupport.NONOISEFL |
                                        CalculationSupport.Y1LTNOISEFL |
                                        CalculationSupport.LEVELY1TL |
                                        CalculationSupport.Y2LTNOISEFL |
                                        CalculationSupport.LEVELY2TL |
                                        CalculationSupport.Y2LTMIN |
                                        CalculationSupport.SLOPEPOINTS |
                                        CalculationSupport.POSSLOPE |
                                        CalculationSupport.REGRESPOINTS |
                                        CalculationSupport.BTLT16 |
                                        CalculationSupport.DIFFGT10PCT |
                                        CalculationSupport.CORRCOEFTS |
                                        CalculationSupport.T30REPBYT20 |
                                        CalculationSupport.STANDARDDEVIATIONEXCEEDED |
                                        CalculationSupport.TASKDIFFSER |
                                        CalculationSupport.L1L2DIFFSER;

                                // The position word is rebuilt from zero: DATAPRESENT, BACKGRCORR
                                // and BACKGRUNACC are raised if any band of the position has them.
                                // The propagated flags and the AFF markers from both position
                                // words are then added.
                                o_L2_PosStatus[nNoBand] = 0; /* empty */

                                for (n = 0; n < NoOfBands; n++)
                                {
                                    if (CalculationSupport.Get(o_L2_Status[nNoBand][n], CalculationSupport.DATAPRESENT) != 0)
                                        CalculationSupport.Set(ref o_L2_PosStatus[nNoBand], CalculationSupport.DATAPRESENT);

                                    if (CalculationSupport.Get(o_L2_Status[nNoBand][n], CalculationSupport.BACKGRCORR) != 0)
                                        CalculationSupport.Set(ref o_L2_PosStatus[nNoBand], CalculationSupport.BACKGRCORR);

                                    if (CalculationSupport.Get(o_L2_Status[nNoBand][n], CalculationSupport.BACKGRUNACC) != 0)
                                        CalculationSupport.Set(ref o_L2_PosStatus[nNoBand], CalculationSupport.BACKGRUNACC);
                                }

                                o_L2_PosStatus[nNoBand] |= (L2_PosStatus[nNoBand] | B2_PosStatus) & (Propagate);

                                if (CalculationSupport.Get(L2_PosStatus[nNoBand], CalculationSupport.MANUAL) != 0 ||
                                    CalculationSupport.Get(B2_PosStatus, CalculationSupport.MANUAL) != 0)
                                    CalculationSupport.Set(ref o_L2_PosStatus[nNoBand], CalculationSupport.MANUALAFF);

                                if (CalculationSupport.Get(L2_PosStatus[nNoBand], CalculationSupport.COPIED) != 0 ||
                                    CalculationSupport.Get(B2_PosStatus, CalculationSupport.COPIED) != 0)
                                    CalculationSupport.Set(ref o_L2_PosStatus[nNoBand], CalculationSupport.COPIEDAFF);
                            }
                        }
                        else
                        {
                            // Positions that are not corrected keep exactly their previous band
                            // and position words in the new arrays.
                            for (n = 0; n < NoOfBands; n++)
                                o_L2_Status[nNoBand][n] = L2_Status[nNoBand][n];

                            o_L2_PosStatus[nNoBand] = L2_PosStatus[nNoBand];
                        }
                    }

                    // Every position is re-rounded from the exact values, corrected or not, so
                    // after this branch L2_Avg matches L2_AvgExact band for band.
                    for (k = 0; k < NoOfNoisearrs; k++)
                    {
                        for (int nBand = 0; nBand < NoOfBands; nBand++)
                            L2_Avg[k][nBand] = RoundTodB100(L2_AvgExact[k][nBand]);
                    }
                    // Replacing the references hands the new arrays to the caller; the caller's
                    // original status arrays keep their old words.
                    L2_Status = o_L2_Status;
                    L2_PosStatus = o_L2_PosStatus;
                }
            }
        }

        public enum Impact_Formula
        {
            L_nT,
            L_n,
            LnT,
            Ln,
            Ll,
            Lh,
            L,
            NoOfImpact_Formulas
        }

        public enum Impact_SingleVal
        {
            L_nTw,
            L_nTwCi,
            L_nTwCi50_2500,
            L_nw,
            L_nwCi,
            L_nwCi50_2500,
            Lnw,
            LnwCi,
            LnwCi50_2500,
            L_nw8,
            Lnw8,
            L_nTw8,
            LnAT,
            LnA,
            LnTA,
            Ico,
            IIC,
            Ll_Classification,
            Ll_Grade,
            Lh_Classification,
            Lh_Grade,
            SumUnfDev,
            Off,
            NISR,
            ISR,
            NoOfImpact_SingleVals
        }

        public partial class Impact_calc
        {
            public int referenceCurveIncrement = 1 * 100; // 1 dB NOTE! Do not remove!

            /// <summary>
            /// Five entries, matching octave bands 7 to 11 that are passed together with this
            /// table. Entries are hundredths of dB, with +0.0001 guarding the truncating cast.
            /// </summary>
            private short[] WeightCurve_Oct = {
            (short)(67*100+0.0001),
            (short)(67*100+0.0001),
            (short)(65*100+0.0001),
            (short)(62*100+0.0001),
            (short)(49*100+0.0001) };

            /// <summary>
            /// Sixteen entries, matching third-octave bands 20 to 35 (35 − 20 + 1 = 16).
            /// </summary>
            private short[] WeightCurveThird_Oct = {
            (short)(62*100+0.0001),
            (short)(62*100+0.0001),
            (short)(62*100+0.0001),
            (short)(62*100+0.0001),
            (short)(62*100+0.0001),
            (short)(62*100+0.0001),
            (short)(61*100+0.0001),
            (short)(60*100+0.0001),
            (short)(59*100+0.0001),
            (short)(58*100+0.0001),
            (short)(57*100+0.0001),
            (short)(54*100+0.0001),
            (short)(51*100+0.0001),
            (short)(48*100+0.0001),
            (short)(45*100+0.0001),
            (short)(42*100+0.0001) };

            /// <summary>
            /// Six weights for octave bands 7 to 12. Negative entries subtract 0.0001 instead,
            /// because the cast truncates toward zero, and a product landing just above −850 must
            /// not become −849.
            /// </summary>
            private short[] NF_wgt_one_oct =
{
               (short)(-16.0*100-0.0001),
               (short)(-8.5*100-0.0001),
               (short)(-3.0*100-0.0001),
               (short)(0.0*100),
               (short)(1.0*100+0.0001),
               (short)(1.0*100+0.0001)
            };

            /// <summary>
            /// Eighteen weights for third-octave bands 20 to 37, used by French_ when BW is not
            /// octaves.
            /// </summary>
            private short[] NF_wgt_third_oct =
{
               (short)(-19.1*100-0.0001),
               (short)(-16.1*100-0.0001),
               (short)(-13.4*100-0.0001),
               (short)(-10.9*100-0.0001),
               (short)(-8.6*100-0.0001),
               (short)(-6.6*100-0.0001),
               (short)(-4.8*100-0.0001),
               (short)(-3.2*100-0.0001),
               (short)(-1.9*100-0.0001),
               (short)(-0.8*100-0.0001),
               (short)(0.0*100),
               (short)(0.6*100+0.0001),
               (short)(1.0*100+0.0001),
               (short)(1.2*100+0.0001),
               (short)(1.3*100+0.0001),
               (short)(1.2*100+0.0001),
               (short)(1.0*100+0.0001),
               (short)(0.5*100+0.0001)
            };

            /// <summary>
            /// Five reference entries for octave bands 7 to 11; CNSWeightCurveOneOctave on the next
            /// line has seven entries for bands 6 to 12.
            /// </summary>
            private short[] Ico_Ref = { (short)(70*100+0.0001), (short)(66*100+0.0001), (short)(66*100+0.0001), (short)(66*100+0.0001), (short)(70*100+0.0001) };
            private short[] CNSWeightCurveOneOctave = { (short)(88*100+0.0001), (short)(78*100+0.0001), (short)(71*100+0.0001), (short)(65*100+0.0001), (short)(62*100+0.0001), (short)(61*100+0.0001), (short)(61*100+0.0001) };

            /// <summary>
            /// Computes one impact single value from the result curve, whose bands run from
            /// Result_Curve_Start_BandIndex to Result_Curve_Stop_BandIndex, and fills pRef_Curve
            /// for the curve-fitting cases. Every output is first reset. A SingleVal with no case
            /// below, such as Off, returns those reset values, as do Ico and LnTA with third-octave
            /// input.
            /// </summary>
            public void Calc_Impact_SingleValue(SuppStd Standard,
                                                Impact_SingleVal SingleVal,
                                                double VolumeIn,
                                                double T0In,
                                                BandwidthCpb BW,
                                                bool RubberHammers, FloorType stoneOrWood,
                                                short[] pResult_Curve,
                                                int[] pResult_Status,
                                                short Result_Curve_Start_BandIndex,
                                                short Result_Curve_Stop_BandIndex,
                                                int Result_PosStatus,
                                                short[] pRef_Curve, out short pRef_Curve_Start_BandIndex, out short pRef_Curve_Stop_BandIndex,
                                                out short pSingleValue, out short pMaxUnfDev, out short pMaxUnfDev_BandIndex, out short pOffset_From_Fixed_Refcurve)
            {
                int n;
                int Prelim_Impact_Volume = RoundTodB100_int(VolumeIn * 100.0);
                int StdBandT0 = RoundTodB100(T0In * 100.0);
                double d;
                short HiFreqLimit = 0, LowFreqLimit = 0;
                bool bReinforce250HzCnst;

                // short.MinValue marks reference bands that the chosen routine leaves unfilled;
                // the whole array is cleared, not just the fitted range.
                for (n = 0; n < pRef_Curve.Length; n++)
                    pRef_Curve[n] = short.MinValue;

                // Start, stop and deviation band default to the lowest band index any routine here
                // uses: 6 for octaves, 17 for third octaves.
                pRef_Curve_Start_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                pRef_Curve_Stop_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                pSingleValue = short.MinValue; pMaxUnfDev = short.MinValue;
                pMaxUnfDev_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                pOffset_From_Fixed_Refcurve = 0;
                // OffsetToMulti is passed by ref to AdjustCurve_ and read back only in the
                // SumUnfDev case.
                short OffsetToMulti = short.MinValue;

                switch (SingleVal)
                {
                    case Impact_SingleVal.SumUnfDev:
                        bReinforce250HzCnst = false;    // No reinforce at 250 Hz cnst!

                        AdjustCurve_(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                        ref pResult_Status, Result_PosStatus, BW,
                                        (short)(BW == BandwidthCpb.Octaves ? 7 : 20), (short)(BW == BandwidthCpb.Octaves ? 11 : 35),
                                        (BW == BandwidthCpb.Octaves ? WeightCurve_Oct : WeightCurveThird_Oct), (short)(BW == BandwidthCpb.Octaves ? 9 : 27),
                                        bReinforce250HzCnst, (short)(BW == BandwidthCpb.Octaves ? -5.0 * 100 : -8.0 * 100),
                                        ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                        out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, ref pOffset_From_Fixed_Refcurve, ref OffsetToMulti);

                        // If OffsetToMulti is still short.MinValue, negating it gives the int
                        // 32768, which the short cast wraps back to −32768, so the unset marker
                        // survives.
                        pSingleValue = (short)(-OffsetToMulti);

                        break;
                    case Impact_SingleVal.L_nw:
                    case Impact_SingleVal.L_nTw:
                    case Impact_SingleVal.L_nw8:
                    case Impact_SingleVal.Lnw:
                    case Impact_SingleVal.Lnw8:
                    case Impact_SingleVal.L_nTw8:
                    case Impact_SingleVal.LnwCi:
                    case Impact_SingleVal.L_nTwCi:
                    case Impact_SingleVal.LnwCi50_2500:
                    case Impact_SingleVal.L_nTwCi50_2500:
                    case Impact_SingleVal.L_nwCi:
                    case Impact_SingleVal.L_nwCi50_2500:
                        
                        // Reinforcement at 250 Hz is requested only for the three members ending
                        // in 8; the other nine members of this group fit the same curve without
                        // it.
                        bReinforce250HzCnst = (SingleVal == Impact_SingleVal.L_nTw8 || SingleVal == Impact_SingleVal.L_nw8 || SingleVal == Impact_SingleVal.Lnw8);

                        AdjustCurve_(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                        ref pResult_Status, Result_PosStatus, BW,
                                        (short)(BW == BandwidthCpb.Octaves ? 7 : 20), (short)(BW == BandwidthCpb.Octaves ? 11 : 35),
                                        (BW == BandwidthCpb.Octaves ? WeightCurve_Oct : WeightCurveThird_Oct), (short)(BW == BandwidthCpb.Octaves ? 9 : 27),
                                        bReinforce250HzCnst, (short)(BW == BandwidthCpb.Octaves ? -5.0 * 100 : -8.0 * 100),
                                        ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                        out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, ref pOffset_From_Fixed_Refcurve, ref OffsetToMulti);

                        // n is reused as a flag: 1 for the six Ci members that pass the fitted
                        // value through Ccorr_, 0 for plain members, which stop after the fit. The
                        // 50_2500 members start one range lower, at 6 or 17 instead of 7 or 20,
                        // and all six end at 11 or 34.
                        switch (SingleVal)
                        {
                            case Impact_SingleVal.LnwCi:
                            case Impact_SingleVal.L_nwCi:
                            case Impact_SingleVal.L_nTwCi:
                                LowFreqLimit = (short)(BW == BandwidthCpb.Octaves ? 7 : 20);
                                HiFreqLimit = (short)(BW == BandwidthCpb.Octaves ? 11 : 34);
                                n = 1;
                                break;
                            case Impact_SingleVal.LnwCi50_2500:
                            case Impact_SingleVal.L_nwCi50_2500:
                            case Impact_SingleVal.L_nTwCi50_2500:
                                LowFreqLimit = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                                HiFreqLimit = (short)(BW == BandwidthCpb.Octaves ? 11 : 34);
                                n = 1;
                                break;
                            default:
                                n = 0;
                                break;
                        }
                        if (n == 0)
                            break;

                        // The fitted value goes in as an argument, and Ccorr_'s result replaces it
                        // in pSingleValue.
                        Ccorr_(Standard, SingleVal,
                                Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                ref pResult_Status, Result_PosStatus,
                                LowFreqLimit, HiFreqLimit, pSingleValue,
                                out pSingleValue);

                        break;

                    case Impact_SingleVal.LnAT:
                    case Impact_SingleVal.LnA:
                        // The NF table is chosen to match the band range, 6 weights for bands 7 to
                        // 12 or 18 for bands 20 to 37. No reference curve or deviation is passed,
                        // so those outputs keep their reset values.
                        French_(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                ref pResult_Status, Result_PosStatus,
                                (BW == BandwidthCpb.Octaves ? (short)7 : (short)20),
                                (BW == BandwidthCpb.Octaves ? (short)12 : (short)37),
                                (BW == BandwidthCpb.Octaves ? NF_wgt_one_oct : NF_wgt_third_oct), out pSingleValue);
                        break;
                    case Impact_SingleVal.Ico:
                        // With third-octave bandwidth Ico is not computed, and the reset outputs
                        // are returned.
                        if (BW == BandwidthCpb.Octaves)
                        {
                            /* Always compare to fixed reference curve!*/
                            Calc_Ico(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                       ref pResult_Status, Result_PosStatus,
                                       7, 11, ref Ico_Ref,
                                       ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                       out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex);
                        }
                        break;

                    case Impact_SingleVal.LnTA:
                        short[] AWeightPtr;
                        short AdjustValue;

                        AWeightPtr = null;

                        // Rubber hammers use a table chosen by floor type, stone or wood; without
                        // rubber hammers the LnTA_impact_A table is used.
                        if (RubberHammers)
                        {
                            if (stoneOrWood == FloorType.stone)
                            {
                                AWeightPtr = LnTA_impact_rubber_concrete;
                            }
                            else if (stoneOrWood == FloorType.wood)
                            {
                                AWeightPtr = LnTA_impact_rubber_wood;
                            }
                        }
                        else
                        {
                            AWeightPtr = LnTA_impact_A;
                        }

                        AdjustValue = 0;
                        // Only octave data is A-weighted, over bands 7 to 11, with no adjustment
                        // added.
                        if (BW == BandwidthCpb.Octaves)
                        {
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                        ref pResult_Status, Result_PosStatus,
                                        7, 11, AWeightPtr, AdjustValue,
                                        ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                        out pSingleValue, out d);
                        }
                        break;

                    case Impact_SingleVal.Ll_Classification:
                    case Impact_SingleVal.Ll_Grade:
                    case Impact_SingleVal.Lh_Classification:
                    case Impact_SingleVal.Lh_Grade:
                        // Classification always runs on octave bands 6 to 12 against the
                        // seven-entry CNS curve, whatever BW is.
                        CNS_8465_Classification(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                                ref pResult_Status, Result_PosStatus, 6, 12, ref CNSWeightCurveOneOctave,
                                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                                out pSingleValue, ref pMaxUnfDev);

                        // For grades, the class limit that the classification returns in
                        // pMaxUnfDev is the result.
                        if (SingleVal == Impact_SingleVal.Ll_Grade || SingleVal == Impact_SingleVal.Lh_Grade)
                            pSingleValue = pMaxUnfDev;
                        break;


                    case Impact_SingleVal.IIC:
                    case Impact_SingleVal.ISR:
                    case Impact_SingleVal.NISR:
                        // These three always fit on third-octave bands 20 to 35 with
                        // reinforcement, independent of BW, then report 110 dB minus the fitted
                        // value: a fit of 5800 gives 11000 − 5800 = 5200.
                        AdjustCurve_(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve,
                                        ref pResult_Status, Result_PosStatus, BW,
                                        (short)20, (short)35,
                                        (WeightCurveThird_Oct), (short)27,
                                        true /* Reinforce */, (short)(-8.0 * 100),
                                        ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                        out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, ref pOffset_From_Fixed_Refcurve, ref OffsetToMulti);

                        // A short.MinValue result means no value was found, and it is passed
                        // through unchanged rather than subtracted.
                        if (pSingleValue != short.MinValue)
                            pSingleValue = (short)((110.0 * 100) - pSingleValue);

                        break;

                }
            }
        }

        public enum SuppTaskPlaceholderGuard
        {
        }
    }
}
