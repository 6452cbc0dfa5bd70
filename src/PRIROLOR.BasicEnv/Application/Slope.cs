
/*
 * Slope direction, where Positive is 0 and Negative is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Slope {
            Positive = 0,
            Negative
        }
}
