
/*
 * States numbered from Paused = 0 to AutorangeEnding = 21 by declaration order alone. Inserting a
 * member shifts the value of every member after it.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum States {
            Paused = 0,
            Running,
            Stopped,
            WaitForTrigger,
            BuildUp,
            Escape,
            Stored,
            Halted,
            wfstore,
            wfpause, 
            ptReached,
            Autorange,
            Error,
            RunningCalib,
            wfpauseStore,
            NextFrequency,
            PausedBeforeStore,
            RunningScan2,
            ptReachedScan2,
            Scan1Done,
            Scan2Done,
            AutorangeEnding
        }
}
