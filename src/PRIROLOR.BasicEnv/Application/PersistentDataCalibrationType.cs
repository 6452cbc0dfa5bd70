namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Calibration type.
    /// </summary>
    public enum PersistentDataCalibrationType
    {
        /// <summary>
        /// Unknown data
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Internal calibration sensitvity measuerd using the electrical calibrator.
        /// </summary>
        Internal = 0,
        /// <summary>
        /// External calibration, sensitivity measured using an external calibrator.
        /// E.g. type 4231, 4294 or 3541.
        /// </summary>
        External = 1,
        /// <summary>
        /// Calibration check
        /// </summary>
        Check = 2,
        /// <summary>
        /// Phase calibration
        /// </summary>
        PhaseCalib = 3,
        /// <summary>
        /// Phase verification
        /// </summary>
        PhaseVerify = 4,
        /// <summary>
        /// Phase check
        /// </summary>
        PhaseCheck = 5
    }
}
