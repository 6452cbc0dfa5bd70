using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Logging SLM measurement machine: constructor and member declarations.
	/// </summary>
	internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
	{
		#region Members

		/// <summary>
		/// Index of a marker type in LoggingSLMModel.MarkerDescriptions.
		/// </summary>
		protected enum MarkerRegister : short
		{
			Exclude = 0,
			Event = 1,
			Light = 2,
			SoundMarker = 5
		}

		/// <summary>
		/// Output parameter holding the sound markers.
		/// </summary>
		private const string soundMarkerParameter = "Marker6";
		private const string excludeMarkerParameter = "Marker1";
		private const string eventMarkerParameter = "Marker2";
		private const string levelMarkerParameter = "Marker3";

		protected static PRIROLOR.Platform.Tools.Debug.TraceSwitch traceLoggingData = new PRIROLOR.Platform.Tools.Debug.TraceSwitch("LoggingData", "Trace for Logging Data");

		// Function blocks calculating the logged (per logging period) values
		protected MaxMinPeak maxMinPeakLogging;
		protected TaktMax taktMaxLogging;
		protected LeqAverager leqAveragerLogging;
		protected LeqDifferences leqDifferencesLogging;
		protected Statistics statisticsLogging;
		protected WeatherAverager weatherAveragerLogging;
		protected LAeqAveragerTrend lAeqAveragerTrendLogging;
		protected LoggingOverview loggingOverview;
		protected InternalLevelTrigger internalLevelTrigger;
		protected WatchDogBlock watchdog;
		protected CICAlarm firstCICAlarm;
		protected CICAlarm secondCICAlarm;
		protected CICType currentCICType = CICType.NoCIC;
		protected bool startWithCIC = false;
		protected TOnOff oldPresetTimeMode;
		protected bool presetTimeCIC = false;
		protected TimeSpan oldTotalLoggingTimespanName;
		protected bool oldSyncLoggingPeriodsWithClock;

		// Recordings of the logged data
		protected int loggingRecordingSize = 0;
		protected int fastLoggingRecordingSize = 0;
		protected PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread loggingWorkerThread = null;
		protected bool loggingWorkerThreadRunning = false;
		protected string threadName = "";
		protected int threadID = 0;
		private DisplayBufferCommands[] displayBufferCommandCounters;
		protected ParameterEventHandler groupEventHandler;

		// Logging period shown and the logged data loaded around it
		protected DateTimeZone currentLoggingTime = null;
		protected bool currentFastLoggingTimeDirty = true;
		protected DateTime loadCurrentLoggingTime = DateTime.MinValue;
		protected DateTime loadCurrentFastLoggingTime = DateTime.MinValue;
		protected DateTime loadLoggingTimeBegin = DateTime.MinValue;
		protected DateTime loadLoggingTimeEnd = DateTime.MaxValue;
		protected DateTime loadFastLoggingTimeBegin = DateTime.MinValue;
		protected DateTime loadFastLoggingTimeEnd = DateTime.MaxValue;
		protected bool freezeMode = true;
		protected DateTime freezeTime = DateTime.MinValue;
		protected bool settingResultSelector = false;
		protected int measurementTimeRemaining;
		protected long nextWriteTime;

		// Markers
		protected IPersistentDataMarkerFile[] markerFile = null;
		protected int currentMarkerFile = 0;
		protected MarkerDescriptor[] descriptors;
		protected bool excludeMarkerActive = false;
		protected bool exclMarkerWasActive = false;
		protected bool eventMarkerActive = false;
		protected bool levelMarkerActive = false;
		protected bool lightMarkerActive = false;
		protected bool soundMarkerActive = false;
		protected DateTimeZone continueTime = null;
		protected IParameter startDateTimeParameter;
		private int preMarkerTime = 0;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model">The model controlling all of the basic environment</param>
		/// <param name="templateModel">The template model owning the machine</param>
		/// <param name="outputParameters">The output parameters of the template</param>
		/// <param name="measurementsSupported">Specifies if measurements are supported</param>
		public MeasurementMachineLoggingSLM(ITemplateModelSupport model,
											IBasicEnvTemplateModel templateModel,
											IParameterCollection outputParameters,
											bool measurementsSupported) :
			base(model, templateModel, outputParameters, measurementsSupported)
		{
			// Mirrors the constructor of the older MeasurementMachineLogging chain. Two slots
			// are kept because the enhanced machines swap between index 0 and 1.
			loggedDataAdmin = new LoggedDataAdmin(model, templateModel, this);
			loggedDataBuffer = new LoggedDataBuffer();
			fastLoggedDataBuffer = new LoggedDataBuffer();
			openLoggingRecording = new IStorageOpenRecording[2];
			openFastLoggingRecording = new IStorageOpenRecording[2];
			markerFile = new IPersistentDataMarkerFile[2];
		}

		#endregion
	}
}
