
/*
 * Y-axis display, where dB is 0, Engineering is 1 and Undefined is 2, not zero.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum YaxisDisplay {
            dB = 0,
            Engineering,
            Undefined
        }
}
