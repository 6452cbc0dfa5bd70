using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Declaration of specialized measurement machine for a SLM with logging ability
	/// </summary>
	internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
	{
		/// <summary>
		/// This method implements the after change parameter event handler for the result selector.
		/// When the result selector is set to the selector for UpdateFinished-Result,
		/// the UpdateFinished-Result reflects the value of the group
		/// </summary>		
		protected virtual void UpdateFinishedGroup_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameterArray changedArrayParameter = sender as IParameterArray;
            if (changedArrayParameter == null)
                return;

            if (eventArgs.Part != ParameterChange.Value)
				return;

			ParameterArrayEventArgs e = eventArgs as ParameterArrayEventArgs;

            switch (e.PartArray)
            {
                case ParameterArrayChange.Change:
                    ParameterChange pc = e.PartElement;
					if ((pc != ParameterChange.Value) && (pc != ParameterChange.Undefined))
						return;
                    int i = e.Index;

                    IParameter p = changedArrayParameter[i];
				    if (i != (int)resultSelector)
						return;

				    if (freezeMode)
				    {
					    outputParameters["UpdateFinished-Result"].Value = p.Value;
				    }
                    else
				    {				
					    switch (pc)
					    {
                            case ParameterChange.Value:						
							    DateTimeZone v = null;
							    switch (i)
							    {
								    case 0:
										v = (DateTimeZone)outputParameters["StartDateTime"].Value;
										break;
                                    case 1:
										if (((IParameterTimeHistory)outputParameters["StartDateTime-Profile"]).NumberEntries > 0)
											v = (DateTimeZone)outputParameters["StartDateTime-Profile"].Value;
										break;
                                    case 2:
										if (((IParameterTimeHistory)outputParameters["StartDateTime-ProfileFast"]).NumberEntries > 0)
											v = (DateTimeZone)outputParameters["StartDateTime-ProfileFast"].Value;
										break;
                                    default:
										// this means programming error
										throw new System.InvalidOperationException(String.Format("MeasurementMachineLogging.UpdateFinishedGroup_AfterChangeHandler - unknown value='{0}' for 'OutputParameterGroupIndex'", i));
								    }
								    if (v != null)							
									    setupParameters["CurrentLoggingTime-Set"].Value = v;
								
								    outputParameters["UpdateFinished-Result"].Value= p.Value;

								    break;
                            case ParameterChange.Undefined:						
							    if (p.Undefined)					
								    setupParameters["CurrentLoggingTime-Set"].Undefined = true;
							
							    break;
					    }
				    }

                    break;
                case ParameterArrayChange.Assign:
                    break;
                case ParameterArrayChange.Clear:
                    break;
            }
        }

		/// <summary>
		/// Disconnects all parameter event handlers for the setup parameters.
		/// </summary>
		public override void DisconnectSetupParameterEventHandlers()
		{
			setupParameters["TotalLoggingTimespan"].AfterChange -= new ParameterEventHandler(TotalLoggingTimespanAfterChangeHandler);
			setupParameters["TotalLoggingTimespan"].BeforeChange -= new ParameterBeforeChangeEventHandler(TotalLoggingTimespanBeforeChangeHandler);
			setupParameters["LoggingPeriodTimespan-Logged"].AfterChange -= new ParameterEventHandler(LoggingPeriodTimespanLoggedAfterChangeHandler);
			setupParameters["LoggingPeriodTimespan-Logged"].BeforeChange -= new ParameterBeforeChangeEventHandler(LoggingPeriodTimespanLoggedBeforeChangeHandler);
			setupParameters["SyncLoggingPeriodsWithClock"].AfterChange -= new ParameterEventHandler(SyncLoggingPeriodsWithClockAfterChangeHandler);
			setupParameters["SyncLoggingPeriodsWithClock"].BeforeChange -= new ParameterBeforeChangeEventHandler(SyncLoggingPeriodsWithClockBeforeChangeHandler);
			setupParameters["FullStatisticsLogged"].AfterChange -= new ParameterEventHandler(FullStatisticsLoggedAfterChangeHandler);
			setupParameters["FullStatisticsLogged"].BeforeChange -= new ParameterBeforeChangeEventHandler(FullStatisticsLoggedBeforeChangeHandler);
			if (setupParameters["CICCheck"] != null)
			{
				setupParameters["CICCheck"].AfterChange -= new ParameterEventHandler(CICCheckAfterChangeHandler);
				setupParameters["CICCheck"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICCheckBeforeChangeHandler);
			}

			setupParameters["BroadbandLoggingSelector"].AfterChange -= new ParameterEventHandler(BroadbandLoggingSelectorAfterChangeHandler);
			setupParameters["BroadbandLoggingSelector"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingSelectorBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter1"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter1"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter2"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter2"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter3"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter3"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter4"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter4"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter5"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter5"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter6"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter6"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter7"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter7"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter8"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter8"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter9"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter9"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter10"].AfterChange -= new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter10"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);

			setupParameters["Leq100msLogged"].AfterChange -= new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Leq100msLogged"].BeforeChange -= new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);
			setupParameters["Inst100msLoggedFast"].AfterChange -= new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Inst100msLoggedFast"].BeforeChange -= new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);
			setupParameters["Inst100msLoggedSlow"].AfterChange -= new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Inst100msLoggedSlow"].BeforeChange -= new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);

			int nrMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
			ParameterEventHandler afterChangeHandler = new ParameterEventHandler(MarkerNamesAfterChangeHandler);
			ParameterBeforeChangeEventHandler beforeChangeHandler = new ParameterBeforeChangeEventHandler(MarkerNamesBeforeChangeHandler);
			// for each marker description
			for (int i = 0; i < nrMarkerDescriptions; i++)
			{
				LoggingSLMModel.MarkerDescription markerDescription = LoggingSLMModel.MarkerDescriptions[i];
				if (markerDescription.IsAnnotation == false)
				{	// setup parameter on annotations cannot be changed at run time and are not in the setup parameters
					string markerName = markerDescription.SetupName;
					setupParameters[markerName].AfterChange -= afterChangeHandler;
					setupParameters[markerName].BeforeChange -= beforeChangeHandler;
				}
			}
			
			setupParameters["PreMarkerTime"].AfterChange -= new ParameterEventHandler(PreMarkerTimeAfterChangeHandler);
			setupParameters["PreMarkerTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(PreMarkerTimeBeforeChangeHandler);
			setupParameters["CurrentLoggingTime-Set"].AfterChange -= new ParameterEventHandler(CurrentLoggingTimeSet_AfterChange);
			setupParameters["CurrentLoggingTime-Result"].AfterChange -= new ParameterEventHandler(CurrentLoggingTimeResult_AfterChange);
			setupParameters["FreezeMode"].AfterChange -= new ParameterEventHandler(FreezeMode_AfterChange);
			setupParameters["ResultSelector"].AfterChange -= new ParameterEventHandler(ResultSelector_AfterChange);

			DisconnectInternalLevelTriggerSetupParameterEventHandlers();
			base.DisconnectSetupParameterEventHandlers();
		}

		/// <summary>
		/// Disconnects all parameter event handlers for the setup parameters connected to the
		/// internal level trigger.
		/// </summary>
		public virtual void DisconnectInternalLevelTriggerSetupParameterEventHandlers()
		{
			setupParameters["ILTrigger"].AfterChange -= new ParameterEventHandler(ILTriggerAfterChangeHandler);
			setupParameters["ILTrigger"].BeforeChange -= new ParameterBeforeChangeEventHandler(ILTriggerBeforeChangeHandler);
			setupParameters["BBParameter"].AfterChange -= new ParameterEventHandler(BBParameterAfterChangeHandler);
			setupParameters["BBParameter"].BeforeChange -= new ParameterBeforeChangeEventHandler(BBParameterBeforeChangeHandler);
			setupParameters["StartLevel"].AfterChange -= new ParameterEventHandler(StartLevelAfterChangeHandler);
			setupParameters["StartLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(StartLevelBeforeChangeHandler);
			setupParameters["StopLevel"].AfterChange -= new ParameterEventHandler(StopLevelAfterChangeHandler);
			setupParameters["StopLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(StopLevelBeforeChangeHandler);
			setupParameters["StartDuration"].AfterChange -= new ParameterEventHandler(StartDurationAfterChangeHandler);
			setupParameters["StartDuration"].BeforeChange -= new ParameterBeforeChangeEventHandler(StartDurationBeforeChangeHandler);
			setupParameters["StopDuration"].AfterChange -= new ParameterEventHandler(StopDurationAfterChangeHandler);
			setupParameters["StopDuration"].BeforeChange -= new ParameterBeforeChangeEventHandler(StopDurationBeforeChangeHandler);
			setupParameters["LevelSlope"].AfterChange -= new ParameterEventHandler(LevelSlopeAfterChangeHandler);
			setupParameters["LevelSlope"].BeforeChange -= new ParameterBeforeChangeEventHandler(LevelSlopeBeforeChangeHandler);
		}

		/// <summary>
		/// Disconnects all parameter event handlers for the system parameters.
		/// </summary>
		protected override void DisconnectSystemParameterEventHandlers()
		{
			DisconnectMarkerParameterEvents();
			base.DisconnectSystemParameterEventHandlers();
		}

		/// <summary>
		/// disposes the display buffers in the SLM logging variant
		/// </summary>
		protected virtual void DisposeDisplayBuffers()
		{
			// dispose display buffers
			if (loggingDisplayBuffer != null)
			{
				loggingDisplayBuffer.Dispose();
				loggingDisplayBuffer = null;
			}
			if (fastLoggingDisplayBuffer != null)
			{
				fastLoggingDisplayBuffer.Dispose();
				fastLoggingDisplayBuffer = null;
			}
		}

		/// <summary>
		/// Cleans up any resources being used by measurement machine.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// do it once
			if (disposed == false)
			{
				if (disposing == true)
				{
					// we have to stop windscreen autodetection thread before disposing micecontroller
					windScreenAutoDetectRunning = false;
					if (windScreenAutoDetectThread != null)
					{
						windScreenAutoDetectThread.Join();
						windScreenAutoDetectThread = null;
					}

					loggingWorkerThreadRunning = false; // tell the thread to stop on its own
					if (loggingWorkerThread != null)
					{
						loggingWorkerThread.Join(); // wait for logging thread to end
						loggingWorkerThread = null;
					}

					// dispose direct functionblocks
					if (maxMinPeakLogging != null)
					{
						maxMinPeakLogging.Dispose();
						maxMinPeakLogging = null;
					}
					if (taktMaxLogging != null)
					{
						taktMaxLogging.Dispose();
						taktMaxLogging = null;
					}
					if (lAeqAveragerTrendLogging != null)
					{
						lAeqAveragerTrendLogging.Dispose();
						lAeqAveragerTrendLogging = null;
					}
					if (leqAveragerLogging != null)
					{
						leqAveragerLogging.Dispose();
						leqAveragerLogging = null;
					}
					if (leqDifferencesLogging != null)
					{
						leqDifferencesLogging.Dispose();
						leqDifferencesLogging = null;
					}
					if (statistics != null)
					{
						statistics.Dispose();
						statistics = null;
					}
					if (statisticsLogging != null)
					{
						statisticsLogging.Dispose();
						statisticsLogging = null;
					}

					// Dispose display buffers
					DisposeDisplayBuffers();

					if (watchdog != null)
					{
						watchdog.Dispose();
						watchdog = null;
					}
					if (internalLevelTrigger != null)
					{
						internalLevelTrigger.Dispose();
						internalLevelTrigger = null;
					}

					CloseLoggingRecordings();
					CloseFastLoggingRecordings();
					CloseMarkerFiles();

					descriptors = null;

					// Disconnect event handling
					for (int i = outputParameters.Count, j = 0; j < i; j++)
					{
						outputParameters[j].EventChanged -= new ParameterEventChangeHandler(MeasurementMachineLogging_EventChanged);
						outputParameters[j].AfterChange -= groupEventHandler;

						((IParameterArray)outputParameters["UpdateFinished-Group"]).AfterChange -= new ParameterEventHandler(UpdateFinishedGroup_AfterChangeHandler);

						ParameterEventHandler myTotalOutputParameter_AfterChangeHandler = new ParameterEventHandler(this.TotalOutputParameter_AfterChangeHandler);
						outputParameters[j].AfterChange -= myTotalOutputParameter_AfterChangeHandler;
					}

					((IParameter)paramStartDateTimeProfile).AfterChange -= new ParameterEventHandler(dummyHandler);
					((IParameter)paramStartDateTimeProfileFast).AfterChange -= new ParameterEventHandler(dummyHandler);

					if (loggedDataAdmin != null)
					{
						loggedDataAdmin = null;
					}
					if (firstCICAlarm != null)
					{
						firstCICAlarm.Dispose();
						firstCICAlarm = null;
					}
					if (secondCICAlarm != null)
					{
						secondCICAlarm.Dispose();
						secondCICAlarm = null;
					}
				}

				// call <Dispose> of super-class
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Get an interface for all the loggedDataAdministration facilities.
		/// </summary>
		public virtual LoggedDataAdmin LoggedData
		{
			get { return loggedDataAdmin; }
		}

		/// <summary>
		/// Initializes the measurement machine
		/// </summary>
		/// <remarks>
		/// Create function blocks and attach them correctly to the hardware blocks, also
		/// update parameters that are set once
		/// </remarks>
		public override void Initialize(bool createFuntionBlocks)
		{
			// initialize module performance measurement
			ModelPerformance.Start(ModelPerformanceType.MeasurementMachineLoggingInitialize);
			
			for (int i = outputParameters.Count, j = 0; j < i; j++)
			{
				outputParameters[j].EventChanged += new ParameterEventChangeHandler(MeasurementMachineLogging_EventChanged);
			}			

			groupEventHandler = new ParameterEventHandler(GroupOutputParameter_AfterChangeHandler);

			// make room for displaybuffer updateing list
			displayBufferCommandCounters = new DisplayBufferCommands[6];
			for (int i = 0; i < 6; ++i)
				displayBufferCommandCounters[i] = DisplayBufferCommands.CommandStart;

			// First initialize everything as for the SLM measurement machine
			base.Initialize(false);	// we create them ourselves

			// Then initialize everything for the logging part
			InitializeInternalLevelTriggerSetupParameterEvents();
			InitializeInternalLevelTriggerSetupParameter();

			InitializeLoggingSetupParameterEvents();
			InitializeLoggingSetupParameters();
			// A default logging period equal to the initial value raises no change, so it is handed
			// to the frontend here.
			if (loggingDisplayBuffer != null)
			{
				((SettingsLogging)frontend.Settings).LogRate = (long)setupParameters["LoggingPeriodTimespan-Logged"].ValueTimeSpan.TotalSeconds;
			}
			InitializeMarkerParameterEvents();

			ModelPerformance.End(ModelPerformanceType.MeasurementMachineLoggingInitialize);
		}

		/// <summary>
		/// Creates the display buffers
		/// </summary>
		protected override void CreateDisplayBuffers()
		{
			CreateSLMLoggingDisplayBuffers();
		}

		/// <summary>
		/// Creates the display buffers
		/// </summary>
		protected void CreateSLMLoggingDisplayBuffers()
		{
			// Create display buffers without UpdateTaskIds, we don't need more
			slowDisplayBuffer = new LoggingSLMSlowDisplayBuffer(this, model, frontend, outputParameters,templateModel);
			fastDisplayBuffer = new SLMFastDisplayBuffer(this, model, outputParameters);
			loggingDisplayBuffer = new LoggingSLMDisplayBuffer(this, model, frontend, outputParameters);
			fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this, model, frontend, outputParameters);
		}

		/// <summary>
		/// Creates the function blocks
		/// </summary>
		/// <remarks>
		/// Create normal SLM function blocks and activate the correct housekeeping
		/// Create and initialize the logging function blocks
		/// </remarks>
		protected override void CreateFunctionBlocks()
		{
			CreateSLMFunctionBlocks();
			SetupSLMFunctionBlocks();
			CreateLoggingSLMFunctionBlocks();
			CreateLoggingInternalTriggerLevel();
		}

		/// <summary>
		/// Initializes the SLM function blocks
		/// </summary>
		protected void SetupSLMFunctionBlocks()
		{
			// Since we are running in logging mode we leave the results from the
			// measurements instead of erasing it.
			leqAverager.Total = true;
			maxMinPeak.IgnoreBackErase = true;
			taktMax.IgnoreBackErase = true;
			leqAverager.IgnoreBackErase = true;
			statistics.IgnoreBackErase = true;
			weatherAverager.IgnoreBackErase = true;
		}

		/// <summary>
		/// Creates the logging function blocks
		/// </summary>
		protected void CreateLoggingSLMFunctionBlocks()
		{
			// Create and initialize functionblocks
			maxMinPeakLogging = new MaxMinPeak(TChannels.Ch1, frontend);
			taktMaxLogging = new TaktMax();
			leqAveragerLogging = new LeqAverager(TChannels.Ch1, frontend);
			statisticsLogging = new Statistics();
			leqDifferencesLogging = new LeqDifferences();
			weatherAveragerLogging = new WeatherAverager(weatherHandler);

			// We need not to reset these
			maxMinPeakLogging.IgnoreBackErase = true;
			taktMaxLogging.IgnoreBackErase = true;
			leqAveragerLogging.IgnoreBackErase = true;
			statisticsLogging.IgnoreBackErase = true;
			weatherAveragerLogging.IgnoreBackErase = true;

			// Create and initialize functionblocks
			loggingOverview = new LoggingOverview();
			loggingOverview.FreqWeight =(BroadBandFreqWeight)frontend.Settings.BroadBandFreqWeight;

			watchdog = new WatchDogBlock((Model)model);
		}


		protected void CreateLoggingInternalTriggerLevel()
		{
			internalLevelTrigger = new InternalLevelTrigger(this, frontend);
		}

		/// <summary>
		/// Connects the display buffers to the frontend
		/// </summary>
		/// <remarks>
		/// Call base class to do the normal SLM measurement machine part, and connect
		/// the logging display buffer to the frontend outputs
		/// </remarks>
		protected override void ConnectDisplayBuffersToFrontend()
		{
			//connect display buffers to frontend
			ConnectSLMLoggingDisplayBuffersToFrontend();
		}

		/// <summary>
		/// Connects the SLM logging display buffers to the frontend
		/// </summary>
		protected void ConnectSLMLoggingDisplayBuffersToFrontend()
		{
			OutputsCPB outputs = (OutputsCPB)frontend.Outputs;
			((SLMFastDisplayBuffer)fastDisplayBuffer).LinstInput = outputs.LInstOutput[(int)TChannels.Ch1];
			fastLoggingDisplayBuffer.Linst100msInput = outputs.LInstOutput[(int)TChannels.Ch1];
			fastLoggingDisplayBuffer.Leq100msInput = outputs.Leq100msOutput[(int)TChannels.Ch1];
			fastLoggingDisplayBuffer.OverloadInput = outputs.Overload100msOutput[(int)TChannels.Ch1];

			LoggingSLMSlowDisplayBuffer loggingSlowDisplayBuffer = (LoggingSLMSlowDisplayBuffer)slowDisplayBuffer; //specific "logging" part 
			loggingSlowDisplayBuffer.Lpeak1sInput = outputs.LpkOutput[(int)TChannels.Ch1];
			loggingSlowDisplayBuffer.LinstInput = outputs.LInstOutput[(int)TChannels.Ch1];
			loggingSlowDisplayBuffer.LsplInput = outputs.LMaxOutput[(int)TChannels.Ch1];

			loggingDisplayBuffer.LinstInput = outputs.LInstOutput[(int)TChannels.Ch1];
			loggingDisplayBuffer.LsplInput = outputs.LMaxOutput[(int)TChannels.Ch1];
		}

		/// <summary>
		/// Connects the function blocks to the frontend
		/// </summary>
		/// <remarks>
		/// Call base class to do the normal SLM measurement machine part, and connect
		/// additional logging function blocks (run on channel1 only) directly to the frontend
		/// </remarks>
		protected override void ConnectFunctionBlocksToFrontend()
		{
			// first connect all the SLM functionblocks
			ConnectSLMFunctionBlocksToFrontend();
			SetupCICSLMFunctionBlocks();

			SetupCICInternalTriggerLevel();

			// then connect directly to frontend
			ConnectSLMLoggingFunctionBlocksToFrontend();
			ConnectLoggingInternalTriggerLevelToFrontend();
		}

		/// <summary>
		/// Initializes the logging function blocks
		/// </summary>
		protected void SetupCICSLMFunctionBlocks()
		{
			// tell all CIC enabled functionblocks if they are running on ideal CIC
			maxMinPeak.AutomaticCicRunning = calibration.AutomaticCICRunning;
			taktMax.AutomaticCicRunning = calibration.AutomaticCICRunning;
			leqAverager.AutomaticCicRunning = calibration.AutomaticCICRunning;
			statistics.AutomaticCicRunning = calibration.AutomaticCICRunning;
		}

		protected void SetupCICInternalTriggerLevel()
		{
			// tell internalLevelTrigger function blocks if they are running on ideal CIC
			internalLevelTrigger.AutomaticCicRunning = calibration.AutomaticCICRunning;
		}

		/// <summary>
        /// Connects the function blocks to the frontend for the SLM logging part
		/// </summary>
		protected void ConnectSLMLoggingFunctionBlocksToFrontend()
		{
			OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

			// Connect INSTINPUT signal source to analyzers
			maxMinPeakLogging.FrontendInputs = outputs;
			taktMaxLogging.LMaxInput = outputs.LMaxOutput[(int)TChannels.Ch1];
			leqAveragerLogging.FrontendInputs = outputs;
			statisticsLogging.LInst10msInput = outputs.LInst10msOutput[(int)TChannels.Ch1];
			statisticsLogging.Leq1sInput = outputs.LeqOutput[(int)TChannels.Ch1];

			// Connect to Calibration
			calibration.SyncInfoInput = outputs.SyncInfoOutput[(int)TChannels.Ch1];

			loggingOverview.LeqInput = outputs.LeqOutput[(int)TChannels.Ch1];
		}

		/// <summary>
		/// Connects the function blocks to the frontend for the Internal Trigger Level part
		/// </summary>
		protected void ConnectLoggingInternalTriggerLevelToFrontend()
		{
			OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

			internalLevelTrigger.LimInput = outputs.LimOutput[(int)TChannels.Ch1];
			internalLevelTrigger.LeqInput = outputs.LeqOutput[(int)TChannels.Ch1];
			internalLevelTrigger.LMaxInput = outputs.LMaxOutput[(int)TChannels.Ch1];
			internalLevelTrigger.LMinInput = outputs.LMinOutput[(int)TChannels.Ch1];
			internalLevelTrigger.LpkInput = outputs.LpkOutput[(int)TChannels.Ch1];

			// let the trigger watch the movingLAeq function block
			internalLevelTrigger.MovLAeqInput = movingLAeq.LAeqOutput;
		}

		/// <summary>
		/// Connects the function blocks together
		/// </summary>
		/// <remarks>
		/// Call base class to do the normal SLM measurement machine part, and connect
		/// additional logging function blocks together
		/// </remarks>
		protected override void ConnectFunctionBlocks()
		{
			ConnectSLMFunctionBlocks();

			ConnectSLMLoggingFunctionBlocks();
			soundRecordingBlock.TriggedInput = internalLevelTrigger.TriggedOutput;
		}

		/// <summary>
		/// Connect the logging functionblcoks together
		/// </summary>
		protected void ConnectSLMLoggingFunctionBlocks()
		{
			// Connect Functionblocks
			leqDifferencesLogging.LeqAveragerInputs = leqAveragerLogging.Outputs;
			leqDifferencesLogging.LTeqInput = taktMaxLogging.LTm5Output;
		}

		/// <summary>
		/// Connects the display buffers to the function blocks
		/// </summary>
		protected override void ConnectDisplayBuffersToFunctionBlocks()
		{
			ConnectSLMDisplayBuffersToFunctionBlocks();
			ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
		}

		/// <summary>
		/// Connects the display buffers to the SLM logging function blocks
		/// </summary>
		protected void ConnectSLMLoggingDisplayBuffersToFunctionBlocks()
		{
			loggingDisplayBuffer.LmaxInput = maxMinPeakLogging.LMaxOutput;
			loggingDisplayBuffer.LminInput = maxMinPeakLogging.LMinOutput;
			loggingDisplayBuffer.LpeakInput = maxMinPeakLogging.LpkMaxOutput;
			loggingDisplayBuffer.LTeqInput = taktMaxLogging.LTm5Output;
			loggingDisplayBuffer.LAeqdTInput = movingLAeq.LAeqOutput;
			loggingDisplayBuffer.LeqAveragerInputs = leqAveragerLogging.Outputs;
			loggingDisplayBuffer.StatisticsInput = statisticsLogging.FullStatisticsOutput;
            loggingDisplayBuffer.LAIeq_LAeqInput = leqDifferencesLogging.LAIeq_LAeqOutput;
            loggingDisplayBuffer.LCeq_LAeqInput = leqDifferencesLogging.LCeq_LAeqOutput;
            loggingDisplayBuffer.LTeq_LAeqInput = leqDifferencesLogging.LTeq_LAeqOutput;
			loggingDisplayBuffer.WeatherAveragerInputs = weatherAveragerLogging.Outputs;

			// overview needed by slow display buffer
			LoggingSLMSlowDisplayBuffer loggingSlowDisplayBuffer = (LoggingSLMSlowDisplayBuffer)slowDisplayBuffer;
			loggingSlowDisplayBuffer.LoggingOverviewInput = loggingOverview.OverviewOutput;
		}
		
		/// <summary>
		/// Starts the secondary thread of execution for the measurement machine
		/// and initializes any variables with needed by the work thread
		/// </summary>
		protected override	void InitializeLoggingStuff()
		{
			loggingWorkerThreadRunning= true;
			loggingWorkerThread		= new Thread(new ThreadStart (this.LoggingWorkerThread));
			loggingWorkerThread.Name = "Logging Worker Thread";
	
			threadID = ((IntPtr)Thread.CurrentThread.ThreadId).ToInt32(); // for debug only

			threadName = Thread.CurrentThread.Name;
			loggingWorkerThread.Start();
			loggingWorkerThread.SetThreadQuantum(0);//change to shortest possible time-quantum for thread

			firstCICAlarm = new CICAlarm(model, outputParameters["FirstCICStatus"]);
			secondCICAlarm = new CICAlarm(model, outputParameters["SecondCICStatus"]);
		}

		/// <summary>
		/// Creates the measurement description output array
		/// </summary>
		/// <param name="measurementsSupported">true if measurements are supported</param>
		/// <remarks>
		/// We can only call this method after the creation of the displaybuffers.
		/// The linkage between measurement output and output parameter is described in this array.
		/// </remarks>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			slowMeasurementOutputs = (MeasurementOutput[])LoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(
				outputParameters,measurementsSupported ,true).ToArray(typeof(MeasurementOutput));
			if (slowDisplayBuffer != null) slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;

			fastMeasurementOutputs = (MeasurementOutput[]) SLMFastDisplayBuffer.CreateMeasurementOutputs(outputParameters,measurementsSupported).
				ToArray(typeof(MeasurementOutput));
			if (fastDisplayBuffer != null) fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;

			loggingMeasurementOutputs = (MeasurementOutput[])LoggingSLMDisplayBuffer.CreateMeasurementOutputs(
				outputParameters, measurementsSupported, true).ToArray(typeof(MeasurementOutput));
			if (loggingDisplayBuffer != null)
				loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;

			fastLoggingMeasurementOutputs = (MeasurementOutput[])FastLoggingDisplayBuffer.CreateMeasurementOutputs(
				outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
			if (fastLoggingDisplayBuffer != null)
				fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;
			
			// Find broadband parameter broadband frequency weight				
			BroadBandFreqWeight bfw;
			FreqWeight pfw;
			if (measurementsSupported)
			{
				bfw = (BroadBandFreqWeight) frontend.Settings.BroadBandFreqWeight;
				pfw = (FreqWeight)frontend.Settings.PeakFreqWeight;
			}
			else
			{
				bfw = BroadBandFreqWeight.ZZ;
				pfw = FreqWeight.Z;
			}
			
			// Handle output parameters with broadband frequency weight
			DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, 
				bfw);
			DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, pfw);
			DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, 
				bfw);
			DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, pfw);			
			DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, 
				bfw);
			DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, pfw);
			DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, 
				bfw);
		}

		/// <summary>
		/// Suspend updateing for all displaybuffersn (nessesary when we change groupselect)
		/// </summary>
		protected virtual void DisplayBuffersSuspendUpdate(bool suspend)
		{			
			slowDisplayBuffer.SuspendUpdate = suspend;
			loggingDisplayBuffer.SuspendUpdate = suspend;
			fastLoggingDisplayBuffer.SuspendUpdate = suspend;
			fastDisplayBuffer.SuspendUpdate = suspend;
		}

		/// <summary>
		/// Returns true if running with TEMPLATEFLAGS_REQUIRESPEEDTEST 
		/// </summary>
		protected override bool TemplateRequiresSpeedTest()
		{
			return true; 
		}		
	}
}
