/*
 * Converts a frequency-weighted spectrum back to unweighted levels and, for third-octave data,
 * combines it into octave bands, for the rating classes that derive from this type. Levels are
 * short values in hundredths of a dB, so undoing a weighting means adding a fixed offset to each
 * band. GetUnWeightedAndOctaveLZeqData copies the input and corrects any extra low bands of
 * extended mode itself. It passes the rest to the two overridable table methods, then either sums
 * each group of three third octaves into one octave or copies octave data through. Weight letters
 * other than A, B and C leave the levels unchanged.
 */
using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Calculations
{
    public class NoiseAnalysisWeighting
    {
        /// <summary>
        /// Adds the offset for weight A, B or C in place to ten consecutive bands starting at
        /// index. For either of the two instrument names checked, an eleventh band at index+10 is
        /// also corrected, so sp must hold that many bands from index. The band at index+6 has
        /// offset 0 in every table, and any other letter or null changes nothing.
        /// </summary>
        public virtual void UnWeightSpectrumForOctaves(short[] sp, string frequencyWeight, int index, string instrumentName)
        {
            if (frequencyWeight == "A")
            {
                // A at index adds 5709, so a weighted level of 2000 becomes 7709; the (short) cast
                // is needed because adding to a short yields an int.
                sp[index] = (short)(sp[index] + 5709);
                sp[index + 1] = (short)(sp[index + 1] + 3970);
                sp[index + 2] = (short)(sp[index + 2] + 2636);
                sp[index + 3] = (short)(sp[index + 3] + 1619);
                sp[index + 4] = (short)(sp[index + 4] + 867);
                sp[index + 5] = (short)(sp[index + 5] + 325);
                sp[index + 6] = (short)(sp[index + 6] + 0);
                sp[index + 7] = (short)(sp[index + 7] - 120);
                sp[index + 8] = (short)(sp[index + 8] - 96);
                sp[index + 9] = (short)(sp[index + 9] + 114);
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 10] = (short)(sp[index + 10] + 674);
                }
                
            }
            else if (frequencyWeight == "B")
            {
                sp[index] = (short)(sp[index] + 2876);
                sp[index + 1] = (short)(sp[index + 1] + 1724);
                sp[index + 2] = (short)(sp[index + 2] + 944);
                sp[index + 3] = (short)(sp[index + 3] + 423);
                sp[index + 4] = (short)(sp[index + 4] + 136);
                sp[index + 5] = (short)(sp[index + 5] + 28);
                sp[index + 6] = (short)(sp[index + 6] + 0);
                sp[index + 7] = (short)(sp[index + 7] + 9);
                sp[index + 8] = (short)(sp[index + 8] + 73);
                sp[index + 9] = (short)(sp[index + 9] + 293);
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 10] = (short)(sp[index + 10] + 856);
                }
            }
            else if (frequencyWeight == "C")
            {
                sp[index] = (short)(sp[index] + 869);
                sp[index + 1] = (short)(sp[index + 1] + 307);
                sp[index + 2] = (short)(sp[index + 2] + 83);
                sp[index + 3] = (short)(sp[index + 3] + 17);
                sp[index + 4] = (short)(sp[index + 4] + 0);
                sp[index + 5] = (short)(sp[index + 5] - 3);
                sp[index + 6] = (short)(sp[index + 6] + 0);
                sp[index + 7] = (short)(sp[index + 7] + 17);
                sp[index + 8] = (short)(sp[index + 8] + 83);
                sp[index + 9] = (short)(sp[index + 9] + 304);
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 10] = (short)(sp[index + 10] + 866);
                }
            }
        }

        /// <summary>
        /// Third-octave version of the same correction, over 32 bands (33 for the two instrument
        /// names). Its entries at index+1, +4, +7 and so on, the middle of each group of three,
        /// equal the octave table. For A, 5709 at index+1 and 3970 at index+4 match the octave
        /// offsets at index and index+1, and 0 at index+19 matches index+6.
        /// </summary>
        public virtual void UnWeightSpectrumForThirdOctaves(short[] sp, string frequencyWeight, int index, string instrumentName)
        {
            if (frequencyWeight == "A")
            {
                sp[index] = (short)(sp[index] + 6383);
                sp[index + 1] = (short)(sp[index + 1] + 5709);
                sp[index + 2] = (short)(sp[index + 2] + 5081);
                sp[index + 3] = (short)(sp[index + 3] + 4501);
                sp[index + 4] = (short)(sp[index + 4] + 3970);
                sp[index + 5] = (short)(sp[index + 5] + 3486);
                sp[index + 6] = (short)(sp[index + 6] + 3042);
                sp[index + 7] = (short)(sp[index + 7] + 2636);
                sp[index + 8] = (short)(sp[index + 8] + 2264);
                sp[index + 9] = (short)(sp[index + 9] + 1925);
                sp[index + 10] = (short)(sp[index + 10] + 1619);
                sp[index + 11] = (short)(sp[index + 11] + 1342);
                sp[index + 12] = (short)(sp[index + 12] + 1093);
                sp[index + 13] = (short)(sp[index + 13] + 867);
                sp[index + 14] = (short)(sp[index + 14] + 664);
                sp[index + 15] = (short)(sp[index + 15] + 483);
                sp[index + 16] = (short)(sp[index + 16] + 325);
                sp[index + 17] = (short)(sp[index + 17] + 191);
                sp[index + 18] = (short)(sp[index + 18] + 83);
                sp[index + 19] = (short)(sp[index + 19] + 0);
                sp[index + 20] = (short)(sp[index + 20] - 59);
                sp[index + 21] = (short)(sp[index + 21] - 98);
                sp[index + 22] = (short)(sp[index + 22] - 120);
                sp[index + 23] = (short)(sp[index + 23] - 127);
                sp[index + 24] = (short)(sp[index + 24] - 119);
                sp[index + 25] = (short)(sp[index + 25] - 96);
                sp[index + 26] = (short)(sp[index + 26] - 53);
                sp[index + 27] = (short)(sp[index + 27] + 14);
                sp[index + 28] = (short)(sp[index + 28] + 114);
                sp[index + 29] = (short)(sp[index + 29] + 253);
                sp[index + 30] = (short)(sp[index + 30] + 439);
                sp[index + 31] = (short)(sp[index + 31] + 674);
                // The band after index+31 is corrected only for these two instrument names; for
                // any other name it keeps its weighted level.
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 32] = (short)(sp[index + 32] + 927);
                }

            }
            else if (frequencyWeight == "B")
            {
                sp[index] = (short)(sp[index] + 3351);
                sp[index + 1] = (short)(sp[index + 1] + 2876);
                sp[index + 2] = (short)(sp[index + 2] + 2444);
                sp[index + 3] = (short)(sp[index + 3] + 2061);
                sp[index + 4] = (short)(sp[index + 4] + 1724);
                sp[index + 5] = (short)(sp[index + 5] + 1429);
                sp[index + 6] = (short)(sp[index + 6] + 1171);
                sp[index + 7] = (short)(sp[index + 7] + 944);
                sp[index + 8] = (short)(sp[index + 8] + 744);
                sp[index + 9] = (short)(sp[index + 9] + 570);
                sp[index + 10] = (short)(sp[index + 10] + 423);
                sp[index + 11] = (short)(sp[index + 11] + 302);
                sp[index + 12] = (short)(sp[index + 12] + 207);
                sp[index + 13] = (short)(sp[index + 13] + 136);
                sp[index + 14] = (short)(sp[index + 14] + 85);
                sp[index + 15] = (short)(sp[index + 15] + 51);
                sp[index + 16] = (short)(sp[index + 16] + 28);
                sp[index + 17] = (short)(sp[index + 17] + 13);
                sp[index + 18] = (short)(sp[index + 18] + 4);
                sp[index + 19] = (short)(sp[index + 19] + 0);
                sp[index + 20] = (short)(sp[index + 20] - 1);
                sp[index + 21] = (short)(sp[index + 21] + 2);
                sp[index + 22] = (short)(sp[index + 22] + 9);
                sp[index + 23] = (short)(sp[index + 23] + 21);
                sp[index + 24] = (short)(sp[index + 24] + 41);
                sp[index + 25] = (short)(sp[index + 25] + 73);
                sp[index + 26] = (short)(sp[index + 26] + 121);
                sp[index + 27] = (short)(sp[index + 27] + 191);
                sp[index + 28] = (short)(sp[index + 28] + 293);
                sp[index + 29] = (short)(sp[index + 29] + 434);
                sp[index + 30] = (short)(sp[index + 30] + 621);
                sp[index + 31] = (short)(sp[index + 31] + 856);
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 32] = (short)(sp[index + 32] + 1109);
                }

            }
            else if (frequencyWeight == "C")
            {
                sp[index] = (short)(sp[index] + 1144);
                sp[index + 1] = (short)(sp[index + 1] + 869);
                sp[index + 2] = (short)(sp[index + 2] + 636);
                sp[index + 3] = (short)(sp[index + 3] + 449);
                sp[index + 4] = (short)(sp[index + 4] + 307);
                sp[index + 5] = (short)(sp[index + 5] + 204);
                sp[index + 6] = (short)(sp[index + 6] + 132);
                sp[index + 7] = (short)(sp[index + 7] + 83);
                sp[index + 8] = (short)(sp[index + 8] + 51);
                sp[index + 9] = (short)(sp[index + 9] + 30);
                sp[index + 10] = (short)(sp[index + 10] + 17);
                sp[index + 11] = (short)(sp[index + 11] + 9);
                sp[index + 12] = (short)(sp[index + 12] + 3);
                sp[index + 13] = (short)(sp[index + 13] + 0);
                sp[index + 14] = (short)(sp[index + 14] - 2);
                sp[index + 15] = (short)(sp[index + 15] - 3);
                sp[index + 16] = (short)(sp[index + 16] - 3);
                sp[index + 17] = (short)(sp[index + 17] - 3);
                sp[index + 18] = (short)(sp[index + 18] - 2);
                sp[index + 19] = (short)(sp[index + 19] + 0);
                sp[index + 20] = (short)(sp[index + 20] + 3);
                sp[index + 21] = (short)(sp[index + 21] + 9);
                sp[index + 22] = (short)(sp[index + 22] + 17);
                sp[index + 23] = (short)(sp[index + 23] + 30);
                sp[index + 24] = (short)(sp[index + 24] + 51);
                sp[index + 25] = (short)(sp[index + 25] + 83);
                sp[index + 26] = (short)(sp[index + 26] + 131);
                sp[index + 27] = (short)(sp[index + 27] + 202);
                sp[index + 28] = (short)(sp[index + 28] + 304);
                sp[index + 29] = (short)(sp[index + 29] + 445);
                sp[index + 30] = (short)(sp[index + 30] + 632);
                sp[index + 31] = (short)(sp[index + 31] + 866);
                if ((instrumentName == "Type2250") || (instrumentName == "Type2270"))
                {
                    sp[index + 32] = (short)(sp[index + 32] + 1120);
                }

            }

        }

        /// <summary>
        /// Produces unweighted octave-band levels in leqInput from a weighted spectrum. All
        /// corrections work on a copy, so the input array is not changed. leqInput is replaced with
        /// a new array in both branches, so any array the caller passed in is discarded.
        /// </summary>
        public void GetUnWeightedAndOctaveLZeqData(short[] leqInputForNoiseCalculation, bool isExtendedOn, 
            string bandwidth, string frequencyWeight, string instrumentName, ref short[] leqInput)
        {
            leqInput = null;

            // The copy has the input's length and all of its bands, so bands that no offset
            // reaches keep their weighted levels.
            short[] leqInputForUnWeighting = new short[leqInputForNoiseCalculation.Length];

            int ij;
            for (ij = 0; ij < leqInputForNoiseCalculation.Length; ij++)
            {
                leqInputForUnWeighting[ij] = leqInputForNoiseCalculation[ij];
            }

            int index, k, m;
            double sum;
            int j;
            //Perform the UnWeighting
            if (bandwidth == DataDescriptors.MeasurementBandwidth.ThirdOctaves.ToString())
            {
                index = 0;   
                // Extended third-octave data carries three extra lowest bands that the shared
                // table does not cover. They get their own offsets here, and the table then starts
                // at band 3; without extended mode the table starts at band 0.
                if (isExtendedOn)
                {
                    if (frequencyWeight == "A")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 8593);
                        leqInputForUnWeighting[1] = (short)(leqInputForUnWeighting[1] + 7833);
                        leqInputForUnWeighting[2] = (short)(leqInputForUnWeighting[2] + 7093);
                    }
                    else if (frequencyWeight == "B")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 4966);
                        leqInputForUnWeighting[1] = (short)(leqInputForUnWeighting[1] + 4404);
                        leqInputForUnWeighting[2] = (short)(leqInputForUnWeighting[2] + 3863);
                    }
                    else if (frequencyWeight == "C")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 2155);
                        leqInputForUnWeighting[1] = (short)(leqInputForUnWeighting[1] + 1795);
                        leqInputForUnWeighting[2] = (short)(leqInputForUnWeighting[2] + 1455);
                    }

                    index = 3;
                    UnWeightSpectrumForThirdOctaves(leqInputForUnWeighting, frequencyWeight, index, instrumentName);
                }
                else
                {
                    UnWeightSpectrumForThirdOctaves(leqInputForUnWeighting, frequencyWeight, index, instrumentName);        
                }

                //Calculate the Octave LZeq from Third Octave LZeq
                leqInput = new short[leqInputForNoiseCalculation.Length / 3];

                // Bands 3k to 3k+2 are combined into octave k by converting each level out of
                // hundredths-of-dB form with DB100, adding, and converting back, so bands 0 to 2
                // form octave 0. The octave count is the input length divided by 3 and rounded
                // down, so one or two leftover bands are dropped.
                for (k = 0; k < (leqInputForNoiseCalculation.Length / 3); k++)
                {
                    m = 3 * k;
                    sum = 0;
                    for (j = m; j < m + 3; j++)
                    {
                        sum = sum + PRIROLOR.Platform.Data.DB100.FromdB100(leqInputForUnWeighting[j]);
                    }
                    leqInput[k] = PRIROLOR.Platform.Data.DB100.TodB100(sum);
                }
            }
            else
            {
                index = 0;   
                // Extended octave data has one extra lowest band, given the same offset as the
                // middle band of the extended third-octave group (7833 for A); the table then
                // starts at band 1.
                if (isExtendedOn)
                {
                    if (frequencyWeight == "A")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 7833);
                    }
                    else if (frequencyWeight == "B")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 4404);
                    }
                    else if (frequencyWeight == "C")
                    {
                        leqInputForUnWeighting[0] = (short)(leqInputForUnWeighting[0] + 1795);
                    }

                    index = 1;
                    UnWeightSpectrumForOctaves(leqInputForUnWeighting, frequencyWeight, index, instrumentName);
                }
                else
                {
                    UnWeightSpectrumForOctaves(leqInputForUnWeighting, frequencyWeight, index, instrumentName);
                }

                //Copy the same data into leqInput.
                leqInput = new short[leqInputForNoiseCalculation.Length];

                // Octave data needs no grouping, so the corrected copy is passed out at the same
                // length.
                for (k = 0; k < leqInputForNoiseCalculation.Length; k++)
                {
                    leqInput[k] =  leqInputForUnWeighting[k];
                }
            }
        }
    }
}
