
/*
 * The quantity a tolerance applies to, numbered from FFT = 0 to InstantaneousRPM = 6.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceFor {
            FFT = 0,
            LAeq,
            LBeq,
            LAF,
            LBF,
            AverageRPM,
            InstantaneousRPM
        }
}
