
/*
 * Trigger repeat switch, where off is 0 and on is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TriggerRepeat {
            off = 0,
            on
        }
}
