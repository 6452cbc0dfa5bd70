/*
 * Declares the enumerations shared by the calculation classes: outcome codes for tone and
 * critical-band assessment, and spectrum classes. It also covers bit-flag sets for instrument, CPB
 * and sound-insulation status words, the CPB bandwidth choice read by
 * CalculationSupport.BW_of_Filter, and the sound-insulation standards, tasks and grades. Each flag
 * enumeration gives every member its own bit, so values can be OR-ed together and tested with a
 * bitwise AND.
 */
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Calculations
{
    public enum SummationStateMode
    {
        NoToneAdded = 0,
        ToneAdded = 1,
        Stopped = 2,
        Restarted = 3
    }

    /// <summary>
    /// // Error states. Note -1 is lowest to support comparison.
    /// </summary>
    public enum ToneStatus
    {
        ToneWide = -1,
        Failed = 0,
        Ok = 1,
        TwinPeaks = 2
    }

    /// <summary>
    /// Possbile values that can be found in the instrument-descriptor-structure
    /// </summary>
    // Main use is reading the Raw-data. They are bits!
    public enum StatusCodeIndicators : int
    {
        /// <summary>
        /// Each member is a single bit, with 0 meaning no indicator, so several indicators combine
        /// in one int. The value 128 is not assigned, so the bits jump from 64 to 256.
        /// </summary>
        Undefined = 0,
        OffSelected = 1,
        AveragingTimeLongerNeeded = 2,
        LinearAveragingNeeded = 4,
        AWeightingNeeded = 8,
        HanningNeeded = 16,
        AssessmentOnMAX = 32,
        AssessmentOnRef = 64,
        ZoomInNeeded = 256,
        TwinPeaks = 512,
        ToneTooCloseToBorder = 1024,
        NPWiderThanCB = 2048,
        ZWeightingNeeded = 4096
    }

    /// <summary>
    /// Possbile values that can be found in the cpb-status-structure
    /// </summary>
    // Main use is writing the CPB-data. They are bits!
    public enum CPBStatusCodeIndicators
    {
        /// <summary>
        /// Members are single bits from 1 to 32768, so all these flags fit together in the low 16
        /// bits of one value.
        /// </summary>
        One_OneOctaves = 1,
        Accelerometer = 2,
        LZFmin = 4,
        InstantaneousParam = 8,
        DirectInput = 16,
        FrequencyRange = 32,
        Min_MaxSpectrum = 64,
        OutOfRangeISO = 128,
        OutOfRangeDM = 256,
        GraphLabelNotLeq = 512,
        NotMicrophone = 1024,
        SoundFieldMismatch = 2048,
        OctavesForCurve = 4096,
        NoiseValuesNotDisplayed = 8192,
        ThirdOctavesForLoudness = 16384,
        LZeqNotLogged = 32768,
    }

    /// <summary>
    /// Bandwidth of the CPB filters
    /// </summary>
    public enum BandwidthCpb
    {
        /// <summary>
        /// These are the only two values BW_of_Filter accepts; any other value cast to this type
        /// makes it throw.
        /// </summary>
        ThirdOctaves = 0,
        Octaves = 1,
    }

    /// <summary>
    /// Possible values for critical bandesA statistic
    /// </summary>
    public enum CriticalBandStatus
    {
        /// <summary>
        /// Uses the same -1, 0 and 1 numbering as ToneStatus, but value 2 means TooWide instead of
        /// TwinPeaks.
        /// </summary>
        ToneWide = -1,
        Failed = 0,
        Ok = 1,
        TooWide = 2,
    }

    /// <summary>
    /// Spectrum Classification used by Noise Classification and Tone Assement.
    /// Note that ToneContent is only relevant during TAM calculation.
    /// </summary>
    public enum SpectrumClassifier
    {
        Noise = 0,
        NoisePause = 1,
        ToneCandidate = 2,
        Tone = 3,
        ToneContent = 4,
    }

    /// <summary>
    /// Enumeration of available Sound Insulation Standards
    /// </summary>
    public enum SIStandard
    {
        /// <summary>
        /// None is 0, so a default-initialised field of this type selects no standard.
        /// </summary>
        None = 0,
        ISO9614_1 = 1,
        ISO9614_2 = 2,
        ANSIs12_2 = 3,
        ECMA160 = 4
    }

    /// <summary>
    /// Enumeration of available Sound Insulation Tasks
    /// </summary>
    public enum SITask
    {
        /// <summary>
        /// SP is 0 and is therefore the task held by a default-initialised field.
        /// </summary>
        SP = 0,
        TV = 1,
        CP = 2
    }
    /// <summary>
    /// SI Status codes:
    /// </summary>
    public enum SIStatusCodes
    {
        /// <summary>
        /// None is zero and every other member is a distinct bit from 0x01 to 0x8000, so several SI
        /// conditions can be reported in one value.
        /// </summary>
        None = 0x00,
        ExcludedBand = 0x01,
        DynamicCapability = 0x02,
        Repeatability = 0x04,
        ExtraneousNoise = 0x08,
        ScanTime = 0x10,
        Underrange = 0x20,
        FieldCheck = 0x40,
        SegmentExcluded = 0x80,
        Convergence = 0x100,
        Overload = 0x200,

        CopiedData = 0x400,
        HighLevelOutside = 0x800,
        NegativeDirection = 0x1000,
        TemporalVariability = 0x2000,
        IEC61043ComplianceFailed = 0x4000,
        FieldNonUniformity = 0x8000
    }
    /// <summary>
    /// Levels of graduation availeble in SI calc.
    /// </summary>
    public enum SIGradeType
    {
        Presision = 0,
        Engineering = 1,
        Survey = 2,
    }
}
