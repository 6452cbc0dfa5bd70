
/*
 * Tone standard choice, where ISO is 0 and DS is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToneStandard {
            ISO = 0,
            DS
        }
}
