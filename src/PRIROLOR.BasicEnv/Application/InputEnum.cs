namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>This enum specifies the physical input of a sensor, e.g. what connector it is plugged in</summary>
    public enum InputEnum
    {
        /// <summary>
        /// Unknown is -1, so TopSocket is 0 and Direct is 1.
        /// </summary>
        Unknown = -1,
        TopSocket,
        Direct,
    }
}
