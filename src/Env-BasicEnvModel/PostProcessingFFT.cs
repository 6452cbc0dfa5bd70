/*
 * Turns raw spectra held in model parameters into processed, unit-converted spectra with band
 * totals, tolerance verdicts and tone-assessment results. The constructor subscribes AfterChange
 * handlers to Raw_FFT, Raw_MAX, Raw_ALLFFT, the raw reference and the ten Raw_TW parameters. Each
 * handler copies Lines + 1 short values into a shared double buffer, where -32768 marks an
 * undefined line. It then runs ProcessSpectrum through the vibration converter, computes a total
 * with CalculateTotal and writes the Proc_*, TOTAL_* and axis descriptor outputs. Display setters
 * rerun UpdateUnit and reprocess the stored reference. DoToneAssessment and
 * CheckToleranceExceedance read the same buffers and status fields to publish tone and tolerance
 * results.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Callers create one instance per model pair and must call Dispose to detach every parameter
    /// handler the constructor attached. The class is not declared IDisposable, so nothing calls
    /// Dispose automatically.
    /// </summary>
    public class PostProcessingFFT
    {
        /// <summary>
        /// UpdateUnit compares these transducer names with the string from GetTypeOfTransducer.
        /// NONE is also the tone-spectrum selection that turns tone assessment off.
        /// </summary>
        private const string MICROPHONE = "Microphone";
        private const string ACCELEROMETER = "Accelerometer";
        private const string DIRECT = "Direct";
        private const string NONE = "None";

        /// <summary>
        /// All working buffers share this size. The code fills indices 0 to Lines inclusive, so
        /// Lines + 1 values are used. With Lines = 6400 every one of the 6401 slots is filled.
        /// </summary>
        private const int MAX_FFT_LINES = 6400 + 1;
        /// <summary>
        /// The field yMax starts at 140 * 100 = 14000 until the YMax setter replaces it.
        /// </summary>
        private const double Y_MAX_DEFAULT = 140 * 100.0;
        /// <summary>
        /// Divisor that turns values returned by the converter back into the stored scale in
        /// CalculateTotal and UpdateUnitOutputUserobject. DoToneAssessment also writes it as the
        /// final ToneAssessmentProgress value.
        /// </summary>
        private const int DB100 = 100;


        #region Attributes

        /// <summary>
        /// Chooses which tone class CreateFFTTone builds. It changes only through the Standard
        /// setter, which rebuilds the tone object.
        /// </summary>
        private ToneStandard toneStandard;
        
        /// <summary>
        /// Write-only flag. While it is true, UpdateUnit leaves the units of LCZF and LCZF(100ms)
        /// unchanged.
        /// </summary>
        private bool calibrationActive;
        /// <summary>
        /// Starts as Undefined, so the first assignment of any defined axis type differs from it
        /// and runs the full refresh in the YAxisDisplay setter.
        /// </summary>
        private YaxisDisplay yAxis = YaxisDisplay.Undefined;
        private double yMax = Y_MAX_DEFAULT;

        // Buffers used for Unitconversion and Scaling
        private double[] scaledFFTDataBuffer = new double[MAX_FFT_LINES];
        /// <summary>
        /// Reusable per-spectrum buffers. Each handler overwrites the first Lines + 1 entries in
        /// place and passes the same array object to SetValue on every update, so a later update
        /// reuses the array an earlier one published.
        /// </summary>
        private double[] fftDataBuffer = new double[MAX_FFT_LINES];
        private double[] maxDataBuffer = new double[MAX_FFT_LINES];
        private double[] refDataBuffer = new double[MAX_FFT_LINES];
        /// <summary>
        /// Short buffers with three uses: RawAllFFTAfterChangeHandler splits the combined buffer
        /// into them, ResetParameters fills them with -32768, and CopyNoResetSaveParameters
        /// snapshots the live raw arrays into them for RecallNoResetSaveParameters to publish
        /// again.
        /// </summary>
        private short[] rawFFTDataBuffer = new short[MAX_FFT_LINES];
        private short[] rawMAXDataBuffer = new short[MAX_FFT_LINES];
        /// <summary>
        /// Scratch copy used by CalculateTotal on the dB path. The absolute-value conversion writes
        /// into it instead of into the caller's spectrum.
        /// </summary>
        private double[] absTempBuff = new double[MAX_FFT_LINES];
        /// <summary>
        /// Holds the scaled FFT values between CalculateSpectrum and UpdateSpectrum. The tolerance
        /// window checks read their values from here.
        /// </summary>
        private double[] fftScaledTempBuffer = new double[MAX_FFT_LINES];
        private ITemplateModelSupport model = null;
        private IBasicEnvTemplateModel templateModel = null;
        /// <summary>
        /// Guards the raw-spectrum handlers, ResetParameters and the copy/recall pair, because all
        /// of them write the shared buffers above.
        /// </summary>
        private CriticalSection criticalSection = null;

        /// <summary>
        /// Replaced as a whole by CreateFFTTone. ShowAssessmentProgress listens to its progress
        /// event while it is attached.
        /// </summary>
        private FFTTone fftTone;

        /// <summary>
        /// Post-weighting A also makes DoToneAssessment apply the converter's post-weighting before
        /// assessment.
        /// </summary>
        private PostWeighting postWeightingType = PostWeighting.Z;
        private Scaling scalingType = Scaling.RMS;
        /// <summary>
        /// Only stored and returned through FrequencyRangeType within this class.
        /// </summary>
        private FrequencyRangeType frequencyRangeType;
        private TInput inputType;
        /// <summary>
        /// Chooses which converter key the constructor retrieves. When true, DoToneAssessment also
        /// needs IsToneCursorSelected before it does any work.
        /// </summary>
        private bool measurementSupported = false;
        private VibrationUnitConversionScaled vibrationUnitConversionScaled;
        /// <summary>
        /// Filled once in the constructor. UpdateUnitOutputUserobject() walks these lists to push
        /// the current scaling, lines, span and Y maximum into every unit user object.
        /// </summary>
        private IParameterCollection UnitOutputSetupParameters = new ParameterCollection();
        private IParameterCollection UnitOutputOutputParameters = new ParameterCollection();

        /// <summary>
        /// Only stored and returned through SuspendUpdate within this class.
        /// </summary>
        private bool suspendUpdate;
        /// <summary>
        /// Set through NoOfLines and Span. They feed the unit user objects, the converter's noise
        /// bandwidth and the frequency resolution used in tolerance checks. These are separate from
        /// numberOfLines.
        /// </summary>
        private int noOfLines;
        private int span;
        /// <summary>
        /// Only stored and returned through ToneAssessmentStatus.
        /// </summary>
        private ToneAssessmentState toneAssessmentStatus;
        /// <summary>
        /// Line count read from the Lines setup parameter by the constructor and by the raw
        /// handlers. UnitConversionAndScaling and the tolerance checks use the value last read.
        /// </summary>
        private int numberOfLines = 0;
        /// <summary>
        /// Holds an output parameter name such as Proc_FFT, Proc_MAX, Proc_RefSpectrum or
        /// Proc_TW&lt;n&gt;, or NONE. DoToneAssessment looks up that parameter by this name.
        /// </summary>
        private string toneAssessmentSpectrumType = String.Empty;
        /// <summary>
        /// Holds FFT, MAX, REF, TW or empty for the assessment DoToneAssessment started. The abort
        /// handler reads it to clear the matching cached result.
        /// </summary>
        private string strAssessmentInProgressOn = string.Empty;
        private float centerFrequency;
        /// <summary>
        /// Recomputed as Span / NoOfLines at each tolerance window check.
        /// </summary>
        private float frequencyResolution;
        /// <summary>
        /// Static lock, so DoToneAssessment runs one call at a time across every instance of this
        /// class, not just per instance.
        /// </summary>
        private static object toneAssObj = new object();
        /// <summary>
        /// Copied into every unit user object as MaxFullScale. It has no other use here.
        /// </summary>
        private double maxFullScaleLevel = 0;
        /// <summary>
        /// Working slot, overwritten by each reference refresh and by ForceAxisDescriptor. Its
        /// value is only meaningful right after the step that assigned it.
        /// </summary>
        private ConstantBandwidthAxisDescriptor constBandwidthDescriptor = null;
        /// <summary>
        /// Set at construction and cleared by InitializePostProcessingFFT. No other reader appears
        /// in this class.
        /// </summary>
        private bool firstStart = false;
        /// <summary>
        /// CheckToleranceExceedance sets this to true once per pass. The first Peak window in the
        /// pass then copies fftScaledTempBuffer into scaledFFTDataBuffer, and later Peak windows
        /// reuse that copy.
        /// </summary>
        private bool copyBuffer = true;

        /// <summary>
        /// Computes band totals. Its axis, scaling and window settings are static members of
        /// TotalRMSCalculations, set in InitializeTotalRMSCalculation and in the setters.
        /// </summary>
        private TotalRMSCalculations totalRMSCalculations = new TotalRMSCalculations();

        /// <summary>
        /// The raw reference spectrum parameter stored under REFSPECTRUM_KEY. Its axis descriptor
        /// provides the lines, span and centre used each time the reference is reprocessed.
        /// </summary>
        IParameter paramRawReference = null;
       
        //Enum variable used to check status indicator for single FFT computation.
        private int refStatusIndicator = 0;
        /// <summary>
        /// Status words cached per spectrum by DoToneAssessment. They are published again without
        /// reassessment while the matching bit in toneAssessmentPerformedOnGraph stays set, or
        /// while the reference marker stays at 2.
        /// </summary>
        private int fftStatusIndicator = 0;
        private int maxStatusIndicator = 0;

        /// <summary>
        /// Declared here and not invoked within this class.
        /// </summary>
        internal System.EventHandler unlockToneAssessmentOnNT = null;

		/// <summary>
		/// Recomputed from the tolerance result parameters at each
		/// CalculateOverallAndPersistentResults call. RawFFTAfterChangeHandler also clears all
		/// three when Raw_FFT becomes undefined.
		/// </summary>
		private bool isAboveLimit = false;
        private bool isBelowLimit = false;
        private bool isPassed = false;

        /// <summary>
        /// Bit mask of spectra already assessed for tones: value 1 for FFT, 2 for MAX, 4 for a
        /// tolerance window. The abort handler clears bits 1 and 2. Only FFT and MAX read their bit
        /// to skip reassessment.
        /// </summary>
        public int toneAssessmentPerformedOnGraph = 0;

        /// <summary>
        /// UpdateStatusIndicator reads this flag to decide whether a set value 2 survives, then
        /// clears it. Each time it is set, it affects one status update.
        /// </summary>
        public bool isMeasurementRunning = false;

        /// <summary>
        /// While true, CheckToleranceExceedance skips the ten spectrum windows and LACeq and
        /// evaluates only RPM, instantaneous RPM and LACF.
        /// </summary>
        public bool isCallFromLACF = false;


        #endregion

        /// <summary>
        /// Throws if either model is null. The order of steps matters: criticalSection must exist
        /// before ResetParameters enters it, and paramRawReference must be retrieved before
        /// InitializeParameterEventHandlers subscribes to it.
        /// </summary>
        public PostProcessingFFT(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, bool measurementsSupported)
        {
            if (model == null)
                throw new Exception("Critical Error: Model instance null");

            if (templateModel == null)
                throw new Exception("Critical Error: Template Model instance null");

            this.model = model;
            this.templateModel = templateModel;
            measurementSupported = measurementsSupported;
            criticalSection = new CriticalSection();

            // Initial line count for buffer copies. The raw handlers refresh it from the same
            // setup parameter on each update.
            numberOfLines = (int)model.SetupParameters["Lines"].Value;
            paramRawReference = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");

            // Clears the raw and processed outputs to the -32768 and double.MinValue sentinels
            // before any handler is attached.
            ResetParameters();
            InitializeParameterEventHandlers();

            // A measuring instance uses the converter stored under VUCS_PRIMARY_KEY, and a
            // view-only instance uses the one under VUCS_VIEW_KEY. Every property setter below
            // reads or writes that converter.
            if (measurementsSupported)
            {
                vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
            }
            else
            {
                vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_VIEW_KEY");
            }
            vibrationUnitConversionScaled.Initialize();

            firstStart = true;
            // Runs while yAxis is still Undefined and the scaling is RMS, so the static total
            // settings start from those values until a setter changes them.
            InitializeTotalRMSCalculation();

            // Setup parameters whose unit user objects must follow scaling, lines, span and Y
            // maximum. These include channel 1 and channel 2 input levels, Level and the overall,
            // LAeq and LBeq tolerance limits.
            UnitOutputSetupParameters.Add(model.SetupParameters["MaxPeakRecordingLevel"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["MaxInputLevel"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["MaxPeakRecordingLevel" + Model.ChannelName(Hardware.TChannels.Ch2)]);
            UnitOutputSetupParameters.Add(model.SetupParameters["MaxInputLevel" + Model.ChannelName(Hardware.TChannels.Ch2)]);
            UnitOutputSetupParameters.Add(model.SetupParameters["Level"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowUpperLimit"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowLowerLimit"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowUpperLimitLAeq"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowLowerLimitLAeq"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowUpperLimitLBeq"]);
            UnitOutputSetupParameters.Add(model.SetupParameters["ToleranceWindowLowerLimitLBeq"]);

            // Output parameters that also receive the user object settings.
            // UpdateUnitOutputUserobject() casts both their Unit and UnitOutput user objects.
            UnitOutputOutputParameters.Add(model.OutputParameters["LCZF"]);
            UnitOutputOutputParameters.Add(model.OutputParameters["MaxInputLevel"]);

            // Built last, from whatever toneStandard holds before Standard is ever set.
            CreateFFTTone();
        }

        #region Propoerties

        /// <summary>
        /// Besides storing the span, it refreshes every unit user object so the converted limits
        /// use the new span.
        /// </summary>
        public int Span
        {
            set
            {
                span = value;
                vibrationUnitConversionScaled.ZoomFactor = span; // this span is used for calculating noise bandwidth if unitconverion has to be done
                UpdateUnitOutputUserobject();
            }
            get { return span; }
        }

        public float CenterFrequency
        {
            set { centerFrequency = value; }
            get { return centerFrequency; }
        }

        /// <summary>
        /// The converter uses this for noise bandwidth. Stored lines also cap the loop in
        /// UpdateSpectrumWhenPaused and set the frequency resolution for tolerance windows.
        /// </summary>
        public int NoOfLines
        {
            set
            {
                noOfLines = value;
                vibrationUnitConversionScaled.NumberOfLines = noOfLines; // this numberOfLine is used for calculating noise bandwidth if unitconverion has to be done
                UpdateUnitOutputUserobject();
            }
            get { return noOfLines; }
        }

        public FrequencyRangeType FrequencyRangeType
        {
            set { frequencyRangeType = value; }
            get { return frequencyRangeType; }
        }

        /// <summary>
        /// Stores the value as given but returns it times 100. Setting 140 makes the getter return
        /// 14000. UpdateUnitOutputUserobject divides by 100 to undo this.
        /// </summary>
        public double YMax
        {
            set
            {
                yMax = value;
                UpdateUnitOutputUserobject();
            }
            get { return yMax * 100; }
        }

        public double MaxFullScaleLevel
        {
            set { maxFullScaleLevel = value; }
            get { return maxFullScaleLevel; }
        }

        /// <summary>
        /// Updates the converter and the static total scaling first, then the user objects and
        /// units. After that it reprocesses the stored reference so Proc_RefSpectrum and TOTAL_REF
        /// match the new scaling.
        /// </summary>
        public Scaling ScalingType
        {
            set
            {
                scalingType = value;
                vibrationUnitConversionScaled.ScalingType = value;

                TotalRMSCalculations.Scaling = value.ToString();
                UpdateUnitOutputUserobject();
                UpdateUnit();

                constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                if (-1 != constBandwidthDescriptor.FFTLines)
                {
                    int lines = constBandwidthDescriptor.FFTLines;
                    int spanTemp = constBandwidthDescriptor.Span;
                    float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                    string transducer = constBandwidthDescriptor.Transducer;  

                    // preweighting can be either A, C, Z or Flat. Value 1 corresonds to Flat as postweighing is disabled
                    short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                    // The line count here comes from the reference's own descriptor, not the
                    // current Lines setup. A reference stored at one resolution is reprocessed at
                    // that resolution.
                    short[] dataBuffer = (short[])paramRawReference.Value;
                    for (int shortIndex = 0; shortIndex <= lines; shortIndex++)
                        refDataBuffer[shortIndex] = dataBuffer[shortIndex];

                    ProcessSpectrum(refDataBuffer, false);
                    IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                    double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                    ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                    model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                    model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
                }
            }
            get { return scalingType; }
        }

        public PostWeighting PostWeightingType
        {
            set
            {
                postWeightingType = value;
                vibrationUnitConversionScaled.PostWeightingType = value;

                UpdateUnitOutputUserobject();

                // Same reference refresh as in ScalingType, so the processed reference and its
                // total pick up the new post-weighting.
                constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                if (-1 != constBandwidthDescriptor.FFTLines)
                {
                    int lines = constBandwidthDescriptor.FFTLines;
                    int spanTemp = constBandwidthDescriptor.Span;
                    float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                    string transducer = constBandwidthDescriptor.Transducer;
                    short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                    short[] dataBuffer = (short[])paramRawReference.Value;
                    for (int shortIndex = 0; shortIndex <= lines; shortIndex++)
                        refDataBuffer[shortIndex] = dataBuffer[shortIndex];

                    ProcessSpectrum(refDataBuffer, false);
                    IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                    double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                    ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                    model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                    model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
                }
            }
            get { return postWeightingType; }
        }

        /// <summary>
        /// The unit system lives only in the converter, which the getter reads back. UpdateUnit and
        /// the reference refresh then rebuild unit strings and values for it.
        /// </summary>
        public PhysicalUnit PhysicalUnitType
        {
            set
            {
                // Need not to update user object because we are setting radio button in
                // Spectrum Dialog. Setting radio button causes SetPhysicalUnitType and this function
                // will get invoked.
                vibrationUnitConversionScaled.PhysicalUnitType = value;

                // Fill the buffer from reference spectrum RAW parameter

                UpdateUnit();
                constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                if (-1 != constBandwidthDescriptor.FFTLines)
                {
                    int lines = constBandwidthDescriptor.FFTLines;
                    int spanTemp = constBandwidthDescriptor.Span;
                    float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                    string transducer = constBandwidthDescriptor.Transducer;  
                    short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                    short[] dataBuffer = (short[])paramRawReference.Value;
                    for (int shortIndex = 0; shortIndex <= lines; shortIndex++)
                        refDataBuffer[shortIndex] = dataBuffer[shortIndex];

                    ProcessSpectrum(refDataBuffer, false);
                    IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                    double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                    ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                    model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                    model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
                }
            }
            get { return vibrationUnitConversionScaled.PhysicalUnitType; }
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise it updates the converter and the
        /// static axis setting used by totals, rebuilds units and refreshes the reference.
        /// </summary>
        public YaxisDisplay YAxisDisplay
        {
            set
            {
                if (yAxis != value)
                {
                    yAxis = value;
                    vibrationUnitConversionScaled.YAxisDisplay = yAxis;
                    TotalRMSCalculations.YAxisDisplay = yAxis.ToString();
                    // Need not to update user object because we are setting radio button in
                    // Spectrum Dialog. Setting radio button causes SetPhysicalUnitType and this function
                    // will get invoked.

                    UpdateUnit();

                    constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                    if (-1 != constBandwidthDescriptor.FFTLines)
                    {
                        int lines = constBandwidthDescriptor.FFTLines;
                        int spanTemp = constBandwidthDescriptor.Span;
                        float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                        string transducer = constBandwidthDescriptor.Transducer;  
                        short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                        short[] dataBuffer = (short[])paramRawReference.Value;
                        for (int shortIndex = 0; shortIndex <= lines; shortIndex++)
                            refDataBuffer[shortIndex] = dataBuffer[shortIndex];

                        ProcessSpectrum(refDataBuffer, false);
                        IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                        double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                        ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                        model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                        model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
                    }
                }
            }
            get
            {
                return yAxis;
            }
        }

        /// <summary>
        /// Stores the display type in the converter and writes a Y maximum into the user object of
        /// the ToleranceWindowLowerLimit unit output, creating that object if missing. It then
        /// rebuilds units and refreshes the reference.
        /// </summary>
        public SpectrumDisplay SpectrumDisplayType
        {
            set
            {
                vibrationUnitConversionScaled.SpectrumDisplayType = value;
                // Local value that shadows the field. YMax returns the stored value times 100, so
                // with 140 stored and a compensation factor of 0 this gives (14000 + 0) / 100 =
                // 140.
                double yMax = (YMax + vibrationUnitConversionScaled.ScalingCompensationFactor) / 100;
                IParameter paramTolWin = model.SetupParameters["ToleranceWindowLowerLimit"];
                if (paramTolWin.UnitOutput.UserObject == null)
                {
                    paramTolWin.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                }

                UnitUserObjectForUnitConversion usrTolWinobj = (UnitUserObjectForUnitConversion)paramTolWin.UnitOutput.UserObject;
                usrTolWinobj.YMax = yMax;
                
                UpdateUnit();
                SpectrumDisplayChangeHandler();

                constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                if (-1 != constBandwidthDescriptor.FFTLines)
                {
                    int lines = constBandwidthDescriptor.FFTLines;
                    int spanTemp = constBandwidthDescriptor.Span;
                    float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                    string transducer = constBandwidthDescriptor.Transducer;
                    short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                    short[] dataBuffer = (short[])paramRawReference.Value;
                    for (int shortIndex = 0; shortIndex <= lines; shortIndex++)
                        refDataBuffer[shortIndex] = dataBuffer[shortIndex];

                    ProcessSpectrum(refDataBuffer, false);
                    IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                    double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                    ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                    model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                    model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
                }
            }
            get { return vibrationUnitConversionScaled.SpectrumDisplayType; }
        }

        /// <summary>
        /// Skipped entirely while SuspendInputType is true. The guard stops a change raised by unit
        /// updates from re-entering this setter.
        /// </summary>
        public TInput InputType
        {
            set
            {
                if (!SuspendInputType)
                {
                    inputType = value;
                    vibrationUnitConversionScaled.InputType = inputType;

                    UpdateUnitOutputUserobject();

                    UpdateUnit();
                }
            }
            get { return inputType; }
        }

        //Used to prevent spectrum update during initialisation
        public bool SuspendUpdate
        {
            set { suspendUpdate = value; }
            get { return suspendUpdate; }
        }

        // Used to prevent recursive change event call
        private bool suspendInputType;
        public bool SuspendInputType
        {
            set { suspendInputType = value; }
            // Plain read of the flag the InputType setter checks before applying a new input type.
            get { bool b = suspendInputType; return b; }
        }

        // Used to prevent recursive change event call
        private bool suspendTransducerParameters;
        public bool SuspendTransducerParameters
        {
            set { suspendTransducerParameters = value; }
            // Only stored and returned within this class.
            get { bool b = suspendTransducerParameters; return b; }
        }

        public bool CalibrationActive
        {
            set { calibrationActive = value; }
        }

        /// <summary>
        /// Stores the selected spectrum name and rewrites ToneStatusIndicator from 0. NONE gives 1.
        /// Proc_RefSpectrum gives 64 when the reference parameter is missing or defined, and 1 when
        /// it exists but is undefined. Other names leave the status at 0.
        /// </summary>
        public string ToneAssessmentSpectrumType
        {
            set
            {
                IParameter paramStatus = model.OutputParameters["ToneStatusIndicator"];
                int statusIndicator = model.OutputParameters["ToneStatusIndicator"].ValueInt16;
                statusIndicator = 0;
                this.toneAssessmentSpectrumType = value;
               
                if (toneAssessmentSpectrumType.ToString() == NONE)
                {
                    statusIndicator |= 1;
                    paramStatus.SetValue((short)statusIndicator);
                }
                else if (toneAssessmentSpectrumType == "Proc_RefSpectrum")
                {
                    IParameter spectrumRefParam = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");    

                    if(null == spectrumRefParam || false == spectrumRefParam.Undefined)
                    {
                        statusIndicator = 0;
                        statusIndicator |= 64;
                        paramStatus.SetValue((short)statusIndicator);
                    }
                    else
                    {
                        statusIndicator = 0;
                        statusIndicator |= 1;
                        paramStatus.SetValue((short)statusIndicator);
                    }
                }
                else if (statusIndicator != 0)
                {
                    UpdateStatusIndicator();
                }
            }
            get { return toneAssessmentSpectrumType; }
  
        }

        /// <summary>
        /// Setting the standard always rebuilds the tone object, even when the value is unchanged.
        /// Any tone result held by the old object is dropped with it.
        /// </summary>
        public ToneStandard Standard
        {
            set
            {
                toneStandard = value;
                //If the Tone Standard is changed, tone object has to be changed
                CreateFFTTone();
            }
            get { return toneStandard; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Runs under a lock on this instance. The old tone object's progress handler is detached
        /// before it is disposed, so a disposed object never calls ShowAssessmentProgress.
        /// </summary>
        private void CreateFFTTone()
        {
            lock (this)
            {
                if (fftTone != null)
                {
                    fftTone.tonelineProgress -= new System.EventHandler(ShowAssessmentProgress);
                    fftTone.Dispose();
                    this.fftTone = null;
                }

                // ISO and DS each build their own tone class. Other standards leave fftTone null
                // before the progress handler is attached.
                switch (toneStandard)
                {
                    case ToneStandard.ISO:
                        fftTone = new FFTToneISO();
                        break;

                    case ToneStandard.DS:
                        fftTone = new FFTToneDS();
                        break;

                    default:
                        {
                            break;
                        }
                }
                fftTone.tonelineProgress += new System.EventHandler(ShowAssessmentProgress);
            }
        }

        /// <summary>
        /// Passes the abort flag to the tone object. When the flag becomes true, it clears the
        /// published tone status and invalidates the cached result for the spectrum under
        /// assessment, so the next DoToneAssessment call recomputes it.
        /// </summary>
        private void IsToneAssessmentAbortedAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (null == param)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        fftTone.IsAssessmentAborted = (bool)param.Value;

                        if ((bool)param.Value)
                        {
                            this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)0);
                            this.model.OutputParameters["IsToneDetected"].SetValue(false);

                            // Example: with FFT and MAX both cached the mask is 3. An FFT abort
                            // gives 3 & 6 = 2, so only the MAX result stays cached.
                            switch (strAssessmentInProgressOn)
                            {
                                case "FFT":
                                    {
                                        if (1 == (toneAssessmentPerformedOnGraph & 1))
                                        {
                                            toneAssessmentPerformedOnGraph &= 6; // Since bit 0 in AND is 0, only this bit can become 0.
                                        }
                                        break;
                                    }
                                case "MAX":
                                    {
                                        if (2 == (toneAssessmentPerformedOnGraph & 2))
                                        {
                                            toneAssessmentPerformedOnGraph &= 5; // Since bit 1 in AND is 0, only this bit can become 0.
                                        }
                                        break;
                                    }
                                // Writing 1 moves the reference marker off 2. DoToneAssessment
                                // treats 2 as an existing reference result, so the reference is
                                // reassessed next time.
                                case "REF":
                                    {
                                        IParameter p1 = (IParameter)model.RetriveValue("ASSESSMENT_ON_REF_KEY");

                                        if (null != p1)
                                        {
                                            p1.SetValue((short)1);
                                        }
                                        break;
                                    }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds Proc_TW&lt;n&gt; whenever Raw_TW&lt;n&gt; changes. The axis settings are copied
        /// from the Proc_FFT descriptor, and the total is computed from the processed window
        /// spectrum.
        /// </summary>
        void Raw_TWAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            // Calculate total when this parameter changes

            IParameter paramSolidRawSpectrum = sender as IParameter;
            if (null == paramSolidRawSpectrum)
                return;

            // Strips the prefix to get the window suffix. For Raw_TW7 this gives 7, so the target
            // is Proc_TW7.
            string twLocalName = paramSolidRawSpectrum.Name.Substring("Raw_TW".Length);
            IParameter paramSolidProcSpectrum=null;

            paramSolidProcSpectrum = model.OutputParameters["Proc_FFT"];
            ConstantBandwidthAxisDescriptor fAxisDescriptor
                = (ConstantBandwidthAxisDescriptor)paramSolidProcSpectrum.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

            switch (eventArgs.Part)
            {
                // When the raw window becomes undefined, Proc_TW<n> gets the FFT axis settings, a
                // total of double.MinValue and is itself marked undefined.
                case ParameterChange.Undefined:
                    {
                        ConstantBandwidthAxisDescriptor fAxisDescriptorProcessed
                            = (ConstantBandwidthAxisDescriptor)this.model.OutputParameters["Proc_TW" + twLocalName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

                        fAxisDescriptorProcessed.Total = double.MinValue;
                        fAxisDescriptorProcessed.FFTLines = fAxisDescriptor.FFTLines;
                        fAxisDescriptorProcessed.Span = fAxisDescriptor.Span;
                        fAxisDescriptorProcessed.CenterFrequency = fAxisDescriptor.CenterFrequency;
                        fAxisDescriptorProcessed.PreWeightingType = fAxisDescriptor.PreWeightingType;
                        fAxisDescriptorProcessed.Transducer = fAxisDescriptor.Transducer;

                        this.model.OutputParameters["Proc_TW" + twLocalName].Undefined = true;
                        break;
                    }
                case ParameterChange.Value:
                    {
                        short[] paramSolidRawSpectrumValueBuffer = null;
                        double[] paramSolidProcSpectrumValue = null;
                        int l_NoOfLines = (int)model.SetupParameters["Lines"].Value;
                        double local_TotalRMS = 0;
                        short i;

                        paramSolidRawSpectrumValueBuffer = (short[])paramSolidRawSpectrum.Value;
                        // A raw array shorter than Lines is overwritten in place with -32768 and
                        // marked undefined, and nothing is published to Proc_TW<n>.
                        if (paramSolidRawSpectrumValueBuffer.Length < l_NoOfLines)
                        {
                            for (i = 0; i < paramSolidRawSpectrumValueBuffer.Length; i++)
                            {
                                paramSolidRawSpectrumValueBuffer[i] = -32768;
                            }
                            paramSolidRawSpectrum.Undefined = true;
                            return;
                        }
                        //Check if Proc_TW* is undefined
                        if (this.model.OutputParameters["Proc_TW" + twLocalName].Undefined)
                        {
                            // Reuses the existing Proc_TW array only when it is defined and holds
                            // exactly Lines + 1 values. Otherwise a new array of that size is
                            // made.
                            paramSolidProcSpectrumValue = new double[l_NoOfLines + 1];
                        }
                        else
                        {
                            paramSolidProcSpectrumValue = (double[])this.model.OutputParameters["Proc_TW" + twLocalName].Value;
                            if (paramSolidProcSpectrumValue.Length != l_NoOfLines + 1)
                                paramSolidProcSpectrumValue = new double[l_NoOfLines + 1];
                        }
                        for (i = 0; i <= l_NoOfLines; i++)
                        {
                            paramSolidProcSpectrumValue[i] = paramSolidRawSpectrumValueBuffer[i];
                        }

                        if (paramSolidProcSpectrumValue[0] != -32768)
                        {
                            ProcessSpectrum(paramSolidProcSpectrumValue, false);
                            local_TotalRMS = CalculateTotal(paramSolidProcSpectrumValue, 0, l_NoOfLines, YAxisDisplay);

                            ConstantBandwidthAxisDescriptor fAxisDescriptorProcessed
                                = (ConstantBandwidthAxisDescriptor)this.model.OutputParameters["Proc_TW" + twLocalName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

                            fAxisDescriptorProcessed.Total = local_TotalRMS;
                            fAxisDescriptorProcessed.FFTLines = fAxisDescriptor.FFTLines;
                            fAxisDescriptorProcessed.Span = fAxisDescriptor.Span;
                            fAxisDescriptorProcessed.CenterFrequency = fAxisDescriptor.CenterFrequency;
                            fAxisDescriptorProcessed.PreWeightingType = fAxisDescriptor.PreWeightingType;
                            fAxisDescriptorProcessed.Transducer = fAxisDescriptor.Transducer;

                            this.model.OutputParameters["Proc_TW" + twLocalName].SetValue(paramSolidProcSpectrumValue);
                        }
                        else
                        {
                            short[] dataBuffer = (short[])paramSolidRawSpectrum.Value;
                            ConstantBandwidthAxisDescriptor fAxisDescriptorProcessed
                                = (ConstantBandwidthAxisDescriptor)this.model.OutputParameters["Proc_TW" + twLocalName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

                            fAxisDescriptorProcessed.Total = double.MinValue;
                            fAxisDescriptorProcessed.FFTLines = fAxisDescriptor.FFTLines;
                            fAxisDescriptorProcessed.Span = fAxisDescriptor.Span;
                            fAxisDescriptorProcessed.CenterFrequency = fAxisDescriptor.CenterFrequency;
                            fAxisDescriptorProcessed.PreWeightingType = fAxisDescriptor.PreWeightingType;
                            fAxisDescriptorProcessed.Transducer = fAxisDescriptor.Transducer;

                            this.model.OutputParameters["Proc_TW" + twLocalName].SetValue(dataBuffer);
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// Attaches the processing handlers. Dispose detaches the same set, so any handler added
        /// here must also be removed there.
        /// </summary>
        private void InitializeParameterEventHandlers()
        {
            model.OutputParameters["Raw_FFT"].AfterChange += new ParameterEventHandler(RawFFTAfterChangeHandler);
            model.OutputParameters["Raw_MAX"].AfterChange += new ParameterEventHandler(RawMaxAfterChangeHandler);
            model.OutputParameters["Raw_ALLFFT"].AfterChange += new ParameterEventHandler(RawAllFFTAfterChangeHandler);
            model.OutputParameters["IsToneAssessmentAborted"].AfterChange += new ParameterEventHandler(IsToneAssessmentAbortedAfterChangeHandler);
            paramRawReference.AfterChange += new ParameterEventHandler(RawRefSpectrumAfterChangehandler);
            // Windows are numbered 1 to 10, and the same handler serves all of them. It finds its
            // window from the sender's name.
            for (short i = 1; i <= 10; i++)
            {
                model.OutputParameters["Raw_TW" + i].AfterChange += new ParameterEventHandler(Raw_TWAfterChangeHandler);
            }
        }

        /// <summary>
        /// Splits one combined buffer into FFT and MAX halves and republishes them as Raw_FFT and
        /// Raw_MAX, where their own handlers do the processing.
        /// </summary>
        private void RawAllFFTAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (null == param && param.Name != model.OutputParameters["Raw_ALLFFT"].Name)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        //Tonenotification required for RawFFT , MAX to be fired from BF
                        //DPC fires the AllFFT when all RawFft and RawMax notification is received.
                        try
                        {
                            criticalSection.Enter();
                            int l_NoOfLines = (int)model.SetupParameters["Lines"].Value;
                            int i = 0;

                            short[] arrAllFFTBuff = (short[])param.Value;
                            for (i = 0; i <= l_NoOfLines; i++)
                                rawFFTDataBuffer[i] = arrAllFFTBuff[i];

                            // The MAX half starts right after the FFT half. With Lines = 400, FFT
                            // values are at 0 to 400 and MAX values at 401 to 801.
                            int index = l_NoOfLines + 1;
                            for (i = 0; i <= l_NoOfLines; i++)
                                rawMAXDataBuffer[i] = arrAllFFTBuff[index + i];
                            this.model.OutputParameters["Raw_FFT"].SetValue(rawFFTDataBuffer);
                            this.model.OutputParameters["Raw_MAX"].SetValue(rawMAXDataBuffer);
                        }
                        finally
                        {
                            criticalSection.Leave();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Processes a new raw FFT under the critical section. It copies Lines + 1 values, decides
        /// whether any line is defined, clears the total, then processes, totals and publishes
        /// Proc_FFT when data exists.
        /// </summary>
        private void RawFFTAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (null == param && param.Name != model.OutputParameters["Raw_FFT"].Name)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        try
                        {
                            criticalSection.Enter();
                            IParameter currentNoOfLines = model.SetupParameters["Lines"];

                            numberOfLines = (int)currentNoOfLines.Value;

                            int i = 0;
                          
                            short[] arrFFTBuff = (short[])param.Value;
                            for (i = 0; i <= numberOfLines; i++)
                            {
                                fftDataBuffer[i] = arrFFTBuff[i];
                            }

                            //If atleast one value is defined then Raw_FFT is valid.
                            for (i = 0; i <= numberOfLines; i++)
                            {
                                if (fftDataBuffer[i] != -32768)
                                {
                                    model.OutputParameters["Raw_FFT"].Undefined = false;
                                    break;
                                }
                                else
                                {
                                    model.OutputParameters["Raw_FFT"].Undefined = true;
                                }
                            }

                            // With no defined lines, the overall tolerance flags are cleared so no
                            // earlier verdict carries over.
                            if (model.OutputParameters["Raw_FFT"].Undefined)
                            {
                                isAboveLimit = false;
                                isBelowLimit = false;
                                isPassed = false;
                            }

                            IParameter solidProc = model.OutputParameters["Proc_FFT"]; 
                            ConstantBandwidthAxisDescriptor aDescriptor = (ConstantBandwidthAxisDescriptor)solidProc.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];                             
                            
                            // Totals are reset before any processing. An undefined spectrum
                            // therefore leaves TOTAL_FFT at double.MinValue.
                            aDescriptor.Total = double.MinValue;
                            model.OutputParameters["TOTAL_FFT"].SetValue(double.MinValue);

                            // True only when the scan found a defined line. Passing true to
                            // ProcessSpectrum also runs the tolerance checks on this FFT.
                            if (i <= numberOfLines)
                            {
                                ProcessSpectrum(fftDataBuffer, true);

                                solidProc = model.OutputParameters["Proc_FFT"];
                                aDescriptor = (ConstantBandwidthAxisDescriptor)solidProc.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                                double total = CalculateTotal(fftDataBuffer, 0, aDescriptor.FFTLines, YAxisDisplay);
                                aDescriptor.Total = total;
                                model.OutputParameters["TOTAL_FFT"].SetValue(total);

                                
                                this.model.OutputParameters["Proc_FFT"].SetValue(fftDataBuffer);
                            }
                        }
                        finally
                        {
                            criticalSection.Leave();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Same flow as the FFT handler for Raw_MAX, but processed without tolerance checks and
        /// published to Proc_MAX and TOTAL_MAX.
        /// </summary>
        private void RawMaxAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (null == param && param.Name != model.OutputParameters["Raw_MAX"].Name)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        try
                        {
                            criticalSection.Enter();
                            IParameter currentNoOfLines = model.SetupParameters["Lines"];

                            numberOfLines = (int)currentNoOfLines.Value;

                            int i = 0;

                            double local_TotalRMS;

                            short[] arrMaxBuff = (short[])param.Value;
                            for (i = 0; i <= numberOfLines; i++)
                            {
                                maxDataBuffer[i] = arrMaxBuff[i];
                            }

                            //If atleast one value is defined then Raw_MAX is valid.
                            for (i = 0; i <= numberOfLines; i++)
                            {
                                if (maxDataBuffer[i] != -32768)
                                {
                                    model.OutputParameters["Raw_MAX"].Undefined = false;
                                    break;
                                }
                                else
                                {
                                    model.OutputParameters["Raw_MAX"].Undefined = true;
                                }
                            }

                            IParameter solidMax = model.OutputParameters["Proc_MAX"];
                            ConstantBandwidthAxisDescriptor aDescriptor = (ConstantBandwidthAxisDescriptor)solidMax.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType]; 
                            
                            aDescriptor.Total = double.MinValue;
                            model.OutputParameters["TOTAL_MAX"].SetValue(double.MinValue);
                          
                            if (i <= numberOfLines)
                            {
                                ProcessSpectrum(maxDataBuffer, false);
                                
                                solidMax = model.OutputParameters["Proc_MAX"];
                                aDescriptor = (ConstantBandwidthAxisDescriptor)solidMax.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];                                
                                local_TotalRMS = CalculateTotal(maxDataBuffer, 0, aDescriptor.FFTLines, YAxisDisplay);
                                aDescriptor.Total = local_TotalRMS;
                                model.OutputParameters["TOTAL_MAX"].SetValue(local_TotalRMS);
                                this.model.OutputParameters["Proc_MAX"].SetValue(maxDataBuffer);
                            }
                        }
                        finally
                        {
                            criticalSection.Leave();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Processes a new raw reference only when it carries a constant-bandwidth descriptor. The
        /// defined state of REFSPECTRUM_KEY follows the same scan used for FFT and MAX.
        /// </summary>
        void RawRefSpectrumAfterChangehandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter paramRefSpectrum = sender as IParameter;
            if (null == paramRefSpectrum)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        try
                        {
                            criticalSection.Enter();
                            if (null != paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType])
                            {
                                IParameter currentNoOfLines = model.SetupParameters["Lines"];

                                numberOfLines = (int)currentNoOfLines.Value;
                                int i;

                                short[] dataBuffer = (short[])paramRefSpectrum.Value;
                                for (i = 0; i <= numberOfLines; i++)
                                {
                                    refDataBuffer[i] = dataBuffer[i];
                                }

                                //If atleast one value is defined then Raw_RefSpectrum is valid
                                for (i = 0; i <= numberOfLines; i++)
                                {
                                    if (refDataBuffer[i] != -32768)
                                    {
                                        ((IParameter)model.RetriveValue("REFSPECTRUM_KEY")).Undefined = false;
                                        break;
                                    }
                                    else
                                    {
                                        ((IParameter)model.RetriveValue("REFSPECTRUM_KEY")).Undefined = true;
                                    }
                                }

                                // Both raw and processed reference totals are cleared first, so an
                                // all-undefined reference leaves them and TOTAL_REF at
                                // double.MinValue.
                                IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                                ConstantBandwidthAxisDescriptor procRefAxisDescriptor = (ConstantBandwidthAxisDescriptor)solidRef.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                                ConstantBandwidthAxisDescriptor rawRefAxisDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType]; 

                                //Update the proc reference. Please note that proc reference is not a physical parameter so framework won't
                                //handle this initialization correctly on need basis
                                procRefAxisDescriptor.Total = double.MinValue;
                                rawRefAxisDescriptor.Total = double.MinValue;

                                model.OutputParameters["TOTAL_REF"].SetValue(double.MinValue);
                               
                                if (i <= numberOfLines)
                                {
                                    ProcessSpectrum(refDataBuffer, false);

                                    procRefAxisDescriptor = (ConstantBandwidthAxisDescriptor)solidRef.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType]; 
                                    rawRefAxisDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

                                    // The processed reference takes its axis from the raw
                                    // reference descriptor rather than the FFT, so the reference
                                    // keeps its own resolution.
                                    procRefAxisDescriptor.FFTLines = rawRefAxisDescriptor.FFTLines;
                                    procRefAxisDescriptor.Span = rawRefAxisDescriptor.Span;
                                    procRefAxisDescriptor.CenterFrequency = rawRefAxisDescriptor.CenterFrequency;
                                    procRefAxisDescriptor.Transducer = rawRefAxisDescriptor.Transducer;
                                    procRefAxisDescriptor.PreWeightingType = rawRefAxisDescriptor.PreWeightingType;
                                    double total = CalculateTotal(refDataBuffer, 0, procRefAxisDescriptor.FFTLines, YAxisDisplay);
                                    procRefAxisDescriptor.Total = total;
                                    rawRefAxisDescriptor.Total = total;
                                    
                                    model.OutputParameters["TOTAL_REF"].SetValue(total);

                                    solidRef.SetValue(refDataBuffer);
                                }
                            }
                        }
                        finally
                        {
                            criticalSection.Leave();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Creates the constant-bandwidth descriptor if the parameter lacks one, then overwrites
        /// all six axis fields. The descriptor also remains in constBandwidthDescriptor afterwards.
        /// </summary>
        private void ForceAxisDescriptor( IParameter parameter, int lines, int span, float centreFrequency,
                            string transducer,double total , short preWeightingType)
        {
            if (null == parameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType])
            {
                constBandwidthDescriptor = new ConstantBandwidthAxisDescriptor();
                parameter.Descriptors.Add(constBandwidthDescriptor);
            }
            else
            {
                constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)parameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            }

            constBandwidthDescriptor.FFTLines = lines;
            constBandwidthDescriptor.Span = span;
            constBandwidthDescriptor.CenterFrequency = centreFrequency;
            constBandwidthDescriptor.Transducer = transducer;
            constBandwidthDescriptor.Total = total;
            constBandwidthDescriptor.PreWeightingType = preWeightingType;
        }

        // Event is not directly used because it has the advantage of no multicasting
        // ie. Even if the ISPB has to update many databuffers at a time it can call this function.
        // So less interprocess calls.
        public void DoToneAssessment()
        {
            // Serialized across all instances by the static lock. With measurement support it does
            // nothing unless the tone cursor is selected.
            lock (toneAssObj)
            {
                if (model.OutputParameters["IsToneCursorSelected"].ValueBoolean == false && measurementSupported == true)
                    return;

                // Each run starts with the status cleared, the abort flag reset and no spectrum
                // marked as in progress.
                model.OutputParameters["ToneStatusIndicator"].SetValue((short)0);
                model.OutputParameters["IsToneAssessmentAborted"].SetValue(false);
                strAssessmentInProgressOn = string.Empty;

                short[] dataBuff = null;
                double[] singleRefFFTDataBuffer = new double[MAX_FFT_LINES];
                IParameter paramSingleRef;
                bool isUndefined = true;

                int statusIndicator = 0;

                int arrayLen = 0;
                int index;

                // The tone object gets the lowest frequency (centre minus half the span), the line
                // count, the seek criterion times 100, the span and the window type from the
                // setup.
                fftTone.LowestFrequency = (float)((float)model.SetupParameters["CentreFrequency"].Value - model.SetupParameters["Span"].Value.GetHashCode() / 2);

                fftTone.NumberOfFFTLines = (short)model.SetupParameters["Lines"].Value.GetHashCode();
                fftTone.ToneSeekCriterion = (double)model.SetupParameters["ToneSeekCriterion"].Value * 100;
                fftTone.FrequencySpan = model.SetupParameters["Span"].Value.GetHashCode();
                if ((WindowType)model.SetupParameters["WindowType"].Value == WindowType.Hanning)
                {
                    fftTone.IsWindowHanning = true;
                }
                else
                {
                    fftTone.IsWindowHanning = false;
                }

                string spectrumType = string.Empty;

                // Any Proc_TW<n> name is folded into one case here. The original name is still
                // used later to find the window number and the output parameter.
                if (ToneAssessmentSpectrumType.Contains("Proc_TW"))
                {
                    spectrumType = "Tolerance Window Spectrum";
                }
                else
                {
                    spectrumType = ToneAssessmentSpectrumType;
                }

                switch (spectrumType)
                {
                    // If the FFT bit is already set, the cached fftStatusIndicator is published
                    // and the method returns without reassessing. Otherwise the bit is set and the
                    // assessment proceeds.
                    case "Proc_FFT":
                        {
                            dataBuff = (short[])model.OutputParameters["Raw_FFT"].Value;
                            isUndefined = model.OutputParameters["Raw_FFT"].Undefined;

                            if (!isUndefined)
                            {
                                if (1 == (toneAssessmentPerformedOnGraph & 1))
                                {
                                    this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)fftStatusIndicator);
                                    this.model.OutputParameters["IsToneDetected"].Value = true;
                                    return;
                                }
                                else
                                {
                                    strAssessmentInProgressOn = "FFT";
                                    toneAssessmentPerformedOnGraph |= 1;
                                }
                            }
                            break;
                        }

                    case "Proc_MAX":
                        {
                            dataBuff = (short[])model.OutputParameters["Raw_MAX"].Value;
                            isUndefined = model.OutputParameters["Raw_MAX"].Undefined;

                            if (!isUndefined)
                            {
                                if (2 == (toneAssessmentPerformedOnGraph & 2))
                                {
                                    this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)maxStatusIndicator);
                                    this.model.OutputParameters["IsToneDetected"].Value = true;
                                    return;
                                }
                                else
                                {
                                    strAssessmentInProgressOn = "MAX";
                                    toneAssessmentPerformedOnGraph |= 2;
                                }
                            }
                            break;
                        }

                    // The reference is assessed once per marker state. The value 2 in
                    // ASSESSMENT_ON_REF_KEY means a result exists, so refStatusIndicator is
                    // published and the method returns.
                    case "Proc_RefSpectrum":
                        {
                            paramSingleRef = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");

                            if (null != paramSingleRef)
                            {
                                dataBuff = (short[])paramSingleRef.Value;
                                isUndefined = paramSingleRef.Undefined;
                            }
                            else
                            {
                                isUndefined = true;
                            }

                            if (!isUndefined)
                            {
                                IParameter p1 = (IParameter)model.RetriveValue("ASSESSMENT_ON_REF_KEY");
                                if (null != p1)
                                {
                                    if (((short)p1.Value != 2))
                                    {
                                        strAssessmentInProgressOn = "REF";
                                        p1.SetValue((short)2);
                                        break;
                                    }
                                    else
                                    {
                                        this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)refStatusIndicator);
                                        this.model.OutputParameters["IsToneDetected"].Value = true;
                                        return;
                                    }
                                }
                            }
                            break;
                        }
                    // Assessment is off. isUndefined stays true, so control reaches the
                    // non-assessment branch below.
                    case NONE:
                        {
                            isUndefined = true;

                            this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)0);
                            this.model.OutputParameters["IsToneDetected"].Value = true;
                            break;
                        }
                    // Tolerance window spectra are always reassessed. Their bit is set, but no
                    // earlier result is looked up.
                    case "Tolerance Window Spectrum":
                        {
                            string toleranceWindowNumber = toneAssessmentSpectrumType.Substring("Proc_TW".Length);
                            dataBuff = (short[])model.OutputParameters["Raw_TW" + toleranceWindowNumber].Value;
                            isUndefined = model.OutputParameters["Raw_TW" + toleranceWindowNumber].Undefined;
                            if (!isUndefined)
                            {
                                strAssessmentInProgressOn = "TW";
                                // A tolerance-window assessment sets bit 2 only, so the FFT and
                                // MAX caches are left untouched.
                                toneAssessmentPerformedOnGraph |= 4;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // Only reached with a defined source array. It copies Lines + 1 raw values into a
                // fresh buffer so the published raw parameter is not altered by weighting or
                // assessment.
                if (!isUndefined)
                {
                    arrayLen = (int)model.SetupParameters["Lines"].ValueInt32;
                    for (index = 0; index <= arrayLen; index++)
                        singleRefFFTDataBuffer[index] = dataBuff[index];

                    // Only post-weighting A is applied to the copy before assessment. Other
                    // weightings pass the raw values unchanged.
                    if (postWeightingType == PostWeighting.A)
                    {
                        vibrationUnitConversionScaled.ApplyPostWeighting(singleRefFFTDataBuffer);
                    }

                    // Progress reads -1 while the assessment runs and DB100 when it ends. In
                    // between, ShowAssessmentProgress forwards the tone object's own percentages.
                    model.OutputParameters["ToneAssessmentProgress"].SetValue((short)-1);
                    fftTone.DoToneAssessment(singleRefFFTDataBuffer, true);
                    model.OutputParameters["ToneAssessmentProgress"].SetValue((short)DB100);

                    // The configuration status bits from UpdateStatusIndicator are combined by OR
                    // with the tone object's own status code. For example, 16 from the window
                    // setting and 1 from the tone code give 17.
                    UpdateStatusIndicator();
                    statusIndicator = (int)this.model.OutputParameters["ToneStatusIndicator"].ValueInt16;

                    statusIndicator |= fftTone.StatusCode;

                    //Used to prevent overwriting status indicator, when the REF spectrum 
                    //does not gets updated. This is a hack. 
                    switch (toneAssessmentSpectrumType)
                    {
                        // Only FFT, MAX and reference results are cached. A tolerance window
                        // result is published but not stored.
                        case "Proc_FFT":
                            {
                                fftStatusIndicator = statusIndicator;
                                break;
                            }

                        case "Proc_MAX":
                            {
                                maxStatusIndicator = statusIndicator;
                                break;
                            }

                        case "Proc_RefSpectrum":
                            {
                                refStatusIndicator = statusIndicator;
                                break;
                            }
                    }

                    this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)statusIndicator);

                    // The tone result is attached to the assessed spectrum's user object. For the
                    // reference it goes on the raw reference parameter as well, and
                    // Proc_RefSpectrum gets the same object.
                    if (ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                    {
                        ((UserObject)this.model.OutputParameters[ToneAssessmentSpectrumType].UserObject).SpecificUserObject = this.fftTone.ToneObject;
                    }
                    else
                    {
                        IParameter p1 = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");
                        ((UserObject)p1.UserObject).SpecificUserObject = this.fftTone.ToneObject;
                        ((UserObject)this.model.OutputParameters[ToneAssessmentSpectrumType].UserObject).SpecificUserObject = ((UserObject)p1.UserObject).SpecificUserObject;
                    }

                    this.model.OutputParameters["IsToneDetected"].Value = true;

                }
                else
                {
                    // Without data, any tone result attached to the selected spectrum is removed
                    // and IsToneDetected is false. A reference selection also gets status 1.
                    if (fftTone.ToneObject != null && ToneAssessmentSpectrumType != NONE)
                    {
                        ((UserObject)this.model.OutputParameters[this.ToneAssessmentSpectrumType].UserObject).SpecificUserObject = null;
                    }

                    this.model.OutputParameters["IsToneDetected"].Value = false;
                    statusIndicator = 0;
                    this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)statusIndicator);
                    if (ToneAssessmentSpectrumType == "Proc_RefSpectrum")
                    {
                        statusIndicator |= 1;
                        this.model.OutputParameters["ToneStatusIndicator"].SetValue((short)statusIndicator);
                    }
                }
                // The abort flag is cleared on every path that reaches the end, so the next
                // assessment starts fresh.
                fftTone.IsAssessmentAborted = false;
            }
        }

        /// <summary>
        /// Rebuilds ToneStatusIndicator from the configuration. Value 2 survives only if it was
        /// already set and no measurement is running. The remaining bits depend on the selected
        /// spectrum, averaging, standard, weightings and window.
        /// </summary>
        public void UpdateStatusIndicator()
        {
            IParameter paramStatus = this.model.OutputParameters["ToneStatusIndicator"];
            int statusIndicator = (int)paramStatus.ValueInt16;

            bool isResultsValid = false;
            if ((statusIndicator & 2) == 2 && !isMeasurementRunning)
            {
                isResultsValid = true;
            }


            statusIndicator = 0;

            if (isResultsValid)
                statusIndicator |= 2;


            // The reference branch starts again from 0, so any preserved value 2 is dropped. It
            // then sets 64 when the reference parameter is missing or defined, and 1 when it is
            // undefined.
            if (((System.Object)ToneAssessmentSpectrumType).ToString() == "Proc_RefSpectrum")
            {
                IParameter spectrumRefParam = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");
                if (null == spectrumRefParam || false == spectrumRefParam.Undefined)
                {    
                    statusIndicator = 0;
                    statusIndicator |= 64;
                    paramStatus.SetValue((short)statusIndicator);
                }
                else
                {
                    statusIndicator = 0;

                    statusIndicator |= 1;
                    paramStatus.SetValue((short)statusIndicator);
                }
            }
            else if (((System.Object)ToneAssessmentSpectrumType).ToString() == NONE)
            {
                statusIndicator |= 1;
                paramStatus.SetValue((short)statusIndicator);
            }
            else
            {
                // For a spectrum selection the bits add up. For example, linear averaging (4), a
                // non-Hanning window (16) and Proc_MAX (32) give 52 on top of any preserved 2.
                if ((AveragingType)model.SetupParameters["AveragingType"].Value != AveragingType.Exponential)
                {
                    statusIndicator |= 4;
                }

                IParameter paramToneStandard = this.model.SetupParameters["ToneStandard"];
                IParameter paramPreWeight = this.model.SetupParameters["PreWeighting"];
                IParameter paramPostWeight = this.model.SetupParameters["PostWeighting"];

                // ISO: pre-weighting A with post-weighting other than Z adds 4096, and
                // pre-weighting Z with post-weighting other than A adds 8. DS: pre-weighting A
                // always adds 4096, and Z adds it only with post-weighting A.
                switch ((ToneStandard)paramToneStandard.Value)
                {
                    case ToneStandard.ISO:
                        {
                            PreWeighting preWeighting = (PreWeighting)paramPreWeight.Value;
                            switch (preWeighting)
                            {
                                case PreWeighting.A:
                                    {
                                        PostWeighting postWeighting = (PostWeighting)paramPostWeight.Value;
                                        if (postWeighting != PostWeighting.Z)
                                        {
                                            statusIndicator |= 4096;
                                        }
                                        break;
                                    }
                                case PreWeighting.Z:
                                    {
                                        PostWeighting postWeighting = (PostWeighting)paramPostWeight.Value;
                                        if (postWeighting != PostWeighting.A)
                                        {
                                            statusIndicator |= 8;
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case ToneStandard.DS:
                        {
                            PreWeighting preWeighting = (PreWeighting)paramPreWeight.Value;
                            switch (preWeighting)
                            {
                                case PreWeighting.A:
                                    {
                                        statusIndicator |= 4096;
                                        break;
                                    }
                                case PreWeighting.Z:
                                    {
                                        PostWeighting postWeighting = (PostWeighting)paramPostWeight.Value;
                                        switch (postWeighting)
                                        {
                                            case PostWeighting.A:
                                                {
                                                    statusIndicator |= 4096;
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                }


                if ((WindowType)this.model.SetupParameters["WindowType"].Value != WindowType.Hanning)
                {
                    statusIndicator |= 16;
                }

                if (((System.Object)ToneAssessmentSpectrumType).ToString() == "Proc_MAX")
                {
                    statusIndicator |= 32;
                }

                // Any Proc_TW<n> name contains TW, so tolerance window spectra get the same 32 as
                // Proc_MAX.
                if (((System.Object)ToneAssessmentSpectrumType).ToString().Contains("TW"))
                {
                    statusIndicator |= 32;
                }

            }

            // Each call clears isMeasurementRunning, so a set flag affects only one update.
            paramStatus.SetValue((short)statusIndicator);
            isMeasurementRunning = false;
        }
        /// <summary>
        /// Puts every raw and processed spectrum back to its undefined sentinel, clears the totals
        /// and tolerance results, and resets counters that depend on signal and measurement mode.
        /// The constructor calls it, and it is public for later resets.
        /// </summary>
        public void ResetParameters()
        {
            criticalSection.Enter();
            IParameter paramRawFFT = model.OutputParameters["Raw_FFT"];
            IParameter paramRawMAX = model.OutputParameters["Raw_MAX"];
            // All MAX_FFT_LINES entries are reset, not just Lines + 1, so a later larger line
            // count finds no stale values.
            for (int i = 0; i < MAX_FFT_LINES; i++)
                rawFFTDataBuffer[i] = -32768;

            for (int i = 0; i < MAX_FFT_LINES; i++)
                rawMAXDataBuffer[i] = -32768;

            paramRawFFT.SetValue(rawFFTDataBuffer);
            paramRawMAX.SetValue(rawMAXDataBuffer);


            for (int i = 0; i < MAX_FFT_LINES; i++)
                maxDataBuffer[i] = -32768;

            for (int i = 0; i < MAX_FFT_LINES; i++)
                fftDataBuffer[i] = -32768;

            // Descriptor totals are cleared only when a descriptor exists. The spectra themselves
            // are always republished as undefined.
            IParameter solidProc = model.OutputParameters["Proc_FFT"];
            ConstantBandwidthAxisDescriptor aDescriptor = null;

            aDescriptor = (ConstantBandwidthAxisDescriptor)solidProc.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            if (aDescriptor != null)
            {
                aDescriptor.Total = double.MinValue;
            }
            solidProc.SetValue(fftDataBuffer);

            IParameter solidMax = model.OutputParameters["Proc_MAX"];

            aDescriptor = (ConstantBandwidthAxisDescriptor)solidMax.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            if (aDescriptor != null)
            {
                aDescriptor.Total = double.MinValue;
            }
            solidMax.SetValue(maxDataBuffer);


            model.OutputParameters["TOTAL_FFT"].Value = double.MinValue;
            model.OutputParameters["TOTAL_MAX"].Value = double.MinValue;


            // Added for Binary Toggle
            model.OutputParameters["Tolerance_Persistent_Exceedence"].SetValue(ToleranceResult.None);

            // Added to clear RPM Proc parameter data
            model.OutputParameters["Proc_LRPM"].SetValue(double.MinValue);

            // Instantaneous RPM is cleared only while the tacho is on. Average RPM is always
            // cleared.
            if ((TachoEnable)model.SetupParameters["Tacho"].Value == TachoEnable.On)
            {
                model.OutputParameters["Proc_IRPM"].SetValue(double.MinValue);
            }


            // The average counter is zeroed only for continuous signals. Average time is always
            // set back to an undefined zero.
            IParameter param = model.OutputParameters["CurrentAverageNumber"];
            if ((SignalType)(model.SetupParameters["SignalType"].Value) == SignalType.Continuous)
            {
                param.SetValue(0);
            }

            param = model.OutputParameters["CurrentAverageTime"];
            param.UndefinedValue = TimeSpan.Zero;
            param.Undefined = true;
            param.Value = TimeSpan.Zero;

            // In manual mode the trigger count is set to 0. Otherwise it is left undefined.
            param = model.OutputParameters["CurrentTrigger"];
            if (MeasMode.Manual == (MeasMode)model.SetupParameters["MeasurementMode"].Value)
            {
                param.SetValue(0);
            }
            else
            {
                param.Undefined = true;
            }

            ResetToleranceOutputParameters();
            
            criticalSection.Leave();
        }

        /// <summary>
        /// Clears the result, totals, RPM and LAF value of each of the ten windows, and their raw
        /// spectra. It then clears the single-value, RPM and momentary results. The persistent
        /// result is left unchanged.
        /// </summary>
        public void ResetToleranceOutputParameters()
        {

            //Reset the Tolerance Output Parameters
            for (short i = 1; i <= 10; i++)
            {
                model.OutputParameters["ToleranceResult" + i.ToString()].SetValue(ToleranceResult.None);

                model.OutputParameters["TOTAL_RMS" + i].Value = double.MinValue;
                model.OutputParameters["MAX_RMS" + i].Value = double.MinValue;

                model.OutputParameters["TW_RPM" + i].Value = double.MinValue;
                model.OutputParameters["TW_LAF" + i].Value = (short)-32768;

                ResetToleranceSpectrum(i);
            }
            
            model.OutputParameters["ToleranceResultLACeq"].SetValue(ToleranceResult.None);
            model.OutputParameters["ToleranceResultRPM"].SetValue(ToleranceResult.None);
            model.OutputParameters["ToleranceResultInstRPM"].SetValue(ToleranceResult.None);
            model.OutputParameters["Momentory_Exceedence"].SetValue(ToleranceResult.None);
        }

        /// <summary>
        /// Snapshots the current Raw_FFT and Raw_MAX values into the class buffers.
        /// RecallNoResetSaveParameters later publishes those buffers again, so the copy must come
        /// first.
        /// </summary>
        public void CopyNoResetSaveParameters()
        {
            criticalSection.Enter();

            IParameter currentNoOfLines = model.SetupParameters["Lines"];
            IParameter paramRawFFT = model.OutputParameters["Raw_FFT"];
            IParameter paramRawMAX = model.OutputParameters["Raw_MAX"];

            numberOfLines = (int)currentNoOfLines.Value;

            short[] arrFFTBuff = (short[])paramRawFFT.Value;

            for (int i = 0; i <= numberOfLines; i++)
            {
                rawFFTDataBuffer[i] = arrFFTBuff[i];
            }

            short[] arrMaxBuff = (short[])paramRawMAX.Value;
            for (int i = 0; i <= numberOfLines; i++)
            {
                rawMAXDataBuffer[i] = arrMaxBuff[i];
            }

            criticalSection.Leave();
        }

        /// <summary>
        /// Publishes whatever the raw short buffers hold. Without a prior copy that is the sentinel
        /// fill from ResetParameters, or the last split from RawAllFFTAfterChangeHandler.
        /// </summary>
        public void RecallNoResetSaveParameters()
        {
            criticalSection.Enter();

            IParameter paramRawFFT = model.OutputParameters["Raw_FFT"];
            IParameter paramRawMAX = model.OutputParameters["Raw_MAX"];

            paramRawFFT.SetValue(rawFFTDataBuffer);
            paramRawMAX.SetValue(rawMAXDataBuffer);

            criticalSection.Leave();
        }

        /// <summary>
        /// Recomputes every enabled, defined tolerance window spectrum, but only under linear
        /// averaging. The axis values and line count for totals come from the Proc_FFT descriptor.
        /// </summary>
        public void UpdateToleranceSpectrum()
        {
            IParameter solidParameter = null;
            IParameter solid_RawTWParam = null;
            ConstantBandwidthAxisDescriptor axisDescriptor;

            short[] dataBuffer;
            int nLines = (int)model.SetupParameters["Lines"].Value;

            solidParameter = model.OutputParameters["Proc_FFT"];
            axisDescriptor = (ConstantBandwidthAxisDescriptor)solidParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

            if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Linear)
            {
                for (short i = 1; i <= 10; i++)
                {
                    solid_RawTWParam = model.OutputParameters["Raw_TW" + i.ToString()];
                    if (!solid_RawTWParam.Undefined
                        && (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value == ToleranceCheck.On)
                    {
                        dataBuffer = (short[])model.OutputParameters["Raw_TW" + i].Value;

                        // The processed values are written into the array Proc_TW<n> already
                        // holds, which must have at least Lines + 1 entries.
                        double[] totalTW = (double[])model.OutputParameters["Proc_TW" + i].Value;
                        for (short j = 0; j <= nLines; j++)
                        {
                            totalTW[j] = dataBuffer[j];
                        }

                        ProcessSpectrum(totalTW, false);

                        double local_totalRMS = CalculateTotal(totalTW, 0, axisDescriptor.FFTLines, YAxisDisplay);
                        int fft = axisDescriptor.FFTLines;
                        int span = axisDescriptor.Span;
                        float center = axisDescriptor.CenterFrequency;
                        string transducer = axisDescriptor.Transducer;
                        short preWeighting = axisDescriptor.PreWeightingType;

                        IParameter solidParam = model.OutputParameters["Proc_TW" + i.ToString()];

                        // The descriptor is rewritten only for a defined Proc_TW. The spectrum
                        // itself is published either way.
                        if (!solidParam.Undefined)
                        {
                            ForceAxisDescriptor(solidParam, fft, span, (float)center, transducer, local_totalRMS, preWeighting);
                        }
                        this.model.OutputParameters["Proc_TW" + i.ToString()].SetValue(totalTW);
                    }
                }
            }
        }

        // This function is used to update the FFT spectrum in the View
        public void UpdateSpectrumWhenPaused()
        {
            // Reprocesses FFT, MAX and the reference from their raw parameters so the view follows
            // unit or scaling changes while paused. The FFT pass also reruns the tolerance checks.
            IParameter solidParameter;
            // Update Proc_FFT
            short[] rawData = (short[])model.OutputParameters["Raw_FFT"].Value;
            int i;
            // Bounded by the NoOfLines property rather than the Lines setup value that the
            // handlers use.
            for (i = 0; i <= NoOfLines; i++)
            {
                fftDataBuffer[i] = rawData[i];
            }

            ProcessSpectrum(fftDataBuffer, true);

            solidParameter = model.OutputParameters["Proc_FFT"];
            ConstantBandwidthAxisDescriptor fftDescriptor = (ConstantBandwidthAxisDescriptor)solidParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            double total = CalculateTotal(fftDataBuffer, 0, fftDescriptor.FFTLines, YAxisDisplay);
            fftDescriptor.Total = total;
            model.OutputParameters["TOTAL_FFT"].SetValue(total);
            model.OutputParameters["Proc_FFT"].SetValue(fftDataBuffer);

            // Update Proc_MAX
            rawData = (short[])model.OutputParameters["Raw_MAX"].Value;
            for (i = 0; i <= NoOfLines; i++)
            {
                maxDataBuffer[i] = rawData[i];

            }

            ProcessSpectrum(maxDataBuffer, false);

            solidParameter = model.OutputParameters["Proc_MAX"];
            ConstantBandwidthAxisDescriptor maxDescriptor = (ConstantBandwidthAxisDescriptor)solidParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            total = CalculateTotal(maxDataBuffer, 0, maxDescriptor.FFTLines, YAxisDisplay);
            maxDescriptor.Total = total;
            model.OutputParameters["TOTAL_MAX"].SetValue(total);
            model.OutputParameters["Proc_MAX"].SetValue(maxDataBuffer);


            // Update Proc_RefSpectrum
            constBandwidthDescriptor = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];

            if (-1 != constBandwidthDescriptor.FFTLines)
            {
                int lines = constBandwidthDescriptor.FFTLines;
                int spanTemp = constBandwidthDescriptor.Span;
                float centreFrequency = constBandwidthDescriptor.CenterFrequency;
                string transducer = constBandwidthDescriptor.Transducer;
                short preWeightingType = constBandwidthDescriptor.PreWeightingType;

                rawData = (short[])paramRawReference.Value;
                for (i = 0; i <= lines; i++)
                    refDataBuffer[i] = rawData[i];

                ProcessSpectrum(refDataBuffer, false);
                IParameter solidRef = model.OutputParameters["Proc_RefSpectrum"];
                double totalRefRMS = CalculateTotal(refDataBuffer, 0, lines, YAxisDisplay);
                ForceAxisDescriptor(solidRef, lines, spanTemp, (float)centreFrequency, transducer, totalRefRMS, preWeightingType);
                model.OutputParameters["TOTAL_REF"].SetValue(totalRefRMS);
                model.OutputParameters["Proc_RefSpectrum"].SetValue(refDataBuffer);
            }
        }
       
        private void UnitConversionAndScaling( double[] dataBuffer , bool applyToleranceLimit)
        {
            if (dataBuffer[1] != -32768)
            {
                vibrationUnitConversionScaled.CalculateSpectrum(dataBuffer);

                if (applyToleranceLimit)
                {
                    // Captures the converted values before UpdateSpectrum changes the buffer.
                    // Tolerance checks therefore compare against this intermediate form, not the
                    // final displayed values.
                    for (short i = 0; i <= numberOfLines; i++)
                    {
                        fftScaledTempBuffer[i] = dataBuffer[i];
                    }
                    CheckToleranceExceedance(true);
                }
                vibrationUnitConversionScaled.UpdateSpectrum(dataBuffer);
            }
        }        

        // this function is for updating the unit and scaling when y axis is dB, y axis settings change
        // in scaling type, spectrum display type or physical unit type   
        internal void UpdateUnit()
        {
            // Rebuilds unit strings and unit objects for spectra, totals, tolerance limits and
            // single-value levels. The first part follows the spectrum axis type. The second part
            // sets the unit for levels and Level from the transducer on the active channel.
            IUnit unitConversionScale = null;
            IParameter paramLevel = model.SetupParameters["Level"];

            string sUnit = "";
            // Engineering display uses the converter's unit string and looks up a matching unit
            // object. dB display uses the scaling unit and puts the engineering string in
            // ReferenceString instead.
            if (YAxisDisplay == YaxisDisplay.Engineering)
            {
                model.SetupParameters["Unit"].Value = vibrationUnitConversionScaled.UnitString;
                sUnit = vibrationUnitConversionScaled.UnitString;

                // In engineering display, non-SI velocity replaces the unit string with inch-based text
                // that depends on the scaling. Other cases keep the converter's own string.
                if (SpectrumDisplayType == SpectrumDisplay.Velocity
                    && PhysicalUnitType != PhysicalUnit.SI)
                {
                    if (ScalingType == Scaling.Peak
                        || ScalingType == Scaling.RMS
                        || ScalingType == Scaling.PeakPeak)
                    {
                        model.SetupParameters["Unit"].Value = "in/s";
                        sUnit = "in/s";
                    }
                    else if (ScalingType == Scaling.Pwr)
                    {
                        model.SetupParameters["Unit"].Value = "(in/s)\u00B2";
                        sUnit = "(in/s)\u00B2";
                    }
                    else if (ScalingType == Scaling.ESD)
                    {
                        model.SetupParameters["Unit"].Value = "(in/s)\u00B2 s/Hz";
                        sUnit = "(in/s)\u00B2 s/Hz";
                    }
                    else if (ScalingType == Scaling.PSD)
                    {
                        model.SetupParameters["Unit"].Value = "(in/s)\u00B2/Hz"; 
                        sUnit = "(in/s)\u00B2/Hz";
                    }
                }
                model.SetupParameters["ReferenceString"].Value = "";
                unitConversionScale = ModelUnits.GetUnit(sUnit);
            }
            else
            {
                unitConversionScale = ModelUnits.UnitScaling;
                // With a dB Y axis, a Signal input shows plain "dB". Other inputs show dB
                // followed by the converter's unit string.
                if (inputType == TInput.Direct)
                {
                    model.SetupParameters["ReferenceString"].Value = "";
                    model.SetupParameters["Unit"].Value = "dB";
                }
                else
                {
                    model.SetupParameters["ReferenceString"].Value = vibrationUnitConversionScaled.UnitString;
                    model.SetupParameters["Unit"].Value = "dB " + vibrationUnitConversionScaled.UnitString;
                }
            }


            // Spectra, window spectra, tolerance limits and totals all share the unit chosen
            // above.
            model.OutputParameters["Proc_FFT"].UnitOutput = unitConversionScale;
            model.OutputParameters["Proc_MAX"].UnitOutput = unitConversionScale;
            model.OutputParameters["Proc_RefSpectrum"].UnitOutput = unitConversionScale;   

            UpdateUnitOutputUserobject(ModelUnits.UnitdB, unitConversionScale);
            UpdateUnitOutputUserobject(ModelUnits.UnitPercent, unitConversionScale);

            // The overall window limits get the spectrum unit only when tolerance is not for
            // average or instantaneous RPM, so RPM limits keep their own unit.
            if ((ToleranceFor)model.SetupParameters["ToleranceFor"].Value != ToleranceFor.AverageRPM && (ToleranceFor)model.SetupParameters["ToleranceFor"].Value != ToleranceFor.InstantaneousRPM)
            {
                //Only do this if the ToleranceFor is not LRPM.IRPM
                model.SetupParameters["ToleranceWindowLowerLimit"].UnitOutput = null;
                // Clearing UnitOutput before assigning forces the parameter to accept the new unit
                // even when the same object is set again.
                model.SetupParameters["ToleranceWindowLowerLimit"].UnitOutput = unitConversionScale;
                model.SetupParameters["ToleranceWindowUpperLimit"].UnitOutput = null;
                model.SetupParameters["ToleranceWindowUpperLimit"].UnitOutput = unitConversionScale;

            }
 
            for (short i = 1; i <= 10; i++)
            {
                model.OutputParameters["Proc_TW" + i].UnitOutput = unitConversionScale;

                model.SetupParameters["ToleranceWindowLowerLimit" + i.ToString()].UnitOutput = unitConversionScale;
                model.SetupParameters["ToleranceWindowUpperLimit" + i.ToString()].UnitOutput = unitConversionScale;

                // Reset Unit before setting to avoid: Error: Cannot assign definition of 'dB' to unit of TOTAL_RMS
                model.OutputParameters["TOTAL_RMS" + i].Unit = null;
                model.OutputParameters["TOTAL_RMS" + i].UnitOutput = unitConversionScale;
                model.OutputParameters["TOTAL_RMS" + i].Unit = unitConversionScale;

                //MAX_RMS is used to update TOLERANCE_ACTUAL_VALUE parameter
                model.OutputParameters["MAX_RMS" + i].Unit = null;
                model.OutputParameters["MAX_RMS" + i].UnitOutput = unitConversionScale;
                model.OutputParameters["MAX_RMS" + i].Unit = unitConversionScale;
            }

            model.SetupParameters["ToleranceWindowLowerLimitLAeq"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowLowerLimitLBeq"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowUpperLimitLAeq"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowUpperLimitLBeq"].UnitOutput = unitConversionScale;

            model.SetupParameters["ToleranceWindowLowerLimitLAF"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowLowerLimitLBF"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowUpperLimitLAF"].UnitOutput = unitConversionScale;
            model.SetupParameters["ToleranceWindowUpperLimitLBF"].UnitOutput = unitConversionScale;


            //Framework issue. For this to get updated correctly, calling like below
            //is required
            model.OutputParameters["TOTAL_FFT"].Unit = null;
            // Totals get the same clear-then-assign order as TOTAL_RMS and MAX_RMS, for both Unit
            // and UnitOutput.
            model.OutputParameters["TOTAL_MAX"].Unit = null;
            model.OutputParameters["TOTAL_REF"].Unit = null;

            model.OutputParameters["TOTAL_FFT"].UnitOutput = unitConversionScale;
            model.OutputParameters["TOTAL_MAX"].UnitOutput = unitConversionScale;
            model.OutputParameters["TOTAL_REF"].UnitOutput = unitConversionScale;

            model.OutputParameters["TOTAL_FFT"].Unit = unitConversionScale;
            model.OutputParameters["TOTAL_MAX"].Unit = unitConversionScale;
            model.OutputParameters["TOTAL_REF"].Unit = unitConversionScale;

            // Second part: picks the unit for single-value levels and Level. It uses a working
            // copy of the display type, so forcing it here does not change the converter.
            SpectrumDisplay sd = SpectrumDisplayType;
            Hardware.TChannels channel = Hardware.TChannels.Ch1;
            // Channel 1 is assumed unless the setup names channel 2.
            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    channel = Hardware.TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    channel = Hardware.TChannels.Ch2;
                    break;
            }
            IUnit lAeqUnit = ModelUnits.UnitdB;
            string transducerType = ((FFTModel)templateModel).GetTypeOfTransducer(channel);

            if (YAxisDisplay == YaxisDisplay.Engineering)
            {
                // In engineering display, a direct input gives volts and an accelerometer gives a
                // unit set by display type and unit system. A microphone or any other transducer
                // gives dB. A dB axis always gives dB.
                if (transducerType == DIRECT)
                   unitConversionScale = ModelUnits.UnitV;
                else if (transducerType == ACCELEROMETER)
                {

                    // Any display type other than acceleration, velocity or displacement is
                    // treated as acceleration when picking the accelerometer's unit.
                    if (sd != SpectrumDisplay.Acceleration
                        && sd != SpectrumDisplay.Velocity
                        && sd != SpectrumDisplay.Displacement)
                    {
                        sd = SpectrumDisplay.Acceleration;
                    }

                    // Level parameters for an accelerometer always use the acceleration unit, even
                    // when the spectrum shows velocity or displacement.
                    if (PhysicalUnitType == PhysicalUnit.SI) 
                        lAeqUnit = ModelUnits.UnitmPers2;
                    else 
                        lAeqUnit = ModelUnits.Unitg;

                    if (SpectrumDisplay.Acceleration == sd)
                    {
                        if (PhysicalUnitType == PhysicalUnit.SI) 
                            unitConversionScale = ModelUnits.UnitmPers2;
                        else 
                            unitConversionScale = ModelUnits.Unitg;
                    }
                    else if (SpectrumDisplay.Velocity == sd)
                    {
                        if (PhysicalUnitType == PhysicalUnit.SI) 
                            unitConversionScale = ModelUnits.UnitmPers;
                        else 
                            unitConversionScale = ModelUnits.UnitinPers;
                    }
                    else if (SpectrumDisplay.Displacement == sd)
                    {
                        if (PhysicalUnitType == PhysicalUnit.SI) 
                            unitConversionScale = ModelUnits.Unitm;
                        else 
                            unitConversionScale = ModelUnits.UnitMil;
                    }
                }
                else if (transducerType == MICROPHONE)
                   unitConversionScale = ModelUnits.UnitdB;
                else
                   unitConversionScale = ModelUnits.UnitdB;
            }
            else
            {
                unitConversionScale = ModelUnits.UnitdB;
            }

            // The level outputs all share lAeqUnit, which stays dB unless an accelerometer is used
            // in engineering display.
            model.OutputParameters["LACeq"].UnitOutput = lAeqUnit;
            model.OutputParameters["LCZeq"].UnitOutput = lAeqUnit;
            model.OutputParameters["LACZpeak"].UnitOutput = lAeqUnit;
            model.OutputParameters["LACFmax"].UnitOutput = lAeqUnit;
            model.OutputParameters["LCZFmax"].UnitOutput = lAeqUnit;
            model.OutputParameters["LACFmin"].UnitOutput = lAeqUnit;
            model.OutputParameters["LCZFmin"].UnitOutput = lAeqUnit;
            model.OutputParameters["LACF"].UnitOutput = lAeqUnit;
            model.OutputParameters["LACF(100ms)"].UnitOutput = lAeqUnit;
            if (calibrationActive == false)
            {
                model.OutputParameters["LCZF"].UnitOutput = lAeqUnit;
                model.OutputParameters["LCZF(100ms)"].UnitOutput = lAeqUnit;
            }
            // Window LAF values are stored in dB100 and shown in the level unit.
            for (short i = 1; i <= 10; i++)
            {
                model.OutputParameters["TW_LAF" + i].Unit = ModelUnits.UnitdB100;
                model.OutputParameters["TW_LAF" + i].UnitOutput = lAeqUnit;
            }
            UpdateUnitOutputUserobject(ModelUnits.UnitdB, unitConversionScale);

            // Level keeps a dB stored unit and displays in the transducer-dependent unit chosen
            // above.
            paramLevel.Unit = ModelUnits.UnitdB;
            paramLevel.UnitOutput = unitConversionScale;
        }


        // this function is for updating the user objects in templa model setup such as
        // Level, Reference Level, Maximum Input Level, Peak and Tolerance window
        internal void UpdateUnitOutputUserobject()
        {
            // Computes the Y maximum for unit conversion, then writes the same seven settings into
            // the Unit and UnitOutput user objects of each listed parameter, creating missing user
            // objects first.
            double YMax = 0;

            if (YAxisDisplay == YaxisDisplay.dB)
            {
                // In dB mode the Y maximum is rounded up to the next multiple of 10. this.YMax is
                // the stored value times 100, so dividing by 100 gives back the stored value. For
                // example, 133 has last digit 3, so it becomes 133 + 7 = 140. A value of 140 has
                // digit 0 and stays 140. The result then gets ScalingCompensationFactor / DB100
                // added.
                short digit = (short)((int)(this.YMax / 100) % 10);
                if (digit != 0)
                    YMax = (this.YMax / 100) + (10 - digit);
                else
                    YMax = this.YMax / 100;
            }
            else
            {
                YMax = this.YMax / 100;
            }

            // The compensation factor is divided by DB100 before it is added. A factor of 300
            // therefore adds 3 to the rounded maximum.
            YMax = YMax + vibrationUnitConversionScaled.ScalingCompensationFactor / DB100;
            foreach (IParameter parameter in this.UnitOutputSetupParameters)
            {

                // Setup parameters without a Unit or UnitOutput are skipped for that side only.
                if (parameter.Unit != null)
                {
                    if (parameter.Unit.UserObject == null)
                    {
                        parameter.Unit.UserObject = new UnitUserObjectForUnitConversion();
                    }
                }
                if (parameter.UnitOutput != null)
                {
                    if (parameter.UnitOutput.UserObject == null)
                    {
                        parameter.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                    }
                }

                #region UserObject

                if (parameter.Unit != null)
                {
                    if (parameter.Unit.UserObject != null)
                    {
                        UnitUserObjectForUnitConversion usrObj = (UnitUserObjectForUnitConversion)parameter.Unit.UserObject;
                        usrObj.ScalingFactor = scalingType;
                        usrObj.LinesFactor = (FFTLines)noOfLines;
                        usrObj.SpanFactor = (FFTSpan)span;
                        usrObj.TInput = inputType;
                        usrObj.YMax = YMax;
                        usrObj.MaxFullScale = MaxFullScaleLevel;
                        usrObj.PhysicalUnitType = PhysicalUnitType;
                    }

                }

                if (parameter.UnitOutput != null)
                {

                    if (parameter.UnitOutput.UserObject != null)
                    {
                        UnitUserObjectForUnitConversion usrObj = (UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject;
                        usrObj.ScalingFactor = scalingType;
                        usrObj.LinesFactor = (FFTLines)noOfLines;
                        usrObj.SpanFactor = (FFTSpan)span;
                        usrObj.TInput = inputType;
                        usrObj.YMax = YMax;
                        usrObj.MaxFullScale = MaxFullScaleLevel;
                        usrObj.PhysicalUnitType = PhysicalUnitType;
                    }
                }
                #endregion

            }

            #region Out put parameter
            
            // Unlike the setup list, the output parameters are assumed to have both a Unit and a
            // UnitOutput.
            foreach (IParameter parameter in this.UnitOutputOutputParameters)
            {
                if (parameter.Unit != null)
                {
                    if (parameter.Unit.UserObject == null)
                    {
                        parameter.Unit.UserObject = new UnitUserObjectForUnitConversion();
                    }
                }
                if (parameter.UnitOutput != null)
                {
                    if (parameter.UnitOutput.UserObject == null)
                    {
                        parameter.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                    }
                }

                UnitUserObjectForUnitConversion usrObj = (UnitUserObjectForUnitConversion)parameter.Unit.UserObject;
                usrObj.ScalingFactor = scalingType;
                usrObj.LinesFactor = (FFTLines)noOfLines;
                usrObj.SpanFactor = (FFTSpan)span;
                usrObj.TInput = inputType;
                usrObj.YMax = YMax;
                usrObj.MaxFullScale = MaxFullScaleLevel;
                usrObj.PhysicalUnitType = PhysicalUnitType;

                usrObj = (UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject;
                usrObj.ScalingFactor = scalingType;
                usrObj.LinesFactor = (FFTLines)noOfLines;
                usrObj.SpanFactor = (FFTSpan)span;
                usrObj.TInput = inputType;
                usrObj.YMax = YMax;
                usrObj.MaxFullScale = MaxFullScaleLevel;
                usrObj.PhysicalUnitType = PhysicalUnitType;
            }
            #endregion
        }

        /// <summary>
        /// Same Y maximum and same seven settings as the list version, applied to two given unit
        /// objects, each created if it has no user object yet.
        /// </summary>
        internal void UpdateUnitOutputUserobject(IUnit unitfrom, IUnit unitto)
        {
            double YMax = 0;

            if (YAxisDisplay == YaxisDisplay.dB)
            {
                // Same rounding as in the list version. For example, 147 becomes 147 + 3 = 150.
                short digit = (short)((int)(this.YMax / 100) % 10);
                if (digit != 0)
                    YMax = (this.YMax / 100) + (10 - digit);
                else
                    YMax = this.YMax / 100;
            }
            else
            {
                YMax = this.YMax / 100;
            }

            YMax = YMax + vibrationUnitConversionScaled.ScalingCompensationFactor / DB100;

            //when no recall
            if (unitfrom.UserObject == null)
            {
                unitfrom.UserObject = new UnitUserObjectForUnitConversion();
            }
            if (unitto.UserObject == null)
            {
                unitto.UserObject = new UnitUserObjectForUnitConversion();
            }

            #region UserObject
            if (unitfrom.UserObject != null)
            {
                UnitUserObjectForUnitConversion usrObj = (UnitUserObjectForUnitConversion)unitfrom.UserObject;
                usrObj.ScalingFactor = scalingType;
                usrObj.LinesFactor = (FFTLines)noOfLines;
                usrObj.SpanFactor = (FFTSpan)span;
                usrObj.TInput = inputType;
                usrObj.YMax = YMax;
                usrObj.MaxFullScale = MaxFullScaleLevel;
                usrObj.PhysicalUnitType = PhysicalUnitType;
            }

            if (unitto.UserObject != null)
            {
                UnitUserObjectForUnitConversion usrObj = (UnitUserObjectForUnitConversion)unitto.UserObject;
                usrObj.ScalingFactor = scalingType;
                usrObj.LinesFactor = (FFTLines)noOfLines;
                usrObj.SpanFactor = (FFTSpan)span;
                usrObj.TInput = inputType;
                usrObj.YMax = YMax;
                usrObj.MaxFullScale = MaxFullScaleLevel;
                usrObj.PhysicalUnitType = PhysicalUnitType;
            }
            #endregion
        }

        /// <summary>
        /// Only clears firstStart after the first call. Later calls do nothing.
        /// </summary>
        public void InitializePostProcessingFFT()
        {
            if (firstStart == true)
            {
                firstStart = false;
            }
        }

        /// <summary>
        /// Copies axis type and scaling into the static total settings, and sets the window factor:
        /// 1.5 for Hanning and 1.0 for rectangular. Other window types keep the factor already set.
        /// </summary>
        public void InitializeTotalRMSCalculation()
        {
            TotalRMSCalculations.YAxisDisplay = YAxisDisplay.ToString();
            TotalRMSCalculations.Scaling = ScalingType.ToString();

            WindowType windowType = (WindowType)model.SetupParameters["WindowType"].Value;
            switch (windowType)
            {
                case WindowType.Hanning:
                    {
                        TotalRMSCalculations.WindowTypeFactor = 1.5;
                        break;
                    }
                case WindowType.Rectangular:
                    {
                        TotalRMSCalculations.WindowTypeFactor = 1.0;
                        break;
                    }
            }
        }

        /// <summary>
        /// Calculates the total of the spectrum between the given indices.
        /// </summary>
        /// <param name="tempBuff">Input spectrum</param>
        /// <param name="leftIndex">Left index for integration</param>
        /// <param name="rightIndex">Right index for integration</param>
        /// <param name="yAxisType">yAxisType can be linear or logarithmic dB (10)</param>
        /// <returns>double</returns>
        private double CalculateTotal(double[] tempBuff, int leftIndex, int rightIndex, YaxisDisplay yAxisType)
        {
            // Span / 2 is integer division. A centre of 500 and a span of 25 give 500 - 12 = 488.
            double local_totalRMS = 0;
            float firstLineFreq = (float)model.SetupParameters["CentreFrequency"].Value - Span / 2;

            if (firstLineFreq == 0)
            {
                if (leftIndex == 0)
                {
                    leftIndex = 1;
                }
            }

            // On a dB axis the lines are summed in absolute form using the converter's noise
            // bandwidth and averaging time, from a scratch copy of indices 0 to rightIndex.
            if (yAxisType == YaxisDisplay.dB)
            {
                // For A scaling noise bandwidth has to be calculated. CalculateTotal takes the abs spectrum values. To avoid corruption in spectrum call this function. 

                for (int i = 0; i <= rightIndex; i++)
                    this.absTempBuff[i] = tempBuff[i];

                this.vibrationUnitConversionScaled.CovertToAbsValues(this.absTempBuff);

                local_totalRMS = totalRMSCalculations.CalculateTotal(this.absTempBuff, leftIndex, rightIndex, vibrationUnitConversionScaled.NoiseBandwidth, vibrationUnitConversionScaled.AvgTime);

                // RMS and the power-type scalings are converted back to dB and divided by DB100.
                // Peak and peak-to-peak totals stay in absolute form.
                switch (ScalingType)
                {
                    case Scaling.Pwr:
                    case Scaling.PSD:
                    case Scaling.ESD:
                    case Scaling.RMS:
                        {
                            local_totalRMS = this.vibrationUnitConversionScaled.ConvertAbsTodBValue(local_totalRMS) / DB100;
                            break;
                        }
                }
            }
            else
            {
                // On an engineering axis the given buffer is summed directly. CalculateTotal does
                // not modify it in this case.
                local_totalRMS = totalRMSCalculations.CalculateTotal(tempBuff, leftIndex, rightIndex, vibrationUnitConversionScaled.NoiseBandwidth, vibrationUnitConversionScaled.AvgTime);
            }

            return local_totalRMS;
        }

        /// <summary>
        /// Evaluates one tolerance window against the last scaled FFT. A Peak window compares each
        /// line in its band with the limits and writes a verdict. A Sum window writes a band total
        /// to TOTAL_RMS&lt;n&gt;. A window switched off writes None.
        /// </summary>
        private void CheckDataOnToleranceWindow(short tolWinNumber)
        {
            bool isAbove = false;
            bool isBelow = false;
            int resolution;
            int start = 0;
            int stop = numberOfLines - 1;

            float fEnd = 0;
            float fStart = 0;
            float firstLineFreq = 0;
            float lastLineFreq = 0;
            double upperLimit = 0;
            double lowerLimit = 0;

           
            string localName = "ToleranceResult";

            ToleranceCheck check = ToleranceCheck.Off;
            ToleranceValue toleranceValue = ToleranceValue.Peak;

            check = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + tolWinNumber.ToString()].Value;
            toleranceValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + tolWinNumber.ToString()].Value;
            // The spectrum line-by-line check applies when ToleranceValue is Peak and the
            // check is On. Sum windows instead compare a band total in the branch below.
            if (ToleranceValue.Peak == toleranceValue && check == ToleranceCheck.On)
            {
                // The first Peak window in a pass copies the scaled FFT. Later Peak windows in the
                // same pass reuse it, because CheckToleranceExceedance resets copyBuffer only once
                // per pass.
                if (this.copyBuffer)
                {
                    for (short i = 0; i <= numberOfLines; i++)
                    {
                        scaledFFTDataBuffer[i] = fftScaledTempBuffer[i];
                    }
                    this.copyBuffer = false;
                }

                lowerLimit = (double)this.model.SetupParameters["ToleranceWindowLowerLimit" + tolWinNumber.ToString()].Value;
                upperLimit = (double)this.model.SetupParameters["ToleranceWindowUpperLimit" + tolWinNumber.ToString()].Value;
           
                fEnd = (float)model.SetupParameters["ToleranceFreqRangeUpperLimit" + tolWinNumber.ToString()].Value;
                fStart = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + tolWinNumber.ToString()].Value;
                
                // Example: a span of 1000 over 400 lines gives 2.5 Hz per line. A centre of 500
                // puts the spectrum from 0 to 1000 Hz.
                frequencyResolution = (float)Span / NoOfLines;
                lastLineFreq = firstLineFreq = (float)model.SetupParameters["CentreFrequency"].Value - Span / 2;
                lastLineFreq = (float)model.SetupParameters["CentreFrequency"].Value + Span / 2;

                // A band entirely outside the spectrum returns early and leaves the window's
                // earlier verdict in place.
                if (fEnd < firstLineFreq || fStart > lastLineFreq)
                {             
                    return;
                }

                // Limits are multiplied by 100 before comparison, so a limit of 80 is compared as
                // 8000.
                upperLimit *= 100;
                lowerLimit *= 100;
                //caution: reverse order check
                if (fStart < firstLineFreq)
                {
                    fStart = firstLineFreq;
                }
                if (fEnd > lastLineFreq)
                {
                    fEnd = lastLineFreq;
                }
                
                start = (int)((fStart - firstLineFreq) / frequencyResolution);
                stop = (int)((fEnd - firstLineFreq) / frequencyResolution);
                
                lastLineFreq = start * frequencyResolution;
                for (resolution = start; resolution <= stop; resolution++)
                {
                    if (scaledFFTDataBuffer[resolution] > upperLimit)
                        isAbove = true;
                    else if (scaledFFTDataBuffer[resolution] < lowerLimit)
                        isBelow = true;
                    lastLineFreq = lastLineFreq + frequencyResolution;
                }

                // A Peak window holds no band total, so both totals are published as undefined.
                model.OutputParameters["TOTAL_RMS" + tolWinNumber].SetValue(double.MinValue);
                model.OutputParameters["MAX_RMS" + tolWinNumber].SetValue(double.MinValue);

                // A band with lines on both sides of the limits is BeyondLimits. Otherwise one
                // side wins. A band with every line inside the limits is Passed.
                if ((isAbove == true) && (isBelow == true))
                {
                    model.OutputParameters[localName + tolWinNumber.ToString()].SetValue(ToleranceResult.BeyondLimits);
                }
                else
                {
                    if (isAbove)
                    {
                        model.OutputParameters[localName + tolWinNumber.ToString()].SetValue(ToleranceResult.AboveLimit);
                    }
                    else if (isBelow)
                    {
                        model.OutputParameters[localName + tolWinNumber.ToString()].SetValue(ToleranceResult.BelowLimit);
                    }
                    else
                    {
                        model.OutputParameters[localName + tolWinNumber.ToString()].SetValue(ToleranceResult.Passed);
                    }
                }
            }
            else if (ToleranceValue.Sum == toleranceValue && check == ToleranceCheck.On)
            {
                // The Sum band total is computed only when averaging is exponential. With averaging
                // active, TOTAL_RMS for this window is not written here.
                if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
                {
                    // Each Sum window takes a fresh copy, because UpdateSpectrum below may change
                    // it in engineering display.
                    for (short i = 0; i <= numberOfLines; i++)
                    {
                        scaledFFTDataBuffer[i] = fftScaledTempBuffer[i];
                    }

                    // In engineering display the copy is passed through UpdateSpectrum before integration.
                    // The raw scaled values in fftScaledTempBuffer stay untouched.
                    if ((YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value == YaxisDisplay.Engineering)
                    {
                        this.vibrationUnitConversionScaled.UpdateSpectrum(scaledFFTDataBuffer);
                    }

                    // Band limits, resolution and clamping follow the Peak branch. A band fully
                    // outside the spectrum publishes an undefined total.
                    fEnd = (float)model.SetupParameters["ToleranceFreqRangeUpperLimit" + tolWinNumber.ToString()].Value;
                    fStart = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + tolWinNumber.ToString()].Value;
                    
                    frequencyResolution = (float)Span / NoOfLines;
                    firstLineFreq = (float)model.SetupParameters["CentreFrequency"].Value - Span / 2;
                    lastLineFreq = (float)model.SetupParameters["CentreFrequency"].Value + Span / 2;

                    if (fEnd < firstLineFreq || fStart > lastLineFreq)
                    {
                        model.OutputParameters["TOTAL_RMS" + tolWinNumber].SetValue(double.MinValue);
                        return;
                    }

                    if (fStart < firstLineFreq)
                    {
                        fStart = firstLineFreq;
                    }
                    if (fEnd > lastLineFreq)
                    {
                        fEnd = lastLineFreq;
                    }
                    
                    start = (int)((fStart - firstLineFreq) / frequencyResolution);
                    stop = (int)((fEnd - firstLineFreq) / frequencyResolution);
                    double maxTW = 0;
                    // The total uses the Y axis setting from the setup parameter, not the
                    // YAxisDisplay property.
                    maxTW = CalculateTotal(scaledFFTDataBuffer, start, stop, (YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value);

                    model.OutputParameters["TOTAL_RMS" + tolWinNumber].SetValue(maxTW);
                
                }
            }
            else if (ToleranceCheck.Off == check)
            {
                // A window switched off has no verdict and no total. A Peak or Sum window that is
                // on but falls in neither branch keeps its earlier outputs.
                model.OutputParameters[localName + tolWinNumber.ToString()].SetValue(ToleranceResult.None);
                model.OutputParameters["TOTAL_RMS" + tolWinNumber].SetValue(double.MinValue);
            }
        }

        /// <summary>
        /// Compares one level or RPM value with its limits and writes ToleranceResult&lt;name&gt;.
        /// LACeq and LACF are read as short values, and RPM values as doubles. An undefined value
        /// returns with no change.
        /// </summary>
        public void CheckSingleValueOnToleranceWindow(string singleValueName)
        {
            bool isAbove = false;
            bool isBelow = false;

            double upperLimit = 0;
            double lowerLimit = 0;
            string localName = "ToleranceResult";

            ToleranceCheck check = ToleranceCheck.Off;

            double lacf = 0;
            IParameter paramSpl = model.OutputParameters[singleValueName];
            // For LACeq and LACF the local name of the parameter picks the setup keys. The result
            // name is set back to LACeq or LACF further down.
            if (singleValueName == "LACeq")
            {
                lacf = (short)paramSpl.Value;
                if (lacf == -32768)
                    return;
                else
                    singleValueName = paramSpl.LocalName;
            }
            else if (singleValueName == "LACF")
            {
                lacf = (short)paramSpl.Value;
                if (lacf == -32768)
                    return;
                else
                    singleValueName = paramSpl.LocalName;
            }
            else if (singleValueName == "Proc_LRPM")
            {
                // Both RPM cases return when Raw_LRPM is 0 as well as when their own value is
                // undefined. Proc_IRPM then uses keys ending in InstRPM, such as
                // ToleranceCheckInstRPM.
                lacf = (double)model.OutputParameters[singleValueName].Value;
                if (lacf == double.MinValue || ((double)model.OutputParameters["Raw_LRPM"].Value) == 0)
                    return;
                singleValueName = "RPM";
            }
            else if (singleValueName == "Proc_IRPM")
            {
                lacf = (double)model.OutputParameters[singleValueName].Value;
                if (lacf == double.MinValue || ((double)model.OutputParameters["Raw_LRPM"].Value) == 0)
                    return;
                singleValueName = "InstRPM";
            }


            check = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + singleValueName].Value;

            if (check == ToleranceCheck.On)
            {
                lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + singleValueName].Value;
                upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + singleValueName].Value;
                // On a dB axis the level limits are scaled by 100 to match the stored level
                // values. RPM limits are compared as stored.
                if (YAxisDisplay == YaxisDisplay.dB && (singleValueName != "RPM" && singleValueName != "InstRPM"))
                {
                    upperLimit *= 100;
                    lowerLimit *= 100;
                }

                if (lacf > upperLimit)
                    isAbove = true;
                else if (lacf < lowerLimit)
                    isBelow = true;
                // Restores the output name for LACeq and LACF, so ToleranceResultLACeq or
                // ToleranceResultLACF is written rather than a name built from the local name.
                if (paramSpl.Name == "LACeq")
                    singleValueName = "LACeq";
                else if (paramSpl.Name == "LACF")
                    singleValueName = "LACF";

                if ((isAbove == true) && (isBelow == true))
                {
                    model.OutputParameters[localName + singleValueName].SetValue(ToleranceResult.BeyondLimits);
                }
                else if (isAbove)
                {
                    model.OutputParameters[localName + singleValueName].SetValue(ToleranceResult.AboveLimit);
                }
                else if (isBelow)
                {
                    model.OutputParameters[localName + singleValueName].SetValue(ToleranceResult.BelowLimit);
                }
                else
                {
                    model.OutputParameters[localName + singleValueName].SetValue(ToleranceResult.Passed);
                    isPassed = true;
                }
            }
            else
            {
                 if (paramSpl.Name == "LACeq")
                    singleValueName = "LACeq";
                else if (paramSpl.Name == "LACF")
                    singleValueName = "LACF";

                model.OutputParameters[localName + singleValueName].SetValue(ToleranceResult.None);
            }
            // Requirement: Tolerance Mode-1 : Inactive , 2 : active -->> Always want the LACF to be unselected.
            //for the toleranceWindow, only LACF is the parameter always selected. Hence LACF is evaluated separately. 
            //This issue is specificly towards toleranceFor LRPM/IRPM,which evlautes tolerance for LRPM . 
            //And when manipulating the parameters of LACF,it evlauates tolerance and turns toggle to selected for LACF. Hence this is resetted specifically in recall. 
            

            if (((FFTModel)templateModel).isRecall)
            {
                // Runs after either branch above, so during a recall the LACF result always ends
                // as None.
                model.OutputParameters[localName + "LACF"].SetValue(ToleranceResult.None);
            }
        }

        /// <summary>
        /// Runs one full tolerance pass. The ten windows and LACeq are checked only with a defined
        /// FFT and outside an LACF-triggered call, while RPM, instantaneous RPM and LACF are always
        /// checked. It then derives the overall results with no delta-window input.
        /// </summary>
        public void CheckToleranceExceedance(bool isRunning)
        {
            if (false == model.OutputParameters["Raw_FFT"].Undefined && false == isCallFromLACF)
            {
                copyBuffer = true;

                for (short i = 1; i <= 10; i++)
                {
                    CheckDataOnToleranceWindow(i);
                }
                CheckSingleValueOnToleranceWindow("LACeq");
            }

            CheckSingleValueOnToleranceWindow("Proc_LRPM");
            CheckSingleValueOnToleranceWindow("Proc_IRPM");
            CheckSingleValueOnToleranceWindow("LACF");

            CalculateOverallAndPersistentResults(isRunning, ToleranceResult.None);
        }

        /// <summary>
        /// Combines the ten window results and the four single-value results into one momentary
        /// verdict. While running, it also merges that verdict with the given delta result into the
        /// persistent verdict.
        /// </summary>
        public void CalculateOverallAndPersistentResults(bool isRunning, ToleranceResult latchedToleranceResultFromDeltaSum)
        {
            
            isAboveLimit = false;
            isBelowLimit = false;
            isPassed = false;

            // Each window adds to the flags: BeyondLimits sets both, so one window above and
            // another below together give BeyondLimits overall.
            for (short i = 1; i <= 10; i++)
            {
                if ((ToleranceResult)model.OutputParameters["ToleranceResult" + i.ToString()].Value == ToleranceResult.AboveLimit)
                {
                    isAboveLimit = true;
                }
                else if ((ToleranceResult)model.OutputParameters["ToleranceResult" + i.ToString()].Value == ToleranceResult.BelowLimit)
                {
                    isBelowLimit = true;
                }
                else if ((ToleranceResult)model.OutputParameters["ToleranceResult" + i.ToString()].Value == ToleranceResult.Passed)
                {
                    isPassed = true;
                }
                else if ((ToleranceResult)model.OutputParameters["ToleranceResult" + i.ToString()].Value == ToleranceResult.BeyondLimits)
                {
                    isAboveLimit = true;
                    isBelowLimit = true;
                }
            }

            // Any of LACeq, LACF, RPM or instantaneous RPM adds to the same flags as the windows.
            if ((ToleranceResult)this.model.OutputParameters["ToleranceResultLACeq"].Value == ToleranceResult.AboveLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultLACF"].Value == ToleranceResult.AboveLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultRPM"].Value == ToleranceResult.AboveLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultInstRPM"].Value == ToleranceResult.AboveLimit)
            {
                isAboveLimit = true;
            }

            if ((ToleranceResult)this.model.OutputParameters["ToleranceResultLACeq"].Value == ToleranceResult.BelowLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultLACF"].Value == ToleranceResult.BelowLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultRPM"].Value == ToleranceResult.BelowLimit
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultInstRPM"].Value == ToleranceResult.BelowLimit)
            {
                isBelowLimit = true;
            }


            if ((ToleranceResult)this.model.OutputParameters["ToleranceResultLACeq"].Value == ToleranceResult.Passed
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultLACF"].Value == ToleranceResult.Passed
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultRPM"].Value == ToleranceResult.Passed
                || (ToleranceResult)this.model.OutputParameters["ToleranceResultInstRPM"].Value == ToleranceResult.Passed)
            {
                isPassed = true;
            }


            IParameter paramMomentaryResult = this.model.OutputParameters["Momentory_Exceedence"];
            IParameter paramPersistentResult = this.model.OutputParameters["Tolerance_Persistent_Exceedence"];

            // Precedence: both directions give BeyondLimits, then AboveLimit, then BelowLimit, then Passed.
            // With no evaluated check the result is None.
            if (isAboveLimit && isBelowLimit)
            {
                paramMomentaryResult.SetValue(ToleranceResult.BeyondLimits);
            }
            else if (isAboveLimit)
            {
                paramMomentaryResult.SetValue(ToleranceResult.AboveLimit);
            }
            else if (isBelowLimit)
            {
                paramMomentaryResult.SetValue(ToleranceResult.BelowLimit);
            }
            else if (isPassed)
            {
                paramMomentaryResult.SetValue(ToleranceResult.Passed);
            }
            else
            {
                paramMomentaryResult.SetValue(ToleranceResult.None);
            }

            // The persistent result is only updated while a measurement runs and not during a
            // recall. It can only escalate: Passed or None take the current result, AboveLimit and
            // BelowLimit only move to BeyondLimits, and BeyondLimits never changes back until
            // ResetParameters sets it to None.
            if (true == isRunning && false == ((FFTModel)this.templateModel).isRecall)             
            {
                // This merges the momentary result with the latched delta-window result before
                // latching. For example, a momentary AboveLimit plus a latched BelowLimit gives
                // BeyondLimits. A momentary Passed plus a latched AboveLimit gives AboveLimit. A momentary None
                // takes the latched value unchanged.
                ToleranceResult currentToleranceResult = (ToleranceResult)(paramMomentaryResult.Value);
                switch (currentToleranceResult)
                {
                    case ToleranceResult.None:
                        {
                            currentToleranceResult = latchedToleranceResultFromDeltaSum;

                            break;
                        }

                    case ToleranceResult.Passed:
                        {
                            if (latchedToleranceResultFromDeltaSum != ToleranceResult.None)
                                currentToleranceResult = latchedToleranceResultFromDeltaSum;

                            break;
                        }

                    case ToleranceResult.AboveLimit:
                        {
                            if (latchedToleranceResultFromDeltaSum == ToleranceResult.BelowLimit || latchedToleranceResultFromDeltaSum == ToleranceResult.BeyondLimits)
                                currentToleranceResult = ToleranceResult.BeyondLimits;

                            break;
                        }

                    case ToleranceResult.BelowLimit:
                        {
                            if (latchedToleranceResultFromDeltaSum == ToleranceResult.AboveLimit || latchedToleranceResultFromDeltaSum == ToleranceResult.BeyondLimits)
                                currentToleranceResult = ToleranceResult.BeyondLimits;

                            break;
                        }

                    case ToleranceResult.BeyondLimits:
                        {
                            currentToleranceResult = ToleranceResult.BeyondLimits;

                            break;
                        }
                }


                switch ((ToleranceResult)paramPersistentResult.Value)
                {

                    case ToleranceResult.Passed:
                    case ToleranceResult.None:
                        {
                            paramPersistentResult.SetValue(currentToleranceResult);
                            break;
                        }

                    case ToleranceResult.AboveLimit:
                        {
                            if (currentToleranceResult == ToleranceResult.BelowLimit || currentToleranceResult == ToleranceResult.BeyondLimits)
                                paramPersistentResult.SetValue(ToleranceResult.BeyondLimits);
                            break;
                        }

                    case ToleranceResult.BelowLimit:
                        {
                            if (currentToleranceResult == ToleranceResult.AboveLimit || currentToleranceResult == ToleranceResult.BeyondLimits)
                                paramPersistentResult.SetValue(ToleranceResult.BeyondLimits);
                            break;
                        }

                    case ToleranceResult.BeyondLimits:
                        {
                            paramPersistentResult.SetValue(ToleranceResult.BeyondLimits);
                            break;
                        }
                }
            }


        }

        /// <summary>
        /// Judges a Sum window from an externally computed delta sum. An undefined input or a
        /// window that is not an active Sum window gives None. Limits are compared as stored,
        /// without the times-100 scaling used in the Peak check.
        /// </summary>
        public ToleranceResult CalculateToleranceResultForDeltaWindow(short tolWinNumber, double deltaSumValue)
        {
            double upperLimit = 0;
            double lowerLimit = 0;
            double deltaSum = double.MinValue;

            ToleranceCheck check = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + tolWinNumber].Value;
            ToleranceValue toleranceValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + tolWinNumber].Value;
            ToleranceResult tolResult = ToleranceResult.None;

            // Only Sum windows that are switched on give a result. All others return None.
            if (ToleranceValue.Sum == toleranceValue && check == ToleranceCheck.On)
            {
                lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + tolWinNumber.ToString()].Value;
                upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + tolWinNumber.ToString()].Value;

                if (deltaSumValue != double.MinValue)
                {
                     // In engineering display the delta sum is converted to dB before the comparison.
                     // Otherwise it is compared as given.
                     if ((YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value == YaxisDisplay.Engineering)
                    {
                        deltaSum = vibrationUnitConversionScaled.GetdBValue(deltaSumValue, (float)0);
                    }
                    else
                    {
                        deltaSum = deltaSumValue;
                    }
                }

                // For example, with limits 60 and 80, a delta sum of 85 gives AboveLimit, 55 gives
                // BelowLimit and 70 gives Passed.
                if (deltaSum == double.MinValue)
                {
                    tolResult = ToleranceResult.None;
                }
                else if (deltaSum > upperLimit)
                {
                    tolResult = ToleranceResult.AboveLimit;
                }
                else if (deltaSum < lowerLimit)
                {
                    tolResult = ToleranceResult.BelowLimit;
                }
                else
                {
                    tolResult = ToleranceResult.Passed;
                }
            }
            return tolResult;
        }

        private void SpectrumDisplayChangeHandler()
        {
        }

        /// <summary>
        /// Single entry point for spectrum conversion. Only callers passing true trigger the
        /// tolerance pass, and RawFFTAfterChangeHandler and UpdateSpectrumWhenPaused are the ones
        /// that do.
        /// </summary>
        internal void ProcessSpectrum(double[] dataBuffer, bool applyToleranceLimit)
        {
            UnitConversionAndScaling(dataBuffer, applyToleranceLimit);
        }

        /// <summary>
        /// Forwards the tone object's progress percentage to ToneAssessmentProgress while an
        /// assessment runs.
        /// </summary>
        private void ShowAssessmentProgress(object sender,EventArgs e)
        {
            model.OutputParameters["ToneAssessmentProgress"].SetValue(fftTone.tAprogressPercent);
        }

        public ToneAssessmentState ToneAssessmentStatus
        {
            get { return toneAssessmentStatus; }
            set { toneAssessmentStatus = value; }
        }

        /// <summary>
        /// Overwrites a defined raw window array in place with -32768 for Lines + 1 entries, then
        /// republishes it. A window already undefined is left alone.
        /// </summary>
        public void ResetToleranceSpectrum(short windowNumber)
        {
            int arrayLen = ((int)model.SetupParameters["Lines"].Value);
            if (!this.model.OutputParameters["Raw_TW" + windowNumber].Undefined)
            {
                short[] rawTwArray = (short[])model.OutputParameters["Raw_TW" + windowNumber].Value;
                for (short j = 0; j <= arrayLen; j++)
                    rawTwArray[j] = -32768;
                this.model.OutputParameters["Raw_TW" + windowNumber].SetValue(rawTwArray);
            }


        }

        #region Dispose

        /// <summary>
        /// Detaches handlers and disposes the tone object. Suppressing finalization is harmless
        /// here, because the class declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                #region Clean up
                // Removing a new delegate instance works because delegates compare equal by target
                // and method. These removals mirror the handlers added in
                // InitializeParameterEventHandlers.
                model.OutputParameters["Raw_FFT"].AfterChange -= new ParameterEventHandler(RawFFTAfterChangeHandler);
                model.OutputParameters["Raw_MAX"].AfterChange -= new ParameterEventHandler(RawMaxAfterChangeHandler);
                model.OutputParameters["IsToneAssessmentAborted"].AfterChange -= new ParameterEventHandler(IsToneAssessmentAbortedAfterChangeHandler);
                model.OutputParameters["Raw_ALLFFT"].AfterChange -= new ParameterEventHandler(RawAllFFTAfterChangeHandler);
                paramRawReference.AfterChange -= new ParameterEventHandler(RawRefSpectrumAfterChangehandler);
                for (short i = 1; i <= 10; i++)
                {
                    model.OutputParameters["Raw_TW" + i].AfterChange -= new ParameterEventHandler(Raw_TWAfterChangeHandler);
                }

                // The progress handler is detached before disposal, as in CreateFFTTone, so no
                // progress event reaches this instance afterwards.
                if (fftTone != null)
                {
                    fftTone.tonelineProgress -= new System.EventHandler(ShowAssessmentProgress);
                    fftTone.Dispose();
                    this.fftTone = null;
                }
                #endregion
            }
        }

        #endregion Dispose

        #endregion Methods
    }
}
