/*
 * Computes band-by-band sound-insulation curves from averaged source-room and receiving-room
 * levels, and reduces such curves to single-number ratings. The two public wrappers scale their
 * double inputs by 100 to integers and pass them to Calculate_Sound_Insulation, with an unused
 * formula argument that matches none of the listed cases. The core routine writes into
 * caller-owned R_Result and R_Status arrays and returns a position status. The remaining private
 * routines each take a result curve with its status flags and a weighting or reference curve over
 * a band window, and yield a single value. Several of them round according to the class's
 * referenceCurveIncrement.
 */
#region Using directives
using System;

#endregion Using directives

//-------------------------------------------------------------------------------

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        public partial class Sound_Insulation_Calc
        {
            /// <summary>
            /// Fills R_Result and R_Status for each band with L1 minus L2 plus a correction term d,
            /// and ORs the contributing status flags into R_Status and R_PosStatus. The correction
            /// is chosen from the standard and formula pair as an internal Parameter code: 1 means
            /// no reverberation term, 2 and 3 use the receiving-room time against volume or T0, and
            /// 4 also uses the area. R_Result and R_Status must have at least as many entries as
            /// L1_Avg[0], and every L1 row needs that many bands.
            /// </summary>
            private void Calculate_Sound_Insulation(BACalculation.SuppStd Standard , BACalculation.Airb_Formula Formula1, BACalculation.Facade_Formula Formula2,
                 int Volume, int Area, short T0, short AirTemperature, short CorrOILR, short CorrOITL, short Cr, short Cl, double[][] L1_Avg, int[][] L1_Status, int[] L1_PosStatus, double[][] L2_Avg, int[][] L2_Status, int[] L2_PosStatus, double[] T2_Avg, int[] T2_Status,
                 int T2_PosStatus, short[] R_Result, int[] R_Status, out int R_PosStatus)
            {
                // The outer array of L1_Avg is indexed by position and the inner array by band.
                // L1_Avg must contain at least one row, or this line throws.
                int nBands = L1_Avg.Length;
                int nPos = L1_Avg[0].Length;

                R_PosStatus = 0;

                short iBand;
                short iPos;
                int CompleteResultPosStatus = 0;
                double CompleteResult = 0.0;
                short iCountCompleteResult = 0;
                short AddToTriplex = 0;
                double SpeedSound;

                // Clamps the temperature to plus or minus 5000. The wrappers pass the temperature
                // scaled by 100, so this is plus or minus 50 in the caller's units.
                if (AirTemperature > 5000)
                    AirTemperature = 5000;
                if (AirTemperature < -5000)
                    AirTemperature = -5000;

                //speed of sound in air
                SpeedSound = 55.3 / (331.5 + 0.61 * AirTemperature / 100);
                int nMask = 0;
                short Parameter = 0;
                double d;

                // If no case matches, Parameter stays 0. Then d stays 0, but valid T2 data is
                // still required and its flags are still merged, unlike Parameter 1.
                switch (Standard)
                {
                    case BACalculation.SuppStd.None:
                    case BACalculation.SuppStd.ISO:
                    case BACalculation.SuppStd.SS:
                    case BACalculation.SuppStd.DIN:
                    case BACalculation.SuppStd.OeNORM:
                    case BACalculation.SuppStd.BS:
                    case BACalculation.SuppStd.Sia:
                    case BACalculation.SuppStd.UNI:
                    case BACalculation.SuppStd.NBE:
                    case BACalculation.SuppStd.BREW:
                    case BACalculation.SuppStd.CTE:
                        {
                            // Each wrapper fills only one of Formula1 and Formula2 with a real
                            // formula. The other gets a NoOf… value that none of these cases list,
                            // so only one inner switch sets Parameter.
                            switch (Formula1)
                            {
                                case BACalculation.Airb_Formula.D:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Airb_Formula.Dn:
                                    Parameter = 2;
                                    break;
                                case BACalculation.Airb_Formula.DnT:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Airb_Formula.R_:
                                    Parameter = 4;
                                    break;
                                case BACalculation.Airb_Formula.R:
                                    Parameter = 4;
                                    break;
                            }
                            // This switch runs after the Formula1 switch, so a matching facade
                            // formula overrides any Parameter set above.
                            switch (Formula2)
                            {
                                case BACalculation.Facade_Formula.R_45:
                                    Parameter = 4;
                                    // AddToTriplex becomes d itself for Parameter 1, and is added
                                    // to the logarithmic term for Parameter 4.
                                    AddToTriplex = -150;
                                    break;
                                case BACalculation.Facade_Formula.R_trs:
                                    Parameter = 4;
                                    AddToTriplex = -300;
                                    break;
                                case BACalculation.Facade_Formula.Dls2mnT:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Facade_Formula.Dls2mn:
                                    Parameter = 2;
                                    break;
                                case BACalculation.Facade_Formula.Dls2m:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Facade_Formula.Dtr2mnT:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Facade_Formula.Dtr2mn:
                                    Parameter = 2;
                                    break;
                                case BACalculation.Facade_Formula.Dtr2m:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Facade_Formula.D45nT:
                                    Parameter = 3;
                                    break;
                            }
                            break;
                        }

                    case BACalculation.SuppStd.NF:
                        {
                            switch (Formula1)
                            {
                                case BACalculation.Airb_Formula.D:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Airb_Formula.DnT:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Airb_Formula.R:
                                    Parameter = 4;
                                    break;
                            }
                            switch (Formula2)
                            {
                                case BACalculation.Facade_Formula.DnT45:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Facade_Formula.DnTtr:
                                    Parameter = 3;
                                    break;
                            }
                            break;
                        }

                    case BACalculation.SuppStd.ASTM:
                        {
                            switch (Formula1)
                            {
                                case BACalculation.Airb_Formula.NR:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Airb_Formula.NNR:
                                    Parameter = 3;
                                    break;
                                case BACalculation.Airb_Formula.FTL:
                                    Parameter = 4;
                                    break;
                            }
                            switch (Formula2)
                            {
                                // For ASTM facade formulas, the offset added to the result comes
                                // from the caller's CorrOILR or CorrOITL, not from a constant.
                                case BACalculation.Facade_Formula.OILR:
                                    Parameter = 1;
                                    AddToTriplex = CorrOILR;
                                    break;
                                case BACalculation.Facade_Formula.OITL:
                                    Parameter = 4;
                                    AddToTriplex = CorrOITL;
                                    break;
                            }
                            break;
                        }

                    case BACalculation.SuppStd.NEN:
                    case BACalculation.SuppStd.NEN2006:
                        {
                            switch (Formula1)
                            {
                                case BACalculation.Airb_Formula.DnT:
                                    Parameter = 3;
                                    break;
                            }
                            switch (Formula2)
                            {
                                case BACalculation.Facade_Formula.Gi:
                                    Parameter = 3;
                                    break;
                            }
                            break;
                        }

                    case BACalculation.SuppStd.CNS:
                        {
                            switch (Formula1)
                            {
                                case BACalculation.Airb_Formula.D:
                                    Parameter = 1;
                                    break;
                                case BACalculation.Airb_Formula.TL:
                                    Parameter = 4;
                                    break;
                            }
                            break;
                        }
                }




                R_PosStatus = R_PosStatus & CalculationSupport.MANUAL;
                // Loops over the band index, with bound L1_Avg[0].Length. Position-level flags are
                // folded into R_PosStatus at the end of each pass.
                for (iBand = 0; iBand < nPos; iBand++)
                {
                    // A band whose status carries MANUAL keeps its result. Any other band starts
                    // as unassigned, so it shows no value unless a qualifying position writes one
                    // below.
                    if ((R_Status[iBand] & CalculationSupport.MANUAL) == 0)
                    {
                        R_Status[iBand] = R_Status[iBand];
                        R_Result[iBand] = CalculationSupport.BAUNASSIGNEDINT16;         //the displayed value is unassigned else it happens that the peaks are copied
                    }
                    d = 0.0;
                    // A band gets a result only if Parameter is 1 or its T2 entry is present and
                    // neither excluded nor under range. Otherwise the band is left unassigned, its
                    // status is unchanged, and only the position flags are merged.
                    if (Parameter == 1 || ((CalculationSupport.Get(T2_Status[iBand], CalculationSupport.DATAPRESENT) != 0) && ((CalculationSupport.Get(T2_Status[iBand], CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE)) == 0)))
                    {
                        switch (Parameter)
                        {
                            case (1):
                                d = AddToTriplex;
                                break;
                            case (2):
                                // Parameter 2 uses the ratio 10·T2/(0.16·Volume). If T2 or Volume
                                // is not positive, d stays 0, so the result is the plain level
                                // difference.
                                if ((T2_Avg[iBand] > 0.0) && (Volume > 0))
                                {
                                    d = BACalculation.Log10(10.0 * T2_Avg[iBand] / (0.16 * Volume));
                                }
                                break;
                            case (3):
                                if ((T2_Avg[iBand] > 0.0) && (T0 > 0))
                                {
                                    // Parameter 3 uses the ratio T2/T0. For the Gi formula, Cr is
                                    // subtracted and Cl added, and the sum is cast to short, which
                                    // drops the fraction of d.
                                    d = BACalculation.Log10(T2_Avg[iBand] / T0);
                                    if (Formula2 == Facade_Formula.Gi)
                                        d = (short)((d - Cr) + Cl);
                                }
                                break;
                            case (4):
                                // Parameter 4 needs Area, T2 and Volume all positive. Otherwise d
                                // stays 0 and the offset in AddToTriplex is not applied either.
                                if ((Area > 0) && (T2_Avg[iBand] > 0.0) && (Volume > 0))
                                {
                                    switch (Standard)
                                    {
                                        case BACalculation.SuppStd.CNS:
                                            d = BACalculation.Log10(0.01 * Area * T2_Avg[iBand] / (SpeedSound * Volume)) + AddToTriplex;
                                            break;
                                        default:
                                            d = BACalculation.Log10(0.01 * Area * T2_Avg[iBand] / (0.16 * Volume)) + AddToTriplex;
                                            break;
                                    }
                                }
                                break;
                        }
                        nMask = CalculationSupport.MANUALAFF | CalculationSupport.L1L2DIFFSER | CalculationSupport.BACKGRUNACC | CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE | CalculationSupport.OVERLOADED
                                | CalculationSupport.COPIEDAFF | CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL | CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL | CalculationSupport.Y2LTNOISEFL
                                | CalculationSupport.LEVELY2TL | CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS | CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS | CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
                                | CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20 | CalculationSupport.MISSINGB2 | CalculationSupport.VIOLATED6dBRULE | CalculationSupport.STANDARDDEVIATIONEXCEEDED;
                        // Reverberation flags are merged only when a T2 term is in use.
                        // TASKDIFFSER is passed on from T2 but not from the level statuses.
                        if (Parameter != 1)
                        {
                            R_Status[iBand] |= T2_Status[iBand] & (nMask | CalculationSupport.TASKDIFFSER);
                            if (CalculationSupport.Get(T2_Status[iBand], CalculationSupport.MANUAL) != 0)
                                CalculationSupport.Set(ref R_Status[iBand], CalculationSupport.MANUALAFF);
                            if (CalculationSupport.Get(T2_Status[iBand], CalculationSupport.COPIED) != 0)
                                CalculationSupport.Set(ref R_Status[iBand], CalculationSupport.COPIEDAFF);
                        }
                        // Walks every position for the current band. The loop bound is
                        // L1_Avg.Length, so L2_Avg, both status arrays and both PosStatus arrays
                        // must have at least that many positions.
                        for (iPos = 0; iPos < nBands; iPos++)
                        {
                            // A position counts only if both its L1 and L2 position statuses are
                            // present and not excluded. Only then do its band flags reach
                            // R_Status.
                            if (((CalculationSupport.Get(L1_PosStatus[iPos], CalculationSupport.DATAPRESENT) != 0) && (CalculationSupport.Get(L1_PosStatus[iPos], CalculationSupport.EXCLUDED) == 0)) && ((CalculationSupport.Get(L2_PosStatus[iPos], CalculationSupport.DATAPRESENT) != 0) && (CalculationSupport.Get(L2_PosStatus[iPos], CalculationSupport.EXCLUDED) == 0)))
                            {
                                R_Status[iBand] |= (L1_Status[iPos][iBand] | L2_Status[iPos][iBand]) & nMask;
                                if ((CalculationSupport.Get(L1_Status[iPos][iBand], CalculationSupport.MANUAL) != 0) || (CalculationSupport.Get(L2_Status[iPos][iBand], CalculationSupport.MANUAL) != 0))
                                    CalculationSupport.Set(ref R_Status[iBand], CalculationSupport.MANUALAFF);
                                if ((CalculationSupport.Get(L1_Status[iPos][iBand], CalculationSupport.COPIED) != 0) || (CalculationSupport.Get(L2_Status[iPos][iBand], CalculationSupport.COPIED) != 0))
                                    CalculationSupport.Set(ref R_Status[iBand], CalculationSupport.COPIEDAFF);
                                // The band value itself is used only when both the L1 and L2 band
                                // statuses are present and neither is excluded or under range.
                                if (((CalculationSupport.Get(L1_Status[iPos][iBand], CalculationSupport.DATAPRESENT) != 0) && (CalculationSupport.Get(L1_Status[iPos][iBand], CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE) == 0)) && ((CalculationSupport.Get(L2_Status[iPos][iBand], CalculationSupport.DATAPRESENT) != 0) && (CalculationSupport.Get(L2_Status[iPos][iBand], CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE) == 0)))
                                {
                                    if ((Parameter == 1) || ((CalculationSupport.Get(T2_Status[iBand], CalculationSupport.DATAPRESENT) != 0) && ((CalculationSupport.Get(T2_Status[iBand], CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE)) == 0)))

                                    {
                                        // This tests R_Status after the flags were ORed in, so a
                                        // MANUAL bit already on the band stops later positions
                                        // from overwriting it.
                                        if ((R_Status[iBand] & CalculationSupport.MANUAL) == 0)
                                        {
                                            CalculationSupport.Set(ref R_Status[iBand], CalculationSupport.DATAPRESENT);
                                            // NEN, NEN2006 and BREW accumulate one term per
                                            // qualifying position, to be averaged after the loop.
                                            // NEN adds energies of the form 10^(−x/1000), while
                                            // BREW adds the plain differences.
                                            if ((Standard == BACalculation.SuppStd.NEN) || (Standard == BACalculation.SuppStd.NEN2006) || (Standard == BACalculation.SuppStd.BREW))
                                            {
                                                if ((Standard == BACalculation.SuppStd.NEN)|| (Standard == BACalculation.SuppStd.NEN2006))
                                                    CompleteResult += System.Math.Pow(10.0, -((L1_Avg[iPos][iBand] - L2_Avg[iPos][iBand]) + d) / 1000.0);
                                                else
                                                    CompleteResult += ((L1_Avg[iPos][iBand] - L2_Avg[iPos][iBand]) + d);
                                                CompleteResultPosStatus |= R_Status[iBand];
                                                iCountCompleteResult++;
                                            }

                                            // For the other standards, each qualifying position
                                            // overwrites the band result, so the value from the
                                            // last qualifying position remains.
                                            R_Result[iBand] = (short)((L1_Avg[iPos][iBand] - L2_Avg[iPos][iBand]) + d);

                                        }
                                    }
                                }
                            }
                        }
                        // Replaces the band result with the average over the counted positions.
                        // For NEN, this is minus the Log10 of the mean energy; for BREW, it is the
                        // arithmetic mean. For example, BREW differences of 3000 and 3200 give
                        // 3100.
                        if (((Standard == BACalculation.SuppStd.NEN) || (Standard == BACalculation.SuppStd.NEN2006) || (Standard == BACalculation.SuppStd.BREW)) && (iCountCompleteResult > 0))
                        {
                            if ((Standard == BACalculation.SuppStd.NEN) || (Standard == BACalculation.SuppStd.NEN2006))
                                R_Result[iBand] = (short)-BACalculation.Log10(CompleteResult / iCountCompleteResult);
                            else
                                R_Result[iBand] = (short)(CompleteResult / iCountCompleteResult);
                            // The band status becomes the OR of the statuses captured while
                            // accumulating, replacing whatever R_Status held.
                            R_Status[iBand] = CompleteResultPosStatus;
                            // The accumulators are reset here so the next band starts from zero.
                            // If no position counted, they are already zero and this block is
                            // skipped.
                            iCountCompleteResult = 0;
                            CompleteResult = 0.0;
                            CompleteResultPosStatus = 0;
                        }
                        if (CalculationSupport.Get(R_Status[iBand], CalculationSupport.DATAPRESENT) != 0)
                        {
                            if ((R_Status[iBand] & CalculationSupport.MANUAL) == 0)
                            {
                                // Every standard except CNS and ASTM rounds to 0.1 dB. CNS and
                                // ASTM follow referenceCurveIncrement: 10 rounds to 0.1 dB, 100
                                // rounds to 1 dB, and any other value leaves the result unrounded.
                                if ((Standard != BACalculation.SuppStd.CNS) && (Standard != BACalculation.SuppStd.ASTM))
                                    R_Result[iBand] = BACalculation.RoundNearest0_1dB(R_Result[iBand]);
                                else
                                {
                                    switch (referenceCurveIncrement)
                                    {
                                        case 10:
                                            R_Result[iBand] = BACalculation.RoundNearest0_1dB(R_Result[iBand]);
                                            break;

                                        case 100:
                                            R_Result[iBand] = BACalculation.RoundNearest1dB(R_Result[iBand]);
                                            break;
                                    }
                                }
                            }
                            // R_PosStatus gets DATAPRESENT as soon as any band has data, including
                            // a manual band that was not rounded.
                            CalculationSupport.Set(ref R_PosStatus, CalculationSupport.DATAPRESENT);
                        }
                    }
                    nMask = CalculationSupport.MANUALAFF | CalculationSupport.L1L2DIFFSER | CalculationSupport.BACKGRUNACC | CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE | CalculationSupport.OVERLOADED
                            | CalculationSupport.COPIEDAFF | CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL | CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL | CalculationSupport.Y2LTNOISEFL
                            | CalculationSupport.LEVELY2TL | CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS | CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS | CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
                            | CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20 | CalculationSupport.MISSINGB2 | CalculationSupport.VIOLATED6dBRULE | CalculationSupport.STANDARDDEVIATIONEXCEEDED;

                    // Merges the position-level flags of every L1 and L2 position, whether or not
                    // the position was used. Repeating this for each band sets the same bits
                    // again, because OR is idempotent.
                    for (iPos = 0; iPos < nBands; iPos++)
                    {
                        R_PosStatus = R_PosStatus | (L1_PosStatus[iPos] | L2_PosStatus[iPos]) & nMask;
                        if ((CalculationSupport.Get(L1_PosStatus[iPos], CalculationSupport.MANUAL) != 0) || (CalculationSupport.Get(L2_PosStatus[iPos], CalculationSupport.MANUAL) != 0))
                            CalculationSupport.Set(ref R_PosStatus, CalculationSupport.MANUALAFF);
                        if ((CalculationSupport.Get(L1_PosStatus[iPos], CalculationSupport.COPIED) != 0) || (CalculationSupport.Get(L2_PosStatus[iPos], CalculationSupport.COPIED) != 0))
                            CalculationSupport.Set(ref R_PosStatus, CalculationSupport.COPIEDAFF);
                    }

                    if (Parameter != 1)
                    {
                        R_PosStatus = R_PosStatus | T2_PosStatus & (nMask | CalculationSupport.TASKDIFFSER);
                        if (CalculationSupport.Get(T2_PosStatus, CalculationSupport.MANUAL) != 0)
                            CalculationSupport.Set(ref R_PosStatus, CalculationSupport.MANUALAFF);
                        if (CalculationSupport.Get(T2_PosStatus, CalculationSupport.COPIED) != 0)
                            CalculationSupport.Set(ref R_PosStatus, CalculationSupport.COPIEDAFF);
                    }
                }
            }
         

            public void Calculate_Airborne_Sound_Insulation(BACalculation.SuppStd Standard, BACalculation.Airb_Formula Formula, double VolumeIn, double AreaIn, double T0In, double AirTemperatureIn, double[][] L1_Avg, int[][] L1_Status, int[] L1_PosStatus, double[][] L2_Avg,
            int[][] L2_Status, int[] L2_PosStatus, double[] T2_Avg, int[] T2_Status, int T2_PosStatus, short[] R_Result, int[] R_Status, out int R_PosStatus)
            {
                // Volume, area and T0 are multiplied by 100 and rounded to integers. The core
                // routine therefore sees, for example, 50.0 m³ as 5000, and this wrapper passes
                // the temperature in the same scaling.
                int iVolume = BACalculation.RoundTodB100_int((double)(VolumeIn*100));
                int iArea = BACalculation.RoundTodB100_int((double)(AreaIn*100));
                short iT0 = BACalculation.RoundTodB100((double)(T0In) * 100);
                short iAirTemperature = BACalculation.RoundTodB100((double)(AirTemperatureIn) * 100);

                // Passes NoOfFacade_Formulas so the facade switch matches none of its cases, and
                // passes zero for all facade corrections.
                Calculate_Sound_Insulation(Standard, Formula, Facade_Formula.NoOfFacade_Formulas, iVolume, iArea, iT0, iAirTemperature, 0, 0, 0, 0, L1_Avg, L1_Status, L1_PosStatus, L2_Avg, L2_Status, L2_PosStatus, T2_Avg, T2_Status,
                    T2_PosStatus, R_Result, R_Status, out R_PosStatus);

            }
            

            public void Calculate_Facade_Sound_Insulation (BACalculation.SuppStd Standard, BACalculation.Facade_Formula Formula, double VolumeIn, double AreaIn, double T0In,
                short CorrOILR, short CorrOITL, short Cr, short Cl, double[][] L1_Avg, int[][] L1_Status, int[] L1_PosStatus, double[][] L2_Avg, int[][] L2_Status,
                int[] L2_PosStatus, double[] T2_Avg, int[] T2_Status, int T2_PosStatus, short[] R_Result, int[] R_Status, out int R_PosStatus)
            {
                // Uses the same ×100 integer scaling as the airborne wrapper. The air temperature
                // is passed as 0, so a CNS Parameter 4 band would use the 0 °C speed of sound.
                int iVolume = BACalculation.RoundTodB100_int((double)(VolumeIn * 100));
                int iArea = BACalculation.RoundTodB100_int((double)(AreaIn * 100));
                short iT0 = BACalculation.RoundTodB100((double)(T0In) * 100);

                // The airborne formula is set to NoOfAirb_Formulas so that only the Facade_Formula
                // switch selects Parameter and AddToTriplex.
                Calculate_Sound_Insulation (Standard, Airb_Formula.NoOfAirb_Formulas, Formula, iVolume, iArea, iT0, 0, CorrOILR, CorrOITL, Cr, Cl, L1_Avg, L1_Status, L1_PosStatus, L2_Avg, L2_Status,
                    L2_PosStatus, T2_Avg, T2_Status, T2_PosStatus, R_Result, R_Status, out R_PosStatus);

            }


            /// <summary>
            /// Weighted single value: the Log10 of the summed weight energies minus the Log10 of
            /// the summed energies of weight minus result. Weight band i lines up with result band
            /// i + offsetRes. A result curve that is one constant c everywhere scales every sumDiff
            /// term by the same factor, so the value depends only on c, not on the weighting curve.
            /// </summary>
            private void French_Rose(short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_Index, short Weight_Stop_Index, short[] pWeightCurve,
            out short pSingleValue)
            {
                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                short i;
                short nWeight = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
                short offsetRes = (short)(Weight_Start_Index - Res_Start_Index);

                // Rejects a weighting window that starts before the result curve or runs past its
                // end, before any array is indexed.
                if ((offsetRes < 0) || (offsetRes + nWeight > pRes_Curve.Length))
                {
                    pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;
                    return;
                }

                // Every result band in the window and the curve's position status must all have
                // DATAPRESENT. Otherwise the output stays unassigned.
                int DataPresent = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; i < nWeight; i++)
                    DataPresent &= CalculationSupport.Get(pRes_Status[i + offsetRes], CalculationSupport.DATAPRESENT);
                if ((DataPresent != 0) && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index))
                {
                    double sumWeight = 0.0;
                    double sumDiff = 0.0;
                    for (i = 0; i < nWeight; i++)
                    {
                        sumWeight += System.Math.Pow(10.0, (pWeightCurve[i] / 1000.0));
                        sumDiff += System.Math.Pow(10.0, ((pWeightCurve[i] - pRes_Curve[i + offsetRes]) / 1000.0));
                    }

                    // Only increments of 10 and 100 produce a value. Any other increment leaves
                    // the output unassigned.
                    switch (referenceCurveIncrement)
                    {
                        case 10:
                            pSingleValue = BACalculation.RoundNearest0_1dB((short)(BACalculation.Log10(sumWeight) - BACalculation.Log10(sumDiff)));
                            break;

                        case 100:
                            pSingleValue = BACalculation.RoundNearest1dB((short)(BACalculation.Log10(sumWeight) - BACalculation.Log10(sumDiff)));
                            break;

                        default:
                            break;

                    }
                }
            }

            /// <summary>
            /// Same as French_Rose, except that the weight for each band is the sum of the two
            /// weighting curves, used both in sumWeight and in each difference term.
            /// </summary>
            private void French_Route(short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_Index, short Weight_Stop_Index, short[] pWeightCurve1, short[] pWeightCurve2,
            out short pSingleValue)
            {
                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                short i;
                short nWeight = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
                short offsetRes = (short)(Weight_Start_Index - Res_Start_Index);

                if ((offsetRes < 0) || (offsetRes + nWeight > pRes_Curve.Length))
                {
                    pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;
                    return;
                }

                int DataPresent = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; i < nWeight; i++)
                    DataPresent &= CalculationSupport.Get(pRes_Status[i + offsetRes], CalculationSupport.DATAPRESENT);
                if ((DataPresent != 0) && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index))
                {
                    double sumWeight = 0.0;
                    double sumDiff = 0.0;
                    for (i = 0; i < nWeight; i++)
                    {
                        sumWeight += System.Math.Pow(10.0, ((pWeightCurve1[i] + pWeightCurve2[i]) / 1000.0));
                        sumDiff += System.Math.Pow(10.0, ((pWeightCurve1[i] + pWeightCurve2[i] - pRes_Curve[i + offsetRes]) / 1000.0));
                    }

                    switch (referenceCurveIncrement)
                    {
                        case 10:
                            pSingleValue = BACalculation.RoundNearest0_1dB((short)(BACalculation.Log10(sumWeight) - BACalculation.Log10(sumDiff)));
                            break;
                        case 100:
                            pSingleValue = BACalculation.RoundNearest1dB((short)(BACalculation.Log10(sumWeight) - BACalculation.Log10(sumDiff)));
                            break;
                    }
                }
            }

            /// <summary>
            /// Single value of −Log10 of Σ10^((weight − result)/1000) over the window, rounded to
            /// 0.1 dB or 1 dB by referenceCurveIncrement. The input SingleValue cancels out
            /// (SingleValue + (Raw − SingleValue)), so the output is the rounded raw value.
            /// </summary>
            private void Ccorr(short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_Index, short Weight_Stop_Index, ref short[] pWeightCurve,
            short SingleValue, out short pCorrSingleValue)
            {
                pCorrSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                short i = 0;
                short RawValue = 0;
                short sv_diff = 0;

                double sumDiff;

                short nCcorr = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
                short offsetRes = (short)(Weight_Start_Index - Res_Start_Index);

                // A window that lies outside the result range returns early with the output still
                // unassigned.
                if ((Weight_Start_Index < Res_Start_Index) || (Weight_Stop_Index > Res_Stop_Index))
                {
                    SingleValue = CalculationSupport.BAUNASSIGNEDINT16;
                    return;
                }

                int DataPresent = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; i < nCcorr; i++)
                    DataPresent &= CalculationSupport.Get(pRes_Status[i + offsetRes], CalculationSupport.DATAPRESENT);
                if ((DataPresent != 0) && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index))
                {
                    sumDiff = 0.0;
                    for (i = 0; i < nCcorr; i++)
                    {
                        sumDiff += System.Math.Pow(10.0, ((pWeightCurve[i] - pRes_Curve[i + offsetRes]) / 1000.0));
                    }

                    // If referenceCurveIncrement is neither 10 nor 100, RawValue stays 0, so the
                    // output is 0 rather than unassigned.
                    switch (referenceCurveIncrement)
                    {

                        case 10:
                            RawValue = BACalculation.RoundNearest0_1dB((short)(-BACalculation.Log10(sumDiff)));
                            break;

                        case 100:
                            RawValue = BACalculation.RoundNearest1dB((short)(-BACalculation.Log10(sumDiff)));
                            break;
                    }
                    sv_diff = (short)(RawValue - SingleValue);

                    pCorrSingleValue = (short)(SingleValue + sv_diff);

                }
            }

            /// <summary>
            /// NEN-style rating: the smallest of the rounded mean deviation, the mean of the two
            /// lowest deviations plus 200, and the lowest deviation plus 400. Worked example:
            /// deviations {−200, −100, 100, 200} give a mean of 0, (−300)/2 + 200 = 50, and −200 +
            /// 400 = 200, so the value is 0. The weighting curve is always copied into pRef_Curve,
            /// which needs nWeight entries, even when no value results.
            /// </summary>
            private void Calc_Ilu(short Res_Start_BandIndex, short Res_Stop_BandIndex, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_BandIndex, short Weight_Stop_BandIndex, short[] pWeightCurve, short DoRoundResult,
            ref short[] pRef_Curve, ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, out short pSingleValue, out short pMaxUnfDev, out short pMaxUnfDev_BandIndex, out double pSingleValueExact)
            {
                short i;
                short nWeight = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
                short offsetRes = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);
                pSingleValueExact = CalculationSupport.BAUNASSIGNEDINT16;

                for (i = 0; i < nWeight; i++)
                    pRef_Curve[i] = pWeightCurve[i];
                pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
                pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;

                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;
                pMaxUnfDev = CalculationSupport.BAUNASSIGNEDINT16;
                pMaxUnfDev_BandIndex = Weight_Start_BandIndex;

                int DataPresent = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                // The range test in the loop condition stops the status scan before it can index
                // outside pRes_Status for a window the result curve does not cover.
                for (i = 0; (Res_Start_BandIndex <= Weight_Start_BandIndex) && (Res_Stop_BandIndex >= Weight_Stop_BandIndex) && (i < nWeight); i++)
                    DataPresent &= CalculationSupport.Get(pRes_Status[i + offsetRes], CalculationSupport.DATAPRESENT);
                if ((DataPresent != 0) && (Res_Start_BandIndex <= Weight_Start_BandIndex) && (Res_Stop_BandIndex >= Weight_Stop_BandIndex))
                {
                    double sumDiff = 0.0;

                    short AvgDev;
                    short MinDev;
                    short SumValue;
                    short SingleNenValue;
                    short MinDeviation_BandIndex = -1;
                    short MinDeviation2;

                    short[] iDiff_pRes_WeightCurve = new short[nWeight];
                    for (i = 0; i < nWeight; i++)
                    {
                        // Each deviation is the result minus the weight, truncated to short, and
                        // the sum collects these truncated values.
                        iDiff_pRes_WeightCurve[i] = (short)(pRes_Curve[i + offsetRes] - pWeightCurve[i]);
                        sumDiff += iDiff_pRes_WeightCurve[i];
                    }

                    MinDev = (short)System.Int16.MaxValue;
                    for (i = 0; i < nWeight; i++)
                    {
                        // A strict less-than keeps the first band with the lowest value. An equal
                        // value at a later band is then found again as MinDeviation2.
                        if (iDiff_pRes_WeightCurve[i] < MinDev)
                        {
                            MinDev = iDiff_pRes_WeightCurve[i];
                            MinDeviation_BandIndex = i;
                        }
                    }

                    // With a single-band window, no other band exists, so MinDeviation2 stays
                    // Int16.MaxValue. SingleNenValue then becomes large and drops out of the
                    // minimum.
                    MinDeviation2 = System.Int16.MaxValue;
                    for (i = 0; i < nWeight; i++)
                    {
                        if ((i != MinDeviation_BandIndex) && (iDiff_pRes_WeightCurve[i] < MinDeviation2))
                            MinDeviation2 = iDiff_pRes_WeightCurve[i];
                    }

                    AvgDev = BACalculation.RoundTodB100(sumDiff / nWeight);
                    // Integer division truncates toward zero, so (−301)/2 gives −150, not −151.
                    SingleNenValue = (short)((MinDev + MinDeviation2) / 2 + 200);
                    SumValue = (short)(MinDev + 400);

                    // pSingleValueExact takes the same minimum before the optional RoundNEN1dB
                    // step, so it differs from pSingleValue only by that rounding.
                    pSingleValue = (short)System.Math.Min(System.Math.Min(AvgDev, SingleNenValue), SumValue);
                    pSingleValueExact =  System.Math.Min(System.Math.Min(AvgDev, SingleNenValue), SumValue);

                    if (DoRoundResult != 0)
                        pSingleValue = BACalculation.RoundNEN1dB(pSingleValue);
                }
            }

            /// <summary>
            /// Single value of −Log10 of Σ10^(−(result − weight)/1000) over the window.
            /// DoRoundResult set to a nonzero value rounds it with RoundNEN1dB. Missing data or a
            /// window outside the result range leaves the output unassigned.
            /// </summary>
            private void Calc_GA(short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_Index, short Weight_Stop_Index, short[] pWeightCurve, short DoRoundResult,
            out short pSingleValue)
            {
                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                short i;
                short nGA = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
                short offsetRes = (short)(Weight_Start_Index - Res_Start_Index);

                int DataPresent = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index) && (i < nGA); i++)
                    DataPresent &= CalculationSupport.Get(pRes_Status[i + offsetRes], CalculationSupport.DATAPRESENT);
                if ((DataPresent != 0) && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index))
                {

                    double sumDiff = 0.0;
                    for (i = 0; i < nGA; i++)
                    {
                        sumDiff += System.Math.Pow(10.0, -((pRes_Curve[i + offsetRes] - pWeightCurve[i]) / 1000.0));
                    }

                    pSingleValue = (short)-BACalculation.Log10(sumDiff);
                    if (DoRoundResult != 0)
                        pSingleValue = BACalculation.RoundNEN1dB(pSingleValue);
                }
            }

            /// <summary>
            /// Converts a single value to a room-to-room figure: −Log10(r·10^(−SingleValue/1000))
            /// with r = Volume/(6·(T0/100)·Area). Volume, Area and T0 must all be positive and
            /// SingleValue assigned, or the output stays unassigned.
            /// </summary>
            private void Calc_Iluk_RoomToRoom(double SingleValue, short SingleVal, int Volume, int Area, short T0,
            out short pSingleValue)
            {
                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                if ((SingleValue != CalculationSupport.BAUNASSIGNEDINT16) && (Volume > 0) && (Area > 0) && (T0 > 0))
                {
                    double r;

                    // When SingleVal is 32, Area is raised to at least Volume/((T0/100)·15).
                    // Example: Volume 5000 and T0 50 give 5000/7.5 ≈ 666.7, so an Area of 500
                    // becomes 666. Then r = 5000/(3.0·666) ≈ 2.50, and 100 is subtracted from the
                    // result.
                    if (SingleVal == 32)
                    {
                        double newArea50 = Volume / (T0 / 100.0 * 15d);
                        if (Area < newArea50)
                            Area = (int)(newArea50);
                    }

                    r = Volume / (6d * T0 / 100 * Area);

                    double correction = 0d;
                    if (SingleVal == 32)
                        correction = 100d;

                    pSingleValue = (short)(-BACalculation.Log10(r * System.Math.Pow(10.0, (-SingleValue / 1000.0))) - correction);
                    pSingleValue = BACalculation.RoundNEN1dB(pSingleValue);
                }
            }

            /// <summary>
            /// Subtracts 1000·log10 of Volume·0.16/((T0/100)·characteristic) from the single value,
            /// then rounds with RoundNEN1dB. It requires an assigned SingleValue and positive
            /// Volume, Area and T0.
            /// </summary>
            private void NEN_Characteristic_ToRoom(double SingleValue, short SingleVal, int Volume, int Area, short T0,
            out short pSingleValue)
            {
                pSingleValue = CalculationSupport.BAUNASSIGNEDINT16;

                if ((SingleValue != CalculationSupport.BAUNASSIGNEDINT16) && (Volume > 0) && (Area > 0) && (T0 > 0))
                {
                    double iCharacteristic = Area;

                    // When SingleVal is 10 and Area is below 700, the characteristic becomes
                    // 0.16·Volume/(2.5·T0/100). Volume and T0 then cancel in dh, leaving exactly
                    // 2.5. For example, a SingleValue of 5000 gives 5000 − 397.9, truncated to
                    // 4602 before rounding.
                    if (SingleVal == 10 && Area < 700)
                    {
                        double newArea50 = 0.16 * Volume / (2.5 * (T0 / 100.0));
                        iCharacteristic = newArea50;
                    }

                    double dh = Volume * 0.16 / (T0 / 100.0 * iCharacteristic);
                    pSingleValue = ((short)(SingleValue - 1000 * System.Math.Log10(dh)));
                    pSingleValue = BACalculation.RoundNEN1dB(pSingleValue);
                }
            }



        }

    }
}
