/*
 * Supplies one fixed correction profile to IMicCorrections users, with sixteen coefficients read
 * by index and the remaining settings read through get-only properties.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(OutDoorDiffuseField) is a "mic. corr table" (!!!) fitting a 4190 array in outdoor diffuse field
    /// </summary>
    class MicCorr4190OutDoorDiffuseField : IMicCorrections
    {
        /// <summary>
        /// The unchecked int cast in MicCorr gives 0xFFC6406E as -3784594 and 0x7299F3 as 7510515.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x187C9D,   
                                            0xFFDE9A4F, 0x35D5B7, 0xFFDF5853, 0x33BB0A,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x7259F, 0xFFC6406E, 0x7299F3}; 

        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// The level from the note below comes to 256 / 256 * 32768 = 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        /// <summary>
        /// Returns 16, so callers iterating 0 to Length() - 1 cover every coefficient.
        /// </summary>
        public int Length()
        {
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            return (int)micCorrections[i];
        }

        public bool PrIHFCalEnable
        {
            get { return this.prIHFCalEnable; }
        }

        public int HPFnormal
        {
            get { return normal; }
        }

        public int HPFextended
        {
            get { return extended; }
        }

        public int OverloadLimit
        {
            get { return overloadLimit; }
        }

        /// <summary>
        /// The getter returns the array reference, so element writes by a caller persist in this
        /// instance.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
