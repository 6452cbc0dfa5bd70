
/*
 * Window numbers 1 to 10, each with a value equal to its number. No member is zero, so a default
 * value names no window.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToleranceWindowNumber {
            Window1 = 1,
            Window2 = 2,
            Window3 = 3,
            Window4 = 4,
            Window5 = 5,
            Window6 = 6,
            Window7 = 7,
            Window8 = 8,
            Window9 = 9,
            Window10 = 10,
        }
}
