
/*
 * Reference curve step, which is one tenth of a dB (0) or one dB (1).
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ReferenceCurveIncrement {
            OneTenthDB = 0,
            OneDB
        }

}
