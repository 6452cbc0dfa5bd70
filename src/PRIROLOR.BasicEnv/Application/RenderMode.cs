
/*
 * Render modes, where None is 0 and Number, Curve, Contour and List take 1 to 4.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum RenderMode {
            None = 0,
            Number,
            Curve,
            Contour,
            List
        }
}
