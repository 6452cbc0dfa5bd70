
/*
 * Weighting choice, where Z is 0 and PreA, PreB, PreC and PostA take 1 to 4.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Weighting {
            Z = 0,
            PreA,
            PreB,
            PreC,
            PostA
        }
}
