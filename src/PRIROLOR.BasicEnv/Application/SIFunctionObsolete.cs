
/*
 * Two function codes with explicit values: SP is 0 and TV is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SIFunctionObsolete {
            SP = 0,
            TV = 1
        }
}
