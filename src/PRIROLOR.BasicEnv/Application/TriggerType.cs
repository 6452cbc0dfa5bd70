
/*
 * Trigger source, where Internal is 0 and External is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TriggerType {
            Internal = 0,
            External
        }
}
