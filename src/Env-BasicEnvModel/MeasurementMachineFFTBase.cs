/*
 * Base measurement machine for FFT analysis. The constructor reads the model setup to choose the
 * channel, input socket, transducer and calibrator, and builds the post-processing object, the
 * enable/disable helpers and, when measurements are supported, a state machine. Initialize then
 * publishes the machine state, hooks RPM and LACF output handlers and prunes the trigger input
 * list before calling the base. InitializeFFTSetupParameterEvents wires before/after change
 * handlers onto the setup parameters, and the transducer change handler refreshes the display, the
 * input levels and the reference total. ExecuteTriggerInput runs on a trigger thread, polling
 * either the Matron switch or a debounced external voltage level.
 */
using System;

using PRIROLOR.BasicEnv.Hardware ;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using SC = System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Base for FFT calculation machines.
	/// </summary>
	public partial class MeasurementMachineFFTBase : MeasurementMachineBase
	{
		#region constants
		/// <summary> Maximum number of pretriggers allowed. </summary>
		protected const int MAX_PRETRIGGERS = 16383; // 2^14-1

		/// <summary> Minimum number of pretriggers allowed. </summary>
		protected const int MIN_PRETRIGGERS = -8388608; // -2^23

		/// <summary> Maximum Hold-off time allowed. </summary>
		protected const int MAX_HOLDOFF_ALLOWED = 8388607; // 2^23 -1

		/// <summary> Default X-min value. </summary>
		protected const float X_MIN_DEFAULT = 0;

		/// <summary> Default X-max value. </summary>
		protected const float X_MAX_DEFAULT = 20000;

		private const int MAX_TOL_WINDOWS = 10;
		/// <summary>
		/// Line count used to size rawRefSpectrum, so the reference buffer holds 6401 short values.
		/// </summary>
		private const int _MAX_FFTLINES = 6401;
		private const string MICROPHONE = "Microphone";
		private const string ACCELEROMETER = "Accelerometer";
		private const string DIRECT = "Direct";
		private const string NONE = "None";
		private const int MAX_FSL = 200;
		/// <summary>
		/// Upper bound applied to the averaging number in Linear averaging mode by
		/// ValidateAverageSpectra.
		/// </summary>
		protected const int MAX_ALLOWED = 8388607; // 2 ^ 23 -1, max values for PIPE and PIPER;
		/// <summary>
		/// Upper bound applied to the averaging number in Exponential averaging mode by
		/// ValidateAverageSpectra.
		/// </summary>
		private const int AVG_NO_EXPO = 1000; // max value for Exponential averaging mode
		/// <summary>
		/// Replacement value used by ValidateAverageSpectra when the averaging number is zero or
		/// negative.
		/// </summary>
		private const int AVG_MIN_DEFAULT = 1; // minimum value for averaging number
		/// <summary>Maximum for user-defined limit level for limit check.</summary>
		private const double LIMIT_LEVEL_MAX_VALUE = 327;
		/// <summary>Minimum for user-defined limit level for limit check.</summary>
		private const double LIMIT_LEVEL_MIN_VALUE = -327;
		private const int MAX_EXPAVG_USERVALUE = 1000;
		protected const int DC_OUPUT_VOLTAGE			 = 165;

		#endregion constants
		#region fields

		#region parameter fields

        /// <summary>
        /// Parameter holding the reference spectrum.
        /// </summary>
        private IParameter paramRawReference;
		
        /// <summary>
        /// Selectable span values in ascending order, eight entries from 100 to 20000.
        /// </summary>
        protected short[] span = new short[] { 100, 200, 500, 1000, 2000, 5000, 10000, 20000 };

		/// <summary>The post processing.</summary>
		internal PostProcessingFFT postProcessing;
		#endregion parameter fields
		/// <summary>The hardware input used.</summary>
		protected InputEnum inputSignal = (InputEnum)(-1);
		/// <summary>A level, in volts, that will be detetected as an event to an external trigger input.<br/>My be 0.7 or 2.4V.</summary>
		protected double externalTrigger = 2.4;

		/// <summary>Display buffer.</summary>
		protected FFTDisplayBuffer fftDisplayBuffer;
		/// <summary>
		/// Allocated once at construction with one entry per possible FFT line.
		/// </summary>
		private short[] rawRefSpectrum					 = new short[_MAX_FFTLINES];
		private bool batchMode;
		
		private double avgTime;
		private double totalAvgTime;
		private int linearAvgSpectra = 10;
		private int expoAvgSpectra = 10;
		protected int linAvgSpectraCounter;
		protected double linAvgSpectraTotal;
		
		#region frontend members
		/// <summary>Serial port calibrator connection with frontend.</summary>
		private IPersistentDataCalibrator calibrator;
		protected IPersistentDataTransducer transducer;
		protected IPersistentDataTransducerDatabase transducerDatabase;
		protected int preTriggers;
		protected int totalHoldOff;
		protected MeasurementControlParamEnableDisable measurementControl;
		protected ToleranceWindowParamEnableDisable toleranceWindowParamEnableDisable;
        /// <summary>
        /// Checks if Tone assesment is done.
        /// </summary>
        internal ToneAssessmentParamEnableDisable toneAssessmentParamEnableDisable;

		private short numberOfSpectresPerTrigger = 1;
		protected int samplingFrequency = 0;

		#endregion frontend
		
		#region measurement stuff 
		protected TriggerState currentTriggerState;
		private Thread triggerThread;
		protected MeasurementStateMachine stateMachine;
		/// <summary>
		/// Holds the descriptor last written by ForceAxisDescriptor; each call replaces it with the
		/// descriptor of the parameter passed in.
		/// </summary>
		private PRIROLOR.Platform.Data.ConstantBandwidthAxisDescriptor constBandwidthDescriptor;

		/// <summary>Weighting type to be applied to the measurements on the way.</summary>
		protected PreWeighting currentPreWeighting = PreWeighting.A;
		#endregion measurement stuff
		#endregion field

		#region Expet mode trigger delay related variables
		private bool doStartAgainAvgType;
		private bool doStartAgainAvgNum;
		#endregion Expet mode trigger delay
		
		/// <summary>A thread control flag to control the triggering thread and stop it when needed.</summary>
		protected bool bTriggerThreadRunning = true;

		#region active trigger holders
		/// <summary>Number of measurement triggered in the curretn batch.</summary>
		protected int currentTrigger;
		/// <summary>Indicates if the current analisys will allow tone assessment.</summary>
		private bool isToneAssessmentAllowed = false;
		#endregion active trigger holders

		#region YConfig members

		/// <summary>maximum limit of Y-Axis parameter: Y-Max.</summary>
		protected double yMax = 150.0;
		/// <summary>minimum limit of Y-Axis parameter: Y-Min.</summary>
		protected float yMin = -50;
		#endregion YConfig members

		/// <summary>Cancel button pressed.</summary>
		private bool isCancel;

		/// <summary>
		/// <b>True</b> when cancel is pressed, so the trigger threaed stops. Otherwise, <b>false</b>.
		/// </summary>
		public bool IsCancelClicked
		{
			get { return isCancel; }
			set { isCancel = value; }
		}

		///<summary>Indicates if generating voltage thread should stop.</summary>
		protected bool stopGeneratingVoltageThread = true;

		#region Calibration members

		/// <summary>DC voltage generator thread.</summary>
		protected Thread voltageGeneratorThread;
		#endregion Calibration members

		protected bool stopRestart;

		private bool suspendWeightingUpdate = false;
		private bool tw_rms_setupChanged;
		private bool tw_exponential_setupChanged;
		private bool callWeightingAfterChange;
		private bool callResetStartForWeighting;
		private PreWeighting m_preOldWeighting = (PreWeighting)(-1);
		private PreWeighting m_preNewWeighting = (PreWeighting)(-1);
		private PostWeighting m_postOldWeighting = PostWeighting.Z;
		private PostWeighting m_postNewWeighting = PostWeighting.Z;

		#region Reset Meas data members
		protected bool isResetMeasurement = false;
		#endregion Reset Meas data mebers

		protected FFTLimitChecker fftLimitChecker;
		#region Class constructor
		/// <summary>Common constructor code.</summary>
		public MeasurementMachineFFTBase(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, 
			IParameterCollection outputParameters, bool measurementsSupported) : base(model, templateModel, outputParameters, measurementsSupported)
		{
			// With a null model or template model the constructor stops right after the base call,
			// so postProcessing, transducer, calibrator and stateMachine keep their default null
			// values.
			if((model == null) || (templateModel == null))
				return;
			// The reference spectrum parameter is read through the same key that
			// TransducerIdAfterChangeHandler uses to fetch it again.
			paramRawReference = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");
            
			// Post-processing is built before the enable/disable helpers;
			// InitializeFFTSetupParameterEvents later subscribes to one of its events and needs
			// this instance.
			postProcessing = new PostProcessingFFT(model, templateModel, measurementsSupported);
			postProcessing.UpdateUnitOutputUserobject();
			// Both helpers are built over the setup parameter collection used by this machine, so
			// they act on the same parameters the handlers below react to.
			toleranceWindowParamEnableDisable = new ToleranceWindowParamEnableDisable(setupParameters);
            toneAssessmentParamEnableDisable = new ToneAssessmentParamEnableDisable(setupParameters);
			// Get frontend input and transducer parameters
			TChannels channel = TChannels.Ch1;
			// BothChannels throws. Any value not listed keeps the Channel1 default.
			switch((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
			{
				case ChannelUsed.Channel1:
					channel = TChannels.Ch1;
					break;
				case ChannelUsed.Channel2:
					channel = TChannels.Ch2;
					break;
				case ChannelUsed.BothChannels:
					throw new NotSupportedException();
			}
			// The channel name is the suffix that forms per-channel parameter keys, as in "Input"
			// plus the name on the next line.
			string channelName = Model.ChannelName(channel);
			// The input value read here chooses which socket's transducer is looked up below.
			inputSignal = (InputEnum)model.SetupParameters["Input" + channelName].Value;
			transducerDatabase = model.PersistentData.TransducerDatabase;
			measurementControl = new MeasurementControlParamEnableDisable(setupParameters);

			#region Update objects which may be in the culture change list
			switch(inputSignal)
			{
				// TopSocket takes the top socket transducer and Direct the rear socket one; any
				// other input throws, so construction fails for it.
				case InputEnum.TopSocket:
					transducer = transducerDatabase.GetTopSocketTransducer(channel, false);
					break;
				case InputEnum.Direct:
					transducer = transducerDatabase.GetRearSocketTransducer(channel, false);
					break;
				default:
					throw new InvalidOperationException(string.Format(
						"MeasurementMachineSLMCPB.CalibrationSettings - unknown 'Input' value: {0}", inputSignal.ToString()));
			}

			// Calibrator selection is driven by transducer also
			calibrator = transducerDatabase.CalibrationSetup.SelectedCalibrator(transducer);
			#endregion Update objects which may be in the culture change list

			// Without measurement support no state machine exists, and Initialize then reports the
			// Halted state instead.
			if(measurementsSupported)
			{
				stateMachine = new MeasurementStateMachine();
				// UpdateState is called on every transition of the state machine.
				stateMachine.MeasurementControl += new MeasurementStateMachine.TransitionEventHandler(this.UpdateState);
			}
			// The template model must be an FFTModel or this cast throws; the type string is
			// passed as returned, without the NONE-to-DIRECT mapping the transducer change handler
			// applies.
			UpdateSpectrumDisplayAndYaxisParameters(((FFTModel)templateModel).GetTypeOfTransducer(channel));
			// Runs last, after the transducer and display settings above are in place.
			CalculateAverageTime();
		}
		#endregion Class constructor

        /// <summary>
        /// Publishes the measurement state, hooks the RPM and LACF output handlers and sets up the trigger input types.
        /// </summary>
		public override void Initialize(bool createFuntionBlocks)
		{
			outputParameters["MeasurementMachine"].AlwaysUpdate = true;
			// Falls back to Halted when no state machine was created, which happens when
			// measurements are not supported.
			outputParameters["MeasurementMachine"].Value = stateMachine != null
				? this.stateMachine.CurrentState
				: MeasurementStateMachine.States.Halted;
			// Each call adds another subscription to these three events, so Initialize is expected
			// to run once per instance.
			model.OutputParameters["Raw_LRPM"].AfterChange += LatchedRPM_AfterChangeHandler;
			model.OutputParameters["Raw_IRPM"].AfterChange += InstantaneousRPM_AfterChangeHandler;
			model.OutputParameters["LACF"].AfterChange += LACFAfterChangeHandler;
			// The trigger list is pruned before the base initialization runs; the base is always
			// called with false, whatever createFuntionBlocks holds.
			RemoveUnusedTriggerInputSetupParameters();
			base.Initialize(false);
		}

        /// <summary>
        /// Creates the set of measurement outputs calling the according method of the Slow and fast FFT Buffer objects.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			// Slow outputs come from FFTDisplayBuffer; the fast outputs come back as a collection
			// converted to a MeasurementOutput array.
			slowMeasurementOutputs = FFTDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported);
			fastMeasurementOutputs = (MeasurementOutput[])FFTFastDisplayBuffer.CreateMeasurementOutputs(
				outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
			// The display buffer may not exist yet, in which case it receives no output set here.
			if(fftDisplayBuffer != null)
				fftDisplayBuffer.MeasurementOutputs = this.slowMeasurementOutputs;
		}

		#region Data Parameter Setup and Event Handling
		/// <summary>Hook evnts for the FFT related setup parameters.</summary>
		protected virtual void InitializeFFTSetupParameterEvents()
		{
			// The output FullScaleLevel and its channel-2 variant share one handler, which
			// therefore receives changes from both channels and has to tell them apart by sender.
			outputParameters["CurrentSpectrum"].AfterChange += CurrentSpectrumAfterChangeHandler;
			outputParameters["FullScaleLevel"].AfterChange += FullScaleLevelAfterChangeHandler;
			outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;
			#region Measurement Control
			// The setup FullScaleLevel has its own handler, separate from the output parameters
			// above.
			setupParameters["FullScaleLevel"].AfterChange += SetupFullScaleLevelAfterChangeHandler;
			// For most setup parameters a BeforeChange handler is paired with an AfterChange
			// handler on the same parameter.
			setupParameters["Span"].AfterChange += SpanAfterChangeHandler;
			setupParameters["Span"].BeforeChange += SpanBeforeChangeHandler;
			setupParameters["CentreFrequency"].AfterChange += CentreFrequencyAfterChangeHandler;
			setupParameters["CentreFrequency"].BeforeChange += CentreFrequencyBeforeChangeHandler;
			setupParameters["Lines"].AfterChange += FrequencyLinesAfterChangeHandler;
			setupParameters["Lines"].BeforeChange += FrequencyLinesBeforeChangeHandler;
			#endregion Measurement Control
			#region Tolerance Assessment
			// ToleranceFor, ToleranceWindowNumber, SaveAsRef, BatchMode and XMin get only an
			// AfterChange handler, so no before-change check is hooked here for them.
			setupParameters["ToleranceFor"].AfterChange += ToleranceForAfterChangeHandler;
			setupParameters["ToleranceCheck"].AfterChange += ToleranceCheckAfterChangeHandler;
			setupParameters["ToleranceCheck"].BeforeChange += ToleranceCheckBeforeChangeHandler;
			setupParameters["ToleranceValue"].AfterChange += ToleranceValueAfterChangeHandler;
			setupParameters["ToleranceValue"].BeforeChange += ToleranceValueBeforeChangeHandler;
			setupParameters["ToleranceWindowNumber"].AfterChange += ToleranceWindowNumberAfterChangeHandler;
			setupParameters["ToleranceWindowLowerLimit"].AfterChange += ToleranceLowerLimitAfterChangeHandler;
			setupParameters["ToleranceWindowLowerLimit"].BeforeChange += ToleranceLowerLimitBeforeChangeHandler;
			setupParameters["ToleranceWindowUpperLimit"].AfterChange += ToleranceUpperLimitAfterChangeHandler;
			setupParameters["ToleranceWindowUpperLimit"].BeforeChange += ToleranceUpperLimitBeforeChangeHandler;
			setupParameters["ToleranceCaption"].AfterChange += ToleranceCaptionAfterChangeHandler;
			setupParameters["ToleranceCaption"].BeforeChange += ToleranceCaptionBeforeChangeHandler;
			
			// The frequency range limits of the tolerance check follow the same before/after
			// pairing as the window limits above.
			setupParameters["ToleranceFreqRangeUpperLimit"].AfterChange += FrequencyRangeUpperLimitAfterChangeHandler;
			setupParameters["ToleranceFreqRangeUpperLimit"].BeforeChange += FrequencyRangeUpperLimitBeforeChangeHandler;
			setupParameters["ToleranceFreqRangeLowerLimit"].AfterChange += FrequencyRangeLowerLimitAfterChangeHandler;
			setupParameters["ToleranceFreqRangeLowerLimit"].BeforeChange += FrequencyRangeLowerLimitBeforeChangeHandler; 
			
			#endregion Tolerance Assessment
			#region YConfig
			setupParameters["SpectrumDisplay"].BeforeChange += SpectrumDisplayBeforeChangeHandler;
			setupParameters["SpectrumDisplay"].AfterChange += SpectrumDisplayAfterChangeHandler;
			setupParameters["SaveAsRef"].AfterChange += SaveAsReferenceAfterChangeHandler;
			setupParameters["YaxisDisplay"].BeforeChange += YAxisDisplayBeforeChangeHandler;
			setupParameters["YaxisDisplay"].AfterChange += YAxisDisplayAfterChangeHandler;
			setupParameters["PhysicalUnit"].BeforeChange += PhysicalUnitBeforeChangeHandler;
			setupParameters["PhysicalUnit"].AfterChange += PhysicalUnitAfterChangeHandler;
			#endregion YConfig
			setupParameters["BatchMode"].AfterChange += BatchModeAfterChangeHandler;
			setupParameters["XMin"].AfterChange += XMinAfterChangeHandler;
			// PreWeighting, PostWeighting and Weighting all share one before/after handler pair,
			// so these handlers see changes from three different parameters.
			setupParameters["PreWeighting"].AfterChange += WeightingAfterChangeHandler;
			setupParameters["PreWeighting"].BeforeChange += WeightingBeforeChangeHandler;
			setupParameters["PostWeighting"].AfterChange += WeightingAfterChangeHandler;
			setupParameters["PostWeighting"].BeforeChange += WeightingBeforeChangeHandler;
			setupParameters["Weighting"].AfterChange += WeightingAfterChangeHandler;
			setupParameters["Weighting"].BeforeChange += WeightingBeforeChangeHandler;
			setupParameters["Scaling"].BeforeChange += ScalingBeforeChangeHandler;
			setupParameters["Scaling"].AfterChange += ScalingAfterChangeHandler;
			setupParameters["MeasurementMode"].AfterChange += MeasurementModeAfterChangeHandler;
			setupParameters["MeasurementMode"].BeforeChange += MeasurementModeBeforeChangeHandler;
			setupParameters["NumberOfSpectraPerTrigger"].AfterChange += NumberOfSpectraPerTriggerAfterChangeHandler;
			setupParameters["NumberOfSpectraPerTrigger"].BeforeChange += NumberOfSpectraPerTriggerBeforeChangeHandler;
			setupParameters["WindowType"].AfterChange += WindowTypeAfterChangeHandler;
			setupParameters["WindowType"].BeforeChange += WindowTypeBeforeChangeHandler;
			setupParameters["NumberOfAverageSpectra"].AfterChange += AverageSpectraAfterChangeHandler;
			setupParameters["NumberOfAverageSpectra"].BeforeChange += AverageSpectraBeforeChangeHandler;
			setupParameters["AveragingType"].AfterChange += AveragingTypeAfterChangeHandler;
			setupParameters["AveragingType"].BeforeChange += AveragingTypeBeforeChangeHandler;
			setupParameters["NumberOfTriggers"].AfterChange += NumberOfTriggersAfterChangeHandler;
			setupParameters["NumberOfTriggers"].BeforeChange += NumberOfTriggersBeforeChangeHandler;
			setupParameters["SignalType"].AfterChange += SignalTypeAfterChangeHandler;
			setupParameters["SignalType"].BeforeChange += SignalTypeBeforeChangeHandler;
			setupParameters["BroadBandFreqWeight"].AfterChange += BroadBandFreqWeightAfterChangeHandler;
			setupParameters["BroadBandFreqWeight"].BeforeChange += BroadBandFreqWeightBeforeChangeHandler;
			setupParameters["PeakFreqWeight"].AfterChange += PeakFreqWeightAfterChangeHandler;
			setupParameters["PeakFreqWeight"].BeforeChange += PeakFreqWeightBeforeChangeHandler;
			// Requires postProcessing to exist, which holds only when the constructor received a
			// non-null model and template model.
			postProcessing.unlockToneAssessmentOnNT += new System.EventHandler(this.UnlockToneAssessmentOnNT);
			
		}

		/// <summary>Sets the default trigger input type.</summary>
		protected override void InitializeTriggerInputSetupParameters()
		{
			#region TriggerInputType
			// Trigger input starts enabled with NoneForFFT selected.
			setupParameters["TriggerInputType"].Enabled = true;
			setupParameters["TriggerInputType"].Value = TriggerInputType.NoneForFFT;
			#endregion TriggerInputType
		}

        /// <summary>
        /// Sets a default Trigger Input Type and removes some trigger options depending on the instruments available and on Matron support.
        /// </summary>
		protected virtual void RemoveUnusedTriggerInputSetupParameters()
		{
			#region TriggerInputType
			// Sets the same default as InitializeTriggerInputSetupParameters before the list is
			// pruned.
			IParameter parameter = setupParameters["TriggerInputType"];
			parameter.Enabled = true;
			parameter.Value = TriggerInputType.NoneForFFT;
			if(measurementsSupported)
			{
				// Entries are removed by index, so the order matters: each removal shifts later
				// entries down. Removing index 3 first, then index 1, then index 0 takes out the
				// entries originally at 3, 1 and 0; removing index 1 first would make index 3
				// point at the original fifth entry. The list needs at least four entries here.
				ValueDomainListRecord triggerInputTypeList = parameter.List[3];

				parameter.List.Remove(triggerInputTypeList);
				// The entry at index 1 is removed only when Matron is not supported; the lookup
				// uses the same key as parameter above.
				if(!frontend.Settings.MatronSupported)
				{
					triggerInputTypeList = this.setupParameters["TriggerInputType"].List[1];
					this.setupParameters["TriggerInputType"].List.Remove(triggerInputTypeList);
				}
				triggerInputTypeList = parameter.List[0];
				parameter.List.Remove(triggerInputTypeList);
			}
			#endregion TriggerInputType
		}
		#endregion Data Parameter Setup and Event Handling

		#region Change Handlers
		/// <summary>Updates display, input and reference settings when a transducer changes.</summary>
		/// <param name="sender">The calling object.</param>
		/// <param name="eventArgs">The change progression data.</param>
		protected override void TransducerIdAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
		{
			// Events from senders that are not parameters are ignored.
			IParameter parameter = sender as IParameter;
			if (null == parameter)
				return;

			// The channel is recovered from the name of the parameter that changed.
			TChannels channel = Model.GetChannel(parameter.Name);
			switch (eventArgs.Part)
			{
			// Value and Undefined changes take the same path; Defaulted and all other parts do
			// nothing.
			case ParameterChange.Value:
			case ParameterChange.Undefined:
                // Changes on a channel that is not in use are ignored.
                if (false == model.ValidChannelUsed(channel))
                {
                    break;
                }
                if (parameter.Undefined == true)
                {
                    //jump out when the eprromtransducerinfo object "NoSensor" is recognized.
                    break;
                }
                // The type string comes from the FFT template model for the changed channel.
                string transducerType = ((FFTModel)templateModel).GetTypeOfTransducer(channel);
                // While post-processing suspends transducer parameters, the display, input levels
                // and TOTAL_REF are all left untouched.
                if (this.postProcessing.SuspendTransducerParameters == false)
                {
				    // NONE and DIRECT both configure the display as DIRECT; any other type string
				    // is passed through unchanged.
				    if(transducerType == NONE || transducerType == DIRECT)
					    UpdateSpectrumDisplayAndYaxisParameters(DIRECT);
				    else UpdateSpectrumDisplayAndYaxisParameters(transducerType);
				    // Reads the channel's current input from the frontend and applies it again, so
				    // the full-scale and max input levels get refreshed; the initial values here
				    // are overwritten by the out arguments.
				    if(measurementsSupported == true)
				    {
					    Hardware.TInputSignal currentInput = Hardware.TInputSignal.Microphone;
					    InputEnum currentSource = 0;
					    frontend.Settings.GetInput(channel, out currentInput, out currentSource);
					    this.UpdateInputSignalParameters(currentInput, channel);
				    }
				    #region check on total (spectrum difference DASY3)
				    
                    // TOTAL_REF gets the stored reference total only when the reference was saved
                    // with the same transducer type; for example, a reference saved as Microphone
                    // with an Accelerometer now fitted gives double.MinValue instead.
                    IParameter paramRef = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");
				    ConstantBandwidthAxisDescriptor axisDescriptor = (ConstantBandwidthAxisDescriptor)paramRef.Descriptors[(long)ConstantBandwidthAxisDescriptor.DescriptorType];
				    if(axisDescriptor.Transducer == transducerType)
					    model.OutputParameters["TOTAL_REF"].SetValue(axisDescriptor.Total);
				    else model.OutputParameters["TOTAL_REF"].SetValue(double.MinValue);
				    #endregion check on total (spectrum difference DASY3)
                }
				break;
			case ParameterChange.Defaulted:
				break;
			default:
				break;
			}
		}
		#endregion Change Handlers

		#region Setup handling
		/// <summary>Force the AxisDescriptor for setups that need this piece to be valid regarding some looks, like tolerance window.</summary>
		public void ForceAxisDescriptor(IParameter parameter, int lines, int span, float centreFrequency, string transducer, double total, short preWeightingType)
		{
			// A null parameter is ignored and leaves constBandwidthDescriptor as it was.
			if(parameter == null)
				return;
			// An existing descriptor is reused, so repeated calls update one descriptor instead of
			// adding more; all six values are then overwritten.
			if(parameter.Descriptors[(long)ConstantBandwidthAxisDescriptor.DescriptorType] == null)
			{
				this.constBandwidthDescriptor = new PRIROLOR.Platform.Data.ConstantBandwidthAxisDescriptor();
				parameter.Descriptors.Add(this.constBandwidthDescriptor);
			}
			else this.constBandwidthDescriptor = (PRIROLOR.Platform.Data.ConstantBandwidthAxisDescriptor)parameter.Descriptors[(long)ConstantBandwidthAxisDescriptor.DescriptorType];
			this.constBandwidthDescriptor.FFTLines = lines;
			this.constBandwidthDescriptor.Span = span;
			this.constBandwidthDescriptor.CenterFrequency = centreFrequency;
			this.constBandwidthDescriptor.Transducer = transducer;
			this.constBandwidthDescriptor.Total = total;
			this.constBandwidthDescriptor.PreWeightingType = preWeightingType;
		}

		/// <summary>Translate type of transducer from the id to the type needed for DDF/Output file header description.</summary>
		/// <returns>TransducerType according to top-rear inputs.
		/// <p><see cref="DIRECT">Direct</see> - Direct</p>
		/// <p><see cref="MICROPHONE">Microphone</see> - Microphone, or an undefined family when no measurements are supported</p>
		/// <p><see cref="ACCELEROMETER">Accelerometer</see> - Accelerometer</p>
		/// <p>An empty string - none of the above.</p>
		/// </returns>
		public string GetTypeOfTransducer(TChannels channel)
		{
			// Stays empty when the family matches none of the cases below.
			string transducer = "";
			string channelName = Model.ChannelName(channel);
			// With measurement support the family is read from the model's current transducer;
			// otherwise it comes from the per-channel TransducerFamily system parameter.
			if(measurementsSupported)
			{
				switch(this.model.GetCurrentTransducer(channel).Family)
				{
					// Auxiliary is reported as DIRECT in both branches.
					case Hardware.FamilyEnum.Accelerometer:
						transducer = ACCELEROMETER;
						break;
					case Hardware.FamilyEnum.Auxiliary:
						transducer = DIRECT;
						break;
					case Hardware.FamilyEnum.Microphone:
						transducer = MICROPHONE;
						break;
				}
			}
			else
			{
				IParameter transducerParameter = this.model.SystemParameters["TransducerFamily" + channelName];
				// An undefined family parameter yields MICROPHONE without its value being read.
				if(transducerParameter.Undefined)
					return MICROPHONE;
				FamilyEnum transducerInstance = (FamilyEnum)transducerParameter.Value;
				switch(transducerInstance)
				{
					case FamilyEnum.Auxiliary:
						transducer = DIRECT;
						break;
					case FamilyEnum.Accelerometer:
						transducer = ACCELEROMETER;
						break;
					case FamilyEnum.Microphone:
						transducer = MICROPHONE;
						break;
				}
			}
			return transducer;
		}

        /// <summary>
        /// Updates TransducerFamily in frontend, MaxInputLevels in setup and output paramameters, PhysicalUnit in systemparameters,
        ///  FullScaleLevel in output parameters and YMax in post processing object.
        /// </summary>
		protected void UpdateInputSignalParameters(Hardware.TInputSignal inputSignal, TChannels channel)
		{
			// Nothing happens for a channel that is not in use.
			if(this.model.ValidChannelUsed(channel))
			{
				string channelName = Model.ChannelName(channel);
				IParameter maxInputLevelOutputParam = outputParameters["MaxInputLevel" + channelName];
				IParameter maxInputLevelSetupParam = setupParameters["MaxInputLevel" + channelName];
				IParameter maxPeakRecordingLevelSetupParam = setupParameters["MaxPeakRecordingLevel" + channelName];

				//Set FrontEndData
				frontend.Settings.SetInput(channel ,inputSignal, (InputEnum)(setupParameters["Input" + channelName].Value));
				// The frontend's family is updated only when the system parameter holds a value.
				if(systemParameters["TransducerFamily" + channelName].Value != null)
					frontend.Settings.SetTransducerFamily(channel, (FamilyEnum)systemParameters["TransducerFamily" + channelName].Value);
				//update unit to display
				PhysicalUnit newUnit = (PhysicalUnit)model.SetupParameters["PhysicalUnit"].Value;
				model.SystemParameters["PhysicalUnit"].SetValue(newUnit);

				//set max full scale levels
				this.postProcessing.MaxFullScaleLevel = 200;
                // Max input and full-scale levels are read only after the input and family have
                // been written to the frontend settings above.
                float maxInputLevel = frontend.Settings.GetMaxInputLevel(channel);
				// The output parameter is set with SetValue, while the setup parameter is assigned
				// through Value.
				maxInputLevelOutputParam.SetValue(maxInputLevel);
				maxInputLevelSetupParam.Value = maxInputLevel;
				// The same full-scale level goes to the output parameter and to the
				// post-processing Y maximum.
				this.outputParameters["FullScaleLevel" + channelName].SetValue(frontend.Settings.GetFullScaleLevel(channel));
				this.postProcessing.YMax = this.frontend.Settings.GetFullScaleLevel(channel);
			}
		}

		#endregion Setup handling

        /// <summary>
        /// Checks that the averaging number is not higher than the maximum allowed (depending on averaging mode chosen).
        /// </summary>
        /// <param name="averageSpectra">Averaging number to validate.</param>
        /// <returns>False if averageSpectra had to be changed and True if unchanged.</returns>
		private bool ValidateAverageSpectra(ref int averageSpectra)
		{
			bool isAveraggeInRange = true;
			IParameter averagingType = this.model.SetupParameters["AveragingType"];
			// Caps depend on the averaging type. Exponential with 1500 becomes 1000 and returns
			// false; Linear with 9000000 becomes 8388607 and returns false. Any other type gets no
			// upper cap.
			if(AveragingType.Exponential == (AveragingType)averagingType.Value)
			{
				if(averageSpectra > AVG_NO_EXPO)
				{
					averageSpectra = AVG_NO_EXPO;
					isAveraggeInRange = false;
				}
			}
			else if((AveragingType)averagingType.Value == AveragingType.Linear)
			{
				if(averageSpectra > MAX_ALLOWED)
				{
					averageSpectra = MAX_ALLOWED;
					isAveraggeInRange = false;
				}
			}
			// Checked after the caps, so it applies to every averaging type: 0 or -5 becomes 1 and
			// returns false.
			if(averageSpectra <= 0)
			{
				averageSpectra = AVG_MIN_DEFAULT;
				isAveraggeInRange = false;
			}
			return isAveraggeInRange;
		}

		#region public methods related to soundrecording	
		/// <summary>
		/// Sets the sound recording event; returns the time stamp of the event, otherwise <b>DateTime.MinValue</b>.
		/// </summary>
		public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
		{
			// Stays at DateTime.MinValue when no event is set.
			DateTimeZone returnValue = new DateTimeZone(DateTime.MinValue);
			try
			{
				// Leave runs in the finally block, so it is reached on the early return and when
				// an exception is thrown.
				Enter();
				// The early return comes before the caller's mode is checked, so an invalid mode
				// is not rejected while recording is off or the machine is not running.
				if(actualRecordingMode == SoundRecordingMode.Off || !IsRunning())
					return returnValue;
				// Off, Automatic and AllEvents are refused; only the other modes reach
				// SetActiveEvent.
				if(
					callersMode == SoundRecordingMode.Off ||
					callersMode == SoundRecordingMode.Automatic || 
					callersMode == SoundRecordingMode.AllEvents
					)
					throw new InvalidOperationException("MeasurementMachineSLMCPB.SoundRecording: callersMode not valid.");
				#region SoundRecordingMeasurementControl
				returnValue = soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
				#endregion SoundRecordingMeasurementControl
			}
			finally
			{
				Leave();
			}
			return returnValue;
		}
		#endregion public methods related to soundrecording
		#region setup parameter changes handlers
		/// <summary>Validate the Soundrecording sample frequency entered.</summary>
		protected override void SoundRecordingSampleFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter)
				return;
			switch(eventArgs.Part)
			{
				case ParameterChange.Value:
					// If the setup change is not confirmed, Fail is set and ActionsBeforeChange is
					// skipped.
					if (false == ConfirmChange(ConfirmedChange.Setup))
					{
						eventArgs.Fail = true;
						break;
					}
					ActionsBeforeChange();
					break;
				default:
					break;
			}
		}

		/// <summary>Validate the Soundrecording sample frequency entered.</summary>
		protected override void SoundRecordingSampleFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter)
				return;
			switch  (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					#region frontend If backup of soundSampleFreq when background changes (change setting coll. storage).
					// The frequency reaches the frontend only when measurements are supported;
					// ActionsAfterChange and SetupParameterChanged run either way.
					if(measurementsSupported)
					{
						frontend.Settings.SoundSampleFreq = (SoundSampleFrequency)parameter.Value;
						// "SQ4" is chosen only when all three hold: 48 kHz, external trigger type
						// and triggered measurement mode; any other combination gives "SQ0".
						if(
							(SoundSampleFrequency)setupParameters["SoundSampleFrequency"].Value == SoundSampleFrequency.SF48kHz &&
							(TriggerType)setupParameters["TriggerType"].Value == TriggerType.External &&
							(MeasMode)setupParameters["MeasurementMode"].Value == MeasMode.Triggered
							)
						{
							soundRecordingBlock.ChannelMode = "SQ4";
						}
						else
						{
							soundRecordingBlock.ChannelMode = "SQ0";
						}
					}
					#endregion frontend
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				// A defaulted value only flags the setup as changed, without running
				// ActionsAfterChange.
				case ParameterChange.Defaulted:
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}
		#endregion setup parameter changes handlers

		#region external trigger handler (only for matron)
		/// <summary>External trigger state handler.</summary>
		public override void ExecuteTriggerInput()
		{
			// The event flag starts set, but the voltage level loop clears it on its first poll.
			this.voltageLevelEvent = true;
			// Starting at false means a first reading of true counts as a change and goes into the
			// debounce below.
			bool oldTrigger = false;//Set zero cause the info does not have the real value yet...
			// The source is read again on each pass, and the loop ends once triggerInputRunning is
			// cleared.
			while(triggerInputRunning)
			{
				switch(triggerInputSource)
				{
					case TriggerInputType.ZH0666:
						// This call blocks; the flag is checked again afterwards, and continue
						// goes back to the loop condition, which then exits.
						frontend.WaitForMatronSwitch();
						if(!this.triggerInputRunning)
							continue;
						EventZH0666();
						break;
					case TriggerInputType.VoltageLevel:
						// Polls every 500 ms until the run flag is cleared; a change of trigger
						// source is not seen while this inner loop runs.
						while(triggerInputRunning)
						{
							Thread.Sleep(500);
							bool triggerData = frontend.Settings.ExternalTrigger;
							#region discard voltage level event
							// In every branch of this block the event flag ends up false, so only
							// the debounce below can set it for this poll.
							if(IsRunning())
							{
								if(voltageLevelEvent)
									voltageLevelEvent = false;
							}
							else
								voltageLevelEvent = false;
							#endregion discard voltage level event

							// A new level is accepted only after two consecutive polls that differ
							// from oldTrigger. With oldTrigger false, reads of true and true raise
							// levelCnt to 1 and then 2; oldTrigger becomes true but no event is
							// raised. Two later reads of false accept false and raise an event. A
							// single differing read followed by a matching one resets levelCnt to
							// 0.
							if(triggerData != oldTrigger)
							{
								levelCnt++;
								if(levelCnt >= 2)
								{
									oldTrigger = triggerData;
									levelCnt = 0;
									if(!triggerData)
										voltageLevelEvent = true;
								}
							}
							else levelCnt = 0;
							// EventVoltageLevel is called only on a debounced transition to false,
							// and then with false as its argument.
							if(voltageLevelEvent)
								EventVoltageLevel(triggerData);
						}
						break;
				}
			}
		}
		#endregion external trigger handler (only for matron)
	}
}
