
/*
 * Axis scale, where Linear is 0 and Log is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum XLViewAxisType {
            Linear = 0,
            Log
        }
}
