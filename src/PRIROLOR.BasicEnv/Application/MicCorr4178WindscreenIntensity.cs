/*
 * Supplies one fixed calibration profile through IMicCorrections, whose callers read the sixteen
 * coefficients by index and the flag, filter, overload and under-range values by property.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4178 Windscreen Intensity is a "mic. corr table" (!!!) fitting a 4178 probe.
    /// </summary>
    class MicCorr4178WindscreenIntensity : IMicCorrections
    {
        /// <summary>
        /// Sixteen entries in four rows of four; uint lets the hex literals above 0x7FFFFFFF
        /// compile, and the int cast in MicCorr turns 0xFFF917C5 into -452667.
        /// </summary>
        uint[] micCorrections = new uint[] {0x2D4552, 0, 0x12BAAE,   0,   
                                            0x400000, 0xFFED4552, 0xFFF917C5, 0x1591DA,  
                                            0x242BC0, 0xFF961F00, 0x523320, 0xFFEA37D6,   
                                            0x499694, 0x135A21, 0xFFCF14CC, 0x61A6DD};

        /// <summary>
        /// Set true here, while a bool field with no initializer defaults to false.
        /// </summary>
        bool prIHFCalEnable = true;
        int normal = 1647;
        int extended = 1647;
        int overloadLimit = 2997353;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).
        
        short[,] underRangeLimits = new short[,] { { -5000, -5000, -5000, -5000 }, // A
                                                   { -5000, -5000, -5000, -5000 } };// B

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
        /// Hands out the field's own array, not a copy, so a caller writing into it changes the
        /// limits every later reader of this instance sees.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
