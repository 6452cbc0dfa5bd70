using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        public partial class Sound_Insulation_Calc
        {
            /// <summary>
            /// Rates a spectrum by the largest amount the weighting curve lies above the measured
            /// curve (values in hundredths of a dB), then sorts that into 5 dB classes. The class
            /// sets the single value, the reference curve offset and the allowed deviation.
            /// </summary>
            private void CNS_8465_Classification(BandwidthCpb BW,
                                                 short Res_Start_BandIndex, short Res_Stop_BandIndex, // frequency band range where there is valid result data (input)
                                                 short[] pRes_Curve, // measured 8 band result curve (input)
                                                 int[] pRes_Status,  // overload flags for measured result curve (input)
                                                 int Res_PosStatus,  // sum of overload flags (input)
                                                 short Weight_Start_BandIndex, short Weight_Stop_BandIndex, // frequency band range of single value weighting (input)
                                                 short[] pWeightCurve, // reference curve to start reference curve construction from. (input)
                                                 ref short[] pRef_Curve, // array to receive the resulting reference curve (output)
                                                 ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, // output band range for reference curve (output)
                                                 out short pSingleValue, // resulting single value
                                                 out short pMaxUnfDev,
                                                 short pOffset_From_Fixed_Refcurve // single value dB increment, normalised for 500Hz value == weighting 500Hz value
                                                 )
            {
                // Offset turns a weighting band index into an index into the result arrays, which
                // start at Res_Start_BandIndex.
                short Weight_NoOf_Bands = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1),
                      Offset = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);

                // Sentinel outputs stay in place if the class chain below never assigns them.
                pSingleValue = short.MinValue;
                pMaxUnfDev = short.MinValue;

                short hxOffset, hxMaxUnfDev;

                int is_overload;
                short x, y, i;

                short[] testcurve = new short[6];

                hxOffset = 0;
                // Starts far below any real deviation so the first compared band always replaces
                // it.
                hxMaxUnfDev = -10000;
                if (BW == BandwidthCpb.ThirdOctaves) //One-Third Octave bands computation
                {
                    // Result index of band 20, the first third-octave band that is folded into
                    // octaves. The 18 bands from 20 to 37 make the six octaves.
                    short OffsetHz = (short)(20 - Res_Start_BandIndex);
                    short NoOfBands = 18;
                    // Each band's DATAPRESENT flag is ANDed in, so one missing band in the 18
                    // clears the whole check.
                    is_overload = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                    for (i = 0; i < NoOfBands && (Res_Start_BandIndex <= 20) && (Res_Stop_BandIndex >= 37); i++)
                    {
                        is_overload &= CalculationSupport.Get(pRes_Status[i + OffsetHz], CalculationSupport.DATAPRESENT);
                    }

                    if (is_overload != 0)
                    {
                        // All 18 third-octave bands must lie inside the measured range before any
                        // octave is built.
                        if ((Res_Start_BandIndex <= 20) && (Res_Stop_BandIndex >= 37))
                        {

                            for (i = 0; i < 6; i++)
                            {
                                // Adds the linear values of three neighbouring third-octave bands
                                // and converts back, giving the octave-band level. For example,
                                // three bands of 3000 each give about 3477.
                                testcurve[i] = DB100.TodB100(DB100.FromdB100(pRes_Curve[3 * i + OffsetHz]) +
                                                             DB100.FromdB100(pRes_Curve[3 * i + OffsetHz + 1]) +
                                                             DB100.FromdB100(pRes_Curve[3 * i + OffsetHz + 2]));
                            }

                            // The result range is overwritten so the rest matches the octave
                            // layout. Only the local copies change; the caller's values are
                            // untouched.
                            Res_Start_BandIndex = 7;
                            Res_Stop_BandIndex = 12;           // temporarily altered to fit below algorithm which is
                            for (i = 0; i < Weight_NoOf_Bands; i++)
                            {        // also used for 1/1 octave with Res_Start_BandIndex=3
                                // Positive y means the measured octave lies below the weighting
                                // curve by y.
                                y = (short)(pWeightCurve[i] - testcurve[i]);
                                if (y > hxMaxUnfDev)
                                {
                                    hxMaxUnfDev = y;
                                }
                            }
                        }

                    }
                }
                else                        // 1/1 octave band computating
                {
                    is_overload = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                    for (i = 0; i < Weight_NoOf_Bands && (Res_Start_BandIndex <= Weight_Start_BandIndex) && (Res_Stop_BandIndex >= Weight_Stop_BandIndex); i++)
                    {
                        // Here the status index uses Offset because the octave result and the
                        // weighting curve already share one band grid.
                        is_overload &= CalculationSupport.Get(pRes_Status[i + Offset], CalculationSupport.DATAPRESENT);
                    }

                    if (is_overload != 0)
                    {
                        if ((Res_Start_BandIndex <= Weight_Start_BandIndex) && (Res_Stop_BandIndex >= Weight_Stop_BandIndex))
                        {
                            for (i = 0; i < Weight_NoOf_Bands; i++)
                            {
                                y = (short)(pWeightCurve[i] - pRes_Curve[i + Offset]);

                                if (y > hxMaxUnfDev)
                                {
                                    hxMaxUnfDev = y;
                                }
                            }
                        }
                    }
                }


                // No band was compared, so the sentinel outputs are kept.
                if (hxMaxUnfDev == -10000)
                {
                    return;
                }

                // x is 30 dB less the worst shortfall. For example, a worst shortfall of 200 gives
                // x = 2800, which falls in the lowest class.
                x = (short)(3000 - hxMaxUnfDev);
                // These ranges are contiguous and do not overlap, so exactly one branch runs. Each
                // 5 dB step of x raises the offset by 500 and tightens the allowed deviation by
                // 100.
                if (x < 3000)
                {
                    hxOffset = -500;
                    pMaxUnfDev = 700;
                }
                if (x >= 3000 && x < 3500)
                {
                    hxOffset = 0;
                    pMaxUnfDev = 600;
                }

                if (x >= 3500 && x < 4000)
                {
                    hxOffset = 500;
                    pMaxUnfDev = 500;
                }

                if (x >= 4000 && x < 4500)
                {
                    hxOffset = 1000;
                    pMaxUnfDev = 400;
                }

                if (x >= 4500 && x < 5000)
                {
                    hxOffset = 1500;
                    pMaxUnfDev = 300;
                }

                if (x >= 5000 && x < 5500)
                {
                    hxOffset = 2000;
                    pMaxUnfDev = 200;
                }
           
                if (x >= 5500)
                {
                    hxOffset = 2500;
                    pMaxUnfDev = 100;
                }

                // The single value is 30 dB plus the class offset. For example, x = 4200 gives
                // offset 1000 and a single value of 4000.
                pSingleValue = (short)(hxOffset + 3000);

                for (i = 0; i < Weight_NoOf_Bands; i++)
                {
                    // The reference curve is the weighting curve moved up or down by the class
                    // offset.
                    pRef_Curve[i] = (short)(pWeightCurve[i] + hxOffset);				// store the reference curve constructed
                }

                pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;				// store the reference curve start index
                pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;				// store the reference curve end index

                // pOffset_From_Fixed_Refcurve is a value parameter, so this assignment stays
                // inside the method.
                pOffset_From_Fixed_Refcurve = hxOffset;							// store the dB increment of the constructed curve from the weighting curve
            }                                                                   // i.e. calculate the offset added to the reference curve

            /// <summary>
            /// Rates a door on the 16 third-octave bands 21..36. Two curve fits are made: one on
            /// the raw bands and one on six averaged groups. The higher of the two results is
            /// reported.
            /// </summary>
            private void CNS_7184_9_4_Door_Classification(short Res_Start_BandIndex, short Res_Stop_BandIndex, // frequency band range where there is valid result data (input)
                                                          short[] pRes_Curve, // measured 8 band result curve (input)
                                                          int[] pRes_Status,     // overload flags for measured result curve (input)
                                                          int Res_PosStatus,     // sum of overload flags (input)
                                                          short[] pRef_Curve, // array to receive the resulting reference curve (output)
                                                          short pRef_Curve_Start_BandIndex, short pRef_Curve_Stop_BandIndex, // output band range for reference curve (output)
                                                          out short pSingleValue // resulting single value (output)
                                                          )
            {

                // constant reference curves for Rw and Rw+Ctr
                short[] Raw26Curve = { 1000, 1250, 1500, 1750, 2000, 2250, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500 };
                short[] Mid26Curve = { 1000, 1750, 2500, 2500, 2500, 2500 };


                // Fixed band range 21..36 (16 bands), matching the 16 entries of Raw26Curve.
                short Ref_Curve_Start_BandIndex = 21;
                short Ref_Curve_Stop_BandIndex = 36;
                short nobands_fullcurve = (short)(Ref_Curve_Stop_BandIndex - Ref_Curve_Start_BandIndex + 1);
                // Maps a reference band position to its index in the result arrays.
                short OffsetStart = (short)(Ref_Curve_Start_BandIndex - Res_Start_BandIndex);

                short y, i;
                short hxXOffset;
                int hxsumUnfDev;
                int hx0;
                short[] midcurve = new short[6];

                pSingleValue = short.MinValue;

                // Starts one step below zero because the loop adds 500 before its first test, so 0
                // dB is tried first.
                hxXOffset = -500;
                // The fit stops once the summed shortfall reaches 3 dB (300) or more.
                hxsumUnfDev = -300;

                hx0 = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; i < nobands_fullcurve && (Res_Start_BandIndex <= Ref_Curve_Start_BandIndex) && (Res_Stop_BandIndex >= Ref_Curve_Stop_BandIndex); i++)
                {
                    hx0 &= CalculationSupport.Get(pRes_Status[i + OffsetStart], CalculationSupport.DATAPRESENT);
                }

                if (hx0 != 0)				// check if all values are present, since this curve uses all 16 1/3 octbands from 100 - 3150 Hz, otherwise it remains -99.99
                {
                    if ((Res_Start_BandIndex <= Ref_Curve_Start_BandIndex) && (Res_Stop_BandIndex >= Ref_Curve_Stop_BandIndex))  // check availability of measured response data
                    {
                        // Raises the curve in 5 dB steps. It stops at the first offset whose
                        // summed shortfall is at least 3 dB, and that offset is kept.
                        do
                        {
                            hx0 = 0;
                            hxXOffset += 500;
                            for (i = 0; i < nobands_fullcurve; i++)
                            {
                                y = (short)(pRes_Curve[i + OffsetStart] - (Raw26Curve[i] + hxXOffset));
                                hx0 += Math.Min((short)0, y);				// accumulate all underdeviations
                            }
                        } while (hx0 > hxsumUnfDev);

                        // Caps the offset at 2500, so hxRawValue never exceeds 4500.
                        if (hxXOffset > 2500)
                        {
                            hxXOffset = 2500;													// limit within published range of MSH multi-curves
                        }

                        short hxRawValue = (short)(hxXOffset + 2000);

                        // The first group repeats band 1 instead of using a band before band 0,
                        // keeping the index inside the 16-band range. Each group is an energy
                        // mean, so the sum is divided by 3 before converting back to dB.
                        midcurve[0] = DB100.TodB100((DB100.FromdB100(pRes_Curve[OffsetStart]) +
                                                               DB100.FromdB100(pRes_Curve[1 + OffsetStart]) +
                                                               DB100.FromdB100(pRes_Curve[1 + OffsetStart])) / 3);

                        for (i = 1; i < 5; i++)
                        {
                            // Groups 1..4 centre on bands 3, 6, 9 and 12, each taking one
                            // neighbour on either side.
                            midcurve[i] = DB100.TodB100((DB100.FromdB100(pRes_Curve[3 * i + OffsetStart -1 ]) +
                                                                   DB100.FromdB100(pRes_Curve[3 * i + OffsetStart]) +
                                                                   DB100.FromdB100(pRes_Curve[3 * i + OffsetStart + 1]))/3);
                        }

                        // The last group repeats band 14 because no band follows band 15.
                        midcurve[5] = DB100.TodB100((DB100.FromdB100(pRes_Curve[14 + OffsetStart]) +
                                                               DB100.FromdB100(pRes_Curve[14 + OffsetStart]) +
                                                               DB100.FromdB100(pRes_Curve[15 + OffsetStart])) / 3);

                        // Reset so the grouped fit starts from 0 dB, just like the raw fit.
                        hxXOffset = -500;
                        do
                        {
                            hx0 = 0;
                            hxXOffset += 500;
                            for (i = 0; i < 6; i++)
                            {
                                y = (short)(midcurve[i] - (Mid26Curve[i] + hxXOffset));
                                hx0 += Math.Min((short)0, y);				// accumulate all underdeviations
                            }
                        } while (hx0 > hxsumUnfDev);

                        if (hxXOffset > 2500)
                        {
                            hxXOffset = 2500;													// limit within published range of MSH multi-curves
                        }

                        short hxMshValue = (short)(hxXOffset + 2000);

                        // The reported value is the larger of the two fits, so the curve that lets
                        // the door rate higher wins.
                        if (hxRawValue > hxMshValue)
                        {
                            pSingleValue = hxRawValue;
                        }
                        else
                        {
                            pSingleValue = hxMshValue;
                        }



                        // These parameters are passed by value, so the caller never sees these
                        // assignments.
                        pRef_Curve_Start_BandIndex = Ref_Curve_Start_BandIndex;
                        pRef_Curve_Stop_BandIndex = Ref_Curve_Stop_BandIndex;

                        for (i = 0; i < nobands_fullcurve; i++)
                        {
                            // Built from hxXOffset as it stands after the grouped fit, less one 5
                            // dB step.
                            pRef_Curve[i] = (short)(Raw26Curve[i] + hxXOffset - 500);
                        }

                    }
                }
            }


            /// <summary>
            /// Rates a window by trying four fixed reference curves from the strictest to the most
            /// lenient. The first curve the spectrum meets decides the class, and pRef_Curve keeps
            /// that curve.
            /// </summary>
            private void CNS_10486_Window_Classification(short Res_Start_BandIndex, short Res_Stop_BandIndex, // frequency band range where there is valid result data (input)
                                                          short[] pRes_Curve, // measured 8 band result curve (input)
                                                          int[] pRes_Status,     // overload flags for measured result curve (input)
                                                          int Res_PosStatus,     // sum of overload flags (input)
                                                          short[] pRef_Curve, // array to receive the resulting reference curve (output)
                                                          short pRef_Curve_Start_BandIndex, short pRef_Curve_Stop_BandIndex, // output band range for reference curve (output)
                                                          out short pSingleValue // resulting single value (output)
                                                          )
            {

                // constant reference curves for Rw, Rw,P, Rw,P+Ctr and Rw+Ctr
                short[] Raw26CurveP = { 2500, 2775, 3050, 3325, 3600, 3875, 3980, 4085, 4190, 4290, 4400, 4400, 4400, 4400, 4400, 4400 };
                short[] Raw26Curve = { 2180, 2420, 2660, 2900, 3140, 3380, 3490, 3590, 3700, 3700, 3700, 3700, 3700, 3700, 3700, 3700 };
                short[] Mid26CurveP = { 1860, 2060, 2270, 2470, 2680, 2880, 3000, 3050, 3050, 3050, 3050, 3050, 3050, 3050, 3050, 3050 };
                short[] Mid26Curve = { 1620, 1800, 1970, 2150, 2320, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500, 2500 };


                short Ref_Curve_Start_BandIndex = 21;
                short Ref_Curve_Stop_BandIndex = 36;
                short nobands_fullcurve = (short)(Ref_Curve_Stop_BandIndex - Ref_Curve_Start_BandIndex + 1);
                short OffsetStart = (short)(Ref_Curve_Start_BandIndex - Res_Start_BandIndex);

                short i;
                // Used as sums of negative shortfalls, so int holds 16 bands of short deviations
                // without overflow.
                int hxXOffset, hxMshOffset;
                short y;

                pSingleValue = short.MinValue;

                hxXOffset = 0;
                hxMshOffset = 0;

                int isoverload = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (i = 0; i < nobands_fullcurve && (Res_Start_BandIndex <= Ref_Curve_Start_BandIndex) && (Res_Stop_BandIndex >= Ref_Curve_Stop_BandIndex); i++)
                {
                    isoverload &= CalculationSupport.Get(pRes_Status[i + OffsetStart], CalculationSupport.DATAPRESENT);
                }

                if (isoverload != 0)				// check if all values are present, since this curve uses all 16 1/3 octbands from 100 - 3150 Hz, otherwise it remains -99.99
                {
                    if ((Res_Start_BandIndex <= Ref_Curve_Start_BandIndex) && (Res_Stop_BandIndex >= Ref_Curve_Stop_BandIndex))  // check availability of measured response data
                    {
                        for (i = 0; i < nobands_fullcurve; i++)
                        {
                            // Any band below Raw26CurveP makes the sum negative. Only a spectrum
                            // with no shortfall at all reaches class 4000.
                            y = (short)(pRes_Curve[i + OffsetStart] - Raw26CurveP[i]);
                            hxXOffset += Math.Min((short)0, y);
                            pRef_Curve[i] = Raw26CurveP[i];															// start with Rw+P rating reference curve
                        }

                        pRef_Curve_Start_BandIndex = Ref_Curve_Start_BandIndex;
                        pRef_Curve_Stop_BandIndex = Ref_Curve_Stop_BandIndex;

                        if (hxXOffset >= 0)
                        {
                            pSingleValue = 4000;// check if underdeviations computed match, then compute isSingleValue and store reference curve
                            return;

                        }

                        hxXOffset = 0;
                        hxMshOffset = 0;
                        for (i = 0; i < nobands_fullcurve; i++)
                        {
                            y = (short)(pRes_Curve[i + OffsetStart] - Raw26Curve[i]);
                            pRef_Curve[i] = Raw26Curve[i];
                            // Bands 0..10 must show no shortfall at all. Bands 11..15 may fall
                            // short by less than 6 dB in total (sum above -600).
                            if (i <= 10)
                            {			// check if the value pertains to the average band of the spectrum adapted reference curve
                                hxXOffset += Math.Min((short)0, y);
                            }
                            else
                            {
                                hxMshOffset += Math.Min((short)0, y);
                            }
                        }

                        // Both conditions must hold. A single band below in the first eleven fails
                        // this class however small the gap.
                        if (hxXOffset >= 0 && hxMshOffset > -600)
                        {
                            pSingleValue = 3500;
                            return;
                        }

                        hxXOffset = 0;
                        hxMshOffset = 0;
                        for (i = 0; i < nobands_fullcurve; i++)
                        {
                            y = (short)(pRes_Curve[i + OffsetStart] - Mid26CurveP[i]);
                            pRef_Curve[i] = Mid26CurveP[i];
                            if (i <= 10)
                            {			// check if the value pertains to the average band of the spectrum adapted reference curve
                                hxXOffset += Math.Min((short)0, y);
                            }
                            else
                            {
                                hxMshOffset += Math.Min((short)0, y);
                            }
                        }

                        if (hxXOffset >= 0 && hxMshOffset > -600)
                        {
                            pSingleValue = 3000;
                            return;
                        }

                        hxXOffset = 0;
                        for (i = 0; i < nobands_fullcurve; i++)
                        {
                            y = (short)(pRes_Curve[i + OffsetStart] - Mid26Curve[i]);
                            hxXOffset += Math.Min((short)0, y);
                            pRef_Curve[i] = Mid26Curve[i];
                        }

                        // The last curve needs no shortfall anywhere. Failing it still gives 2400
                        // rather than leaving the sentinel.
                        if (hxXOffset >= 0)
                        {
                            pSingleValue = 2500;
                            return;
                        }
                        else
                        {
                            pSingleValue = 2400;
                            return;
                        }

                    }
                }
            }


            /// <summary>
            /// Fits a sliding reference curve: it finds the highest offset of the weighting curve
            /// where the summed shortfall stays under 2 dB per band on average. The single value is
            /// read at the 500 Hz band. sumUnfDev returns the shortfall sum of the accepted offset.
            /// </summary>
            private void AdjustCurve(short Res_Start_BandIndex, short Res_Stop_BandIndex, // frequency band range where there is valid result data (input)
                                     ref short[] pRes_Curve, // measured 8 band result curve (input)
                                     ref int[] pRes_Status,     // overload flags for measured result curve (input)
                                     int Res_PosStatus,     // sum of overload flags (input)
                                     short Weight_Start_BandIndex, short Weight_Stop_BandIndex, // frequency band range of single value weighting (input)
                                     short[] pWeightCurve, // reference curve to start reference curve construction from. (input)
                                     short Weight_500Hz_BandIndex, // band index for the weighting curve's 500 Hz boundary frequency (input)
                                     bool Apply8dBRule, // allow/forbid to apply 8 db rule (input)
                                     short Limit8dBRule, // specifies when the max. positive deviations limit shall be decreased by 1 unit (to be taken if min.neg.deviation < limit) (input)
                                     short[] pRef_Curve, // array to receive the resulting reference curve (output)
                                     ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, // output band range for reference curve (output)
                                     out short pSingleValue,	// resulting single value (output)
                                     out short pMaxUnfDev, out short pMaxUnfDev_BandIndex,
                                     out short pOffset_From_Fixed_Refcurve, ref short sumUnfDev // single value dB increment, normalised for 500Hz value == weighting 500Hz value
                                     )
            {
                pSingleValue = short.MinValue;
                pMaxUnfDev = short.MinValue;
                pMaxUnfDev_BandIndex = Weight_Start_BandIndex;
                pOffset_From_Fixed_Refcurve = 0;

                // The weighting range must lie wholly inside the measured range, or the method
                // returns with sentinel outputs and the reference curve untouched.
                if (Weight_Start_BandIndex < Res_Start_BandIndex || Weight_Stop_BandIndex > Res_Stop_BandIndex)
                {
                    return;
                }

                short x = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
                // Limit is 2 dB per band in hundredths. For example, 16 bands give -3200.
                short sumUnfDevLimit = (short)(-200 * x);
                short Offset = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);
                short y, x0 = 0;
                int hx0;
                short hz;
                short hxXOffset = 0;

                for (int i = 0; i < x; i++)
                {									// clear reference curve values
                    // Cleared first so that a missing-data exit leaves MinValue in every band
                    // rather than stale values.
                    pRef_Curve[i] = short.MinValue;
                }
                pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;					// correct usercurve start index value (internal, no switch so far, could have been used
                pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;						// correct usercurve end index value  (internal, no switch so far, could have been used

                hx0 = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
                for (int i = 0; i < x; i++)
                {
                    hx0 &= CalculationSupport.Get(pRes_Status[i + Offset], CalculationSupport.DATAPRESENT);
                }

                if (hx0 != 0)
                {
                    y = 32767;
                    int i;
                    hz = 0;
                    // hz records the band with the lowest measured-minus-weighting value, where
                    // the shortfall will be largest for any offset. The first such band wins on
                    // ties.
                    for (i = 0; i < x; i++)					// locate minimum deviation from weighting curve
                    {
                        x0 = (short)(pRes_Curve[i + Offset] - pWeightCurve[i]);

                        if (x0 < y)
                        {
                            y = x0;
                            hz = (short)i;
                        }
                    }

                    switch (referenceCurveIncrement)
                    {
                        case 10:
                            // Starts just below the minimum deviation. At that offset no band
                            // falls short, so the loop begins from a fitting curve and climbs.
                            y = RoundNearest0_1dB((short)(y - 10));						// round to lower 0.1 dB -	which in iteration adds an additional 0.1 dB precision, results would not be exact otherwise
                            y -= 10;														// decrease value by 0.1 dB, since the first instruction @ while adds 0.1 dB
                            do
                            {														// find initial dB increment
                                // Keeps the previous step's sum, so on exit sumUnfDev belongs to
                                // the last offset that stayed within the limit.
                                sumUnfDev = hxXOffset;
                                hxXOffset = 0;												// variable used to accumulate underdeviations
                                y += 10;														// add 0.1 dB

                                for (i = 0; i < x; i++)
                                {
                                    x0 = (short)(pRes_Curve[i + Offset] - (pWeightCurve[i] + y));
                                    hxXOffset += Math.Min((short)0, x0);					// accumulate all underdeviations
                                }
                            } while (hxXOffset >= sumUnfDevLimit);								// start again if not correct, otherwise decrement solution
                            y -= 10;															// adjust the last increment
                            // The worst deviation is taken at hz, since that band falls shortest
                            // for every offset.
                            pMaxUnfDev = (short)(pRes_Curve[hz + Offset] - (pWeightCurve[hz] + y));					// store the largest dB deviation from reference curve (overload included)
                            pMaxUnfDev_BandIndex = (short)(hz + Weight_Start_BandIndex);

                            if (Apply8dBRule)
                            {
                                // Lowers the curve one step at a time until the worst deviation is
                                // no more than Limit8dBRule below the measured value. Each step
                                // moves y and the deviation by the same amount.
                                while (pMaxUnfDev < Limit8dBRule)
                                {			// apply 8dB rule if necessary
                                    y -= 10;
                                    pMaxUnfDev += 10;
                                }
                            }
                            break;
                        case 100:
                            // Same procedure in whole-dB steps of 100.
                            y = RoundNearest1dB((short)(y - 100));						// see comments under 0.1 dB
                            y -= 100;
                            do
                            {
                                sumUnfDev = hxXOffset;
                                hxXOffset = 0;
                                y += 100;

                                for (i = 0; i < x; i++)
                                {
                                    x0 = (short)(pRes_Curve[i + Offset] - (pWeightCurve[i] + y));
                                    hxXOffset += Math.Min((short)0, x0);
                                }
                            } while (hxXOffset >= sumUnfDevLimit);
                            y -= 100;
                            pMaxUnfDev = (short)(pRes_Curve[hz + Offset] - (pWeightCurve[hz] + y));
                            pMaxUnfDev_BandIndex = (short)(hz + Weight_Start_BandIndex);

                            if (Apply8dBRule)
                            {
                                while (pMaxUnfDev < Limit8dBRule)
                                {
                                    y -= 100;
                                    pMaxUnfDev += 100;
                                }
                            }
                            break;
                    }

                    for (i = 0; i < x; i++)
                    {
                        pRef_Curve[i] = (short)(pWeightCurve[i] + y);				// store the reference curve constructed
                    }

                    pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;				// store the reference curve start index
                    pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;				// store the reference curve end index

                    // Reads the fitted curve at the 500 Hz band. Weight_500Hz_BandIndex must lie
                    // inside the weighting range.
                    pSingleValue = pRef_Curve[Weight_500Hz_BandIndex - Weight_Start_BandIndex];		// store the single value of the constructed curve
                    pOffset_From_Fixed_Refcurve = y;							// store the dB increment of the constructed curve from the weighting curve
                }
            }                                                                  // i.e. calculate the offset added to the reference curve from the weighting curve

        }

    }
}
