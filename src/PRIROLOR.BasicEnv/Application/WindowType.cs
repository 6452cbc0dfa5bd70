
/*
 * Window function, where Hanning is 0 and Rectangular is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum WindowType {
            Hanning = 0,
            Rectangular
        }
}
