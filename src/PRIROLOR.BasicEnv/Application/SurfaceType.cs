
/*
 * Surface shape, where Plane is 0 and Box is 1.
 */
namespace PRIROLOR.BasicEnv.Application {
    public enum SurfaceType {
        Plane = 0,
        Box,
    }
}
