
/*
 * Leakage compensation switch. On is 0, so a default value means On.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TLeakageCompensation {
            On = 0,
            Off
        }
}
