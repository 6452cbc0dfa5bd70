
/*
 * Total surface kind. Undefined is 0 and is therefore the default value.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TotalSurfaceType {
            Undefined = 0,
            Custom,
            Box
        }
}
