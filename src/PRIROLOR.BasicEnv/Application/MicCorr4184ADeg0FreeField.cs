namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4184A(1/2, Deg0, FreeField) is a "mic. corr table" (!!!) fitting a 4184A array in 0 deg free field
    /// </summary>
    class MicCorr4184ADeg0FreeField : IMicCorrections
    {
        /// <summary>
        /// Sixteen words. High-bit entries such as 0xFFF56EFA become negative through MicCorr, and
        /// 0x400000 equals 4194304.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0,    
                                            0xFFF56EFA, 0x4060B5, 0, 0xA3051,  
                                             0, 0xFFBD824E, 0x45CDAA, 0,   
                                            0x3C90A4, 0, 0, 0x400000}; 

        /// <summary>
        /// This has no initializer, so it stays at the C# default of false and calibration is off.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is floor(3298935 / 256 * 32768) = 3298935 * 128 = 422263680.
        /// </summary>
        int overloadLimit = 3298935;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).
        
        short[,] underRangeLimits = new short[,] { { -9340, -9500, -9020, -9500 }, // A
                                                   { -9340, -9500, -8940, -9500 } }; // B

        public int Length()
        {
            // Always 16 for this table, which bounds the valid MicCorr indexes to 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast returns 0xFFBD824E as a negative int. An index past 15 throws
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
            // Returns the live array, so writes through it change these limits for every later
            // reader.
            get { return underRangeLimits; }
        }
    }
}
