
/*
 * Trigger input kinds, numbered from None = 0 to NoneForFFT = 4.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TriggerInputType {
            None = 0,
            ZH0666,
            VoltageLevel,
            VoltageAt,
            NoneForFFT
        }
}
