/*
 * Rates a spectrum of equivalent levels in hundredths of a dB against room criterion curves.
 * Calculate gets unweighted octave levels from the inherited helper and averages three
 * mid-frequency octaves into a rounded rating that selects a row of the reference lookup table. It
 * then writes the reference, rumbly, hissy and RV1/RV2 curves into output arrays laid out like the
 * input, with octave points three positions apart for third-octave input. Comparing these curves
 * with the measured octaves yields a class code in roomCriterion, and a rating outside 25 to 50 dB
 * is flagged through error.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public class RoomCriterion : NoiseAnalysisWeighting
    {
        /// <summary>
        /// The curves have 9 reference points and 6 rumbly points, and MAX_CURVE_LINES serves both
        /// the 3 hissy points and the 3 RV1/RV2 points.
        /// </summary>
        const int MAX_CURVE_REF_LINES = 9;
        const int MAX_CURVE_RUMBLY_LINES = 6;
        const int MAX_CURVE_LINES = 3;
        const int RC_LOOKUPTABLE_ROWS = 26;

        public RoomCriterion()
        {
        }
        public void Calculate(Int16[] leqInputForNoiseCalculation, Boolean isExtendedOn, String bandwidth, String frequencyWeight, Int64 count, String instrumentName,
            ref Int16 roomCriteriondB, ref Int32 roomCriterion, ref Int16[] rcRefCurveValues, ref Int16[] rcRumblyCurveValues, ref Int16[] rcHissyCurveValues,
            ref Int16[] rcRV1CurveValues, ref Int16[] rcRV2CurveValues, ref ValueOutsideLUTForParameter error)    // to enable RC in Extended mode
        {
            Int16 index = 0, count1 = 0, readContinue = 0;
            Int32 sum = 0, j = 0;
            Boolean rumblyExceeding = false, hissyExceeding = false, rv1Exceeding = false;
            int RCECounter = 11; //Number of octave bands; one more in Extended mode
            if (isExtendedOn) // to enable RC in Extended mode
                RCECounter = 12;
            // Each output array matches the input length, and Int16.MinValue marks every band that
            // gets no curve point.
            rcRefCurveValues = new Int16[leqInputForNoiseCalculation.Length];
            rcRumblyCurveValues = new Int16[leqInputForNoiseCalculation.Length];
            rcHissyCurveValues = new Int16[leqInputForNoiseCalculation.Length];
            rcRV1CurveValues = new Int16[leqInputForNoiseCalculation.Length];
            rcRV2CurveValues = new Int16[leqInputForNoiseCalculation.Length];
            Int16[] leqTempArray = new Int16[RCECounter];
            for (int i = 0; i < leqInputForNoiseCalculation.Length; i++)
            {
                rcRefCurveValues[i] = Int16.MinValue;
                rcRumblyCurveValues[i] = Int16.MinValue;
                rcHissyCurveValues[i] = Int16.MinValue;
                rcRV1CurveValues[i] = Int16.MinValue;
                rcRV2CurveValues[i] = Int16.MinValue;
            }

            //performing filter operation on lp,leqinput array
            GetUnWeightedAndOctaveLZeqData(leqInputForNoiseCalculation, isExtendedOn, bandwidth, frequencyWeight, instrumentName, ref leqTempArray);

            //Calculating the average of three values in mid-frequency region 500Hz(or 630Hz), 1000Hz, 2000Hz
            readContinue = (Int16)(isExtendedOn ? 6 : 5);
            // Octaves 5-7, or 6-8 in extended mode, are averaged and rounded to whole dB but kept
            // in hundredths; 4520, 4610 and 4480 give 45.37, which becomes 4500, and an exact .5
            // rounds to the even neighbour.
            for (count1 = readContinue; count1 <= (readContinue + 2); count1++)
            {
                sum += leqTempArray[count1];
            }
            roomCriteriondB = (Int16)(Math.Round(sum / 3d / 100d) * 100d);

            index = (Int16)(roomCriteriondB / 100);

            // A rating below 25 or above 50 dB has no table row, so the index is clamped so the
            // curves can still be filled, the rating becomes Int16.MinValue and error is set;
            // otherwise error is left untouched.
            if (index < 25)
            {
                index = 25;
                roomCriteriondB = Int16.MinValue;
                error = ValueOutsideLUTForParameter.RC;
            }
            if (index > 50)
            {
                index = 50;
                roomCriteriondB = Int16.MinValue;
                error = ValueOutsideLUTForParameter.RC;
            }


            // j1 is the output position of the first octave: 0 for octave input and 1 for
            // third-octave input, or 1 and 4 in extended mode.
            Int32 j1 = 0;        // start index of j1 depends on Extended mode and bandwidth

            if (isExtendedOn)                // to enable RC in Extended mode
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 4 : 1);
            }
            else
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 1 : 0);
            }


            Int32 referenceIndex = index - 25;
            // Row index−25 supplies the 9 reference points; for third-octave input they land every
            // third position, for example 1, 4, …, 25, so the output arrays must reach the last
            // one.
            for (j = 0; j < MAX_CURVE_REF_LINES; j++)
            {
                rcRefCurveValues[j1] = LookupTableRC.RCLookUp[referenceIndex, j];
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? j1 + 3 : j1 + 1);
            }

            if (isExtendedOn)                // to enable RC in Extended mode
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 4 : 1);
            }
            else
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 1 : 0);
            }


            Int32 lowerREdge = 0;               // lowerEdge is initialized with 1 in Extended mode
            if (isExtendedOn)
                lowerREdge = 1;
            // The rumbly curve is the reference plus 5 dB over the first six octaves, and the
            // spectrum counts as rumbly if the curve is at or below any measured octave.
            for (Int32 i = 0; i < MAX_CURVE_RUMBLY_LINES; i++)
            {
                rcRumblyCurveValues[j1] = (Int16)(rcRefCurveValues[j1] + 500);

                if (rcRumblyCurveValues[j1] <= leqTempArray[lowerREdge])
                {
                    rumblyExceeding = true;
                }
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? j1 + 3 : j1 + 1);
                lowerREdge = lowerREdge + 1;
            }

            // The hissy curve starts at the seventh reference point, for example positions 6 to 8
            // for octave input or 19, 22 and 25 for third octaves, adds 3 dB, and is compared with
            // measured octaves 6-8, or 7-9 in extended mode.
            if (isExtendedOn)                // to enable RC in Extended mode
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 22 : 7);
            }
            else
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 19 : 6);
            }
            lowerREdge = 6;
            if (isExtendedOn)               // Lower edge is now decided on Extended mode selected or not
                lowerREdge = 7;
            for (j = 6; j < MAX_CURVE_LINES + 6; j++)
            {
                rcHissyCurveValues[j1] = (Int16)(rcRefCurveValues[j1] + 300);

                if (rcHissyCurveValues[j1] <= leqTempArray[lowerREdge])
                {
                    hissyExceeding = true;
                }
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? j1 + 3 : j1 + 1);
                lowerREdge = lowerREdge + 1;
            }

            if (isExtendedOn)                // to enable RC in Extended mode
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 4 : 1);
            }
            else
            {
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? 1 : 0);
            }

            if (isExtendedOn)               // Lower edge is now decided on Extended mode selected or not
                lowerREdge = 1;
            else
                lowerREdge = 0;
            // RV1 and RV2 come from fixed tables at the first three octave positions; only RV1 is
            // tested against the measured levels, while RV2 is only reported.
            rv1Exceeding = false;
            for (j = 0; j < MAX_CURVE_LINES; j++)
            {
                rcRV1CurveValues[j1] = LookupTableRC.RV1[j];
                rcRV2CurveValues[j1] = LookupTableRC.RV2[j];

                if (rcRV1CurveValues[j1] <= leqTempArray[lowerREdge])
                {
                    rv1Exceeding = true; //Rv1 exceeds
                }
                j1 = (Int32)(bandwidth == "ThirdOctaves" ? j1 + 3 : j1 + 1);
                lowerREdge = lowerREdge + 1;
            }

            // The class code is 1 for rumbly, 2 for hissy, 3 for both and 8 for neither, and an
            // RV1 exceedance adds bit 4, so rumbly with RV1 gives 5 and neither with RV1 gives 12.
            roomCriterion = 0;
            if ((rumblyExceeding == true) && (hissyExceeding == false))
                roomCriterion = 1; // R

            if ((rumblyExceeding == false) && (hissyExceeding == true))
                roomCriterion = 2;// H

            if ((rumblyExceeding == true) && (hissyExceeding == true))
                roomCriterion = 3;// RH

            if ((rumblyExceeding == false) && (hissyExceeding == false))
                roomCriterion = 8;// NN

            if ((rv1Exceeding == true) && (roomCriterion == 0))
                roomCriterion = 4; // V
            else if ((rv1Exceeding == true) && (roomCriterion != 0))
                roomCriterion = roomCriterion | 4; //set the V bit

        }
    }
}
