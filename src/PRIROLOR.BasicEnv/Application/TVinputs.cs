
/*
 * Three inputs, where reset is 0, start is 1 and presetTimExp is 2.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TVinputs { 
            reset = 0, 
            start, 
            presetTimExp
        }
}
