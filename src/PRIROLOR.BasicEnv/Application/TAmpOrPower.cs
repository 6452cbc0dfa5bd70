
/*
 * Unit kind, where AmplitudeUnit is 0 and PowerUnit is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TAmpOrPower {
            AmplitudeUnit = 0,
            PowerUnit,
        }
}
