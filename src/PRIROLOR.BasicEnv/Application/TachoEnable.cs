
/*
 * Tacho enable switch. On is 0, so a default value means enabled.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TachoEnable {
            On = 0,
            Off
        }
}
