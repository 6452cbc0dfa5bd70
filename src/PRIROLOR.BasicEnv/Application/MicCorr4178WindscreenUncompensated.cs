
/*
 * Exposes constant correction data through IMicCorrections, and its table, filter values and
 * limits match MicCorr4178Uncompensated entry for entry.
 */
namespace PRIROLOR.BasicEnv.Application {
    internal class MicCorr4178WindscreenUncompensated : IMicCorrections {
        public int Length() {
            return micCorrections.Length;
        }

        public uint MicCorr(int i) {
            return micCorrections[i];
        }

        /// <summary>
        /// Of the 16 entries, only indexes 0, 5, 10 and 15 are nonzero, and those four share one
        /// value.
        /// </summary>
        private uint[] micCorrections = {
            0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000,
            0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000
        };

        private int normal = 1647;
        private int extended = 1647;

        private short[,] underRangeLimits = { { -9750, -9890, -9470, -9890 }, { -9750, -9890, -9320, -9890 } };

        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        /// <summary>
        /// Returns the array itself rather than a copy, so writes through it alter what later
        /// callers read.
        /// </summary>
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }
}
