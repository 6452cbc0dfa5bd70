namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2, OutdoorDiffuseField) is a "mic. corr table" (!!!) fitting a 4189A array in outdoor diffuse field
    /// </summary>
    class MicCorr4189OutDoorDiffuseField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFFBE8A11
        /// read as negative ints through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x1642B4,   
                                            0xFFE79216, 0x32FCB0, 0xFFE310C0, 0x2C1DC6,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x7F711, 0xFFBE8A11, 0x797EDE}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration stays
        /// disabled.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is 256 / 256 * 32768 = 32768, following the rule below.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9460, -9880 }, // A
                                                   { -9750, -9880, -9350, -9880 } }; // B

        public int Length()
        {
            // Always 16 entries. Valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast returns 0xFFE79216 as a negative int. An out-of-range index throws
            // IndexOutOfRangeException.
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

        public short[,] UnderrangeLimits
        {
            // Hands out the stored array, not a copy. Writes through it change these limits for
            // all later readers.
            get { return underRangeLimits; }
        }
    }
}
