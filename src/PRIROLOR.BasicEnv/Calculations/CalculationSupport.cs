/*
 * Holds the constants and helpers that the calculation classes use to mark and read the status of
 * each value. It provides sentinel short values for missing, underrange and unassigned results,
 * single-bit masks for a 32-bit status word, and CPB filter bandwidth and delay tables with one
 * entry per band. The three sentinels all equal short.MinValue, so a stored value cannot tell them
 * apart. Callers keep a status int, change it in place with Set, Clr and Tog, and test it with
 * Get. statusCodes turns the word into one character per flag. BW_of_Filter maps a frequency index
 * into the bandwidth tables, and ManualData carries one manual value together with the
 * BACalculation function to recalculate.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Class used to save and transport data to calculation classes, and their status bits
    /// </summary>
    public class CalculationSupport
    {
        /// <summary>
        /// Value used when no data is present
        /// </summary>
        public const short No_Data = -32768;
        /// <summary>
        /// Value used for underrange
        /// </summary>
        public const short UnderrangeValue = -32768;
        /// <summary>
        /// Value of a building acoustics result that is not assigned (not calculated)
        /// </summary>
        public const short BAUNASSIGNEDINT16 = short.MinValue;

        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int DATAPRESENT = 0x0001;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int EXCLUDED = 0x0002;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int MANUALAFF = 0x0004;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int MANUAL = 0x0008;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int BACKGRUNACC = 0x0010;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int BACKGRCORR = 0x0020;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int UNDERRANGE = 0x0040;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int OVERLOADED = 0x0080;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int COPIED = 0x0100;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int COPIEDAFF = 0x0200;
        /// <summary>
        /// bit mask for status word (inverted)
        /// </summary>
        public static readonly int STANDARDDEVIATIONEXCEEDED = 0x0400;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int SERIALMEAS = 0x800;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int L1L2DIFFSER = 0x1000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int TASKDIFFSER = 0x2000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int CORRECTEDVOL = 0x4000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int MISSINGB2 = 0x8000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int ALLUNDER = 0x010000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int NONOISEFL = 0x020000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int Y1LTNOISEFL = 0x040000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int LEVELY1TL = 0x080000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int Y2LTNOISEFL = 0x100000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int LEVELY2TL = 0x200000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int Y2LTMIN = 0x00400000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int SLOPEPOINTS = 0x00800000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int POSSLOPE = 0x01000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int REGRESPOINTS = 0x02000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int BTLT16 = 0x04000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int DIFFGT10PCT = 0x08000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int CORRCOEFTS = 0x10000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int T30REPBYT20 = 0x20000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        public static readonly int VIOLATED6dBRULE = 0x40000000;
        /// <summary>
        /// bit mask for status word
        /// </summary>
        [CLSCompliant(false)]
        public static readonly uint REFCURVEINCREMENTTENTHDB = 0x80000000;

        /// <summary>
        /// Static array <see cref="Short"/> containing barndwith for 1/1 octave filter
        /// </summary>
        public static readonly short[] BandWidth_1oct = { 45, 88, 177, 354, 707, 1414, 2828, 5657 };
        /// <summary>
        /// Static array <see cref="Short"/> containing barndwith for 1/3 octave filter
        /// </summary>
        public static readonly short[] BandWidth_3oct = { 12, 15, 19, 23, 28, 37, 46, 58, 73, 93, 116, 146, 185, 232, 289, 371,
                                                          463, 579, 729, 926, 1158, 1459, 1853, 2316 };
        /// <summary>
        /// Static array <see cref="Short"/> containing delay of 1/1 octave filter
        /// </summary>
        public static readonly double[] cpbFilterDelay_1oct = { 0.066, 0.053, 0.027, 0.013, 0.004, 0.003, 0.003, 0.003 };
        /// <summary>
        /// Static array <see cref="Short"/> containing delay of 1/3 octave filter
        /// </summary>
        public static readonly double[] cpbFilterDelay_3oct = { 0.123, 0.106, 0.092, 0.082, 0.073, 0.066, 0.041, 0.037, 0.033, 0.020, 0.018, 0.017, 0.008, 0.007,
                                                                  0.006, 0.005, 0.005, 0.004, 0.004, 0.004, 0.003, 0.003, 0.003, 0.003 };


        /// <summary>
        /// Manual struct used when sending manual data to be exchanged
        /// </summary>
        public struct ManualData
        {
            /// <summary>
            /// affected channel
            /// </summary>
            public bool swap;
            /// <summary>
            /// New or deleted manual value
            /// </summary>
            public bool newValue;
            /// <summary>
            /// Used for intermediate stage of manual value, will calculate with 'current' value, when received with value = false
            /// </summary>
            public bool update;
            /// <summary>
            /// Function index of the BACalculation function to recalculate
            /// </summary>
            public BACalculation.SuppFunc function;
            /// <summary>
            /// Frequency used in manual exchange
            /// </summary>
            public int frequencyIndex;
            /// <summary>
            /// The value of the manual data exchange
            /// </summary>
            public short value;
            /// <summary>
            /// name of variable in manual variable
            /// </summary>
            public string name;
        }

        /// <summary>
        /// getter for SubStatus
        /// </summary>
        /// <param name="Status"> SupStatus to be aloce  </param>
        /// <param name="Mask"> Value to be copied into chennle Descriptor.</param>
        public static int Get(int Status, int Mask)
        {
            // Returns the masked bits rather than a bool, so the result is nonzero exactly when at
            // least one bit of Mask is set in Status. For example, Get(0x0041, UNDERRANGE) gives
            // 0x0040 and Get(0x0041, EXCLUDED) gives 0.
            return (Status & Mask);
        }

        /// <summary>
        /// setter for substatus
        /// </summary>
        /// <param name="Status"> SupStatus to be aloce  </param>
        /// <param name="Mask"> Value to be copied into chennle Descriptor.</param>
        public static void Set(ref int Status, int Mask)
        {
            // OR-ing sets every bit of Mask and leaves all other bits as they were, and setting a
            // bit that is already set changes nothing. REFCURVEINCREMENTTENTHDB is declared as a
            // uint, so it needs an explicit cast to int before it can be passed here.
            Status = (Status | Mask);
        }

        /// <summary>
        /// cleaner for substatus
        /// </summary>
        /// <param name="Status"> SupStatus to be aloce  </param>
        /// <param name="Mask"> Value to be copied into chennle Descriptor.</param>
        public static void Clr(ref int Status, int Mask)
        {
            // AND-ing with the complement clears exactly the Mask bits. For example, clearing
            // OVERLOADED (0x0080) from 0x00C1 leaves 0x0041, and clearing a bit that is already
            // zero has no effect.
            Status = (Status & (~Mask));
        }

        /// <summary>
        /// togler fosr SubStatus
        /// </summary>
        /// <param name="Status"> SupStatus to be aloce  </param>
        /// <param name="Mask"> Value to be copied into chennle Descriptor.</param>
        public static void Tog(ref int Status, int Mask)
        {
            // XOR flips each Mask bit, so two calls with the same mask restore the original word.
            // For example, 0x0003 toggled with EXCLUDED becomes 0x0001, and toggling again gives
            // 0x0003.
            Status = (Status ^ Mask);
        }

        /// <summary>
        /// Bandwith thtaan
        /// </summary>
        /// <param name="BW">Which bandwith band </param>
        /// <param name="FreqIndex">which frequency</param>
        /// <returns>Band with</returns>
        /* Function to return the bandwidth value corresponding to requested CPB and frequency index */
        public static int BW_of_Filter(BandwidthCpb BW, short FreqIndex)
        {
            // Third-octave indices start at 17 and octave indices at 6, so the valid inputs are 17
            // to 40 for the 24-entry table and 6 to 13 for the 8-entry table. For example,
            // third-octave index 20 reads BandWidth_3oct[3] = 23. An index outside those ranges
            // throws IndexOutOfRangeException from the array access, and any other BandwidthCpb
            // value throws InvalidProgramException.
            if (BW == BandwidthCpb.ThirdOctaves)
                return BandWidth_3oct[FreqIndex - 17];
            else if (BW == BandwidthCpb.Octaves)
                return BandWidth_1oct[FreqIndex - 6];
            else
                throw new System.InvalidProgramException("BW_of_Filter: Invalid bandwidth");
        }

        /// <summary>
        /// StatusCode for
        /// </summary>
        /// <param name="statusValue">Status value</param>
        /// <returns>string with all status</returns>
        public static string statusCodes(int statusValue)
        {
            // Casting to uint makes the right shift logical, so the sign bit is walked like any
            // other bit instead of being copied down on each shift.
            uint x = (uint)statusValue;
            string stat = "";
            // Walks bits 0 to 31 from the lowest upward, so flag characters appear in ascending
            // bit order. For example, 0x0042 (EXCLUDED and UNDERRANGE) yields EU.
            for (int i = 0; i < 32; x = x >> 1, i++)
            {
                bool non0 = ((uint)1 == (x & 1));
                if (non0)
                {
                    switch (i)
                    {
                        // Bit 0 (DATAPRESENT) adds no character, so a word holding only that flag
                        // prints the same as an empty word.
                        case 0: stat = stat ?? ""; break;
                        case 1: stat += "E"; break;
                        case 2: stat += "m"; break;
                        case 3: stat += "M"; break;
                        case 4: stat += "B"; break;
                        case 5: stat += "b"; break;
                        case 6: stat += "U"; break;
                        case 7: stat += "O"; break;
                        case 8: stat += "C"; break;
                        case 9: stat += "c"; break;
                        // Bit 10 (STANDARDDEVIATIONEXCEEDED) is shown as a tilde.
                        case 10: stat += "~"; break;
                        case 11: stat += "s"; break;
                        case 12: stat += "*"; break;
                        case 14: stat += "G"; break;
                        case 15: stat += "H"; break;
                        case 16: stat += "V"; break;
                        case 17: stat += "N"; break;
                        case 18: stat += "y"; break;
                        case 19: stat += "t"; break;
                        case 20: stat += "Y"; break;
                        case 21: stat += "T"; break;
                        case 22: stat += "n"; break;
                        case 23: stat += "p"; break;
                        case 24: stat += "Z"; break;
                        case 25: stat += "P"; break;
                        case 26: stat += "F"; break;
                        case 27: stat += "%"; break;
                        case 28: stat += "k"; break;
                        case 29: stat += "R"; break;
                        case 30: stat += "^"; break;
                        // Bits without their own case are 13 (TASKDIFFSER) and 31
                        // (REFCURVEINCREMENTTENTHDB), and each adds a space. As a result, a
                        // negative status word always ends its code string with a space.
                        default: stat += " "; break;
                    }
                }                
            }
            // An empty result is replaced by one space, so every call returns at least one
            // character before the newline. For example, 0 and 0x0001 both return a space followed
            // by a newline.
            if (stat == "") stat = " "; 
            return stat + "\n";
        }


    }


}
