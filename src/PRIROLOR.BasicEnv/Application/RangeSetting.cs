
/*
 * Range setting, where Low is 0 and High is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum RangeSetting {
            Low = 0,
            High
        }
}
