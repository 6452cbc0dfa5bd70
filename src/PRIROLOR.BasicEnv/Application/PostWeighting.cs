
/*
 * Post-weighting choice, where A is 0 and Z is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum PostWeighting {
            A = 0,
            Z
        }
}
