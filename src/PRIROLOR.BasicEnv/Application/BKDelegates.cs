using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Raised every time the frontend is started/stopped.
    /// </summary>
    /// <param name="value"> True if the frontend is running, otherwise false.</param>
    internal delegate void Running(Boolean value);

    /// <summary>
    /// Raised every time the trigger number is changed.
    /// </summary>
    /// <param name="value"> New number of triggers.</param>
    internal delegate void TriggerNoHandler(Int32 value);
    
    /// <summary>
    /// Raised every time the FFT spectrum number is changed.
    /// </summary>
    /// <param name="value"> New number of spectra.</param>
    internal delegate void SpectrumNoHandler(Int64 value);

    /// <summary>
    /// Raised every time triggering is turned on/off.
    /// </summary>
    /// <param name="value"> True when triggering is turned on, otherwise false.</param>
    internal delegate void TriggerFlagHandler(Boolean value);
}
