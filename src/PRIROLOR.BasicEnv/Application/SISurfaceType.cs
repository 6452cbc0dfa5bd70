
/*
 * Surface choice, where Custom is 0 and Front, Left, Back, Right and Top take 1 to 5.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SISurfaceType {
            Custom = 0,
            Front,
            Left,
            Back,
            Right,
            Top
        }
}
