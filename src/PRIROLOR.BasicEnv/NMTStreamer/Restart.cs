using PRIROLOR.Platform.Utility.Win32;

namespace NMTStreamer
{
    /// <summary>
    /// Resets the instrument when the streamer cannot recover by itself.
    /// </summary>
    public class Restart
    {
        /// <summary>
        /// Logs the reason and asks for a forced system reset. Returns false when the reset is
        /// refused, so the caller goes on with its own error handling.
        /// </summary>
        public static bool Reset(string message)
        {
            FileLog.WriteLine("Restart", FileLog.Category.E, "Reset: " + message);
            return Power.SetSystemPowerState(null, Power.POWER_STATE_RESET, Power.POWER_FORCE) == 0;
        }
    }
}
