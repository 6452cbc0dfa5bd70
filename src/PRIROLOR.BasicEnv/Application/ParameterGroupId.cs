/*
 * Assigns a fixed integer to each parameter group. Every value is written out explicitly and runs
 * from 0 to 59 without gaps or duplicates, so reordering the members would change no number.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Application's parameter group ids. Must be kept in sync with the PMX file.
    /// </summary>
    public enum ParameterGroupId
    {
        None = 0,
        SystemSaveParameterGroupId = 1,
        SetupParameterGroupId = 2,
        TransducerParameterGroupId = 3,
        SLMParameterGroupId = 4,
        CPBParameterGroupId = 5,
        InputParameterGroupId = 6,
        OutputParameterGroupId = 7, // FFT and CPB use InputParameterGroupId and OutputParameterGroupId
        StatisticsParameterGroupId = 8,
        LoggingSetupParameterGroupId = 9,
        LoggingMarkerParameterGroupId = 10,
        LoggingSLMSetupParameterGroupId = 11,
        LoggingCPBSetupParameterGroupId = 12,
        SoundRecordingSetupParamterGroupId = 13,
        TriggerInputSetupParamterGroupId = 14,
        EnhancedLoggingSetupParameterGroupId = 15,
        InternalLevelTriggerSetupParamterGroupId = 16,
        ReverberationTimeSetupParameterGroupId = 17,
        FFTParameterGroupId = 18,
        GeneratorSetupParameterGroupId = 19,
        OccupationalHealthSetupParameterGroupId = 20,
        FFTSpectrumLimitParameterGroupId = 21,  //PMX/setup.xml/..../FFT Status
        ReferenceSpectrumParameterGroupId = 22,
        UnitParameterGroupId = 23,
        MeasurementControlParameterGroupId = 24,
        TriggerParameterGroupId = 25,   // Trigger's MeasurementSetup, Trigger's CycleSet, Acquisition instrumentation parameters
        BuildingAcousticsSetupParameterGroupId = 26,
        ToneAssessmentParameterGroupId = 27,
        ToneAtCursorParameterGroupId = 28,
        GeneratorSetupParameterGroupBALId = 29,
        /// <summary>
        /// The channel 2 transducer and input groups get their own ids, 30 and 31, separate from 3
        /// and 6.
        /// </summary>
        TransducerParameterGroupIdChannel2 = 30,
        InputParameterGroupIdChannel2 = 31,
        FFTYAxisParameterGroupId = 32,
        CPBTAParameterGroupId = 33,
        NMTParameterGroupId = 34,
        TimerTriggerParameterGroupId = 35,
        /// <summary>
        /// The three numbered internal level trigger groups take 36 to 38, apart from the
        /// unnumbered group at 16.
        /// </summary>
        InternalLevelTriggerSetupParamterGroupId1 = 36,
        InternalLevelTriggerSetupParamterGroupId2 = 37,
        InternalLevelTriggerSetupParamterGroupId3 = 38,
        NoiseParameterGroupId= 39,
        /// <summary>
        /// The ten tolerance window groups take consecutive ids, so window n has id 39 + n; for
        /// example, window 4 is 43.
        /// </summary>
        FFTToleranceWindowParameterGroupId1 = 40,
        FFTToleranceWindowParameterGroupId2 = 41,
        FFTToleranceWindowParameterGroupId3 = 42,
        FFTToleranceWindowParameterGroupId4 = 43,
        FFTToleranceWindowParameterGroupId5 = 44,
        FFTToleranceWindowParameterGroupId6 = 45,
        FFTToleranceWindowParameterGroupId7 = 46,
        FFTToleranceWindowParameterGroupId8 = 47,
        FFTToleranceWindowParameterGroupId9 = 48,
        FFTToleranceWindowParameterGroupId10 = 49,
        ToleranceWindowConfigParameterGroupId = 50,
        /// <summary>
        /// The single-value tolerance window groups run from 51 to 56, one for each named quantity.
        /// </summary>
        ToleranceWindowSingleValueParameterGroupLAeq = 51,
        ToleranceWindowSingleValueParameterGroupLBeq = 52,
        ToleranceWindowSingleValueParameterGroupRPM = 53,
        ToleranceWindowSingleValueParameterGroupLAF = 54,
        ToleranceWindowSingleValueParameterGroupLBF = 55,
        ToleranceWindowSingleValueParameterGroupInstRPM = 56,
        SIParameterGroupId = 57,
        XLViewParameterGroup = 58,
        /// <summary>
        /// The highest id is 59, so the next free number is 60.
        /// </summary>
        BZ5503PostProcessingParameterGroupId = 59
    }
}
