
/*
 * Chooses Simultaneously (0) or Separately (1).
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SimmultaneousSeparate {
            Simultaneously = 0,
            Separately
        }
}
