/*
 * Rates a measured spectrum against a table of balanced noise criterion curves and reports the
 * rating, a class code and the curves themselves for display. Calculate first gets unweighted
 * octave levels from the inherited GetUnWeightedAndOctaveLZeqData. It then picks three curves: a
 * reference curve from the mean of four mid bands, a rumbly curve three numbers above it for the
 * low bands, and a hissy curve from the mean curve number of three bands for the high bands. It
 * also checks the low bands against the RV1 limits. Each curve is written into output arrays laid
 * out like the input spectrum, one value per octave band, and the comparison flags are combined
 * into the class code.
 */
using System;
using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Calculations
{
    public class BalancedNoiseCriterion : NoiseAnalysisWeighting
    {
        /// <summary>
        /// Column counts read from the curve tables: ten for the reference curve, the first six for
        /// the rumbly curve, and the first three for RV1 and RV2.
        /// </summary>
        private const int MAX_CURVE_REF_LINES = 10;
        private const int MAX_CURVE_RUMBLY_LINES = 6;
        private const int MAX_CURVE_HISSY_LINES = 4;
        private const int MAX_CURVE_LINES = 3;

        //Number of rows in the Lookup table
        const int NCB_LOOKUPTABLE_ROWS = 57;

        public BalancedNoiseCriterion()
        {

        }

        /// <summary>
        /// All five curve arrays are replaced with new arrays the length of the input. error is
        /// written only when the reference curve number falls outside 10 to 65 and otherwise keeps
        /// the caller's value. Levels are in hundredths of a dB, so 4500 is 45 dB.
        /// </summary>
        public void Calculate(short[] leqInputForNoiseCalculation, bool isExtendedOn,
            string bandwidth, string frequencyWeight, long count, string instrumentName, 
            ref short balancedNoiseCriteriondB, ref int balancedNoiseCriterion,
            ref short[] ncbRefCurveValues,ref short[] ncbRumblyCurveValues,ref short[] ncbHissyCurveValues,
            ref short[] ncbRV1CurveValues,ref short[] ncbRV2CurveValues, ref ValueOutsideLUTForParameter error)
        {
            short curveNumber = 0;
            short rumblyCurveNumber = 0;
            short hissyCurveNumber = 0;
            
            int temp = 0;
            int sum = 0;
            int index = 0;
            int k = 0;
            short temp1 = 0;
            double temp2 = 0;
            short temp3 = 0;

            bool isRumblyInside = false;
            bool isHissyInside = false;
            bool isRV1Exceeded = false;


            // Octave band count of the converted spectrum; extended mode adds one band at the
            // bottom, which is why every band index below moves up by one when isExtendedOn is
            // set.
            int NUMBEROFNOISECRITERIONCURVELINES = 11;
            
            if (isExtendedOn)
            {
                NUMBEROFNOISECRITERIONCURVELINES = 12;
            }

            ncbRefCurveValues = new short[leqInputForNoiseCalculation.Length];
            ncbRumblyCurveValues = new short[leqInputForNoiseCalculation.Length];
            ncbHissyCurveValues = new short[leqInputForNoiseCalculation.Length];
            ncbRV1CurveValues = new short[leqInputForNoiseCalculation.Length];
            ncbRV2CurveValues = new short[leqInputForNoiseCalculation.Length];


            short[] leqInput = new short[NUMBEROFNOISECRITERIONCURVELINES];

            // -32768 marks slots that get no curve value, so only the octave positions written
            // below carry data.
            for (k = 0; k < leqInputForNoiseCalculation.Length; k ++)
            {
                ncbRefCurveValues[k] = -32768;
                ncbRumblyCurveValues[k] = -32768;
                ncbHissyCurveValues[k] = -32768;
                ncbRV1CurveValues[k] = -32768;
                ncbRV2CurveValues[k] = -32768;
            }

            //Get the UnWeighted and octave LZeq Values depending upon the Bandwidth.
            GetUnWeightedAndOctaveLZeqData(leqInputForNoiseCalculation, isExtendedOn, bandwidth,
                frequencyWeight, instrumentName, ref leqInput);
            

            //Calculating the reference curve first
            //First Calculate the sum of Lzeq of octave bands 500,1k,2k and 4k
            if (isExtendedOn)
            {
                // Bands 5 to 8 (6 to 9 in extended mode) are the four octave bands that set the
                // reference curve.
                index = 6;
            }
            else
            {
                index = 5;
            }
            
            for (k = index; k <= (index + 3); k++)
            {
                temp1 = leqInput[k];
                sum = sum + temp1;
            }

            //Calculate the average of the four bands
            //get its nearest integral value and then find the BNC value.
            balancedNoiseCriteriondB = (short)(Math.Round((double)sum / 4.0 / 100.0) * 100.0);

            // The rating is the mean level rounded to a whole dB and kept in hundredths: bands
            // 4510, 4620, 4380 and 4490 sum to 18000 and average 4500, giving curve 45. Math.Round
            // rounds halves to even, so a mean of 4450 gives 4400 and curve 44.
            curveNumber = (short)(balancedNoiseCriteriondB / 100);

            // Outside the table's curves 10 to 65 the number is clamped so the curves can still be
            // drawn, but the rating itself is set to the no-value marker and the error is flagged.
            if (curveNumber < 10)
            {
                curveNumber = 10;
                balancedNoiseCriteriondB = -32768;
                error = ValueOutsideLUTForParameter.NCB;
            }
            else if (curveNumber > 65)
            {
                curveNumber = 65;
                balancedNoiseCriteriondB = -32768;
                error = ValueOutsideLUTForParameter.NCB;
            }

            //Once we have found the reference curve values get the Rumbly And Hissy Noise curves
            int specShiftForstoringInSpectMem = 0;
            // First output slot for table column 0. Octave data uses one slot per band, and
            // third-octave data uses three, with each octave drawn at the middle band of its
            // group. So plain third octaves start at 1, the extra extended band pushes the start
            // to 1 for octaves and 4 for third octaves, and plain octaves start at 0.
            if (isExtendedOn)
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 4;
                }
                else
                {
                    specShiftForstoringInSpectMem = 1;
                }
            }
            else
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 1;
                }
                else
                {
                    specShiftForstoringInSpectMem = 0;
                }
            }

            // The table row is the curve number minus 9, so curve 10 is row 1 and curve 65 is row
            // 56; row 0 is left for a hissy curve number of 0.
            index = curveNumber - 9;
            for (k = 0; k < MAX_CURVE_REF_LINES; k++)
            {
                ncbRefCurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.NCBLookUp[index, k];
                

                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                }
                else
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                }
                
            }

            // The rumbly curve lies three curve numbers above the reference, capped at 65:
            // reference 45 gives rumbly 48, read from row 39.
            rumblyCurveNumber = (short)(curveNumber + 3);
            if (rumblyCurveNumber > 65)
            {
                rumblyCurveNumber = 65;
            }

            if (isExtendedOn)
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 4;
                }
                else
                {
                    specShiftForstoringInSpectMem = 1;
                }
            }
            else
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 1;
                }
                else
                {
                    specShiftForstoringInSpectMem = 0;
                }
            }

            index = rumblyCurveNumber - 9;
            temp = 0;
            // temp walks the octave bands that line up with table columns 0 to 5, starting one
            // band higher in extended mode.
            if (isExtendedOn)
            {
                temp = 1;
            }
            for (k = 0; k < MAX_CURVE_RUMBLY_LINES; k++)
            {
                ncbRumblyCurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.NCBLookUp[index, k];
                
                // Rumbly is flagged if any of the six low bands reaches or exceeds its curve
                // value.
                if (ncbRumblyCurveValues[specShiftForstoringInSpectMem] <= leqInput[temp])
                {
                    isRumblyInside = true;
                }
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                }
                else
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                }
                temp++;
            }

            //The hissy noise curve is the average of the curve numbers
            //found in 3 frequency bands
            if (isExtendedOn)
            {
                // Bands 3, 4 and 5 (4, 5 and 6 in extended mode) line up with table columns 3 to
                // 5, and each gets its own curve number.
                index = 4;
            }
            else
            {
                index = 3;
            }

            temp1 = leqInput[index];

            int loopSize = 3;

            for (k = 3; k <= 5; k++)
            {
                temp3 = LookupTableNCB.NCBLookUp[0, k];
                short temp4 = LookupTableNCB.NCBLookUp[NCB_LOOKUPTABLE_ROWS - 1, k];
                
                // Below row 0 the band gets curve 0, and at or above row 56 it gets 65. In
                // between, the search finds rows m and m+1 with LUT[m] below the level and
                // LUT[m+1] at or above it, which assumes each column rises with row number. It
                // then names curve m+10, the number whose row is m+1.
                if (temp1 < temp3)
                {
                    //If the Spectrum is below the curve 
                    //then assign curveNumber as zero. Though
                    //we give a curveNumber as 10 <= NR <= 65
                    //this has been taken care earlier.
                    hissyCurveNumber = 0;
                }
                else if (temp1 < temp4)
                {
                    for (int m = 0; m <= 55; m++)
                    {
                        temp3 = LookupTableNCB.NCBLookUp[m, k];
                        temp4 = LookupTableNCB.NCBLookUp[m + 1, k];
                        if ((temp3 < temp1) && (temp4 >= temp1))
                        {
                            hissyCurveNumber = (short)(m + 1 + (10 - 1));
                            break;
                        }
                    }
                }
                else
                {
                    hissyCurveNumber = 65;
                }
                temp2 = temp2 + hissyCurveNumber;
                index++;
                temp1 = leqInput[index];
            }

            // Mean of the three band curve numbers, rounded: 40, 42 and 45 give 127/3 = 42.33, so
            // curve 42.
            temp3 = (short)Math.Round((double)(temp2 / (double)loopSize));


            // Hissy values go into the slots of table columns 6 to 9, which is the reference start
            // slot plus six band steps: 22 is 4+6*3, 7 is 1+6, 19 is 1+6*3 and 6 is 0+6.
            if (isExtendedOn)
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 22;
                }
                else
                {
                    specShiftForstoringInSpectMem = 7;
                }
            }
            else
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 19;
                }
                else
                {
                    specShiftForstoringInSpectMem = 6;
                }
            }
            temp = 6;
            if (isExtendedOn)
            {
                temp = 7;
            }

            // A mean curve from 1 to 9 is raised to 10, the lowest curve with its own row, while a
            // mean of 0 keeps using row 0.
            if ((temp3 > 0) && (temp3 < 10))
            {
                temp3 = 10;
            }

            // Row 0 is read when the mean is 0 and row mean-9 otherwise. In both cases hissy is
            // flagged if any of bands 6 to 9 (7 to 10 in extended mode) reaches its curve value.
            if (temp3 == 0)
            {
                for (k = 6; k < MAX_CURVE_REF_LINES; k++)
                {
                    ncbHissyCurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.NCBLookUp[0, k];
                    if (ncbHissyCurveValues[specShiftForstoringInSpectMem] <= leqInput[temp])
                    {
                        isHissyInside = true;
                    }
                    if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                    {
                        specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                    }
                    else
                    {
                        specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                    }
                    temp++;
                }
            }
            else
            {
                index = temp3 - 9;
                for (k = 6; k < MAX_CURVE_REF_LINES; k++)
                {
                    ncbHissyCurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.NCBLookUp[index, k];
                    
                    if (ncbHissyCurveValues[specShiftForstoringInSpectMem] <= leqInput[temp])
                    {
                        isHissyInside = true;
                    }
                    if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                    {
                        specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                    }
                    else
                    {
                        specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                    }
                    temp++;
                }
            }

            //Calculate the RV1 and RV2 and data related to that.
            if (isExtendedOn)
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 4;
                }
                else
                {
                    specShiftForstoringInSpectMem = 1;
                }
            }
            else
            {
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 1;
                }
                else
                {
                    specShiftForstoringInSpectMem = 0;
                }
            }
            temp = 0;
            if (isExtendedOn)
            {
                temp = 1;
            }

            // RV1 and RV2 are fixed three-value curves for the lowest three bands; only RV1 is
            // compared with the measured levels.
            for (k = 0; k < MAX_CURVE_LINES; k++)
            {
                ncbRV1CurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.RV1[k];
                ncbRV2CurveValues[specShiftForstoringInSpectMem] = LookupTableNCB.RV2[k];

                if (ncbRV1CurveValues[specShiftForstoringInSpectMem] <= leqInput[temp])
                {
                    isRV1Exceeded = true;
                }
                if (bandwidth == MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                }
                else
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                }
                temp++;
            }

            // Class code: 1 is rumbly only, 2 hissy only, 3 both, 8 neither; each flag combination
            // matches exactly one of the four tests.
            balancedNoiseCriterion = 0;

            if (isRumblyInside && !isHissyInside)
            {
                //Rumbly Noise Present and Hissy Noise not present
                balancedNoiseCriterion = 1;
            }

            if (!isRumblyInside)
            {
                if (isHissyInside)
                {
                    //Rumbly Noise not present and Hissy Noise present
                    balancedNoiseCriterion = 2;
                }
            }
            if (isRumblyInside)
            {
                if (isHissyInside)
                {
                    //Rumbly Noise present and Hissy Noise present
                    balancedNoiseCriterion = 3;
                }    
            }

            if ((!isRumblyInside) && (!isHissyInside))
            {
                //Rumbly Noise not present and Hissy Noise not present
                balancedNoiseCriterion = 8;
            }



            // Bit 4 is added when any low band reaches RV1, so rumbly only becomes 5 and neither
            // becomes 12.
            if (isRV1Exceeded && (balancedNoiseCriterion == 0))
            {
                balancedNoiseCriterion = 4;
            }
            else if (isRV1Exceeded && (balancedNoiseCriterion != 0))
            {
                balancedNoiseCriterion = balancedNoiseCriterion | 4;
            }
                      
        }
    }
}
