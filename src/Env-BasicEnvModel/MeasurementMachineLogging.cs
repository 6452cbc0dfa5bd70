/*
 * Sets up the logging part of a sound-level measurement machine: it creates the logging buffers
 * and one-slot holders for open recordings and marker files, writes default values into the
 * logging and internal-level-trigger setup parameters, and subscribes handlers to those setup
 * parameters and to the output parameters. Setup changes go through before-change handlers that
 * all follow one pattern: ignore a sender that is not an IParameter or a change to anything but
 * the value, ask ConfirmChange for a measurement-setup change, and either fail the change or run
 * ActionsBeforeChange. After-change handlers are subscribed to apply accepted changes. Output
 * time-history parameters are cached in fields before the base class wires its own output events.
 */
using System;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region Interface
	
	/// <summary>
	/// MeasurementMachingLogging is a MeasurementMachineSLMCPB that supports the logging functionality
	/// of a BasicEnvModel.
	/// This class makes it possible to specify logging times and select broad-band and CPB parameters that
	/// must be part of the logging.
	/// 
	/// Only one instance of this class must be alive when the Model is active.
	/// Because the frontend has to have one instance of a MeasurementMachine, and because that class
	/// is - among others - derived from this class, the initialization of this base-class (and its
	/// parameters) results in more references to the logging classes. So even if the actual logging code
	/// is not used in that case.
	/// 
	/// Note that the current implementation of logging in combination with the Oslo Frontend will not
	/// work, because the logging classes are explicitly referenced.
	/// </summary>
	internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB, IMeasurementMachine, IDisposable
	{
		#region Types and Constants

		/// <summary>
		/// Minimum free-space threshold for logging without sound; the threshold for logging with
		/// sound below it is about four times larger.
		/// </summary>
		private const int MinAvailableSpaceLogging = 512000;
		private const int MinAvailableSpaceLoggingWithSound = 2000000;

		/// <summary>
		/// Standard .NET date format for trace lines: day-month-year, a 24-hour clock and five
		/// digits of fractional seconds, e.g. 05-03-2020 14:07:09.12345.
		/// </summary>
		protected const string DateTimeFormatTrace = "dd-MM-yyyy HH:mm:ss.fffff";
		#endregion
		
		#region Members

		/// <summary>
		/// Output parameter names of the markers this class reacts to; they match the default
		/// marker names written by InitializeLoggingSetupParameters (Marker1 Exclude, Marker2
		/// Event, Marker3 Level, Marker6 Sound).
		/// </summary>
		private const string eventMarkerParameter = "Marker2";
		private const string excludeMarkerParameter = "Marker1";
		private const string soundMarkerParameter = "Marker6";
		private const string levelMarkerParameter = "Marker3";

		/// <summary>
		/// The constructor creates each array with a single null element, so slot 0 is the only
		/// slot available unless the array is replaced.
		/// </summary>
		protected IStorageOpenRecording[] openFastLoggingRecording;
		protected IStorageOpenRecording[] openLoggingRecording;

		/// <summary>
		/// Static, so one switch controls logging-data tracing for every instance.
		/// </summary>
		protected static TraceSwitch traceLoggingData = new TraceSwitch("LoggingData", "Trace for Logging Data");

		/// <summary>
		/// The constructor does not create any of these processing blocks, so they stay null until
		/// they are assigned.
		/// </summary>
		protected MaxMinPeak maxMinPeakLogging;
		protected TaktMax taktMaxLogging;
		protected LeqAverager leqAveragerLogging;
		protected MaxMinCpb maxMinCpbLogging;
		protected LeqAveragerCpb leqAveragerCpbLogging;
		protected LeqDifferences leqDifferencesLogging;
		protected LoggingDisplayBuffer loggingDisplayBuffer;
		protected FastLoggingDisplayBuffer fastLoggingDisplayBuffer;
		protected Statistics statisticsLogging;
		protected StatisticsCpb statisticsLoggingCpb;
		protected MeasurementOutput[] loggingMeasurementOutputs;
		protected MeasurementOutput[] fastLoggingMeasurementOutputs;
		/// <summary>
		/// Unlike the blocks above, both logged-data buffers are created in the constructor, one
		/// for normal logging and one for fast logging.
		/// </summary>
		protected LoggedDataBuffer loggedDataBuffer;
		protected LoggedDataBuffer fastLoggedDataBuffer;
		protected WatchDogBlock watchdog;
		protected InternalLevelTrigger internalLevelTrigger;
		protected LoggedDataAdmin loggedDataAdmin;

		/// <summary>
		/// Replaced in the constructor by a one-element array whose only element is null.
		/// </summary>
		protected IPersistentDataMarkerFile[] markerFile = null;
		/// <summary>
		/// These indexes start at 0, which is the only valid index into the one-element arrays the
		/// constructor allocates.
		/// </summary>
		protected int currentMarkerFile = 0;
		protected int currentLoggingRecording = 0;
		protected int currentFastLoggingRecording = 0;
		/// <summary>
		/// Initial values match the defaults written to the FreezeMode and ResultSelector setup
		/// parameters.
		/// </summary>
		protected bool freezeMode = true;
		protected OutputParameterGroupIndex resultSelector = OutputParameterGroupIndex.Intermittent;
		
		
		/// <summary>
		/// Null until InitializeOutputParameterEvents casts and caches the matching output
		/// parameters; the Fast variants cache the fast-profile counterparts.
		/// </summary>
		protected IParameterTimeHistory paramStartDateTimeProfile;
		protected IParameterTimeHistory paramStopDateTimeProfile;
		protected IParameterTimeHistory paramElapsedTimeProfile;
		protected IParameterTimeHistory paramPersistentOverloadProfile;
		protected IParameterTimeHistory paramStartDateTimeProfileFast;
		protected IParameterTimeHistory paramStopDateTimeProfileFast;
		protected IParameterTimeHistory paramElapsedTimeProfileFast;
		protected IParameterTimeHistory paramPersistentOverloadProfileFast;		
		
		/// <summary>
		/// Starts null; nothing in the constructor allocates it.
		/// </summary>
		private PersistentDataMarkerType[] markers = null;

		protected DateTimeZone currentLoggingTime = null;

		/// <summary>
		/// One flag for each marker named by the constants above.
		/// </summary>
		protected bool eventMarkerActive = false;
		protected bool excludeMarkerActive = false;
		protected bool soundMarkerActive = false;
		protected bool levelMarkerActive = false;

		private DisplayBufferCommands[] displayBufferCommandCounters;
		
		protected ParameterEventHandler groupEventHandler;

		protected DateTimeZone continueTime = null;
		#endregion

		/// <summary>
		/// Imports the native debug-print entry point of CoreDll.dll; the library is resolved on
		/// the first call, and if it cannot be loaded that call throws DllNotFoundException.
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "NKDbgPrintfW")]
		private static extern void NKDbgPrintfW(String s);


		#region Construction and Initialization


		/// <summary>
		/// Constructor of the class. Set all fields with default values.
		/// </summary>
		/// <param name="model">Reference to the logging model.</param>
		/// <param name="outputParameters">Collection of the model - specific output parameters.</param>
		public MeasurementMachineLogging(
			ITemplateModelSupport model,
			IBasicEnvTemplateModel templateModel,
			IParameterCollection outputParameters) : this(model, templateModel, outputParameters, true)
		{
		}

		/// <summary>
		/// Thread identification fields; both start empty (0 and an empty string).
		/// </summary>
		protected int threadID = 0;
		protected string threadName = "";
		/// <summary>
		/// Constructor of the class. Used for applications that don't do measurements in this class
		/// (e.g. Oslo).
		/// Set all fields with default values.
		/// </summary>
		/// <param name="model">Reference to the logging model.</param>
		/// <param name="outputParameters">Collection of the model - specific output parameters.</param>
		protected MeasurementMachineLogging(
			ITemplateModelSupport model,
			IBasicEnvTemplateModel templateModel,
			IParameterCollection outputParameters,
			bool measurementsSupported) : base(model, templateModel, outputParameters, measurementsSupported)
		{
			// The admin object receives this machine as well as both models, so it can call back
			// into the logging machine.
			loggedDataAdmin = new LoggedDataAdmin(model, templateModel, this);
			loggedDataBuffer = new LoggedDataBuffer();
			fastLoggedDataBuffer = new LoggedDataBuffer();
			// Each holder gets one null slot: no recording or marker file is open after
			// construction.
			openLoggingRecording = new IStorageOpenRecording[1];
			openLoggingRecording[0] = null;
			openFastLoggingRecording = new IStorageOpenRecording[1];
			openFastLoggingRecording[0] = null;
			markerFile = new IPersistentDataMarkerFile[1];
			markerFile [0] = null;
		}

		/// <summary>
		/// Remaining-time and size counters, all zero until set.
		/// </summary>
		private IParameter startDateTimeParameter = null;
		private long diskTimeRemainingSeconds = 0L;
		private int measurementTimeRemaining = 0;
		private long timeRemaining = 0L;
		private int preMarkerTime = 0;
		protected int fastLoggingRecordingSize = 0;
		protected int loggingRecordingSize = 0;
		[CLSCompliant(false)]
		protected PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread loggingWorkerThread = null;
		protected bool loggingWorkerThreadRunning = false;
		/// <summary>
		/// Four slots for stored logging times, all null after construction.
		/// </summary>
		protected DateTimeZone[] currentLoggingTimeStored = new DateTimeZone[4];
		protected bool resultSelectorChanging = false;

		/// <summary>
		/// Writes default values directly into the logging setup parameters. With a total logging
		/// span of one day and a total logging period of one second, a run holds 86,400 periods;
		/// with a fast period of 100 ms, each one-second period spans ten fast periods. Each name
		/// must exist in setupParameters, because every result is used without a null check.
		/// </summary>
		protected void InitializeLoggingSetupParameters()
		{
			IParameter param;

			// SetupParameters ***************

			param = setupParameters["TotalLoggingTimespan"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromDays(1d);

			// The total and logged periods both default to one second; the fast period is ten
			// times shorter.
			param = setupParameters["LoggingPeriodTimespan-Total"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromSeconds(1d);

			param = setupParameters["LoggingPeriodTimespan-Fast"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromMilliseconds(100d);

			param = setupParameters["LoggingPeriodTimespan-Logged"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromSeconds(1d);

			param = setupParameters["SyncLoggingPeriodsWithClock"];
			param.ValueBoolean = true;

			param = setupParameters["FullStatisticsLogged"];
			param.ValueBoolean = false;

			//Broad-band Parameters
			param = setupParameters["BroadbandLoggingSelector"];
			// Selects profile logging for the broadband parameters.
			param.Value = ParametersToLog.Profiles;


			// Ten broadband slots: the first six get profile names, slots 7 to 10 get None but
			// stay enabled so they can still be chosen.
			param = setupParameters["BroadbandLoggingParameter1"];
			param.ValueString = "LACeq-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter2"];
			param.ValueString = "LACZpeak-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter3"];
			param.ValueString = "LACFmax-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter4"];
			param.ValueString = "LACFmin-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter5"];
			param.ValueString = "LCZeq-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter6"];
			param.ValueString = "LACIeq-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter7"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter8"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter9"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter10"];
			param.ValueString = "None";
			param.Enabled = true;

			// Both fast (100 ms) values are logged by default.
			param = setupParameters["Leq100msLogged"];
			param.ValueBoolean = true;

			param = setupParameters["Inst100msLogged"];
			param.ValueBoolean = true;
			


			//Markers
			param = setupParameters["Marker1Name"];
			// Six marker names; Marker1, 2, 3 and 6 match the marker constants, and Marker4 and
			// Marker5 keep generic names.
			param.ValueString = "Exclude";

			param = setupParameters["Marker2Name"];
			param.ValueString = "Event";

			param = setupParameters["Marker3Name"];
			param.ValueString = "Level";

			param = setupParameters["Marker4Name"];
			param.ValueString = "Marker4";

			param = setupParameters["Marker5Name"];
			param.ValueString = "Marker5";

			param = setupParameters["Marker6Name"];
			param.ValueString = "Sound";

			// Default pre-marker time of 3; the unit is not stated here.
			param = setupParameters["PreMarkerTime"];
			param.ValueInt32 = 3;

			param = setupParameters["FreezeMode"];
			param.ValueBoolean = true;

			// Matches the initial value of the resultSelector field, so field and parameter agree
			// before any change.
			param = setupParameters["ResultSelector"];
			param.Value = OutputParameterGroupIndex.Intermittent;

			// Logging stops only when stopped manually by default.
			param = setupParameters["StopMode"];
			param.Value = StopMode.Manual;
		}

		/// <summary>
		/// Subscribes handler pairs to the logging setup parameters: the before-change handler can
		/// veto a value change, and the after-change handler applies an accepted one. The ten
		/// broadband slots share one pair, and so do the two fast-logged flags, so those handlers
		/// must use the sender to tell parameters apart.
		/// </summary>
		public void InitializeLoggingSetupParameterEvents()
		{
		    setupParameters["TotalLoggingTimespan"].AfterChange
			    += TotalLoggingTimespanAfterChangeHandler;
		    setupParameters["TotalLoggingTimespan"].BeforeChange
			    += TotalLoggingTimespanBeforeChangeHandler;
            setupParameters["LoggingPeriodTimespan-Logged"].AfterChange
			    += LoggingPeriodTimespanLoggedAfterChangeHandler;
		    setupParameters["LoggingPeriodTimespan-Logged"].BeforeChange
			    += LoggingPeriodTimespanLoggedBeforeChangeHandler;
            setupParameters["SyncLoggingPeriodsWithClock"].AfterChange
			    += SyncLoggingPeriodsWithClockAfterChangeHandler;
		    setupParameters["SyncLoggingPeriodsWithClock"].BeforeChange
			    += SyncLoggingPeriodsWithClockBeforeChangeHandler;
            setupParameters["FullStatisticsLogged"].AfterChange
				+= FullStatisticsLoggedAfterChangeHandler;
		    setupParameters["FullStatisticsLogged"].BeforeChange
			    += FullStatisticsLoggedBeforeChangeHandler;

            //	Broad-band Parameters
            setupParameters["BroadbandLoggingSelector"].AfterChange
				+= BroadbandLoggingSelectorAfterChangeHandler;
		    setupParameters["BroadbandLoggingSelector"].BeforeChange
			    += BroadbandLoggingSelectorBeforeChangeHandler;

            // The same two handlers are attached to all ten broadband slots.
            setupParameters["BroadbandLoggingParameter1"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter1"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter2"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter2"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter3"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter3"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter4"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter4"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter5"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter5"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter6"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter6"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter7"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter7"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter8"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter8"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter9"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter9"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            setupParameters["BroadbandLoggingParameter10"].AfterChange
				+= BroadbandLoggingParametersAfterChangeHandler;
		    setupParameters["BroadbandLoggingParameter10"].BeforeChange
			    += BroadbandLoggingParametersBeforeChangeHandler;

            // Leq100msLogged and Inst100msLogged share the fast-logged handler pair.
            setupParameters["Leq100msLogged"].AfterChange
				+= FastLoggedParameterAfterChangeHandler;
			setupParameters["Leq100msLogged"].BeforeChange
				+= FastLoggedParameterBeforeChangeHandler;

			setupParameters["Inst100msLogged"].AfterChange
				+= FastLoggedParameterAfterChangeHandler;
			setupParameters["Inst100msLogged"].BeforeChange
				+= FastLoggedParameterBeforeChangeHandler;

            // Each delegate is created once and attached to every marker-name parameter.
            // Descriptions marked as annotations are skipped, so only real markers get name-change
            // handling.
            int maxMarkerIndex = LoggingSLMModel.NbrMarkerDescriptions;
            ParameterEventHandler markersAfterChange = MarkerNamesAfterChangeHandler;
            ParameterBeforeChangeEventHandler markersBeforeChange = MarkerNamesBeforeChangeHandler;
		    for (int i = 0; i < maxMarkerIndex; i++)
            {
                if (!LoggingSLMModel.MarkerDescriptions[i].IsAnnotation)
                {
                    string markerSetupName = LoggingSLMModel.MarkerDescriptions[i].SetupName;
				    // SetupName must name an existing setup parameter, since the indexer result is
				    // used at once.
				    setupParameters[markerSetupName].AfterChange += markersAfterChange;
				    setupParameters[markerSetupName].BeforeChange += markersBeforeChange;
                }
            }

            setupParameters["PreMarkerTime"].AfterChange
				+= PreMarkerTimeAfterChangeHandler;
		    setupParameters["PreMarkerTime"].BeforeChange
			    += PreMarkerTimeBeforeChangeHandler;

            // These parameters only get after-change handlers, so nothing can veto a change to
            // them.
            setupParameters["CurrentLoggingTime-Result"].AfterChange += CurrentLoggingTimeResult_AfterChange;
            setupParameters["CurrentLoggingTime-Total"].AfterChange += CurrentLoggingTimeTotal_AfterChange;
            setupParameters["CurrentLoggingTime-Logged"].AfterChange += CurrentLoggingTimeLogged_AfterChange;
            setupParameters["CurrentLoggingTime-Fast"].AfterChange += CurrentLoggingTimeFast_AfterChange;
            setupParameters["FreezeMode"].AfterChange += FreezeMode_AfterChange;
            setupParameters["LoadLoggingTimeEnd"].AfterChange += LoadLoggingTimeEnd_AfterChange;

            setupParameters["ResultSelector"].AfterChange += ResultSelector_AfterChange;
        }

		#endregion


		#region IMeasurementMachine implementations

		#region Output parameter events

		/// <summary>
		/// Caches the time-history output parameters before calling the base class. The explicit
		/// casts throw InvalidCastException if a named parameter does not implement
		/// IParameterTimeHistory.
		/// </summary>
		public override void InitializeOutputParameterEvents()
		{
			paramStartDateTimeProfile = (IParameterTimeHistory)outputParameters["StartDateTime-Profile"];
			paramStopDateTimeProfile = (IParameterTimeHistory)outputParameters["StopDateTime-Profile"];
			paramElapsedTimeProfile = (IParameterTimeHistory)outputParameters["ElapsedTime-Profile"];
			paramPersistentOverloadProfile = (IParameterTimeHistory)outputParameters["PersistentOverload-Profile"];
			paramStartDateTimeProfileFast = (IParameterTimeHistory)outputParameters["StartDateTime-ProfileFast"];
			paramStopDateTimeProfileFast = (IParameterTimeHistory)outputParameters["StopDateTime-ProfileFast"];
			paramElapsedTimeProfileFast = (IParameterTimeHistory)outputParameters["ElapsedTime-ProfileFast"];
			paramPersistentOverloadProfileFast = (IParameterTimeHistory)outputParameters["PersistentOverload-ProfileFast"];			
			
			// Initialize the events of the base class.
			base.InitializeOutputParameterEvents();

			paramStartDateTimeProfile.AfterChange += dummyHandler;
			paramStartDateTimeProfileFast.AfterChange += dummyHandler;

			// The update-finished group gets its own after-change handler.
			IParameterArray outputParametersGroup = (IParameterArray)outputParameters["UpdateFinished-Group"];
			
			outputParametersGroup.AfterChange += UpdateFinishedGroup_AfterChangeHandler;
			
			// Walks all output parameters and, for each one that is a parameter array, subscribes
			// the shared handler to element 0 only. For a group of eight members, only the first
			// member's changes reach TotalOutputParameter_AfterChangeHandler. Non-array parameters
			// and groups whose first element is null are skipped.
			int maxOutputIndex = outputParameters.Count;
			ParameterEventHandler groupAfterChange = TotalOutputParameter_AfterChangeHandler;
			for(int i = 0; i < maxOutputIndex; i++)
			{
				outputParametersGroup = outputParameters[i] as IParameterArray;
				if(outputParametersGroup != null)
				{
					IParameter groupMember = outputParametersGroup[0];
					if(groupMember != null)
					{
						groupMember.AfterChange += groupAfterChange;
					}
				}
			}

			// Reacts to the sound marker output, i.e. the Marker6 parameter named by
			// soundMarkerParameter.
			outputParameters[soundMarkerParameter].AfterChange += SoundMarkerAfterChangeHandler;
		}

		#endregion

		#region System parameter events
		/// <summary>
		/// Adds nothing to the base behaviour; it only forwards the call.
		/// </summary>
		public override void InitializeSystemParameters()
		{
			base.InitializeSystemParameters();
		}
		
		/// <summary>
		/// Also a plain pass-through to the base class.
		/// </summary>
		public override void InitializeSystemParameterEvents()
		{
			base.InitializeSystemParameterEvents();
		}
		#endregion

		#endregion

		#region ILT

		/// <summary>
		/// Attaches before/after handler pairs to the seven internal level trigger setup
		/// parameters; every before-handler in this group uses the confirm-or-fail pattern.
		/// </summary>
		protected virtual void InitializeInternalLevelTriggerSetupParameterEvents()
		{
			 setupParameters["ILTrigger"].AfterChange	+= ILTriggerAfterChangeHandler;
			 setupParameters["ILTrigger"].BeforeChange+= ILTriggerBeforeChangeHandler;

			 setupParameters["BBParameter"].AfterChange	+= BBParameterAfterChangeHandler;
			 setupParameters["BBParameter"].BeforeChange+= BBParameterBeforeChangeHandler;
					 
			 setupParameters["StartLevel"].AfterChange	+= StartLevelAfterChangeHandler;
			 setupParameters["StartLevel"].BeforeChange+= StartLevelBeforeChangeHandler;
					 
			 setupParameters["StopLevel"].AfterChange	+= StopLevelAfterChangeHandler;
			 setupParameters["StopLevel"].BeforeChange+= StopLevelBeforeChangeHandler;
					 
			 setupParameters["StartDuration"].AfterChange+= StartDurationAfterChangeHandler;
			 setupParameters["StartDuration"].BeforeChange+= StartDurationBeforeChangeHandler;
					 
			 setupParameters["StopDuration"].AfterChange+= StopDurationAfterChangeHandler;
			 setupParameters["StopDuration"].BeforeChange+= StopDurationBeforeChangeHandler;
					 
			 setupParameters["LevelSlope"].AfterChange	+= LevelSlopeAfterChangeHandler;
			 setupParameters["LevelSlope"].BeforeChange+= LevelSlopeBeforeChangeHandler;
		}

		/// <summary>
		/// Writes trigger defaults: trigger off, a start level of 80 and a stop level of 70, each
		/// with a duration of 2; units are not stated here. It then enables or disables the
		/// dependent parameters to match the trigger state.
		/// </summary>
		protected virtual void InitializeInternalLevelTriggerSetupParameter()
		{
			// Stored as an int, then cast back to the enum below; this works because the enum's
			// underlying type is int.
			setupParameters["ILTrigger"].Value = (int)ILTrigger.Off;

			// Default broadband parameter for the trigger, given by name.
			setupParameters["BBParameter"].Value = "LACF(SPL)";

			setupParameters["LevelSlope"].Value = 0;

			setupParameters["StartDuration"].Value = 2;
			setupParameters["StartLevel"].Value = 80d;
			setupParameters["StopDuration"].Value = 2;
			setupParameters["StopLevel"].Value = 70d;
						
			// With Off just written, the first branch runs unless that write did not take effect,
			// leaving all six dependent parameters disabled.
			if((ILTrigger)setupParameters["ILTrigger"].Value == ILTrigger.Off)
			{
				setupParameters["BBParameter"].Enabled = false;
				setupParameters["LevelSlope"].Enabled = false;
				setupParameters["StartDuration"].Enabled = false;
				setupParameters["StartLevel"].Enabled = false;
				setupParameters["StopDuration"].Enabled = false;
				setupParameters["StopLevel"].Enabled = false;
			}
			else
			{
				setupParameters["BBParameter"].Enabled = true;
				setupParameters["LevelSlope"].Enabled = true;
				setupParameters["StartDuration"].Enabled = true;
				setupParameters["StartLevel"].Enabled = true;
				setupParameters["StopDuration"].Enabled = true;
				setupParameters["StopLevel"].Enabled = true;
			}
		}
		
		/// <summary>
		/// Lets a change of the trigger mode go ahead only if the user confirms a measurement-setup
		/// change; a refusal sets Fail so the parameter keeps its old value.
		/// </summary>
		protected void ILTriggerBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            // Events from a sender that is not an IParameter are ignored, so the change goes ahead
            // unchecked.
            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			// Only changes to the value need confirmation; other kinds of change (for example
			// Enabled) pass without a prompt.
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				// ActionsBeforeChange runs only after a confirmed change; on refusal it is skipped
				// and the change fails.
				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Same confirm-or-fail check for a change of the trigger's broadband parameter.
		/// </summary>
		protected void BBParameterBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Confirmation gate for the start level; same pattern as the trigger-mode handler.
		/// </summary>
		protected void StartLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Confirmation gate for the stop level.
		/// </summary>
		protected void StopLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Confirmation gate for the start duration.
		/// </summary>
		protected void StartDurationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Confirmation gate for the stop duration.
		/// </summary>
		protected void StopDurationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Confirmation gate for the level slope; it is the last handler of the trigger group.
		/// </summary>
		protected void LevelSlopeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		#endregion

		#region Logging events
        
		/// <summary>
		/// Virtual, so a derived machine can replace the confirmation rule for the total logging
		/// span; the default asks for confirmation of a measurement-setup change on value changes
		/// only.
		/// </summary>
		protected virtual void TotalLoggingTimespanBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Same gate for the logged period length; a refusal leaves the old period in place.
		/// </summary>
		protected virtual void LoggingPeriodTimespanLoggedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Same gate for switching clock-synchronised logging periods.
		/// </summary>
		protected virtual void SyncLoggingPeriodsWithClockBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Same gate for turning full statistics logging on or off.
		/// </summary>
		protected virtual void FullStatisticsLoggedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}
		
		/// <summary>
		/// Same gate for the broadband logging selector.
		/// </summary>
		protected virtual void BroadbandLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}
		
		/// <summary>
		/// One handler serves all ten broadband slots; it does not use which slot changed, so every
		/// slot gets the same confirmation rule.
		/// </summary>
		protected virtual void BroadbandLoggingParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}
		
		/// <summary>
		/// Same confirm-or-fail gate for the CPB logging selector.
		/// </summary>
		protected virtual void CpbLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            // Like the other gates, a non-IParameter sender returns early without failing the
            // change.
            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				// A refused confirmation sets Fail and skips ActionsBeforeChange.
				if (!ConfirmChange(ConfirmedChange.MeasurementSetup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}
		#endregion


	}
	#endregion
}
