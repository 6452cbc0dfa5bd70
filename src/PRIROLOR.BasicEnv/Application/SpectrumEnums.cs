
/*
 * The display quantity runs from Acceleration = 0 to Voltage = 4. In the limit check, On is 0, so
 * the default value is On.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SpectrumDisplay {
            Acceleration = 0,
            Velocity,
            Displacement,
            Sound,
            Voltage
        }
        public enum SpectrumLimitCheck {
            On = 0,
            Off
        }
}
