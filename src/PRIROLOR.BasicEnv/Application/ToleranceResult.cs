
/*
 * Tolerance outcome, with the same names and numbers as the momentary exceedance enum.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceResult {
            Passed = 0,
            AboveLimit,
            BelowLimit,
            BeyondLimits,
            None
        }
}
