namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2, Outdoor0DegreesFreeField) is a "mic. corr table" (!!!) fitting a 4189A array in the OD 0 DegreesFreeField env
    /// </summary>
    class MicCorr4189OutDoor0DegreesFreeField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFFF85CDB
        /// become negative through MicCorr, while 0x725E0 stays positive.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x1252B7,   
                                            0x725E0, 0x398F9C, 0xFFF85CDB, 0xFFF49AF2,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x1719B, 0xFFE644E8, 0x58497D}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration is off.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is floor(256 / 256 * 32768) = 32768, following the rule below.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9460, -9880 }, // A
                                                   { -9750, -9880, -9350, -9880 } }; // B

        public int Length()
        {
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast keeps the bits, so 0xFFE644E8 returns a negative int. An index
            // past 15 throws IndexOutOfRangeException.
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
            // Returns the live 2 by 4 array, not a copy. A caller's writes persist for every later
            // reader.
            get { return underRangeLimits; }
        }
    }
}
