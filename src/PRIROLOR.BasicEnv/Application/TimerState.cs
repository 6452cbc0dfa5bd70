
/*
 * Timer state. Enabled is 0, so a default value is Enabled.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TimerState {
            Enabled = 0,
            Disabled
        }
}
