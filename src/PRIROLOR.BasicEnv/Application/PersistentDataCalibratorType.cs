namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Calibrator type.
    /// </summary>
    public enum PersistentDataCalibratorType
    {
        /// <summary>
        /// Custom calibrator.
        /// </summary>
        Custom = 0,
        /// <summary>
        /// Type 4231 calibrator
        /// </summary>
        Type4231 = 1,
        /// <summary>
        /// Type 4294 calibrator, weighting & reference time
        /// </summary>
        Type4294 = 2,
        /// <summary>
        /// Type 3541 multifunction acoustic calibrator
        /// </summary>
        Type3541 = 3,
        /// <summary>
        /// Type 4297 calibrator
        /// </summary>
        Type4297 = 4
    }
}
