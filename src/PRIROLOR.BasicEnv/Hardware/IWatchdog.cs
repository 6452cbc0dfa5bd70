namespace PRIROLOR.BasicEnv.Hardware
{
    /// <summary>
    /// Generic interface for watchdog.
    /// </summary>
    public interface IWatchdog
    {
        /// <summary>
        /// Feed (Kick) the watchdog in embedded system.
        /// </summary>
        void Kick();

        /// <summary>
        /// Disable the watchdog in embedded system.
        /// </summary>
        void Disable();
    }
}
