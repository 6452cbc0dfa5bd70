
/*
 * Input kind, where Microphone is 0, Accelerometer is 1 and Direct is 2.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TInput {
            Microphone = 0,
            Accelerometer,
            Direct
        }
}
