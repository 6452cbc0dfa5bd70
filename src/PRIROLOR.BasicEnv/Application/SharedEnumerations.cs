namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Defines when measurements are automatically saved.
    /// </summary>
    public enum AutoSaveMeasurement
    {
        /// <summary>
        /// On is 0 here while AutoSave.off is 0, so the two enums can't be cast into each other.
        /// </summary>
        On,
        Off
    }

    /// <summary>
    /// Defines if something is taking place manually or automatically.
    /// </summary>
    public enum AutomaticManual
    {
        Manually,
        Automatically
    }

    /// <summary>
    /// Defines what type of automatic calibration reminders that are used.
    /// </summary>
    public enum AutomaticCalibrationReminder
    {
        Off,
        On,
        /// <summary>
        /// Not a setting but the count of real values, 2 here, as long as it stays last. Options
        /// added later must go before it.
        /// </summary>
        NumberOfAutomaticCalibrationReminder
    }

    /// <summary>
    /// Defines what type of ChangeInConditionMeasurement if any.
    /// </summary>
    public enum CICType
    {
        /// <summary>
        /// Each member's doc comment trails it on the same line rather than above it.
        /// </summary>
        NoCIC,                      /// <summary> Don't use CICs </summary>
        ManualCIC,                  /// <summary> Do CIC before and after the measurement manually </summary>
        BeforeMeasCIC,              /// <summary> Only do CIC before the meaurement </summary>
        AfterMeasCIC,               /// <summary> Only do CIC after the measurement </summary>
        PresetTimeAfterCIC,         /// <summary> Do CIC after the measurement with preset waiting time between the measurement and the cic </summary>
        ExpectPresetTimeAfterCIC,   /// <summary> Do CIC after the measurement and when measurements are expected but not ready with preset waiting time between the measurement and the cic </summary>
        OnTimeCIC,                  /// <summary> Do CIC a preset time after the measurement </summary>
        StoreAfterMeasCIC,         /// <summary> Make a CIC after the first part of a storage measurement </summary>
        FirstLeqdT,                 /// <summary> First CIC of a logging; sound recording is off while it runs </summary>
        FirstSPLT,                  /// <summary> First CIC of a logging; becomes FirstSPLTCIC once started </summary>
        FirstSPLTCIC,               /// <summary> FirstSPLT CIC that is running </summary>
        Second,                     /// <summary> Second CIC of a logging; open markers and events are closed first </summary>
        SecondSPLT,                 /// <summary> Second CIC of a logging, handled as Second </summary>
        SPLStart,                   /// <summary> CIC at the start of a logging </summary>
        SPLStartSPLT,               /// <summary> CIC at the start of a logging, closing open markers and events first </summary>
        Reserved,                   /// <summary> No startup CIC pending; a later preset time may start one </summary>
        CICInTemplateWork           /// <summary> CIC started by pause while the logging runs </summary>
    }

    /// <summary>
    /// Defines status information for ChangeInConditionMeasurement.
    /// </summary>
    public enum CICStatusInformation
    {
        Success,                            /// <summary> Change in condition measurement finished with success </summary>
        BackgroundNoiseTooHigh,             /// <summary> Change in condition measurement is valid but background noise is too high </summary>
        DeviationFromReferenceTolerance,    /// <summary> Change in condition measurement is valid, but deviation from last measurement too high </summary>
        DeviationFromReference,             /// <summary> Change in condition measurement is valid, but deviation from reference too high </summary>
        Undefined,                          /// <summary> Change in condition measurement is invalid </summary>
        ReferenceUndefined,                 /// <summary> Valid change in condition measurement, but reference is undefined </summary>
        /// <summary>
        /// Count of the status values above, 6, valid only while it stays the last member. It is
        /// not a status to report.
        /// </summary>
        NoOfValues                          /// <summary> Number of values in enum </summary>
    }

    public enum AutomaticGainControlType
    {
        Off,
        On
    }

    public enum Autorange
    {
        Off,
        On
    }

    /// <summary>
    /// Defines AutoSave values. Must be in this order to set the enumerators to zero-based indexing.
    /// The autosave button have to know which of its activeTextCues that describes the state of AutoSave. If this enumeration/class
    /// is defined as ON == 0, the active textCue is in the first centre textCue instead of the other way around.
    /// </summary>
    public enum AutoSave
    {
        /// <summary>
        /// Order gives off == 0 and on == 1, so a value can index the autosave button's text cues
        /// directly. Swapping them would show the wrong cue as active.
        /// </summary>
        off, on
    }

    public enum AutoScale
    {
        Off,
        Always
    }

    /// <summary>
    /// Defines the type of averaging used.
    /// </summary>
    public enum AveragingType
    {
        Linear,
        Exponential
    }


    /// <summary>
    /// Defines box subsurface types.
    /// </summary>
    public enum BoxSubsurfaceTypes
    {
        /// <summary>
        /// Numbering starts at 1, so default(BoxSubsurfaceTypes) is 0, which is not a named
        /// surface. Check for it before use.
        /// </summary>
        Front = 1,           /// <summary> Front </summary>
        Left = 2,            /// <summary> Left </summary>
        Back = 3,            /// <summary> Back </summary>
        Right = 4,           /// <summary> Right </summary>
        Top = 5          /// <summary> Top </summary>
    }

}
