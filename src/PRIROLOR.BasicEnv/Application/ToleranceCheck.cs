
/*
 * Tolerance check switch. On is 0, which makes On the default value.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceCheck {
            On = 0,
            Off
        }
}
