
/*
 * Declares two enumerations: shutdown reasons with explicit values 0 to 6, and measurement units
 * that start at dB = 0 and count up from there.
 */
namespace PRIROLOR.BasicEnv.Application
{
    #region Enumerations
    public enum ShutdownReason
        { None = 0, PowerOff = 1, Restart = 2, Reboot = 3, Exit = 4, Suspend = 5,
            EmergencyPowerOff = 6, }
    public enum Unit {
        dB = 0,
        m, ms, ms2, m2Hz, m2sHz, ms_2, ms2Hz, ms2sHz,
        mil, mil2, mil2Hz, mil2sHz, 
        inchs, Inchs2, Inchs2Hz, Inchs2sHz,
        g, g2, g2Hz, g2sHz, 
    };
    #endregion
}
