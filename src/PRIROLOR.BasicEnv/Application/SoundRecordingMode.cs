
namespace PRIROLOR.BasicEnv.Application {
    /// <summary>
    /// Keeps the numbers 0 to 3. The integers 2 and 3 coincide with Manual and Exclude in
    /// SoundRecordingMode.
    /// </summary>
    public enum SoundRecordingModeObsolete {
        Off = 0,
        Automatic,
        Matron, // This name is obsolete but has to supported since it's used in the set command
        Event, // This name is obsolete but has to supported since it's used in the set command
    }
    public enum SoundRecordingMode {
        Off = 0,
        Automatic,
        Manual,
        Exclude,
        TriggerInput,
        Level,
        Timer,
        AllEvents,
        ToleranceExceedance,
        /// <summary>
        /// ImageEvent is 9, so Count evaluates to 10. New modes go above Count.
        /// </summary>
        ImageEvent,

        //Remember to increment Count when you add enums
        Count
    }
}
