
/*
 * Tone assessment switch. Off is 0, so the default is Off.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum ToneAssessmentState
        {
            Off = 0,
            On
        }
}
