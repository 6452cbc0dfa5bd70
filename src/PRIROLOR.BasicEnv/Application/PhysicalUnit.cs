
/*
 * Chooses the unit system: SI is 0 and USUK is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum PhysicalUnit {
            SI = 0,
            USUK
        }
}
