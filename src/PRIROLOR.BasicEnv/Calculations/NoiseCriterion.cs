using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Finds the noise criterion curve number from the octave spectrum and returns the matching
    /// curve values, laid out at the input's band positions.
    /// </summary>
    public class NoiseCriterion : NoiseAnalysisWeighting
    {
        private const int MAX_CURVE_LINES = 8;
        private const int NC_LOOKUPTABLE_ROWS = 56;
        
        private short[] tempArray = new short[8];

        public NoiseCriterion()
        {
                        
        }

        /// <summary>
        /// Returns an array the length of the input, filled with -32768 except at the eight curve
        /// bands. noiseCriterion comes out in hundredths, and error is only ever set, never
        /// cleared.
        /// </summary>
        public short[] Calculate(short[] leqInputForNoiseCalculation, bool isExtendedOn, 
            string bandwidth, string frequencyWeight, long count, string instrumentName,
            ref short noiseCriterion,ref double ncDecisiveBand, ref ValueOutsideLUTForParameter error)
        {
            int NUMBEROFNOISECRITERIONCURVELINES = 11;
            
            
            int columnNumber = 0;
            int k, m;

            short tempLeq, tempLUT, nextTempLUT;
            bool isLeqMoreThanAllLUT = true;
            
            if (isExtendedOn)
            {
                NUMBEROFNOISECRITERIONCURVELINES = 12;
            }

            short[] ncCurveValues = new short[leqInputForNoiseCalculation.Length];

            short[] leqInput = new short[NUMBEROFNOISECRITERIONCURVELINES];

            for (k = 0; k < leqInputForNoiseCalculation.Length; k++)
            {
                ncCurveValues[k] = -32768;
            }

            GetUnWeightedAndOctaveLZeqData(leqInputForNoiseCalculation, isExtendedOn, bandwidth, 
                frequencyWeight, instrumentName, ref leqInput);


            //Get the NC curve values here
            for (k = 0; k < 8; k++)
            {
                // The eight NC bands begin two octaves into the standard octave set, or three with
                // the extended low octave.
                if (isExtendedOn)
                {
                    tempLeq = leqInput[k + 3];
                }
                else
                {
                    tempLeq = leqInput[k + 2];
                }
                tempLUT = LookupTableNC.NCLookUp[0, k];
                nextTempLUT = LookupTableNC.NCLookUp[1, k];
                
                //If first Element of the Lookup table is less than 
                //Lzeq of the corresponding frequency band then make
                //the curve value as -1 and continue to next loop
                if (tempLUT < tempLeq)
                {
                    tempArray[k] = -1;
                    columnNumber = 0;
                    error = ValueOutsideLUTForParameter.NC;
                    continue;
                }
                // Searches the rows in pairs to find the first row that is at or above the level
                // while the next row is below it; row m gives curve 65 - m.
                for (m = 0; m <= (55 - 1) ; m++)
                {
                    tempLUT = LookupTableNC.NCLookUp[m, k];

                    //Next element of the Lookup table
                    nextTempLUT = LookupTableNC.NCLookUp[m + 1, k];

                    //If the Lzeq of  the frequency band is inbetween m and m + 1 
                    //element of the LUT table then we have found the curve value.
                    if ((tempLUT >= tempLeq) && (nextTempLUT < tempLeq))
                    {
                        //Assign the curve value as NC curve number
                        tempArray[k] = (short)(65 - m);
                        // After break, m is below 55. If no pair matched, m ends at 55, which the
                        // test after the loop uses to mark the band as out of range.
                        break;
                    }
                }
                //Check if loop has not completed its execution until now.
                if (m == 55)
                {
                    //if so it means that the LeqValue of the band under
                    //consideration is less than all the values in
                    //LUT table. So assign this frequency band as -1
                    tempArray[k] = -1;
                    // This value is only used if all bands end up out of range, in which case the
                    // curve values come from the last row.
                    columnNumber = 55;

                    //Ouput value outside lookup table error out
                    error = ValueOutsideLUTForParameter.NC;
                }               
            }

            //Check if all the NC values are -1,then assign -1 to NC Value
            isLeqMoreThanAllLUT = false;
            for (k = 0; k < 8; k++)
            {
                if (tempArray[k] != -1)
                {
                    isLeqMoreThanAllLUT = true;
                    break;
                }
            }

            int t;
            
            // When every band is outside the table, the criterion and the decisive band are
            // reported as -32768.
            if (isLeqMoreThanAllLUT == false)
            {
                noiseCriterion = -32768;
                ncDecisiveBand = -32768;

                //Ouput value outside lookup table error out
                error = ValueOutsideLUTForParameter.NC;
            }
            else
            {            
                //First find the greater curve number. 
                //Remember that for NC the greater the NC number,
                //then it is taken as to be more a noise problem

                noiseCriterion = tempArray[0];
                // The highest curve wins and ties keep the lower band; e.g. curves 30, 35 and 35
                // give 35 at the second band.
                ncDecisiveBand = (double)LookupTableNC.XFrequencyvalues[0];
                for (t = 0; t < 8; t++)
                {
                    if (tempArray[t] > noiseCriterion)
                    {
                        noiseCriterion = tempArray[t];
                        ncDecisiveBand = (double)LookupTableNC.XFrequencyvalues[t];
                    }
                }
                // The row is found from the winning curve before it is scaled by 100 for output.
                columnNumber = 65 - noiseCriterion;
                noiseCriterion = (short)(noiseCriterion *100);
            }

            // This is the slot of the first NC band in the output, which matches the input layout;
            // in third octaves each octave sits in the middle of its three slots.
            int specShiftForstoringInSpectMem = 0;
            if (isExtendedOn)
            {
                if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 10;
                }
                else
                {
                    specShiftForstoringInSpectMem = 3;
                }
            }
            else
            {
                if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 7;
                }
                else
                {
                    specShiftForstoringInSpectMem = 2;
                }
            }

            for (int l = 0; l < 8; l++)
            {
                ncCurveValues[specShiftForstoringInSpectMem] = LookupTableNC.NCLookUp[columnNumber, l];
                if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                }
                else
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                }
            }
            return ncCurveValues;
        }
    }
}
