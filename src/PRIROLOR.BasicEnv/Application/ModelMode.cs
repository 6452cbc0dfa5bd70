namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Model mode. The model is driven by the viewmodes.
    /// </summary>
    public enum ModelMode
    {
        /// <summary>
        /// Model mode, set by the view modes.
        /// </summary>
        None,
        Instrument,
        NoMeasurement,
        Pulse
    };
}
