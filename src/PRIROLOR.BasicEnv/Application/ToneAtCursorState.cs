
/*
 * Tone-at-cursor switch. Off is 0, which makes Off the default value.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToneAtCursorState
        {
            Off = 0,
            On
        }
}
