
/*
 * Sensitivity units, where Unknown is -1 and V_Pa, V_ms2, C_ms2 and V_V take 0 to 3.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SensitivityUnitEnum {
            Unknown = -1,
            V_Pa = 0,
            V_ms2,
            C_ms2,
            V_V, // Direct
        }
}
