
/*
 * Supplies fixed correction constants through IMicCorrections: a 16-entry unsigned table read by
 * index, two filter values and a 2-by-4 table of under-range limits, all set when the object is
 * built and never changed by this class.
 */
namespace PRIROLOR.BasicEnv.Application {
    internal class MicCorr4178Uncompensated : IMicCorrections {
        public int Length() {
            return micCorrections.Length;
        }

        /// <summary>
        /// Any index outside 0 to 15 throws IndexOutOfRangeException, so loops should be bounded by
        /// Length().
        /// </summary>
        public uint MicCorr(int i) {
            return micCorrections[i];
        }

        private uint[] micCorrections = {
            0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000,
            0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000
        };

        private int normal = 1647;
        private int extended = 1647;

        private short[,] underRangeLimits = { { -9750, -9890, -9470, -9890 }, { -9750, -9890, -9320, -9890 } };

        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }
}
