
/*
 * Tolerance value kind, where Peak is 0 and Sum is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceValue {
            Peak = 0,
            Sum
        }
}
