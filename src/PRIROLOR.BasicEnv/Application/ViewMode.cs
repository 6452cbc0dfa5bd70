
/*
 * View choice, where Map is 0 and Table is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ViewMode {
            Map = 0,
            Table
        }
}
