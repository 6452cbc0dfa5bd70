
/*
 * Transparency steps whose values are positions, not percentages. For example, Percent50 is 3 and
 * Full is 5.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum Transparency {
            None = 0,
            Percent10,
            Percent25,
            Percent50,
            Percent75,
            Full
        }
}
