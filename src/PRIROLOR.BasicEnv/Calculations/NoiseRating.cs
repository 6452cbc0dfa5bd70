using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Finds the noise rating curve number from nine octave bands and returns the matching curve
    /// values at the input's band positions.
    /// </summary>
    public class NoiseRating : NoiseAnalysisWeighting
    {
        private const int MAX_CURVE_LINES = 9;
        private const int NR_LOOKUPTABLE_ROWS = 131;
        
        private short[] tempArray = new short[9];

        public NoiseRating()
        {
            
        }

        /// <summary>
        /// Returns an array the length of the input, filled with -32768 except at the nine curve
        /// bands. noiseRating comes out in hundredths, and error is only ever set.
        /// </summary>
        public short[] Calculate(short[] leqInputForNoiseCalculation, bool isExtendedOn,
            string bandwidth, string frequencyWeight, long count, string instrumentName,
            ref short noiseRating, ref double nrDecisiveBand, ref ValueOutsideLUTForParameter error)
        {
            int columnNumber = 0;
            int k, m;
            short tempLeq, tempLUT, nextTempLUT;
            bool isLeqMoreThanAllLUT = true;

            int NUMBEROFNOISECRITERIONCURVELINES = 11;

            if (isExtendedOn)
            {
                NUMBEROFNOISECRITERIONCURVELINES = 12;
            }

            short[] nrCurveValues = new short[leqInputForNoiseCalculation.Length];

            short[] leqInput = new short[NUMBEROFNOISECRITERIONCURVELINES];
            
            for (k = 0; k < leqInputForNoiseCalculation.Length; k++)
            {
                nrCurveValues[k] = -32768;
            }

            GetUnWeightedAndOctaveLZeqData(leqInputForNoiseCalculation, isExtendedOn, bandwidth,
                frequencyWeight, instrumentName, ref leqInput);


            //Get the NR curve values here
            for (k = 0; k < 9; k++)
            {
                // The nine NR bands begin one octave into the standard set, or two with the
                // extended low octave.
                if (isExtendedOn)
                {
                    tempLeq = leqInput[k + 2];
                }
                else
                {
                    tempLeq = leqInput[k + 1];
                }
                tempLUT = LookupTableNR.NRLookUp[0, k];
                nextTempLUT = LookupTableNR.NRLookUp[1, k];

                //If first Element of the Lookup table is less than 
                //Lzeq of the corresponding frequency band then make
                //the curve value as -1 and continue to next loop
                if (tempLUT < tempLeq)
                {
                    tempArray[k] = -1;
                    columnNumber = 0;
                    error = ValueOutsideLUTForParameter.NR;
                    continue;
                }
                // Row m gives curve 130 - m. If no row pair brackets the level, m ends at 130,
                // which marks the band as out of range.
                for (m = 0; m <= (130 - 1); m++)
                {
                    tempLUT = LookupTableNR.NRLookUp[m, k];

                    //Next element of the Lookup table
                    nextTempLUT = LookupTableNR.NRLookUp[m + 1, k];

                    //If the Lzeq of  the frequency band is inbetween m and m + 1 
                    //element of the LUT table then we have found the curve value.
                    if ((tempLUT >= tempLeq) && (nextTempLUT < tempLeq))
                    {
                        //Assign the curve value as NR curve number
                        tempArray[k] = (short)(130 - m);
                        break;
                    }
                }
                //Check if loop has not completed its execution until now.
                if (m == (130))
                {
                    //if so it means that the LeqValue of the band under
                    //consideration is less than all the values in
                    //LUT table. So assign this frequency band as -1
                    tempArray[k] = -1;
                    // This row is used only when all bands are out of range.
                    columnNumber = 130;

                    //Ouput value outside lookup table error out
                    error = ValueOutsideLUTForParameter.NR;
                }
            }


            //Check if all the NR values are -1,then assign -1 to NR Value
            isLeqMoreThanAllLUT = false;
            for (k = 0; k < 9; k++)
            {
                if (tempArray[k] != -1)
                {
                    isLeqMoreThanAllLUT = true;
                    break;
                }
            }

            int t;
            
            if (isLeqMoreThanAllLUT == false)
            {
                noiseRating = -32768;
                nrDecisiveBand = -32768;

                //Ouput value outside lookup table error out
                error = ValueOutsideLUTForParameter.NR;
            }
            else
            {
                //First find the greater curve number. 
                //Remember that for NR the greater the NR number,
                //then it is taken as to be more a noise problem
                
                noiseRating = tempArray[0];
                // The highest curve wins and ties keep the lower band.
                nrDecisiveBand = (double)LookupTableNR.XFrequencyvalues[0];
                for (t = 0; t < 9; t++)
                {
                    if (tempArray[t] > noiseRating)
                    {
                        noiseRating = tempArray[t];
                        nrDecisiveBand = (double)LookupTableNR.XFrequencyvalues[t];
                    }
                }
                // The row is found before the curve is scaled by 100 for output.
                columnNumber = 130 - noiseRating;
                noiseRating = (short)(noiseRating * 100);
            }


            // This is the slot of the first NR band in the output. Third octave output steps three
            // slots per octave.
            int specShiftForstoringInSpectMem = 0;
            if (isExtendedOn)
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
            else
            {
                if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = 4;
                }
                else
                {
                    specShiftForstoringInSpectMem = 1;
                }
            }
            for (int l = 0; l < 9; l++)
            {
                nrCurveValues[specShiftForstoringInSpectMem] = LookupTableNR.NRLookUp[columnNumber, l];
                if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 3;
                }
                else
                {
                    specShiftForstoringInSpectMem = specShiftForstoringInSpectMem + 1;
                }
            }
            return nrCurveValues;
        }
    }
}
