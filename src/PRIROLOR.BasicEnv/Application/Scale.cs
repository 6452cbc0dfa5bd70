
/*
 * Scale direction, where Up is 0 and Down is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Scale {
            Up = 0,
            Down
        }
}
