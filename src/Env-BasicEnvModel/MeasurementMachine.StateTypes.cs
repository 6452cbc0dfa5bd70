using System;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    // EventArgs für das NotifyTransOutput-Event.
    public class TransitionArgs : EventArgs
    {
        /// <summary>
        /// Output produced by the transition that raised the event; Nothing means the transition
        /// generated no action.
        /// </summary>
        public StateOutputs stateOutputs;

        public TransitionArgs(StateOutputs stateOutputs)
        {
            this.stateOutputs = stateOutputs;
        }
    }

    // Alle Zustände der Zustandsmaschine
    public enum MeasurementMachineStates
    {
        Error,
        Halted,
        Paused,
        Running,
        Stored,
        wfstore,
        ptReached,
        /// <summary>
        /// Count is not a state; it gives the number of real states, so every new state must be
        /// added above it, or code sizing tables by Count loses entries.
        /// </summary>
        Count // Muss letzer sein
    }

    // Alle Ausgabewerte der Zustandsmaschine (Das, was nach einem Trigger generiert wird).
    // Die Werte der Enums sind willkürlich und haben keinen direkten Bezug zu der Funktion, ausser dass sie eindeutig sein müssen.
    public enum StateOutputs
    {
        /// <summary>
        /// Nothing (0) is the default value of a StateOutputs field, so a zero output means no
        /// action.
        /// </summary>
        Nothing = 0,
        Start = 1,
        Stop = 2,
        Pause = 3,
        Continue = 4,
        BackErase = 5,
        Reset = 6,
        StoreMeasFromPaused = 7,
        PauseBackErase = 8,
        PresetPause = 9,		    // from TimedRunning.
        ResetStart = 10,
        PauseStore = 11,            // from wfstore.
        ResetStartFromStored = 12,  // dito, with hasStoredData.
        StartAfterInternalCalib = 13,
        PauseStop = 14,             // from TimedRunning.
        PresetTimeReached = 15,     // from TimedRunning.
        DiskRemovedFromRunning = 16,   // from Running.
        DiskRemovedFromStored = 17,   // from Stored.
        DiskRemovedFromPaused = 18,   // from Paused, wfstore.
        BufferOverrunInFrontend = 19,
        NoFunction = 20
    }

    // Alle Übergänge in die Zustandsmaschine
    public enum StateTransitions
    {
        Start,
        Stop,
        PauseContinue,
        BackErase,
        Reset,
        Store,
        HasStoredData,
        PauseFromPresetTime,
        HasNotStoredData,
        StartAfterInternalCalib,
        PresetTimeReached,
        FileIOError,
        DiskRemoved,
        BufferOverrunInFrontend,
        /// <summary>
        /// Count is not a trigger; it only gives the number of triggers and must stay last so it
        /// equals that number.
        /// </summary>
        Count // Muss letzer sein
    }

    public delegate void TransitionEventHandler(object source, TransitionArgs args);
}
