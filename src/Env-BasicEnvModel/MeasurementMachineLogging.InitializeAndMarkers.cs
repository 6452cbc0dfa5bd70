/*
 * Builds, wires, runs and tears down a logging measurement machine. When a frontend is present,
 * Initialize creates the display buffers and two parallel sets of measurement blocks, one for the
 * ordinary results and one suffixed Logging, and feeds both from the same frontend outputs. It
 * then starts a worker thread, runs base initialization and attaches the parameter events. Dispose
 * clears each thread's running flag, joins the thread, then disposes the blocks and closes
 * recordings and marker files. Operator actions run under the machine lock taken by Enter/Leave or
 * TryEnter/TryLeave, and most return early while calibration is active. CPB logging handlers are
 * attached and detached in matching pairs, keyed by the same parameter names.
 */
using System;
using System.Configuration;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB, IMeasurementMachine
	{
		#region Code

		//---------------------------------------------------------------------

		public override void DisconnectExtrasSetupParameterEventHandlers()
		{
			// Base handlers are removed first, then the CPB logging handlers, but only for the two
			// CPB logging templates. The keys and handler methods must stay identical to those in
			// InitializeExtraSetupParameterEvents. Removal uses a new delegate instance, which
			// works because delegate equality compares target and method.
			base.DisconnectExtrasSetupParameterEventHandlers ();

			// Specific for logging machine:
			if (templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB ||
				templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
			{
				IParameter loggingSelector = setupParameters["CpbLoggingSelector"];
				loggingSelector.AfterChange -= new ParameterEventHandler (CpbLoggingSelectorAfterChangeHandler);
				loggingSelector.BeforeChange -= new ParameterBeforeChangeEventHandler (CpbLoggingSelectorBeforeChangeHandler);

				// The same variable is reused for all three numbered logging parameters, and each
				// of them shares the same pair of handlers.
				IParameter loggingParameter = setupParameters["CpbLoggingParameter1"];
				loggingParameter.AfterChange -= new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange -= new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);
				loggingParameter = setupParameters["CpbLoggingParameter2"];
				loggingParameter.AfterChange -= new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange -= new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);
				loggingParameter = setupParameters["CpbLoggingParameter3"];
				loggingParameter.AfterChange -= new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange -= new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);

				IParameter statisticsCpbLoggingSelector = setupParameters["StatisticsCpbLoggingSelector"];
				statisticsCpbLoggingSelector.AfterChange -= new ParameterEventHandler (StatisticsCpbLoggingSelectorAfterChangeHandler);
				statisticsCpbLoggingSelector.BeforeChange -= new ParameterBeforeChangeEventHandler (StatisticsCpbLoggingSelectorBeforeChangeHandler);

			}

		}
		
		//---------------------------------------------------------------------

		protected override void DisconnectSystemParameterEventHandlers()
		{
			// Disconnect marker parameter events
			DisconnectMarkerParameterEvents();

			// Marker parameter events are detached before the base class detaches its own system
			// parameter handlers.
			base.DisconnectSystemParameterEventHandlers();
		}

		//---------------------------------------------------------------------

		protected virtual void DisposeDisplayBuffers()
		{
			// Each buffer is disposed only if present and is then set to null, so a second call
			// does nothing.
			if ( loggingDisplayBuffer != null )
			{
				loggingDisplayBuffer.Dispose();
				loggingDisplayBuffer = null;
			}
			if ( fastLoggingDisplayBuffer != null )
			{
				fastLoggingDisplayBuffer.Dispose();
				fastLoggingDisplayBuffer = null;
			}
		}
		//---------------------------------------------------------------------

		/// Clean up any resources being used
		protected override void Dispose( bool disposing )
		{
			// The disposed guard stops a repeated call from joining threads or disposing blocks
			// twice. When disposing is false, nothing here runs, including the base call.
			if ( disposing && !disposed )
			{
				// Dispose all the components as required
				windScreenAutoDetectRunning = false;
				// The flag is cleared before Join so the thread's loop can observe it. Join then
				// blocks the caller until that thread has returned.
				if ( windScreenAutoDetectThread != null )
				{
					windScreenAutoDetectThread.Join();
					windScreenAutoDetectThread = null;
				}
				// Both threads are joined before any measurement block or buffer is disposed, so
				// nothing is released while those threads are still alive.
				loggingWorkerThreadRunning = false;
				if( loggingWorkerThread != null )
				{
					loggingWorkerThread.Join();
					loggingWorkerThread = null;
				}

				// Each block is disposed and nulled in turn, which keeps a later null check from
				// touching a disposed object.
				if ( maxMinPeakLogging != null )
				{
					maxMinPeakLogging.Dispose();
					maxMinPeakLogging = null;
				}
				if ( taktMaxLogging != null )
				{
					taktMaxLogging.Dispose();
					taktMaxLogging = null;
				}
				if ( leqAveragerLogging != null )
				{
					leqAveragerLogging.Dispose();
					leqAveragerLogging = null;
				}
				if ( leqAveragerCpbLogging != null )
				{
					leqAveragerCpbLogging.Dispose();
					leqAveragerCpbLogging = null;
				}
				if ( maxMinCpbLogging != null )
				{
					maxMinCpbLogging.Dispose();
					maxMinCpbLogging = null;
				}
				if ( leqDifferencesLogging != null )
				{
					leqDifferencesLogging.Dispose();
					leqDifferencesLogging = null;
				}
				if ( statistics != null )
				{
					statistics.Dispose();
					statistics = null;
				}
				if ( statisticsCpb != null )
				{
					statisticsCpb.Dispose();
					statisticsCpb = null;
				}
				if ( statisticsLogging != null )
				{
					statisticsLogging.Dispose();
					statisticsLogging = null;
				}
				if ( statisticsLoggingCpb != null )
				{
					statisticsLoggingCpb.Dispose();
					statisticsLoggingCpb = null;
				}
				// The display buffers and the watchdog are released only after the blocks they
				// were connected to.
				DisposeDisplayBuffers();
				if ( watchdog != null )
				{
					watchdog.Dispose();
					watchdog = null;
				}

				// Recordings and marker files are closed after the worker thread has stopped. The
				// markers collection is then dropped.
				CloseLoggingRecordings();
				CloseFastLoggingRecordings();
				CloseMarkerFiles();
				markers = null;

				// Base disposal runs inside the guard, so it follows all of the cleanup above.
				base.Dispose( disposing );
			}
		}

		//---------------------------------------------------------------------

		public override LoggedDataAdmin LoggedData
		{
			// Exposes the admin object in which CreateSetMeasurementOutputs registers the logging
			// and fast logging output groups.
			get { return loggedDataAdmin; }
		}

		//---------------------------------------------------------------------

		public override void Initialize ( bool createFuntionBlocks )
		{
			// Paired with the End call as the last step of this method, so the timing covers every
			// step in between.
			ModelPerformance.Start( ModelPerformanceType.ModelInitialization );

			// Every output parameter gets the same EventChanged handler. The count is read once
			// into e before the loop.
			for( int i = 0, e = outputParameters.Count; i < e; ++i )
			  outputParameters [i].EventChanged += new ParameterEventChangeHandler (MeasurementMachineLogging_EventChanged);

			// The group handler delegate is created once and kept in a field, so one instance can
			// be attached and later removed.
			groupEventHandler = new ParameterEventHandler(GroupOutputParameter_AfterChangeHandler);

			// Six slots, each starting at CommandStart.
			displayBufferCommandCounters = new DisplayBufferCommands[6];
			for (int i = 0; i < 6; i++)
				displayBufferCommandCounters[i] = DisplayBufferCommands.CommandStart;

			// Everything that needs the frontend is skipped when it is null. Only the trigger and
			// parameter setup below then runs, and the display buffers stay null.
			if (frontend != null)
			{
				// Create display buffers
				slowDisplayBuffer = new SlowDisplayBuffer(this,model,frontend,outputParameters,templateModel);
				// The buffers are created before CreateSetMeasurementOutputs, which hands them
				// their output sets only when they are non-null.
				fastDisplayBuffer = new FastDisplayBuffer(this,model,outputParameters);
				loggingDisplayBuffer = new LoggingDisplayBuffer(this,model,frontend,outputParameters);
				fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this,model,frontend,outputParameters);

				CreateSetMeasurementOutputs(true);

				// Create measurements
				maxMinPeak = new MaxMinPeak();
				// IgnoreBackErase is set on every block except the two LeqDifferences blocks and
				// the non-measurement blocks created here.
				maxMinPeak.IgnoreBackErase = true;
				taktMax = new TaktMax();
				taktMax.IgnoreBackErase = true;
				leqAverager = new LeqAverager();
				leqAverager.IgnoreBackErase = true;
				// Only the main averager gets Total and a frontend reference; leqAveragerLogging
				// does not.
				leqAverager.Total = true;
				leqAverager.FrontEnd = frontend;
				statistics = new Statistics();
				statistics.IgnoreBackErase = true;
				statisticsCpb = new StatisticsCpb();
				statisticsCpb.IgnoreBackErase = true;
				leqAveragerCpb = new LeqAveragerCpb();
				leqAveragerCpb.IgnoreBackErase = true;
				maxMinCpb = new MaxMinCpb();
				maxMinCpb.IgnoreBackErase = true;
				leqDifferences = new LeqDifferences();
				soundRecordingBlock = new SoundRecordingBlock(model,this,frontend);
				calibration = new Calibration();
				// The Logging-suffixed blocks duplicate the main set, so the logging results
				// accumulate independently of the main results.
				maxMinPeakLogging = new MaxMinPeak();
				maxMinPeakLogging.IgnoreBackErase = true;
				taktMaxLogging = new TaktMax();
				taktMaxLogging.IgnoreBackErase = true;
				leqAveragerLogging = new LeqAverager();
				leqAveragerLogging.IgnoreBackErase = true;
				statisticsLogging = new Statistics();
				statisticsLogging.IgnoreBackErase = true;
				statisticsLoggingCpb = new StatisticsCpb();
				statisticsLoggingCpb.IgnoreBackErase = true;
				leqAveragerCpbLogging = new LeqAveragerCpb();
				leqAveragerCpbLogging.IgnoreBackErase = true;
				maxMinCpbLogging = new MaxMinCpb();
				maxMinCpbLogging.IgnoreBackErase = true;
				leqDifferencesLogging = new LeqDifferences();
				watchdog = new WatchDogBlock(model);

				// Connect measurements
				fastDisplayBuffer.LinstInput = frontend.LInstOutput;
				fastDisplayBuffer.LCPBinstInput = frontend.CpbLInstOutput;
				taktMax.LMaxInput = frontend.LMaxOutput;
				maxMinPeak.LMaxInput = frontend.LMaxOutput;
				maxMinPeak.LMinInput = frontend.LMinOutput;
				maxMinPeak.LpkInput = frontend.LpkOutput;
				leqAverager.LimInput = frontend.LimOutput;
				leqAverager.LeqInput = frontend.LeqOutput;
				leqAverager.OLPctInput = frontend.OverloadPercentOutput;
				leqAverager.OverloadInput = frontend.OverloadOutput;
				leqAverager.TimeRemainingInput = frontend.TimeRemainingOutput;
				statistics.LInst10msInput = frontend.StatisticsLInst10msOutput;
				statistics.Leq1sInput = frontend.LeqOutput;
				statisticsCpb.CpbInput = frontend.CpbLInstOutput;
				maxMinCpb.CpbMaxInput = frontend.CpbMaxOutput;
				maxMinCpb.CpbMinInput = frontend.CpbMinOutput;
				leqAveragerCpb.LeqCpbInput = frontend.CpbLeqOutput;
				// The differences block is chained from this set's averager and takt max outputs
				// rather than from the frontend, so it compares values from the same accumulation.
				leqDifferences.LIeqInput = leqAverager.LimOutput;
				leqDifferences.LeqInput = leqAverager.LeqOutput;
				leqDifferences.LTeqInput = taktMax.LTm5Output;

				// The logging set is wired like the main set. leqDifferencesLogging reads only
				// from logging blocks, so the two sets never mix.
				taktMaxLogging.LMaxInput = frontend.LMaxOutput;
				maxMinPeakLogging.LMaxInput = frontend.LMaxOutput;
				maxMinPeakLogging.LMinInput = frontend.LMinOutput;
				maxMinPeakLogging.LpkInput = frontend.LpkOutput;
				leqAveragerLogging.LimInput = frontend.LimOutput;
				leqAveragerLogging.LeqInput = frontend.LeqOutput;
				leqAveragerLogging.OLPctInput = frontend.OverloadPercentOutput;
				leqAveragerLogging.OverloadInput = frontend.OverloadOutput;
				leqAveragerLogging.TimeRemainingInput = frontend.TimeRemainingOutput;
				statisticsLogging.LInst10msInput = frontend.StatisticsLInst10msOutput;
				statisticsLogging.Leq1sInput = frontend.LeqOutput;
				statisticsLoggingCpb.CpbInput = frontend.CpbLInstOutput;
				maxMinCpbLogging.CpbMaxInput = frontend.CpbMaxOutput;
				maxMinCpbLogging.CpbMinInput = frontend.CpbMinOutput;
				leqAveragerCpbLogging.LeqCpbInput = frontend.CpbLeqOutput;
				leqDifferencesLogging.LIeqInput = leqAveragerLogging.LimOutput;
				leqDifferencesLogging.LeqInput = leqAveragerLogging.LeqOutput;
				leqDifferencesLogging.LTeqInput = taktMaxLogging.LTm5Output;

				// Level based trigger
				internalLevelTrigger = new InternalLevelTrigger(this,frontend);
				// The level trigger watches the raw broadband frontend outputs. Its trigger output
				// drives the sound recording block below.
				internalLevelTrigger.LimInput = frontend.LimOutput;
				internalLevelTrigger.LeqInput = frontend.LeqOutput;
				internalLevelTrigger.LMaxInput = frontend.LMaxOutput;
				internalLevelTrigger.LMinInput = frontend.LMinOutput;
				internalLevelTrigger.LpkInput = frontend.LpkOutput;

				// Connect display buffer blocks

				// Sound recording
				soundRecordingBlock.TriggedInput = internalLevelTrigger.TriggedOutput;

				// SlowDisplayBuffer
				slowDisplayBuffer.LinstInput = frontend.LInstOutput;
				slowDisplayBuffer.LsplInput = frontend.LMaxOutput;
				slowDisplayBuffer.LTeqInput = taktMax.LTm5Output;
				slowDisplayBuffer.LmaxInput = maxMinPeak.LMaxOutput;
				slowDisplayBuffer.LminInput = maxMinPeak.LMinOutput;
				slowDisplayBuffer.LpeakInput = maxMinPeak.LpkMaxOutput;
				slowDisplayBuffer.LIeqInput = leqAverager.LimOutput;
				slowDisplayBuffer.LeqInput = leqAverager.LeqOutput;
				slowDisplayBuffer.LeqdenInput = leqAverager.LeqdenOutput;
				slowDisplayBuffer.LAEInput = leqAverager.LAEOutput;
				slowDisplayBuffer.OLPctInput = leqAverager.OLPctOutput;
				slowDisplayBuffer.StatisticsInput = statistics.FullStatisticsOutput;
				slowDisplayBuffer.StatisticsInputCpb = statisticsCpb.FullStatisticsOutput;
				slowDisplayBuffer.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
				slowDisplayBuffer.LminCpbInput = maxMinCpb.CpbMinOutput;
				slowDisplayBuffer.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
				slowDisplayBuffer.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
				slowDisplayBuffer.LeqSILInput = leqAveragerCpb.LeqSILOutput;
				slowDisplayBuffer.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;
				slowDisplayBuffer.LAIeq_LAeqInput = leqDifferences.LAIeq_LAeqOutput;
				slowDisplayBuffer.LCeq_LAeqInput = leqDifferences.LCeq_LAeqOutput;
				slowDisplayBuffer.LTeq_LAeqInput = leqDifferences.LTeq_LAeqOutput;
				slowDisplayBuffer.CalibrationStateInput = calibration.CurrentCalibStateOutput;
				slowDisplayBuffer.ElapsedTimeInput = leqAverager.ElapsedTimeOutput;
				slowDisplayBuffer.OverloadInput = leqAverager.OverloadOutput;
				slowDisplayBuffer.LatchedOverloadInput = leqAverager.LatchedOverloadOutput;
				slowDisplayBuffer.MeasurementTimeInput = leqAverager.MeasurementTimeOutput;
				slowDisplayBuffer.TimeRemainingInput = leqAverager.TimeRemainingOutput;
				slowDisplayBuffer.SoundRecordingActiveInput = soundRecordingBlock.SoundRecordingActiveOutput;
				slowDisplayBuffer.SoundBufferStartInput = soundRecordingBlock.SoundBufferStartOutput;

				// Calibration
				calibration.Leq100msInput = frontend.CalibrationLeq100msOutput;

				// LoggingDisplayBuffer
				loggingDisplayBuffer.LinstInput = frontend.LInstOutput;
				// The logging buffer takes its inputs from the logging set, plus the instantaneous
				// and max outputs taken directly from the frontend.
				loggingDisplayBuffer.LsplInput = frontend.LMaxOutput;
				loggingDisplayBuffer.LTeqInput = taktMaxLogging.LTm5Output;
				loggingDisplayBuffer.LmaxInput = maxMinPeakLogging.LMaxOutput;
				loggingDisplayBuffer.LminInput = maxMinPeakLogging.LMinOutput;
				loggingDisplayBuffer.LpeakInput = maxMinPeakLogging.LpkMaxOutput;
				loggingDisplayBuffer.LIeqInput = leqAveragerLogging.LimOutput;
				loggingDisplayBuffer.LeqInput = leqAveragerLogging.LeqOutput;
				loggingDisplayBuffer.LAEInput = leqAveragerLogging.LAEOutput;
				loggingDisplayBuffer.OLPctInput = leqAveragerLogging.OLPctOutput;
				loggingDisplayBuffer.StatisticsInput = statisticsLogging.FullStatisticsOutput;
				loggingDisplayBuffer.StatisticsInputCpb = statisticsLoggingCpb.FullStatisticsOutput;
				loggingDisplayBuffer.LmaxCpbInput = maxMinCpbLogging.CpbMaxOutput;
				loggingDisplayBuffer.LminCpbInput = maxMinCpbLogging.CpbMinOutput;
				loggingDisplayBuffer.LeqCpbInput = leqAveragerCpbLogging.LeqCpbOutput;
				loggingDisplayBuffer.LeqPSILInput = leqAveragerCpbLogging.LeqPSILOutput;
				loggingDisplayBuffer.LeqSILInput = leqAveragerCpbLogging.LeqSILOutput;
				loggingDisplayBuffer.LeqTaiSILInput = leqAveragerCpbLogging.LeqTaiSILOutput;
				loggingDisplayBuffer.LAIeq_LAeqInput = leqDifferencesLogging.LAIeq_LAeqOutput;
				loggingDisplayBuffer.LCeq_LAeqInput = leqDifferencesLogging.LCeq_LAeqOutput;
				loggingDisplayBuffer.LTeq_LAeqInput = leqDifferencesLogging.LTeq_LAeqOutput;
				loggingDisplayBuffer.ElapsedTimeInput = leqAveragerLogging.ElapsedTimeOutput;
				loggingDisplayBuffer.OverloadInput = leqAveragerLogging.OverloadOutput;
				loggingDisplayBuffer.LatchedOverloadInput = leqAveragerLogging.LatchedOverloadOutput;

				// FastLoggingDisplayBuffer
				fastLoggingDisplayBuffer.Linst100msInput = frontend.LInstOutput;
				// The fast logging buffer reads the frontend directly, including the plain LInst
				// output used as its 100 ms instantaneous input.
				fastLoggingDisplayBuffer.Leq100msInput = frontend.Leq100msOutput;
				fastLoggingDisplayBuffer.OverloadInput = frontend.Overload100msOutput;

				frontend.Logging = true;
				// Both CPB averagers are given the frontend's current CPB weighting.
				leqAveragerCpb.FreqWeightCPB = frontend.CpbFreqWeight;
				leqAveragerCpbLogging.FreqWeightCPB = frontend.CpbFreqWeight;

				// The running flag is set before Start, so the worker sees itself as running from
				// its first check.
				loggingWorkerThreadRunning = true;
				loggingWorkerThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread( new System.Threading.ThreadStart( LoggingWorkerThread ) );
				loggingWorkerThread.Name = "Logging Worker Thread" ;
				// The ID and name stored here come from the thread calling Initialize, not from
				// the worker.
				threadID = Thread.CurrentThread.ThreadId.ToInt32();
				threadName = Thread.CurrentThread.Name;
				loggingWorkerThread.Start();
				// The quantum is set only after Start.
				loggingWorkerThread.SetThreadQuantum( 0 );

				// Initialize measurement frontend
				frontend.Initialize();
			}

			// DOLO PSI required for logging meas models only:
			if (templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingSLM ||
			templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB ||
			templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
			{
				// Set up all parameter event handlers needed for the Internal Level Trigger PS
				InitializeInternalLevelTriggerSetupParameterEvents();

				// Initialize the Internal Level Trigger PS
				InitializeInternalLevelTriggerSetupParameter();
			}

			// Base initialization runs after this class's blocks exist and are connected.
			base.Initialize(false);
				
			// Event handlers are attached before the setup values are applied, then the extra
			// output events, and finally the marker events.
			InitializeLoggingSetupParameterEvents();
			InitializeLoggingSetupParameters();
			InitializeExtraOutputParameterEvents(templateModel.TemplateModelType);
			
			InitializeMarkerParameterEvents();

			ModelPerformance.End( ModelPerformanceType.ModelInitialization );
		}
		
		//---------------------------------------------------------------------

		public override void InitializeExtraSetupParameters(BasicEnvTemplateModel templateModelType)
		{
			// These defaults are applied after the base call, so they win over any values the base
			// sets for the same parameters. All five parameters are left enabled.
			base.InitializeExtraSetupParameters(templateModelType);

			if (templateModelType == BasicEnvTemplateModel.LoggingCPB || 
				templateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
			{
				IParameter loggingSelector = setupParameters["CpbLoggingSelector"];
				loggingSelector.Value = ParametersToLog.Normal;
    
				IParameter loggingParam1 = setupParameters["CpbLoggingParameter1"];
				loggingParam1.ValueString = "CPBLACZeq-Profile";
				loggingParam1.Enabled = true;

				IParameter loggingParam2 = setupParameters["CpbLoggingParameter2"];
				loggingParam2.ValueString = "None";
				loggingParam2.Enabled = true;

				IParameter loggingParam3 = setupParameters["CpbLoggingParameter3"];
				loggingParam3.ValueString = "None";
				loggingParam3.Enabled = true;

				IParameter statisticsCpbLoggingSelector = setupParameters["StatisticsCpbLoggingSelector"];
				statisticsCpbLoggingSelector.ValueBoolean = false;
				statisticsCpbLoggingSelector.Enabled = true;

			}

		}


		//---------------------------------------------------------------------

		public override void InitializeExtraOutputParameterEvents(BasicEnvTemplateModel templateModelType)
		{
			// Adds nothing to the base behaviour.
			base.InitializeExtraOutputParameterEvents(templateModelType);
		}

		//---------------------------------------------------------------------

		public override void InitializeExtraSetupParameterEvents(BasicEnvTemplateModel templateModelType)
		{
			// A second call without a disconnect in between would attach every handler twice,
			// because events are multicast and += does not check for duplicates.
			base.InitializeExtraSetupParameterEvents( templateModelType );

			if (templateModelType == BasicEnvTemplateModel.LoggingCPB ||
				templateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
			{
				IParameter loggingSelector = setupParameters["CpbLoggingSelector"];
				loggingSelector.AfterChange += new ParameterEventHandler (CpbLoggingSelectorAfterChangeHandler);
				loggingSelector.BeforeChange += new ParameterBeforeChangeEventHandler (CpbLoggingSelectorBeforeChangeHandler);

				IParameter loggingParameter = setupParameters["CpbLoggingParameter1"];
				loggingParameter.AfterChange += new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange += new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);
				loggingParameter = setupParameters["CpbLoggingParameter2"];
				loggingParameter.AfterChange += new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange += new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);
				loggingParameter = setupParameters["CpbLoggingParameter3"];
				loggingParameter.AfterChange += new ParameterEventHandler (CpbLoggingParametersAfterChangeHandler);
				loggingParameter.BeforeChange += new ParameterBeforeChangeEventHandler (CpbLoggingParametersBeforeChangeHandler);

				IParameter statisticsCpbLoggingSelector = setupParameters["StatisticsCpbLoggingSelector"];
				statisticsCpbLoggingSelector.AfterChange += new ParameterEventHandler (StatisticsCpbLoggingSelectorAfterChangeHandler);
				statisticsCpbLoggingSelector.BeforeChange += new ParameterBeforeChangeEventHandler (StatisticsCpbLoggingSelectorBeforeChangeHandler);

			}

		}
		//---------------------------------------------------------------------

		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			// Builds the output sets for the logging and fast logging groups. Each set is handed
			// to its buffer when that buffer exists and is registered with the logged data admin
			// under its group index.
			base.CreateSetMeasurementOutputs(measurementsSupported);

			loggingMeasurementOutputs = LoggingDisplayBuffer.CreateMeasurementOutputs(templateModel.TemplateModelType,outputParameters,measurementsSupported);
			if (loggingDisplayBuffer != null)
				loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;
			loggedDataAdmin.RegisterMeasurementOutputs((OutputParameterGroupIndex)OutputParameterGroupIndex.LoggingGroup,loggingMeasurementOutputs);

			fastLoggingMeasurementOutputs = FastLoggingDisplayBuffer.CreateMeasurementOutputs(templateModel.TemplateModelType,outputParameters,measurementsSupported);
			if (fastLoggingDisplayBuffer != null)
				fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;
			loggedDataAdmin.RegisterMeasurementOutputs((OutputParameterGroupIndex)OutputParameterGroupIndex.FastLoggingGroup,fastLoggingMeasurementOutputs);

			// Take the frequency weightings from the Frontend-class
			BroadBandFreqWeight freqWeightBB = frontend != null ? ((BroadBandFreqWeight)frontend.BroadBandFreqWeight) : BroadBandFreqWeight.Off;
			FreqWeight freqWeightPeak = frontend != null ? ((FreqWeight)frontend.PeakFreqWeight) : FreqWeight.NoFreqWeight;

			DisplayBufferBase.SetBroadBandFreqWeight(model,loggingMeasurementOutputs,freqWeightBB);
			DisplayBufferBase.SetBroadBandFreqWeight(model,fastLoggingMeasurementOutputs,freqWeightBB);
			// The peak weighting is applied to the logging outputs only, not to the fast logging
			// outputs.
			DisplayBufferBase.SetPeakFreqWeight(model,loggingMeasurementOutputs,freqWeightPeak);

			if (templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB || 
				templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
			{
				// The CPB weighting is applied only for the CPB logging templates, with the same
				// NoFreqWeight fallback.
				FreqWeight freqWeightCpb = frontend != null ? ((FreqWeight)frontend.CpbFreqWeight) : FreqWeight.NoFreqWeight;

				DisplayBufferBase.SetCPBFreqWeight(model,loggingMeasurementOutputs,freqWeightCpb);
			}
		}
		
		//-----------------------------------------------------------------

		protected virtual void DisplayBuffersSuspendUpdate(bool suspend)
		{
			// There are no null checks here, so all three buffers must already exist, which
			// requires Initialize to have run with a frontend.
			slowDisplayBuffer.SuspendUpdate = suspend;
			loggingDisplayBuffer.SuspendUpdate = suspend;
			fastLoggingDisplayBuffer.SuspendUpdate = suspend;
		}

		//---------------------------------------------------------------------

		public override void PauseContinue()
		{
			// The calibration check runs under the lock, which is released before any dialog so
			// the user prompts below do not hold it.
			Enter();
			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			}
			Leave();

			if ( MeasurementMachineBase.traceParameterUsage.TraceInfo)
			{
				// The label depends on the current state: Running gives "Pausing", and any other
				// state gives "Continuing".
				TraceOutputParameterUsage(stateMachine.CurrentState == MeasurementMachineStates.Running ? "Pausing" : "Continuing");
			}
			else
			{
				if (templateModel.CurrentProjectIsSaved)
					templateModel.CloseProject();
			}

			// The checks below apply only when leaving Paused or Stored. A pause from Running goes
			// straight to the transition. Any failed check returns without a transition.
			if (stateMachine.CurrentState == MeasurementMachineStates.Paused || 
				stateMachine.CurrentState == MeasurementMachineStates.Stored)
			{
				if (!lC.Valid()) 
					return;
				if (!setupParamValidation.Validate()) 
					return;

				// On the main device, a fatal message is shown and nothing more happens.
				if (model.CurrentDevice.IsMainDevice)
				{
					model.QueryUser(model.Localization.GetString("GUI.SDCardRequired"),PopUpButtons.Ok,PopUpSeverity.Fatal);
					return;
				}
			
				// The CCLD warning is shown only while no time has elapsed, the selected input is
				// Input and the transducer is CCLD powered. Answering No cancels.
				if (slowDisplayBuffer.ElapsedTime == 0)
				{
					// PPW update and continue PPW 
					templateModel.PostProcessingResumeUpdate(false);
					// are we measuring CCLD on the Input channel?

					InputEnum inputEnum = (InputEnum)model.SetupParameters["Input"].Value;
					IParameter transducerIsCcldPoweredParam = systemParameters["TransducerIsCCLDPowered"];
					bool transducerIsCcldPowered = transducerIsCcldPoweredParam.ValueBoolean;

					if (inputEnum == InputEnum.Input)
					{
						if(transducerIsCcldPowered)
						{
							PopUpAnswer yesNoAnswer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.YesAndNo, PopUpSeverity.Error);
							if (yesNoAnswer == PopUpAnswer.No)
							{
								return;
							}
						}
					}
				}
		
				// Zero available disk space blocks the transition with an error message.
				if(AvailableDiskSpace(true) == 0)
				{
					model.QueryUser(model.Localization.GetString("GUI.NoDiskSpaceForMeas"),PopUpButtons.Ok,PopUpSeverity.Error);
					return;
				}

				// The user is asked only when disk time is shorter than the remaining measurement
				// time, the config flag is YES (compared case-insensitively after ToUpper) and the
				// user's initial last state is not Running. Answering Yes continues.
				if (diskTimeRemainingSeconds < slowDisplayBuffer.TimeRemaining)
				{
					//restart project
					bool restartProjectAutomatic = ConfigurationSettings.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES"; 

					//check start action, on remote measurements the count down is already run and therefore you can not continue
					if (model.CurrentUser.initialLastMeasState != States.Running)
					{
						if (restartProjectAutomatic)
						{
							PopUpAnswer yesNoAnswer = model.QueryUser(model.Localization.GetString("GUI.InsufficientDiskSpace"), PopUpButtons.YesAndNo, PopUpSeverity.Warning);
							if (yesNoAnswer == PopUpAnswer.No)
							{
								return;
							}
						}
					}
				}
			}

			// Buffer updates resume before the transition, so the buffers are updating by the time
			// the state changes.
			DisplayBuffersSuspendUpdate (false);
				
			Enter();
			try
			{
				// The transition runs under the lock, and finally releases it even if the
				// transition throws.
				stateMachine.DoTransition(StateTransitions.PauseContinue);
			}
			finally
			{
				Leave();
			}

		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Operation BackErase - used for adding an exclude marker.
		/// </summary>
		public override void BackErase()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}
				// Recording starts when no exclude marker is active, because the negated flag is
				// passed. A returned DateTime.MinValue means no time was obtained, so the fast
				// logging buffer's stop time is used instead.
				PRIROLOR.Platform.Utility.DateTimeZone now = SoundRecording(SoundRecordingMode.FixedTimeActive, !excludeMarkerActive);
				if (now.DateTime == DateTime.MinValue)
					now = fastLoggingDisplayBuffer.StopDateTimeZone;
				// Marker kind 0 is used for exclude. The flag is passed by ref so
				// ActiveMarkerControl can toggle it.
				ActiveMarkerControl(0,now,ref excludeMarkerActive, null);
			}
			finally
			{
				Leave();
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Operation Event - used for adding an event marker.
		/// </summary>
		public override void Event()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}
				// Same pattern as BackErase, but with drag-select mode, marker kind 1 and the
				// event flag.
				PRIROLOR.Platform.Utility.DateTimeZone now = SoundRecording(SoundRecordingMode.DragSelectActive, !eventMarkerActive);
				if (now.DateTime == DateTime.MinValue)
					now = fastLoggingDisplayBuffer.StopDateTimeZone;
				ActiveMarkerControl(1,now,ref eventMarkerActive, null);
			}
			finally
			{
				Leave();
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Operation SoundDragSelect - makes a sound recording from a selected time span
		/// </summary>
		public override void SoundDragSelect(PRIROLOR.Platform.Utility.DateTimeZone startTime, PRIROLOR.Platform.Utility.DateTimeZone stop)
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}
				// The sound marker parameter must be a time history output, otherwise the cast
				// throws. The result of the drag select goes into it.
				IParameterTimeHistory output = (IParameterTimeHistory)outputParameters[soundMarkerParameter];
				DragSelectStatus status = soundRecordingBlock.SoundDragSelect(startTime, stop, output);
				string errorMessage = null;
				// Only these two denial statuses produce a message, and any other status is
				// silent.
				if (status == DragSelectStatus.Denied_RecordingIsActive)
				{
					errorMessage = model.Localization.GetString("GUI.SoundRecordingIsActive");
				}
				else if (status == DragSelectStatus.Denied_NoRelevantDataInBuffer)
				{
					errorMessage = model.Localization.GetString("GUI.NoRelevantDataInBuffer");
				}
				if (errorMessage != null)
					model.QueryUser(errorMessage, PopUpButtons.Ok, PopUpSeverity.Error);
			}
			finally
			{
				Leave ();
			}
		}
		
		//---------------------------------------------------------------------

		/// <summary>
		/// Operation EventVoltageLevel - starts or stops sound recording from the TTL trigger input
		/// </summary>
		public override void EventVoltageLevel(bool level)
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}
				// The level is passed straight through, so a high level starts recording and a low
				// level stops it, but only when TTL is the selected source.
				if (triggerInputSource == TriggerInputType.TTL)
				{
					SoundRecording(SoundRecordingMode.VoltageActive,level);
				}
			}
			finally
			{
				Leave();
			}
		}
		
		//---------------------------------------------------------------------

		/// <summary>
		/// Operation EventZH0666 - toggles sound recording from the ZH0666 trigger input.
		/// </summary>
		public override void EventZH0666()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}

				if (triggerInputSource == TriggerInputType.ZH0666)
				{
					// Each call flips the stored state. From off, the first call starts recording
					// and the second stops it. The LED follows the state only when MatronEnable is
					// set.
					ZH0666On = !ZH0666On;
					SoundRecording(SoundRecordingMode.VoltageActive,ZH0666On);
					if (frontend.MatronEnable)
						frontend.MatronLed = ZH0666On;
				}
			}
			finally
			{
				Leave();
			}
		}

		//---------------------------------------------------------------------
			
		/// <summary>
		/// Operation LevelMarker - used for adding a level marker.
		/// </summary>
		public override void LevelMarker(PRIROLOR.Platform.Utility.DateTimeZone currentTime)
		{
			// TryEnter's result goes to TryLeave in finally, so the release matches the way the
			// lock was entered.
			bool tryMode = TryEnter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}
				// Marker kind 2 is used for level markers and takes the time supplied by the
				// caller.
				ActiveMarkerControl(2,currentTime, ref levelMarkerActive, null);
			}
			finally
			{
				TryLeave(tryMode);
			}
		}

		//---------------------------------------------------------------------
			
		public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
		{
			bool tryMode = TryEnter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				}

				// Marker kind 5 is used for sound markers. It is the only kind shown here that
				// passes an annotation.
				ActiveMarkerControl(5, dateTimeZone, ref soundMarkerActive, annotation);
			}
			finally
			{
				TryLeave(tryMode);
			}
		}
			//---------------------------------------------------------------------

		public override void PreviousMarker()
		{
			Enter();
			try
			{
				// Without an open marker file, the method only takes and releases the machine
				// lock.
				if (markerFile[currentMarkerFile] != null)
				{
					DateTime time,backTime,endTime;
					int userButton;
					short currentLoggingMarker;

					// Locking the marker file object keeps the seek and reads from interleaving
					// with other code that locks the same object.
					lock( markerFile[currentMarkerFile] )
					{
						// get current time
						time = currentLoggingTime.DateTime;
					 
						// find the postion the file of the current time
						markerFile[currentMarkerFile].SeekTime( time );

						// find the previous marker
						if ( markerFile[currentMarkerFile].ReadEntry(out currentLoggingMarker,out backTime,out endTime,out userButton) )
						{
							// When the entry at the seek position is read successfully, the method
							// steps one entry back and reads again. At index 0 there is nothing
							// earlier, so it returns without changing the logging time.
							if ( markerFile[currentMarkerFile].Index > 0 )
							{
								markerFile[currentMarkerFile].Index--;
								markerFile[currentMarkerFile].ReadEntry( out currentLoggingMarker, out backTime, out endTime, out userButton);
							}
							else // at the start of the file, then it not possible to go back
							{
								return;
							}
						}
						else
						{
							// When that read fails, the index steps back by two before each read
							// until an entry earlier than the current time is found or the index
							// drops to 1 or below. For example, with the time at 10:00:05 and an
							// entry read at 10:00:07, the next read after stepping back might give
							// 10:00:03, which ends the loop.
							while ( backTime >= time && markerFile[currentMarkerFile].Index > 1 )
							{
								markerFile[currentMarkerFile].Index -= 2;
								markerFile[currentMarkerFile].ReadEntry(out currentLoggingMarker,out backTime,out endTime,out userButton);
							}
						}
						// The logging time moves only when the entry found is strictly earlier
						// than the current time. Otherwise the current time is left unchanged.
						if ( backTime < time )
						{
							IParameter currentLoggingTimeParameter = setupParameters["CurrentLoggingTime-Result"];
							currentLoggingTimeParameter.ValueDateTime = backTime;
						}
					}
				}
			}
			finally
			{
				Leave();
			}
		}
		

		#endregion
	}
}
