
/*
 * Transducer families, where Direct is 0 and None is 1, not zero.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TransducerFamilyTypes {
            Direct = 0,
            None,
            Microphone,
            Accelerometer
        }
}
