
/*
 * Tacho pull-up switch. On is 0, so a default value means On.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TachoPullUp {
            On = 0,
            Off
        }
}
