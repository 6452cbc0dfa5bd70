namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Internal Level Trigger: trigger mode enumerators
    /// </summary>
    public enum InternalLevelTrigger
    {
        /// <summary>
        /// Internal level trigger settings: the trigger itself, its slope, and the start and stop
        /// levels and durations.
        /// </summary>
        ILTrigger,
        LevelSlope,
        StartLevel,
        StartDuration,
        StopLevel,
        StopDuration
    }
}
