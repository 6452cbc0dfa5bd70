
/*
 * Signal kind, where Continuous is 0 and Transient is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SignalType {
            Continuous = 0,
            Transient
        }
}
