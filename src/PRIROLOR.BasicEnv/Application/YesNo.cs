
/*
 * Yes is 0 and No is 1, the reverse of mapping true to 1.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum YesNo {
                Yes = 0,
                No
            }
}
