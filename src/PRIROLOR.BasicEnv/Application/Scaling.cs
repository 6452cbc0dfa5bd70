
/*
 * Scaling choices, numbered from Pwr = 0 to PeakPeak = 5 in declaration order.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Scaling {
            Pwr = 0,
            RMS,
            ESD,
            PSD,
            Peak,
            PeakPeak
        }
}
