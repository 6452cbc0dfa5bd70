namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// This enum specifies the family of a sensor (e.g. microphone, accelerometer, auxiliary)
    /// </summary>
    public enum FamilyEnum
    {
        /// <summary>
        /// Unknown is -1 so the real families keep their values starting at zero.
        /// </summary>
        Unknown = -1,
        Microphone = 0,
        Accelerometer,
        Auxiliary
    }
}
