/*
 * Computes a single-number façade rating from a band curve of short levels, in which
 * Int16.MinValue (-32768) marks a missing band or result. Calc_Facade_SingleValue first resets all
 * of its outputs and the whole reference curve to that marker, then dispatches on the requested
 * kind. Most kinds fit a reference curve with AdjustCurve and then refine the value with Ccorr,
 * A_weighting, French_Rose or a room conversion, while the route kinds call French_Route directly
 * and OITC goes to Calc_OITC. The three private helpers ending in StayingArea each combine
 * per-room values into one figure by a power sum weighted by room volume. The shared field
 * referenceCurveIncrement chooses the final rounding step in the CTE branch and in Calc_OITC.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        public partial class Sound_Insulation_Calc
        {
            /// <summary>
            /// Writes the rating selected by SingleVal for the measured curve in pResult_Curve,
            /// whose element 0 belongs to band Result_Curve_Start_BandIndex. The result curve and
            /// its status array are passed by ref to the helpers, and pRef_Curve is written in
            /// place, so all three can come back changed. A kind that no case lists keeps the
            /// markers set below. For ASTM it also gets the band range 21 to 36.
            /// </summary>
            public void Calc_Facade_SingleValue(SuppStd Standard, Facade_SingleVal SingleVal, double VolumeIn, double AreaIn, double T0In, TrafficType Ci, short Round_GA, BandwidthCpb BW, 
                short[] pResult_Curve, int[] pResult_Status, short Result_Curve_Start_BandIndex, short Result_Curve_Stop_BandIndex, int Result_PosStatus, short[] pRef_Curve,
                out short pRef_Curve_Start_BandIndex, out short pRef_Curve_Stop_BandIndex,
                out short pSingleValue, out short pMaxUnfDev, out short pMaxUnfDev_BandIndex, out short pOffset_From_Fixed_Refcurve)
            {
                // Volume, area and reverberation time are scaled by 100 into integers, so the SIA
                // volume thresholds further down are in these units: a VolumeIn of 350 gives a V
                // of 35000. Area and T0 are read only by the GAk and GAk2006 room conversions.
                int V = RoundTodB100_int(VolumeIn * 100f);
                int Area = RoundTodB100_int(AreaIn * 100f);
                short T0 = RoundTodB100(T0In * 100f);

                // Every element is reset to the marker first. The French-route, OITC and
                // third-octave GA kinds hand pRef_Curve to no helper, so they return it filled
                // with markers only.
                for (int i = 0; i < pRef_Curve.Length; i++)
                    pRef_Curve[i] = -32768;

                // These default indices (6 for octaves, 17 for third octaves) survive only where
                // no helper receives the reference-curve indices by ref, as in the French-route,
                // OITC and third-octave GA paths.
                pRef_Curve_Start_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                pRef_Curve_Stop_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                // The single value and the maximum deviation start as markers, so a kind that
                // computes nothing reports "no value" rather than zero.
                pSingleValue = -32768;
                pMaxUnfDev = -32768;
                pMaxUnfDev_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 6 : 17);
                pOffset_From_Fixed_Refcurve = 0;
                // SumUnfDev is updated by AdjustCurve through ref, and only the SumUnfDev kind
                // reads it afterwards. The two index2 locals hold the band range of the fixed
                // correction curve chosen in the inner switch.
                short SumUnfDev = Int16.MinValue;
                short Result_Curve_Start_BandIndex2 = 0;
                short Result_Curve_Stop_BandIndex2 = 0;

                switch (SingleVal)
                {
                    case Facade_SingleVal.SumUnfDev:

                        // The reference fit spans indices 7 to 11 for octaves or 20 to 35 for
                        // third octaves. The maximum sum deviation passed to AdjustCurve is -500
                        // or -800 to match.
                        short Ref_Curve_Start_BandIndex_SumUnfDev = (short)(BW == BandwidthCpb.Octaves ? 7 : 20);
                        short Ref_Curve_Stop_BandIndex_SumUnfDev = (short)(BW == BandwidthCpb.Octaves ? 11 : 35);
                        short[] WeightCurve_SumUnfDev = BW == BandwidthCpb.Octaves ? WeightCurveOct : WeightCurveThirdOct;
                        short single_value_band_index_SumUnfDev = (short)(BW == BandwidthCpb.Octaves ? 9 : 27); //dont care
                        short Max_sum_deviation_SumUnfDev = (short)(BW == BandwidthCpb.Octaves ? -500 : -800);

                        AdjustCurve(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                            Ref_Curve_Start_BandIndex_SumUnfDev, Ref_Curve_Stop_BandIndex_SumUnfDev, WeightCurve_SumUnfDev, single_value_band_index_SumUnfDev, false, Max_sum_deviation_SumUnfDev, pRef_Curve,
                            ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex, out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, out pOffset_From_Fixed_Refcurve, ref SumUnfDev);
                        // The rating for this kind is the negated sum from AdjustCurve, which
                        // overwrites the single value AdjustCurve also wrote. For example, a
                        // SumUnfDev of -640 yields 640.
                        pSingleValue = (short)-SumUnfDev;

                        return;

                    // The weighted kinds all share one AdjustCurve fit. The inner switch may then
                    // apply a fixed correction curve, and the three Cv kinds also receive an SIA
                    // volume deduction.
                    case Facade_SingleVal.R_45w:
                    case Facade_SingleVal.R_45wC:
                    case Facade_SingleVal.R_45wCtr:
                    case Facade_SingleVal.R_45wC50_3150:
                    case Facade_SingleVal.R_45wC50_5000:
                    case Facade_SingleVal.R_45wC100_5000:
                    case Facade_SingleVal.R_45wCtr50_3150:
                    case Facade_SingleVal.R_45wCtr100_5000:
                    case Facade_SingleVal.R_45wCtr50_5000:
                    case Facade_SingleVal.R_trsw:
                    case Facade_SingleVal.R_trswC:
                    case Facade_SingleVal.R_trswCtr:
                    case Facade_SingleVal.R_trswC50_3150:
                    case Facade_SingleVal.R_trswC50_5000:
                    case Facade_SingleVal.R_trswC100_5000:
                    case Facade_SingleVal.R_trswCtr50_3150:
                    case Facade_SingleVal.R_trswCtr100_5000:
                    case Facade_SingleVal.R_trswCtr50_5000:

                    case Facade_SingleVal.Dls2mnTw:
                    case Facade_SingleVal.Dls2mnTwC:
                    case Facade_SingleVal.Dls2mnTwCtr:

                    case Facade_SingleVal.Dls2mnw:
                    case Facade_SingleVal.Dls2mw:

                    case Facade_SingleVal.Dtr2mnTw:
                    case Facade_SingleVal.Dtr2mnTwC:
                    case Facade_SingleVal.Dtr2mnTwCtrCv:
                    case Facade_SingleVal.Dtr2mnTwCtr:

                    case Facade_SingleVal.Dtr2mnw:
                    case Facade_SingleVal.Dtr2mw:

                    case Facade_SingleVal.D45nTCtrCv:

                    case Facade_SingleVal.Dls2mnwC:
                    case Facade_SingleVal.Dls2mnwCtr:
                    case Facade_SingleVal.Dls2mnTwCtrCv:

                        // These locals belong to the whole switch block, which is why the
                        // A-weighted section below assigns them without declaring them again.
                        short Ref_Curve_Start_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 7 : 20);
                        short Ref_Curve_Stop_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 11 : 35);
                        short[] WeightCurve = BW == BandwidthCpb.Octaves ? WeightCurveOct : WeightCurveThirdOct;
                        short single_value_band_index = (short)(BW == BandwidthCpb.Octaves ? 9 : 27); //dont care
                        short Max_sum_deviation = (short)(BW == BandwidthCpb.Octaves ? -500 : -800);

                        // AdjustCurve writes the single value, the deviation outputs, the offset
                        // and the reference-curve band range. For R_45w, R_trsw, Dls2mnTw,
                        // Dls2mnw, Dls2mw, Dtr2mnTw, Dtr2mnw and Dtr2mw, which the inner switch
                        // does not match, this value is the final result.
                        AdjustCurve(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                            Ref_Curve_Start_BandIndex, Ref_Curve_Stop_BandIndex, WeightCurve, single_value_band_index, false, Max_sum_deviation, pRef_Curve,
                            ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex, out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, out pOffset_From_Fixed_Refcurve, ref SumUnfDev);


                        //Calculation of "L" value
                        short[] Weightning_Curve_fixed = null;
                        // Picks the correction table and its band range: the C kinds use C-named
                        // tables and the Ctr kinds use Ctr-named tables. Ranges start at 7/20 or
                        // 6/17 and end at 11/35 or 12/37, so they can be wider than the fit range.
                        // Kinds that match no case leave the table null, and Ccorr is then
                        // skipped.
                        switch (SingleVal)
                        {
                            case Facade_SingleVal.R_45wC:
                            case Facade_SingleVal.R_trswC:
                            case Facade_SingleVal.Dls2mnTwC:
                            case Facade_SingleVal.Dtr2mnTwC:
                            case Facade_SingleVal.Dls2mnwC:

                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 7 : 20); //125
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 11 : 35); //2000/3150
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? C125_2000_oct : C100_3150_third_oct;
                                break;

                            case Facade_SingleVal.R_45wCtr:
                            case Facade_SingleVal.R_trswCtr:
                            case Facade_SingleVal.Dls2mnTwCtr:
                            case Facade_SingleVal.Dtr2mnTwCtrCv:
                            case Facade_SingleVal.Dtr2mnTwCtr:
                            case Facade_SingleVal.D45nTCtrCv:
                            case Facade_SingleVal.Dls2mnwCtr:
                            case Facade_SingleVal.Dls2mnTwCtrCv:

                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 7 : 20); //125
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 11 : 35); //2000/3150
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? Ctr125_2000_oct : Ctr100_3150_third_oct;
                                break;

                            case Facade_SingleVal.R_45wC50_3150:
                            case Facade_SingleVal.R_trswC50_3150:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 6 : 17); //63
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 11 : 35); //2000/3150
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? C63_2000_oct : C50_3150_third_oct;
                                break;

                            case Facade_SingleVal.R_45wC50_5000:
                            case Facade_SingleVal.R_trswC50_5000:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 6 : 17); //63
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 12 : 37); //4000/5000
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? C63_4000_oct : C50_5000_third_oct;
                                break;

                            case Facade_SingleVal.R_45wC100_5000:
                            case Facade_SingleVal.R_trswC100_5000:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 7 : 20); //125
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 12 : 37); //4000/5000
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? C125_4000_oct : C100_5000_third_oct;
                                break;
                            case Facade_SingleVal.R_45wCtr50_3150:
                            case Facade_SingleVal.R_trswCtr50_3150:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 6 : 17); //63
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 11 : 35); //2000/3150
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? Ctr63_2000_oct : Ctr50_3150_third_oct;
                                break;
                            case Facade_SingleVal.R_45wCtr100_5000:
                            case Facade_SingleVal.R_trswCtr100_5000:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 7 : 20); //125
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 12 : 37); //4000/5000
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? Ctr125_4000_oct : Ctr100_5000_third_oct;
                                break;
                            case Facade_SingleVal.R_45wCtr50_5000:
                            case Facade_SingleVal.R_trswCtr50_5000:
                                Result_Curve_Start_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 6 : 17); //63
                                Result_Curve_Stop_BandIndex2 = (short)(BW == BandwidthCpb.Octaves ? 12 : 37); //4000/5000
                                Weightning_Curve_fixed = BW == BandwidthCpb.Octaves ? Ctr63_4000_oct : Ctr50_5000_third_oct;
                                break;

                            default:
                                break;
                        }
                        if (Weightning_Curve_fixed != null)
                        {
                            // Ccorr takes the AdjustCurve single value as input and writes the
                            // corrected value back into pSingleValue, over the band range chosen
                            // above rather than the fit range.
                            Ccorr(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                 ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                 Result_Curve_Start_BandIndex2,
                                 Result_Curve_Stop_BandIndex2,
                                 ref Weightning_Curve_fixed, pSingleValue,
                                out pSingleValue);
                        }

                        // Under SIA, and only for the three Cv kinds, a value deduction depends on
                        // V. From 20000 to 29999 it subtracts 200, up to 49999 it subtracts 300,
                        // up to 79999 it subtracts 400, and from 80000 it subtracts 500. The
                        // ranges do not overlap, so at most one deduction applies. For example, V
                        // = 35000 subtracts 300, and V below 20000 subtracts nothing.
                        if (Standard == SuppStd.Sia && V >= 20000)
                        {
                            if (SingleVal == Facade_SingleVal.D45nTCtrCv || SingleVal == Facade_SingleVal.Dls2mnTwCtrCv || SingleVal == Facade_SingleVal.Dtr2mnTwCtrCv)
                            {
                                if (V < 30000)
                                    pSingleValue -= 200;
                                if (V >= 30000 && V < 50000)
                                    pSingleValue -= 300;
                                if (V >= 50000 && V < 80000)
                                    pSingleValue -= 400;
                                if (V >= 80000)
                                {
                                    pSingleValue -= 500;
                                    return;
                                }
                            }
                        }
                        break;

                    // The A-weighted kinds still run AdjustCurve, so the deviation and offset
                    // outputs are filled. The single value is then replaced by the CTE or French
                    // rose calculation.
                    case Facade_SingleVal.R_A45:
                    case Facade_SingleVal.Dls2mnAT:
                    case Facade_SingleVal.Dls2mA:
                    case Facade_SingleVal.Dtr2mnAT:
                    case Facade_SingleVal.Dtr2mA:
                    case Facade_SingleVal.R_A:
                    case Facade_SingleVal.R_Atr:
                    case Facade_SingleVal.R_45A:
                    case Facade_SingleVal.R_45Atr:
                    case Facade_SingleVal.D2mA:
                    case Facade_SingleVal.D2mAtr:
                    case Facade_SingleVal.D2mnA:
                    case Facade_SingleVal.D2mnAtr:
                    case Facade_SingleVal.D2mnTA:
                    case Facade_SingleVal.D2mnTAtr:
                    case Facade_SingleVal.R_45Aav:
                    case Facade_SingleVal.D2mAav:
                    case Facade_SingleVal.D2mnAav:
                    case Facade_SingleVal.D2mnTAav:
                    case Facade_SingleVal.R_45Aef:
                    case Facade_SingleVal.D2mAef:
                    case Facade_SingleVal.D2mnAef:
                    case Facade_SingleVal.D2mnTAef:

                        // Jumping to these case labels does not run the initialisers in the
                        // section above, so C# definite assignment requires the locals to be
                        // assigned again here.
                        Ref_Curve_Start_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 7 : 20);
                        Ref_Curve_Stop_BandIndex = (short)(BW == BandwidthCpb.Octaves ? 11 : 35);
                        WeightCurve = BW == BandwidthCpb.Octaves ? WeightCurveOct : WeightCurveThirdOct;
                        single_value_band_index = (short)(BW == BandwidthCpb.Octaves ? 9 : 27); //dont care
                        Max_sum_deviation = (short)(BW == BandwidthCpb.Octaves ? -500 : -800);

                        AdjustCurve(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex, ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                            Ref_Curve_Start_BandIndex, Ref_Curve_Stop_BandIndex, WeightCurve, single_value_band_index, false, Max_sum_deviation, pRef_Curve,
                            ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex, out pSingleValue, out pMaxUnfDev, out pMaxUnfDev_BandIndex, out pOffset_From_Fixed_Refcurve, ref SumUnfDev);


                        // CTE_LAtr is the default curve, and the five listed kinds use CTE_LrA
                        // instead. The av and ef kinds then override either choice. For example,
                        // D2mnTAav first gets CTE_LAtr, then CTE_LAav.
                        if (Standard == SuppStd.CTE)
                        {
                            short[] WeightCurveCTE = null;
                            if (SingleVal == Facade_SingleVal.R_45A || SingleVal == Facade_SingleVal.R_A || SingleVal == Facade_SingleVal.D2mnTA || SingleVal == Facade_SingleVal.D2mA || SingleVal == Facade_SingleVal.D2mnA)
                                WeightCurveCTE = CTE_LrA;
                            else
                                WeightCurveCTE = CTE_LAtr;

                            if (SingleVal == Facade_SingleVal.R_45Aav || SingleVal == Facade_SingleVal.D2mAav || SingleVal == Facade_SingleVal.D2mnAav || SingleVal == Facade_SingleVal.D2mnTAav)
                                WeightCurveCTE = CTE_LAav;

                            if (SingleVal == Facade_SingleVal.R_45Aef || SingleVal == Facade_SingleVal.D2mAef || SingleVal == Facade_SingleVal.D2mnAef || SingleVal == Facade_SingleVal.D2mnTAef)
                                WeightCurveCTE = CTE_LAef;

                            double pLAeq;
                            // A_weighting runs over the fixed indices 20 to 37 with a rounding
                            // argument of 0. It writes pSingleValue and also the reference curve
                            // and its band range, which replace AdjustCurve's. The pLAeq output is
                            // not used.
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                20, 37, //100/5000
                                WeightCurveCTE, 0,
                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                out pSingleValue, out pLAeq);

                            // An increment of 10 rounds with RoundNearest0_1dB and 100 with
                            // RoundNearest1dB. Any other value leaves the A_weighting result
                            // unrounded.
                            switch (referenceCurveIncrement)
                            {
                                case 10:
                                    pSingleValue = RoundNearest0_1dB(pSingleValue);
                                    break;
                                case 100:
                                    pSingleValue = RoundNearest1dB(pSingleValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Other standards use French_Rose over indices 7 to 12 or 20 to 37,
                            // with the rose curve that matches the bandwidth. Its value replaces
                            // AdjustCurve's, but the reference curve from AdjustCurve stays in
                            // place.
                            short[] pWeightCurve = BW == BandwidthCpb.Octaves ? NF_wgt_rose_one_oct : NF_wgt_rose_third_oct;
                            French_Rose(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                (short)(BW == BandwidthCpb.Octaves ? 7 : 20), (short)(BW == BandwidthCpb.Octaves ? 12 : 37), //125/4000
                                pWeightCurve, out pSingleValue);
                        }

                        break;

                    case Facade_SingleVal.DnATroute45:
                    case Facade_SingleVal.DnATroute_f:

                        // The route kinds skip AdjustCurve, so the reference curve, its indices
                        // and the deviation outputs keep their markers and defaults. French_Route
                        // gets both the rose and the route curves.
                        short[] Weight_Curve_A = BW == BandwidthCpb.Octaves ? NF_wgt_rose_one_oct : NF_wgt_rose_third_oct;
                        short[] Weight_Curve_B = BW == BandwidthCpb.Octaves ? NF_wgt_route_one_oct : NF_wgt_route_third_oct;

                        French_Route(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                            ref pResult_Curve,
                            ref pResult_Status, Result_PosStatus,
                            (short)(BW == BandwidthCpb.Octaves ? 7 : 20), (short)(BW == BandwidthCpb.Octaves ? 12 : 37), //125/4000
                            Weight_Curve_A, //Ref curve A
                            Weight_Curve_B, //Ref curve B
                            out pSingleValue);

                        break;

                    case Facade_SingleVal.GA:
                        // The GA kinds work only on octave data, and third-octave input gets the
                        // marker. The reference table follows Ci: road, rail or air each have
                        // their own table, and any other traffic type uses GA_Ref_Other. Here the
                        // caller's Round_GA is passed through to A_weighting.
                        if (BW == BandwidthCpb.Octaves)
                        {
                            short[] WeightCurve_GA = GA_Ref_Other;
                            if (Ci == TrafficType.road)
                                WeightCurve_GA = GA_Ref_Road;
                            if (Ci == TrafficType.rail)
                                WeightCurve_GA = GA_Ref_Rail;
                            if (Ci == TrafficType.air)
                                WeightCurve_GA = GA_Ref_Air;

                            double pL_WeigthedAreaMean_GA;
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                7, 11, //125/2000
                                WeightCurve_GA,
                                Round_GA, //ROUND!
                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                out pSingleValue, out pL_WeigthedAreaMean_GA);
                        }
                        else
                        {
                            pSingleValue = -32768;
                        }
                        break;

                    case Facade_SingleVal.GAk:
                        if (BW == BandwidthCpb.Octaves)
                        {
                            // Same table choice as GA, but the rounding argument is 0 because the
                            // value is converted further before the final result.
                            short[] Weight_Curve_GAk = GA_Ref_Other;
                            if (Ci == TrafficType.road)
                                Weight_Curve_GAk = GA_Ref_Road;
                            if (Ci == TrafficType.rail)
                                Weight_Curve_GAk = GA_Ref_Rail;
                            if (Ci == TrafficType.air)
                                Weight_Curve_GAk = GA_Ref_Air;

                            double pL_WeigthedAreaMean_GAk;
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                7, 11, //125/2000
                                Weight_Curve_GAk,
                                0, //ROUND = NONE
                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                out pSingleValue, out pL_WeigthedAreaMean_GAk);

                            // Calc_Iluk_RoomToRoom turns the weighted area mean from A_weighting
                            // into the room value, using the scaled V, Area and T0. It overwrites
                            // the single value A_weighting produced.
                            Calc_Iluk_RoomToRoom(pL_WeigthedAreaMean_GAk, (short)SingleVal, V, Area, T0, out pSingleValue);
                        }
                        else
                        {
                            pSingleValue = -32768;
                        }
                        break;

                    case Facade_SingleVal.GA2006:
                        if (BW == BandwidthCpb.Octaves)
                        {
                            // The 2006 kinds use the single GA_ref table, whatever Ci is.
                            short[] Weightning_Curve_GA2006 = GA_ref;

                            double pL_WeigthedAreaMean_GA2006_A;
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                7, 11, //125/2000
                                Weightning_Curve_GA2006,
                                Round_GA, //ROUND!
                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                out pSingleValue, out pL_WeigthedAreaMean_GA2006_A);
                        }
                        else
                        {
                            pSingleValue = -32768;
                        }
                        break;

                    case Facade_SingleVal.GAk2006:
                        if (BW == BandwidthCpb.Octaves)
                        {
                            short[] WeightCurve_GAk2006 = GA_ref;

                            double pL_WeigthedAreaMean_GAk2006;
                            A_weighting(Result_Curve_Start_BandIndex, Result_Curve_Stop_BandIndex,
                                ref pResult_Curve, ref pResult_Status, Result_PosStatus,
                                7, 11, //125/2000
                                WeightCurve_GAk2006,
                                0, //ROUND=NONE
                                ref pRef_Curve, ref pRef_Curve_Start_BandIndex, ref pRef_Curve_Stop_BandIndex,
                                out pSingleValue, out pL_WeigthedAreaMean_GAk2006);

                            // NEN_Characteristic_ToRoom converts the unrounded area mean with the
                            // scaled V, Area and T0, and overwrites pSingleValue.
                            NEN_Characteristic_ToRoom(pL_WeigthedAreaMean_GAk2006, (short)SingleVal, V, Area, T0, out pSingleValue);
                        }
                        else
                        {
                            pSingleValue = -32768;
                        }

                        break;

                    case Facade_SingleVal.OITC:
                        // OITC uses fixed third-octave positions 21–36 and ignores BW. Calc_OITC
                        // reads pResult_Curve from band 21 onward.
                        pRef_Curve_Start_BandIndex = 21;    //100 bis 3150 Hz
                        pRef_Curve_Stop_BandIndex = 36;

                        // Calc_OITC also receives Result_Curve_Start_BandIndex so it can offset
                        // into pResult_Curve. If the curve starts at band 17, the offset is 4, so
                        // the first weighting band reads element 4.
                        Calc_OITC(pResult_Curve, Result_Curve_Start_BandIndex, pRef_Curve_Start_BandIndex, pRef_Curve_Stop_BandIndex, ASTM_FacadeWeightCurveThirdOct, out pSingleValue);

                        break;

                    default:
                        // For ASTM this sets only the band range. The single value stays the
                        // marker.
                        if (SuppStd.ASTM == Standard)
                        {
                            pRef_Curve_Start_BandIndex = 21;    //100 bis 3150 Hz
                            pRef_Curve_Stop_BandIndex = 36;
                        }
                        break;
                }
            }

            /// <summary>
            /// Combines per-room values into one figure. Only entries whose Ilu is not the marker
            /// and whose volume is nonzero count. If Szvg or T0 is 0, nothing is summed and pIluk
            /// stays Int16.MinValue.
            /// </summary>
            private void Calc_Iluk_RoomToStayingArea(ref short[] pIlu_Array, ref UInt32[] pVolume_Array, short Length_of_Arrays, short T0, UInt32 Szvg, short Cvg, out short pIluk)
            {
                pIluk = Int16.MinValue;
                Double V = 0;
                Double Y;
                Double Z = 0;
                // The first pass totals the volume of the valid rooms. This total is needed before
                // the second pass because it can raise Szvg.
                for (short i = 0; i < Length_of_Arrays; i++)
                {
                    if (pIlu_Array[i] != Int16.MinValue && pVolume_Array[i] != 0)
                    {
                        if (Szvg != 0 && T0 != 0)
                            V = V + pVolume_Array[i];
                    }
                }
                // Szvg is raised when V exceeds 7.5 times Szvg, so the ratio V / (3·Szvg) is held
                // at 2.5. For example, V = 1500 and Szvg = 100 gives 5 > 2.5, so Szvg becomes 200.
                // The cast drops any fraction.
                if ((Szvg != 0 && (V / (3 * Szvg)) > 2.5))
                {
                    Szvg = (UInt32)(V / 7.5);
                }
                for (short i = 0; i < Length_of_Arrays; i++)
                {
                    if (pIlu_Array[i] != Int16.MinValue && pVolume_Array[i] != 0)
                    {
                        // Each valid room adds Vi / (6·t·Szvg) · 10^(-Ilu/1000), where t = T0/100.
                        // A T0 of 50 gives a t of 0.5.
                        if (Szvg != 0 && T0 != 0)
                            Z = Z + ((double)pVolume_Array[i] / (6.0 * ((double)T0 / 100.0) * Szvg) * Math.Pow(10, (double)-pIlu_Array[i] / 1000.0));
                    }
                }
                if (Z > 0)
                {
                    // Y subtracts 100 and Cvg from -Log10(Z). The short cast truncates toward zero
                    // before RoundNEN1dB rounds the result.
                    Y = -Log10(Z) - 100.0 - Cvg;
                    pIluk = (short)Y;
                    pIluk = RoundNEN1dB(pIluk);
                }
            }

            /// <summary>
            /// Applies the same volume-weighted power sum to DnTA values. Rooms with a marker value
            /// or zero volume are skipped. If Svg or T0 is 0, X stays 0 and the result stays
            /// Int16.MinValue.
            /// </summary>
            private void Calc_DnTAk_RoomToStayingArea(ref short[] pDnTA_Array, ref UInt32[] pVolume_Array, short Length_of_Arrays, short T0, UInt32 Svg, short Cvg, out short pDnTAk)
            {
                pDnTAk = Int16.MinValue;
                Double X = 0;
                short i;
                Double L_climatic;
                Double V = 0;
                for (i = 0; i < Length_of_Arrays; i++)
                {
                    if (pDnTA_Array[i] != Int16.MinValue && pVolume_Array[i] != 0)
                    {
                        if (Svg != 0 && T0 != 0)
                            V = V + pVolume_Array[i];
                    }
                }
                // Below 700, Svg is replaced by a figure computed from the total volume. For
                // example, V = 300 and T0 = 50 give 0.16·300 / (2.5·0.5) = 38.4. From 700 up, Svg
                // is used as given.
                if (Svg < 700)
                {
                    L_climatic = 0.16 * V / (2.5 * ((double)T0 / 100.0));
                }
                else
                {
                    L_climatic = Svg;
                }
                for (i = 0; i < Length_of_Arrays; i++)
                {
                    if (pDnTA_Array[i] != Int16.MinValue && pVolume_Array[i] != 0)
                    {
                        // Each term is Vi·0.16 / (t·L) · 10^(-DnTA/1000). With one valid room and
                        // Svg below 700, the volume and T0 cancel and the term is
                        // 2.5·10^(-DnTA/1000).
                        if (Svg != 0 && T0 != 0)
                            X = X + ((Double)pVolume_Array[i] * 0.16 / ((double)T0 / 100.0 * L_climatic) * Math.Pow(10, (Double)(-pDnTA_Array[i]) / 1000.0));
                    }
                }
                if (X > 0)
                {
                    // Cvg is subtracted, the short cast truncates, and RoundNEN1dB rounds. If no
                    // room contributed, the marker is left in place.
                    pDnTAk = (short)(-Log10(X) - Cvg);
                    pDnTAk = RoundNEN1dB(pDnTAk);
                }
            }

            /// <summary>
            /// Combines per-room GA values, weighting each by its volume over the summed area of
            /// all valid rooms. A room counts only if its GA is not the marker and both its volume
            /// and area are nonzero. A T0 of 0 leaves the marker.
            /// </summary>
            private void Calc_GAk_OutsideToStayingArea(ref short[] pGA_Array, ref UInt32[] pVolume_Array, ref UInt32[] pArea_Array, short Length_of_Arrays, short T0, out short pGAk)
            {
                pGAk = Int16.MinValue;
                // The total area must be complete before any term is computed, because every
                // room's term divides by it. For example, rooms of area 10 and 20 both use 30.
                UInt32 Tot_Area = 0;
                double G = 0;
                for (short i = 0; i < Length_of_Arrays; i++)
                {
                    if (pGA_Array[i] != Int16.MinValue && pVolume_Array[i] != 0 && pArea_Array[i] != 0)
                    {
                        if (T0 != 0)
                            Tot_Area = Tot_Area + pArea_Array[i];
                    }
                }

                for (short i = 0; i < Length_of_Arrays; i++)
                {
                    if (pGA_Array[i] != Int16.MinValue && pVolume_Array[i] != 0 && pArea_Array[i] != 0)
                    {
                        // Each valid room adds Vi / (6·t·Tot_Area) · 10^(-GA/1000), where t =
                        // T0/100.
                        if (T0 != 0)
                            G = G + ((double)pVolume_Array[i] / (6.0 * ((double)T0 / 100.0) * Tot_Area) * Math.Pow(10, (double)-pGA_Array[i] / 1000.0));
                    }
                }
                if (G > 0)
                {
                    // Unlike the Iluk and DnTAk helpers, nothing is subtracted after the
                    // logarithm. The value is truncated to short and then rounded with
                    // RoundNEN1dB.
                    pGAk = (short)-Log10(G);
                    pGAk = RoundNEN1dB(pGAk);
                }
            }

            /// <summary>
            /// Performs a power sum over the weighting bands, reading the result curve at the band
            /// offset. A curve whose bands are all missing yields Int16.MinValue.
            /// </summary>
            private void Calc_OITC(short[] pRes_Curve, short Res_Start_BandIndex, short Weight_Start_BandIndex, short Weight_Stop_BandIndex, short[] pWeightCurve, out short pSingleValue)
            {
                pSingleValue = Int16.MinValue;
                double AirSum;
                double X = 0;
                short IIn;
                short Class_Start_BandIndex;
                int Class_Stop_BandIndex;
                Class_Start_BandIndex = 0;
                // The loop bounds are rebased to 0..(stop-start), so pWeightCurve is indexed from
                // its first element, and pRes_Curve, which starts at Res_Start_BandIndex, from the
                // first weighting band.
                Class_Stop_BandIndex = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex);
                // Offset maps weighting band k to pResult_Curve[k + Offset], so the result array
                // must reach the stop band relative to its own start.
                short Offset = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);
                // The loop covers stop - start + 1 bands, which is 16 for 21 to 36. Marker bands
                // are skipped, so a missing band lowers the sum instead of stopping the
                // calculation.
                for (IIn = Class_Start_BandIndex; IIn < (Class_Start_BandIndex + Class_Stop_BandIndex + 1); IIn++)
                {
                    if (pRes_Curve[IIn + Offset] != Int16.MinValue)
                    {
                        // Each band contributes 10^((weight - result) / 1000). A band whose result
                        // is higher than its weight contributes less than 1.
                        AirSum = ((double)pWeightCurve[IIn] - pRes_Curve[IIn + Offset]) / 1000.0;
                        AirSum = Math.Pow(10, AirSum);
                        X += AirSum;
                    }
                }
                if (X > 0)
                {
                    // The sum is subtracted from the constant 10013 through Log10 and then
                    // truncated to short. The rounding then follows referenceCurveIncrement, just
                    // as in the CTE branch.
                    AirSum = 10013 - Log10(X);
                    pSingleValue = (short)AirSum;
                    switch (referenceCurveIncrement)
                    {
                        case 10:
                            pSingleValue = RoundNearest0_1dB(pSingleValue);
                            break;
                        case 100:
                            pSingleValue = RoundNearest1dB(pSingleValue);
                            break;
                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// This public field is shared by the CTE branch and Calc_OITC. Only the values 10 and
            /// 100 change the rounding, and any other value leaves results unrounded.
            /// </summary>
            public int referenceCurveIncrement = 100;
        }
    }
}
