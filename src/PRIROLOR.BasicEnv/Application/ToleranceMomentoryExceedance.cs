
/*
 * Momentary tolerance outcome, where Passed is 0 and None is last, at 4.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceMomentoryExceedance {
            Passed = 0,
            AboveLimit,
            BelowLimit,
            BeyondLimits,
            None
        }
}
