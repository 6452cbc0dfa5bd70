
/*
 * Pre-weighting choice, where Undefined is -1 and A through Z take 0 to 3.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum PreWeighting {
            Undefined = -1,
            A = 0,
            B,
            C,
            Z
        }
}
