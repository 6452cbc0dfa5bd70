/*
 * Builds the shared base of a measurement machine. The constructor checks its two required
 * arguments, binds the model's setup and system parameter collections, and fetches or creates a
 * unit conversion object stored in the model under a key that depends on whether measurements are
 * supported. When they are, it reuses the model's frontend if the names match and replaces it
 * otherwise, resets it to default settings and subscribes this machine's handlers to its events.
 * When they are not, this constructor creates no frontend, wait handle or setup helpers.
 * Subclasses supply most behaviour through the abstract members, and ConnectWindScreenParameters,
 * called separately, hooks windscreen handlers onto both channels' parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Microsoft.Win32;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        // Used Environment commands time-out
        protected const int commandTimeOut = 5000;

        protected const int PercentTotalSpace = 5; // 5% of the storage disk's total space is left unused     
        /// <summary>
        /// Public and protected constants are copied into the code that uses them, so assemblies
        /// built against this class keep the old value until they are rebuilt.
        /// </summary>
        public const int WarningPeriodMs = 1000; // 1 sec.

        /// <summary>
        /// Static, so one switch is shared by every instance; its level is looked up by the display
        /// name "LoggingParameterUsage" in the application's diagnostics configuration.
        /// </summary>
        protected static System.Diagnostics.TraceSwitch traceParameterUsage = new System.Diagnostics.TraceSwitch("LoggingParameterUsage", "Trace for parameter use by Logging");

        private readonly CriticalSection innerCriticalSection = new CriticalSection();
        private readonly CriticalSection annotationCriticalSection = new CriticalSection();

        private MeasStateAlarm measStateAlarm;
        private DailyAlarm dailyAlarm;
        private bool lastFrontendBusy = false;
        protected AutomaticController autoStarter;
        /// <summary>
        /// Backing field of the CurrentUnit property; each new machine starts in the dB unit until
        /// a caller sets another.
        /// </summary>
        private IUnit currentUnit = ModelUnits.UnitdB;

        // The board may support direct measurements or simulate the correct results or
        // support none at all, as is the case for the 2260W-F board
        protected bool measurementsSupported;

        /// <summary>
        /// The constructor throws if model or templateModel is null, so both fields are non-null
        /// for the object's whole life.
        /// </summary>
        protected ITemplateModelSupport model;
        protected IBasicEnvTemplateModel templateModel;
        protected FrontendBase frontend;

        /// <summary>
        /// Stored as passed in, with no null check.
        /// </summary>
        protected IParameterCollection outputParameters;
        protected IParameterCollection systemParameters;
        protected IParameterCollection setupParameters;
        /// <summary>
        /// Both arrays are set to null by the constructor, so any code that reads them must handle
        /// null until they have been filled in.
        /// </summary>
        protected MeasurementOutput[] slowMeasurementOutputs, fastMeasurementOutputs;
        protected Statistics statistics;
        protected Calibration calibration;
        protected SoundRecordingParamEnableDisable soundRecordingParamEnableDisable;
        protected SetupParamValidation setupParamValidation;
        protected LC lC;
        protected int refCount;
        /// <summary>
        /// Created fresh by every constructor call, whether or not measurements are supported.
        /// </summary>
        protected CriticalSection criticalSection;

        [CLSCompliant(false)]
		protected AutoResetEvent stateEvent;
        [CLSCompliant(false)]
		protected Thread windScreenAutoDetectThread;

        private HeadphoneOutputType oldHeadphoneOutput;

        /// <summary>
        /// Starts true; WindScreenAutoDetectThread is abstract, so how this flag is read and
        /// cleared is up to the subclass.
        /// </summary>
        protected bool windScreenAutoDetectRunning = true;

        [CLSCompliant(false)]
        protected bool windscreenSuspendUpdate;  // True if not updating all output info

        protected bool hasCopyOfSetup;
        /// <summary>
        /// TransducerName returns early while this is null, and SoundRecordingOnImageCapture uses
        /// it without a null check, so it must be set before an image-capture recording can run.
        /// </summary>
        protected SoundRecordingBlock soundRecordingBlock;
        protected int swapTemporaryProjectSource;
        protected DateTimeZone currentEndTime;
        protected DateTimeZone newStartTime;

        [CLSCompliant(false)]
		protected bool listenToParameterEventChanged = true;

        [CLSCompliant(false)]
		protected OutputParameterGroupIndex resultSelector = OutputParameterGroupIndex.Total;

        protected VibrationUnitConversionScaled vibrationUnitConversionScaled;
        /// <summary>
        /// SoundRecordingOnImageCapture records only when this is ImageEvent or Manual; any other
        /// value makes a capture do nothing.
        /// </summary>
        protected SoundRecordingMode actualRecordingMode;

        // TriggerInput declarations
        protected TriggerInputType triggerInputSource;
        protected Thread triggerInputThread;
        protected bool triggerInputRunning;
        protected bool eventButtonOn;
        protected bool ZH0666On;
        protected bool voltageLevelEvent;
        protected int levelCnt;
        /// <summary>
        /// When true, SoundRecordingOnImageCapture records on a capture even if the ImageControl
        /// system parameter is not in view-finder mode.
        /// </summary>
        protected bool isViewFinderModeON;
        protected bool automaticGainControlBefore;
        protected bool physicalUnitChanged;
        protected IParameterCollection unitParameters = null;
        protected bool wasRunning;
        protected bool isResetCalled;

        /// <summary>
        /// Starts true and is read and written through the Init property.
        /// </summary>
        private bool init = true;
        protected bool disposed;

       // WEATHER!!!
        // data
        protected WeatherHandler weatherHandler;
        protected GpsHandler gpsHandler;

        // serial port and threads
        [CLSCompliant(false)]
		protected SerialPort serialPortGps;

        protected Thread serialPortGpsThread;
        protected bool serialPortGpsThreadRunning = true;
        [CLSCompliant(false)]
		public SerialPort serialPortWeather;
        protected Thread serialPortWeatherThread;
        protected bool serialPortWeatherThreadRunning = true;

        // utilityboard Thread
        protected Thread utilityBoardDetectThread;
        protected Thread utilityBoardThread;
        [CLSCompliant(false)]
		protected IUtilityBoard utilityBoard;
        /// <summary>
        /// Five handle slots, all empty at first.
        /// </summary>
        protected IntPtr[] utilityBoardHandles = { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
        protected bool utilityBoardThreadRunning = true;
        protected GpsData gpsData = null;

        /// <summary>
        /// Argument checks come after the performance start call but before any field is set, so a
        /// null model or templateModel throws without touching the model.
        /// </summary>
        public MeasurementMachineBase(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel,
            IParameterCollection outputParameters, bool measurementsSupported)
        {
            physicalUnitChanged = false;

            // retrive performance measurement start counter
            ModelPerformance.Start(ModelPerformanceType.MeasurementMachineBaseCreate);

            // Fail immediately if called with dangerous parameters
            if (model == null)
            {
                throw new ArgumentNullException("model", "MeasurementMachineBase constructor - the 'model' argument must not be 'null'");
            }
            if (templateModel == null)
            {
                throw new ArgumentNullException("templateModel", "MeasurementMachineBase constructor - the 'templateModel' argument must not be 'null'");
            }

            // store arguments
            this.model = model;
            this.templateModel = templateModel;
            this.outputParameters = outputParameters;
            this.measurementsSupported = measurementsSupported;

            // (the outputParameters are bound by the plugins
            // themselves, since reixer and resultsets may also internally
            // bind parameters to output parameters)

            // bind local setup and system parameters
            setupParameters = model.SetupParameters;
            systemParameters = model.SystemParameters;

            // create the structure here, but other information is created by the plugin bindings
            slowMeasurementOutputs = null;
            fastMeasurementOutputs = null;

            // create inner critical section used to verify exclusive access to the COM object
            criticalSection = new CriticalSection();

            // Connect vibrationUnitConversionScaled used to store TempleteSetup.Scale values
            if (measurementsSupported)
            {
                // The object is shared through the model: the first machine with this key creates
                // and stores it, and later machines get the same instance back. The cast throws
                // InvalidCastException if the entry holds another type.
                this.vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
                if (this.vibrationUnitConversionScaled == null)
                {
                    this.vibrationUnitConversionScaled = new VibrationUnitConversionScaled();
                    model.CreateEntry("VUCS_PRIMARY_KEY", this.vibrationUnitConversionScaled);
                }
            }
            else
            {
                // A separate key is used for a machine without measurements, so measuring and
                // non-measuring machines never share one conversion object.
                this.vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_VIEW_KEY");
                if (this.vibrationUnitConversionScaled == null)
                {
                    this.vibrationUnitConversionScaled = new VibrationUnitConversionScaled();
                    model.CreateEntry("VUCS_VIEW_KEY",
                        this.vibrationUnitConversionScaled);
                }
            }

            // create the frontend, unless we're running a plugin that has none
			if (measurementsSupported)
			{
				try
				{
                    // Connect a frontend to the model
                    var oldFrontend = model.FrontendBase;
                    var newFrontendName = templateModel.UsingFrontend;
                    var externalAmp = false;  // no instrument type of the program has the external amplifier

                    // Three cases: with no frontend in the model, a new one is made and stored;
                    // with a frontend of the wanted name, it is reused; with one of another name,
                    // the old one is disposed before the new one replaces it in the model. For
                    // example, if the model holds a frontend named A and the template asks for B,
                    // A is disposed and B becomes model.FrontendBase.
                    if (oldFrontend == null)
                    {
                        frontend = FrontendFactory.CreateFrontend(newFrontendName, externalAmp);
                        model.FrontendBase = frontend;
                    }
                    else if (oldFrontend.Name == newFrontendName)
                    {
                        // The cast throws InvalidCastException if the model's frontend does not
                        // derive from FrontendBase.
                        frontend = (FrontendBase)oldFrontend;
                    }
                    else
                    {
                        ((IDisposable)oldFrontend).Dispose();
                        frontend = FrontendFactory.CreateFrontend(newFrontendName, externalAmp);
                        model.FrontendBase = frontend;
                    }

					// Runs in all three cases, so a reused frontend also has its settings reset to
					// defaults here.
					frontend.DefaultSettings();

					// wire up some needed events
					frontend.ExecuteCommand += new FrontendBase.DelegateExecuteCommand(frontendBusy_ExecuteCommand);
					// Delegates on one event run in the order they were added, so the busy handler
					// sees each command before the subclass's frontend_ExecuteCommand does.
					frontend.ExecuteCommand += new FrontendBase.DelegateExecuteCommand(frontend_ExecuteCommand);
					frontend.PresetTimeAllowed += new FrontendBase.DelegatePresetTimeAllowed(PresetTimeAllowed);
					frontend.PresetTimeReached += new FrontendBase.DelegatePresetTimeReached(PresetTimeReached);

					// To avoid data being stored after preset time was reached
					frontend.Settings.PresetTimeMode = TOnOff.EOn;

					// setup what happens when buffer overrun appears 
					frontend.BufferOverrun += new FrontendBase.DelegateBufferOverrun(bufferOverrunInFrontend);

					// create a wait handle and connect it to all serial data events
					stateEvent = new AutoResetEvent(false);

					// create other plugin needed data
					soundRecordingParamEnableDisable = new SoundRecordingParamEnableDisable(setupParameters);
					// Like the wait handle, both helpers exist only when measurements are
					// supported and are null otherwise.
					setupParamValidation = new SetupParamValidation(model, setupParameters);
				}
				catch (Exception)
				{
					// Dispose runs on a half-built object, so any field set after the failing step
					// is still null when it runs; the bare throw rethrows the original exception
					// with its stack trace intact.
					Dispose();
					throw;
				}
			}

            // Created whether or not measurements are supported, unlike the frontend and its
            // helpers.
            lC = new LC(model);

            // update performance measurement start and total
            ModelPerformance.End(ModelPerformanceType.MeasurementMachineBaseCreate);
        }

        protected bool Init
        {
            get
            {
                return init;
            }
            set
            {
                init = value;
            }
        }

        // abstract functions
        public abstract bool CantStore { get; }

        public abstract float DisplayBufferCpuInstantaneousLoad { get; }
        public abstract float SoundCpuInstantaneousLoad { get; }
        public abstract float FrontendCpuInstantaneousLoad { get; }

        public abstract string FrontendName { get; }
        public abstract bool HasStored { get; }
        public abstract bool TestSignal { get; set; }
        public abstract void BackErase();

        protected abstract void StopActiveEvents();

        /// <summary>
        /// The caller passes the measurement flag again rather than the method reading the field.
        /// </summary>
        public abstract void CreateSetMeasurementOutputs(bool measurementsSupported);
        public abstract void DataStored();
        public abstract void DataNotStored();

        // Used convert wait handle to UIntPtr(IntPtr) valid in all processes
        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern int WaitForMultipleObjects(int nCount, IntPtr[] lpHandles, int fWaitAll, int dwMilliseconds);
        // interface IMeasurementMachine
        public abstract void PauseContinue();
        public abstract void ReInitialize(bool suspend);
        public abstract void Reset();
        public abstract void Start();
        public abstract void StartCalibration();
        public abstract void ContinueCalibration();
        public abstract void StartCICCalibration(CICType typeOfCIC);
        public abstract void StopCICCalibration();
        public abstract void StartUp();
        public abstract void Stop();
        public abstract void Store();
        public abstract void StopCalibration();
        public abstract void SuspendUpdate(bool suspend);

        public abstract bool ConfirmChange(ConfirmedChange change);

        public abstract IPersistentDataAnnotation
            CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone);

        public abstract void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone);
        public abstract void ExecuteTriggerInput();

        /// <summary>
        /// SoundRecordingOnImageCapture calls this with ImageEvent and true, so implementations
        /// must accept that pair whatever the current recording mode is.
        /// </summary>
        public abstract DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn);

        // protected abstract methods
        protected abstract void MeasurementMachineAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs);
        /// <summary>
        /// Subscribed by the constructor after frontendBusy_ExecuteCommand, so it is the second
        /// handler called for each frontend command.
        /// </summary>
        protected abstract void frontend_ExecuteCommand(CommandType commandType, object data);
        protected abstract void bufferOverrunInFrontend();
        protected abstract void ActionsBeforeChange();
        protected abstract void ActionsAfterChange();
        /// <summary>
        /// Subscribed to the frontend's PresetTimeAllowed event; the implementation reports through
        /// the out argument whether the preset time may be used.
        /// </summary>
        protected abstract void PresetTimeAllowed(out bool allow);
        protected abstract void PresetTimeReached();

        public abstract void EscapeTimeReached();
        public abstract void BuildupTimeReached();
        public abstract void MeasurementDone();
        public abstract void AutorangeDone(bool done);
        protected abstract TimeSpan TimeRemaining();
        protected abstract void WindScreenAutoDetectThread();

        /// <summary>
        /// Each call adds one more subscription to every parameter it touches, so calling it twice
        /// makes each handler run twice per change. Every key must already exist in setupParameters
        /// when this runs.
        /// </summary>
        public void ConnectWindScreenParameters()
        {
            // Setup needed eventhandling to update parameters on WindScreenCorrection changed by user
            setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch1)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            // Each channel gets one correction parameter per microphone variant, eleven in all
            // including Unknown, and all of them share a single handler that must work out from
            // the sender which parameter changed.
            setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch1)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch1)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch1)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch1)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);

            setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
            setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);

            // The parameter named without a channel suffix and the one named with the second
            // channel's suffix each get the same before-change and after-change pair, so one
            // handler pair serves both. The before-change handler runs ahead of the value being
            // written, and the after-change handler runs once it is in place.
            setupParameters["WindScreenCorrection"].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
            setupParameters["WindScreenCorrection"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].BeforeChange +=
                new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);

            // The auto-detect list has ten variants per channel and no Unknown entry, matching
            // UpdateWindScreenParameters, which forces auto-detect off and locks it for an unknown
            // microphone.
            setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch1)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);

            setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
            setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch2)].AfterChange += 
                new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
        }
    }
}
