
/*
 * Zoom direction, where In is 0 and Out is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Zoom {
            In = 0,
            Out
        }
}
