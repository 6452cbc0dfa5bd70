using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Signature for handlers of culture change notifications; which parts changed is carried in
	/// CultureEventArgs.
	/// </summary>
	public delegate void CultureEventHandler(object sender, CultureEventArgs e);

	// ************************** Enumerated Types *********************************
	public enum DynamicRange
	{
		None		= 0,
		OneDB		= 1,
		TwoDB		= 2,
		FiveDB		= 3,
		TenDB		= 4,
		TwentyDB	= 5,
		FourtyDB	= 6,
		SixtyDB		= 7,
		EightyDB	= 8,
		HundredDB	= 9
	}

	// indices into LeqClip			
	public enum Excitation
	{
		Impulsive		= 0,				
		InterruptedNoise	        = 1
	}
      
	// ENHANCEMENT_T
	public enum Enhancement
	{
		On      = 0,
		Off     = 1
	}
                  
	/// <summary>
	/// Unlike Enhancement and FrequencyCorrection, here off is 0 and on is 1.
	/// </summary>
	public enum EnsembleAveraging
	{
		off = 0,
		on
	}
             
	// GEN_TYPE_T
	public enum GeneratorType
	{																	// This is ordered per the ROM. Don't change it or it will break
		// backwards compatible. See the enumeration TypeEnum in GenParams.cs.
		Internal = 0, External, Off
	}
	/// <summary>
	/// On is 0 and Off is 1, so a plain int or bool conversion inverts the setting.
	/// </summary>
	public enum FrequencyCorrection
	{
		On      = 0,
		Off     = 1
	}
	/// <summary>
	/// The plain and "2" variants sit on alternating values 0 to 3, so the numbers do not group the
	/// two variants together.
	/// </summary>
	public enum EventTriggerType
	{
		Spl		= 0,
		Leq		= 1,
		Spl2		= 2,
		Leq2		= 3
	}
               
	// The ExchangeRateType indicates the types of exchange rate
	// that are supported.  This type will be associated with any
	// CONTINUOUS_WEIGHTING_T or with any SAMPLE_WEIGHTING_T.
	// It is used to determine whether a profile should be sampled
	// every second or every second or two seconds (for 3.0 dB),
	// every 1/4 second or every 1/4 second or half a second
	// (for 4.0 dB).
	public enum ExchangeRateType
	{
		dB4      = 0,					// 4 dB changes Leq Duration by a factor of 2
		dB5      = 1,					// 5 dB changes Leq Duration by a factor of 2.82
		dB6      = 2					// 6 dB changes Leq Duration by a factor of 4
	}
    
	public enum FrequencyRangeType
	{				// IEC651 requirement
		Full	= 0,
		Partial	= 1
	}

	/// <summary>
	/// Each value equals its line count, for example Lines1600 is 1600, so a cast to int gives the
	/// resolution directly. None is 0.
	/// </summary>
	public enum FFTLines							// FFT Analysis
	{
		None            = 0,
		Lines100        = 100,
		Lines200        = 200,
		Lines400        = 400,
		Lines800        = 800,
		Lines1600       = 1600,
		Lines3200       = 3200,
		Lines6400       = 6400
	}

	/// <summary>
	/// Each value equals the span in hertz, for example KHz5 is 5000, so a cast to int gives the
	/// span. None is 0.
	/// </summary>
	public enum FFTSpan							// FFT Analysis
	{
		None            = 0,
		Hz100           = 100,
		Hz200           = 200,
		Hz500           = 500,
		KHz1            = 1000,
		KHz2            = 2000,
		KHz5            = 5000,
		KHz10           = 10000,
		KHz20           = 20000
	}
	
	// From ReportIds.H
	public enum EDisplayType
	{
		BroadBandSlow           = 0,		// See Report.h
		BroadBandFast           = 1,
		CPBSlow                 = 2,
		CPBFast                 = 3,
		IntensityBroadBand      = 4,
		IntensityCPB            = 5,
		Weather                 = 6,
		/// <summary>
		/// Count is one past the last display type and can size per-type tables. New types go
		/// before it.
		/// </summary>
		Count                   = 7
	}

	/// <summary>
	/// Each value is the integer part of the nominal band name, so 6.3 Hz is 6, 12.5 Hz is 12 and
	/// 31.5 Hz is 31. The values are labels, not exact centre frequencies.
	/// </summary>
	public enum CPBFrequencyList
	{
		Hz6_3    = 6,						// Unrounded 5.607 to nearest integer
		Hz8      = 8,						// Unrounded 7.071 to nearest integer
		Hz10     = 10,						// Unrounded 8.913 to nearest integer
		Hz12_5   = 12,						// Unrounded 11.22 to nearest integer
		Hz16     = 16,						// Unrounded 14.14 to nearest integer
		Hz20     = 20,						// Unrounded 17.82 to nearest integer
		Hz25     = 25,
		Hz31_5   = 31,						// Unrounded 28.21 to nearest integer
		Hz40     = 40,						// Unrounded 35.57 to nearest integer
		Hz50     = 50,						// Unrounded 44.84 to nearest integer
		Hz63     = 63,
		Hz80     = 80,						// Unrounded 71.36 to nearest integer
		Hz100    = 100,
		Hz125    = 125,						// Unrounded 112.0 to nearest integer
		Hz160    = 160,						// Unrounded 141.3 to nearest integer
		Hz200    = 200,						// Unrounded 177.1 to nearest integer
		Hz250    = 250,
		Hz315    = 315,						// Unrounded 282.1 to nearest integer
		Hz400    = 400,						// Unrounded 355.7 to nearest integer
		Hz500    = 500,						// Unrounded 447.7 to nearest integer
		Hz630    = 630,
		Hz800    = 800,						// Unrounded 713.6 to nearest integer
		kHz1     = 1000,
		kHz1_25  = 1250,
		kHz1_6   = 1600,						// Unrounded 1414 to nearest integer
		kHz2     = 2000,						// Unrounded 1770 to nearest integer
		kHz2_5   = 2500,
		kHz3_15  = 3150,						// Unrounded 2821 to nearest integer
		kHz4     = 4000,						// Unrounded 3550 to nearest integer
		kHz5     = 5000,						// Unrounded 4470 to nearest integer
		kHz6_3   = 6300,
		kHz8     = 8000,						// Unrounded 7160 to nearest integer
		kHz10    = 10000,						// Unrounded 8910 to nearest integer
		kHz12_5  = 12500,
		kHz16    = 16000,						// Unrounded 14140 to nearest integer
		kHz20    = 20000,						// Unrounded 17820 to nearest integer
		/// <summary>
		/// Counts the bands above: 22 from 6.3 Hz to 800 Hz plus 14 from 1 kHz to 20 kHz gives 36.
		/// Adding a band means updating this value.
		/// </summary>
		NumberOfFrequencies = 36
	}

	public enum CPBToneStandard
	{											// numbers match the include file ids.h
		ISO = 0,
		DM  = 1
	}

	public enum CPBToneDMStandardISO226
	{										    // numbers match the include file ids.h
		ISO_FreeField	= 0,
		ISO_DiffusedField = 1,
		ISO_2003		= 2
	}

	public enum CPBToneAssessmentState
	{
		Off    = 0,
		On
	}

	/// <summary>
	/// Values run 0 to 4, so the numeric value equals the number of checks per day.
	/// </summary>
	public enum DailyCICNumber
	{
		None,
		Once,
		Twice,
		Thrice,
		FourTimes
	}

	public enum ExternalPowerType
	{
		ChargeOnly,
		TurnOnAndCharge
	}

	public enum EPrinterUsed
	{
		None            = 0,
		MPS,
		PCL,
		PCL_INKJET,
		PCL_LASER,
		SEIKO_DPU
	}

    public enum ColorScaleScheme
    {
        None = 0,
        MultiColor,
        RedBlue,
        BlueRed
    }

    /// <summary>
    /// Undefined is -1, so default(EMarkerTypes) is Exclude, not Undefined. Set Undefined
    /// explicitly.
    /// </summary>
    public enum EMarkerTypes
    {
        Undefined       = (-1),
        Exclude         = 0,
        Event,
        UserDefined,
        Annotation,
        SoundRecording
    }

    /// <summary>
    /// As with EMarkerTypes, the zero value is a real marker (ExcludeId). The later ids follow
    /// declaration order, so inserting one shifts every id after it.
    /// </summary>
    public enum EMarkerIds
    {
        Undefined           = (-1),
        ExcludeId           = 0,
        EventId,
        Marker3Id,
        Marker4Id,
        Marker5Id,
        SoundId,
        VoiceId,
        TextId,
        ImageId,
        UserAnnotationId,
        OverloadId,         // markers list overload events
        TotalMinusExcludeId
    }

	/// <summary>
	/// Each value has a family in the top byte (0x10 total, 0x11 profile, 0x12 result, 0x13 fast
	/// profile, 0x14 report) and a quantity offset in the low bits. The offset is shared across
	/// families, for example Leq +1 and Weather +41.
	/// </summary>
	public enum EParameterGroup
	{
		None            = 0,

		/// <summary>
		/// 0xFF000000 does not fit in int, hence unchecked; it is negative. For example
		/// (int)LeqProfile &amp; (int)Mask gives 0x11000000, the profile family.
		/// </summary>
		Mask            = unchecked((int)0xFF000000),
		TotalMask       = 0x10000000,

		/// <summary>
		/// Offsets 10-15 and 26-31 are unused. Keep offsets identical in every family, because a
		/// quantity is matched across families by its low part.
		/// </summary>
		Leq             = TotalMask + 1,
		Lmax            = TotalMask + 2,
		Lmin            = TotalMask + 3,
		Lp              = TotalMask + 4,
		Lpeak           = TotalMask + 5,
		LN              = TotalMask + 6,
		LSPL            = TotalMask + 7,
	
		Special         = TotalMask + 8,
		HouseKeeping    = TotalMask + 9,
		CpbLeq          = TotalMask + 16,
		CpbLmax         = TotalMask + 17,
		CpbLmin         = TotalMask + 18,
		CpbLp           = TotalMask + 19,
		CpbLN           = TotalMask + 20,
		OccHealthISOEU  = TotalMask + 21,
		OccHealthUS     = TotalMask + 22,
        ReverberationTime = TotalMask + 23,
        SICpbSegment    = TotalMask + 24,
        SICpbInstantaneous = TotalMask + 25,
        SISegment       = TotalMask + 32,
        SIInstantaneous = TotalMask + 33,
        SICpbSurface    = TotalMask + 34,
        SISurface       = TotalMask + 35,
        SIAvg           = TotalMask + 36,
        SICpbAvg        = TotalMask + 37,
        SICpbTotal      = TotalMask + 38,
        SITotal         = TotalMask + 39,

        EnvInst         = TotalMask + 40,
		Weather         = TotalMask + 41,

		/// <summary>
		/// The extra leading zero still gives 0x11000000.
		/// </summary>
		ProfileMask     = unchecked((int)0x011000000),

		LeqProfile      = ProfileMask + 1,
		LmaxProfile     = ProfileMask + 2,
		LminProfile     = ProfileMask + 3,
		LpProfile       = ProfileMask + 4,
		LpeakProfile    = ProfileMask + 5,
		LNProfile       = ProfileMask + 6,
		LSPLProfile     = ProfileMask + 7,
		SpecialProfile  = ProfileMask + 8,
		HouseKeepingProfile     = ProfileMask + 9,
		CpbLeqProfile           = ProfileMask + 16,
		CpbLmaxProfile          = ProfileMask + 17,
		CpbLminProfile          = ProfileMask + 18,
		CpbLpProfile            = ProfileMask + 19,
		CpbLNProfile            = ProfileMask + 20,
		OccHealthISOEUProfile   = ProfileMask + 21,
		OccHealthUSProfile      = ProfileMask + 22,		
		WeatherProfile          = ProfileMask + 41,

		ResultMask              = unchecked((int)0x12000000),

		LeqResult               = ResultMask + 1,
		LmaxResult              = ResultMask + 2,
		LminResult              = ResultMask + 3,
		LpResult                = ResultMask + 4,
		LpeakResult             = ResultMask + 5,
		LNResult                = ResultMask + 6,
		LSPLResult              = ResultMask + 7,
	
		SpecialResult           = ResultMask + 8,
		HouseKeepingResult      = ResultMask + 9,
		CpbLeqResult            = ResultMask + 16,
		CpbLmaxResult           = ResultMask + 17,
		CpbLminResult           = ResultMask + 18,
		CpbLpResult             = ResultMask + 19,
		CpbLNResult             = ResultMask + 20,
		OccHealthISOEUResult    = ResultMask + 21,
		OccHealthUSResult       = ResultMask + 22,
		WeatherResult           = ResultMask + 41,

		// Temporary - not part of report generator
		LeqProfileFast          = 0x13000000 + 1,
		LinstProfileFast        = 0x13000000 + 4,
		HouseKeepingProfileFast = 0x13000000 + 9,
		
        ReportMask              = 0x14000000,

		LeqReport               = ReportMask + 1,
		LmaxReport              = ReportMask + 2,
		LminReport              = ReportMask + 3,
		LpReport                = ReportMask + 4,
		LpeakReport             = ReportMask + 5,
		LNReport                = ReportMask + 6,
		LSPLReport              = ReportMask + 7,

		SpecialReport           = ReportMask + 8,
		HouseKeepingReport      = ReportMask + 9,
		CpbLeqReport            = ReportMask + 16,
		CpbLmaxReport           = ReportMask + 17,
		CpbLminReport           = ReportMask + 18,
		CpbLpReport             = ReportMask + 19,
		CpbLNReport             = ReportMask + 20,
		OccHealthISOEUReport    = ReportMask + 21,
		OccHealthUSReport       = ReportMask + 22,
		WeatherReport           = ReportMask + 41,

        /// <summary>
        /// 0x1400002A is one past WeatherReport (0x14000029). It is not a count of members, because
        /// the values are sparse.
        /// </summary>
        Count			        = 0x14000000 + 42
	}
	
	// FB_ID_T
	public enum FeedBack
	{
		NoFunction      = 0,
		Recording       = 1,
		Pause           = 2,
		BackErase       = 3,
		Reset           = 4,    // Signal to reset a currently paused measurement.
		Start           = 5,    // Signal a triggered start.  e.g., Running --> Recording
		Continue        = 6,    // Signal a triggered continue.  e.g., Paused  --> Recording
		Store           = 7,    // Signal a triggered store.  e.g., Paused --> Stopped
		PauseBackErase  = 8,    // A combination of pause and backerase.
		PresetPause     = 9,    // Signal to start from off and then pause
		ResetStart	    = 10,   // Signal to reset and go over
		PauseStore	    = 11,   // Signal to pause and store
		BackEraseSI     = 12,   // Used by SI implementations and for generating of advanced report (needs an extra IL trigger to signal it)
        PauseBackEraseSI= 13,   // Used by SI implementations to both backerase the measurement and the advanced report at the feedback - equivalent of BackEraseSI + PAUSE    
		/// <summary>
		/// Takes the implicit value 14, one past PauseBackEraseSI.
		/// </summary>
		NoFeedBack
	}

	// The enumeration type ILTrigger specifies how the integrating logic
	// should react to a control signal IL_Trig.  The integrating logic
	// can turn off the control signal, always pass it through, or pass
	// it through only if IntegratingOn and
	// IntegratingLogicExternalControlDoesControl are true.
	public enum ILTrigger
	{
		Off = 0, On
	}
	
	public enum ChannelUsed
	{
		Channel1    = 0, 
		Channel2    = 1,
		BothChannels= 3 										// Needed to use bitwise or operator for combined channels    	    
	}
	           
	public enum EOnIntensity
	{
		Level1     = 0,
		Level2     = 1,
		Level3     = 2,
		Level4     = 3,
		Level5     = 4,
		Level6     = 5,
        Close      = 6
	}        

    /// <summary>
    /// Values follow declaration order starting at 0, so inserting a layout renumbers every one
    /// after it. New layouts go at the end.
    /// </summary>
    public enum EKeyboard
    {
        Czech = 0,
        French,
        German,
        Italian,
        Spanish,
        UK,
        USEnglish,
        USInternational,
        Russian,
        Portuguese,
        Canadian,
        Danish,
        Swedish,
        Slovenian,
        Slovak,
        Romanian,
        SpanishVariation,
        LatinAmerican,
        Dutch,
        BelgianFrench,
        Bulgarian,
        SwissFrench,
        SwissGerman,
        PortugueseBrazilian,
        Norwegian,
        Hungarian,
        Polish214,
        CanadianFrench,
        TurkishQ,
        Serbian,
        Ukranian,
        Lithuanian,
        Greek
    }

    public enum EKeyboardBacklight
    {
        Off = 0,
        On
    }

    public enum ETrafficLightIntensity
    {
        Off = 0,
        Low,
        Normal,
        High
    }

    /// <summary>
    /// The members are single bits and can be combined. For example DateFormat | TimeZone is 0x22;
    /// test one with (changes &amp; CultureChanges.TimeZone) != 0.
    /// </summary>
    [System.Flags]
    public enum CultureChanges
    {
        None                = 0x00,
        CompareInfo         = 0x01,    // cultureinfo.comparer
        DateFormat          = 0x02,    // cultureinfo.DateTimeFormat                        and dateformat
        NumberFormat        = 0x04,    // cultureinfo.NumberFormat                          and numeric format
        TextInfo            = 0x08,    // cultureinfo.textinfo                              and texttransform
        DecimalPoint        = 0X10,    // cultureinfo.numberformat.numberdecimalseparator   and numeric point
        TimeZone            = 0X20,    // TimeZoneInfo
        DateTime            = 0x40
    }

    // ************************** Clip Board Item Enum Types *************************
    // ClipBoardState taken from the environmental clip board is disabled until further notice
    public enum ClipBoardState { Empty,
                                 Copy,
                                 Cut };

    // ********************************* Graph Enum Types ************************************
	public enum DoubleWhat
	{				
		Rows	= 0,
		Columns	= 1
	}

    public enum ConfirmedChange
    {
		None,
		Setup,
                        Project,
                        Template,
		Save,
		CurrentDevice,
		CurrentJob,
		CurrentTransducer,
		PowerOff,
		AutoSuspend,
		DateTime,
		TimeZone,
		CurrentDeviceRemoved,        // Notification
                        Surface,
                        CurrentJobSameDevice,
                        AllSurfaces
    }

    /// <summary>
    /// NumberOfCalibrationInterval (2) is a count sentinel, not a selectable interval.
    /// </summary>
    public enum CalibrationInterval
    {
        Months12 = 0,
        Months24,
        NumberOfCalibrationInterval
    }

    /// <summary>
    /// The explicit values 7 and 10 are not contiguous, so this cannot be used as an array index.
    /// </summary>
    public enum GradeTypeObsolete
    {
        Survey = 7,
        Engineering = 10
    }

    public enum DiskSpeedStatus
    {
        Ok,
        Fail,
        Unknown
    }

    /// <summary>
    /// Values follow declaration order from Stopped = 0, so insert new states only at the end to
    /// keep the existing numbers.
    /// </summary>
    public enum CalibrationState
    {
        Stopped = 0,
        InternalCalibration,
        LevelDetect,
        LevelStable,
        MeasurementDone,
        Failed,
        FailedFieldCheckLevel,
        FailedFieldCheckDirection,
        Success,
        SuccessFieldCheck,
        UserReject,
        LevelStableOutOfRange,
        CICMeasuringBackground,
        CICMeasuringCIC,
        CICDone,
        CICFailed,
        CICSuccess,
        CICAutoSuccess,
        InternalPhaseCalibration,
        Calib4231,
        Calib3541,
        Calib4297,
        CalibCustom,
        LevelDetect4231Ch2,
        LevelDetect4231Ch1Ch2,
        LevelDetect3541Ch1Ch2,
        LevelDetect4297Ch1Ch2,
        LevelDetectCustomCh1,
        LevelDetectCustomCh2,
        LevelStable4231Ch2,
        LevelStable4231Ch1Ch2,
        LevelStable3541Ch1Ch2,
        LevelStable4297Ch1Ch2,
        LevelStableCustomCh1,
        LevelStableCustomCh2,
        FirstMeasDone4231,
        FirstMeasDoneCustom,
        CalibPhase4231,
        CalibPhase3541,
        CalibPhase4297,
        CalibPhaseCustom,
        AcousticPhaseCorrMeas3541,
        PhaseCorrDone3541,
        PResISpectrumMeas3541,
        PResIDone3541,
        AcousticPhaseCorrMeas4297,
        PhaseCorrDone4297,
        PResISpectrumMeas4297,
        PResIDone4297,
        PhaseMeasurementDone,
        SuccessPhaseVerify,
        SuccessPhaseCalib,
        UserRejectPhase,
        CalibFieldCheck,
        FirstPassFieldCheck,
        FirstPassDoneFieldCheck,
        SecondPassFieldCheck,
        MeasurementDoneFieldCheck,
        CalibDetails
    }

    public enum GPRS_3GDiallingState
    {
        Disconnected = 0,
        TryingToConnect,
        Connected,
        TryingToDisconnect
    }
}
