using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Enhanced logging SLM measurement machine: member declarations.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		protected ReportLoggingSLMDisplayBuffer reportLoggingDisplayBuffer;
		protected MeasurementOutput[] enhancedLoggingMeasurementOutputs;
		protected LoggedDataBuffer enhancedLoggedDataBuffer;
		protected IStorageOpenRecording[] openReportLoggingRecording;
		protected int currentReportLoggingRecording;
		protected IParameterTimeHistory paramStartDateTimeProfileReport;
		protected IParameterTimeHistory paramStopDateTimeProfileReport;
		protected IParameterTimeHistory paramElapsedTimeProfileReport;
		protected IParameterTimeHistory paramPersistentOverloadProfileReport;

		// Function blocks calculating the report (enhanced logging) values
		protected MaxMinPeak maxMinPeakEnhancedLogging;
		protected TaktMax taktMaxEnhancedLogging;
		protected LeqAverager leqAveragerEnhancedLogging;
		protected LeqDifferences leqDifferencesEnhancedLogging;
		protected Statistics statisticsEnhancedLogging;
		protected WeatherAverager weatherAveragerEnhancedLogging;
		// Triggers, checks and alarms of the enhanced logging
		protected InternalLevelTriggerEnhanced[] internalLevelTriggerEnhanced;
		protected InternalLevelTriggerEnhancedSwitch internalLevelTriggerEnhancedSwitch;
		protected TimerTrigger timerTrigger;
		protected OnTimeCICCheck onTimeCICCheck;
		protected CICAlarm thirdCICAlarm;
		protected CICAlarm fourthCICAlarm;
		protected ReportAlarm reportAlarm;

		// Report recording and the report period shown
		protected int enhancedLoggingRecordingSize = 0;
		protected DateTime loadCurrentReportTime = DateTime.MinValue;
		protected DateTime loadReportTimeBegin = DateTime.MinValue;
		protected DateTime loadReportTimeEnd = DateTime.MaxValue;
		protected bool currentLoggingTimeDirty = true;
		protected DateTime oldSaveLoggedDataAt;
		protected int workingLoggingRecording;
		protected int workingFastLoggingRecording;
		protected int workingReportLoggingRecording;

		/// <summary>
		/// Constructor of the machine measuring with the frontend.
		/// </summary>
		public MeasurementMachineEnhancedLoggingSLM(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
			: this(model, templateModel, outputParameters, true)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="measurementsSupported">false for the machine of a template without measurements.</param>
		public MeasurementMachineEnhancedLoggingSLM(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
			: base(model, templateModel, outputParameters, measurementsSupported)
		{
			// Two slots: the enhanced machine swaps between index 0 and 1 (SwapIndex).
			enhancedLoggedDataBuffer = new LoggedDataBuffer();
			openReportLoggingRecording = new IStorageOpenRecording[2];
		}

		public override void InitializeOutputParameterEvents()
		{
			// The report profiles of the period logging, cached like the profiles of the logging
			// base before its initialization runs.
			paramStartDateTimeProfileReport = (IParameterTimeHistory)outputParameters[LoggingSLMModel.StartDateTimeReportName];
			paramStopDateTimeProfileReport = (IParameterTimeHistory)outputParameters[LoggingSLMModel.StopDateTimeReportName];
			paramElapsedTimeProfileReport = (IParameterTimeHistory)outputParameters[LoggingSLMModel.ElapsedTimeReportName];
			paramPersistentOverloadProfileReport = (IParameterTimeHistory)outputParameters[LoggingSLMModel.PersistentOverloadReportName];

			base.InitializeOutputParameterEvents();

			paramStartDateTimeProfileReport.AfterChange += dummyHandler;
		}

		/// <summary>
		/// The recording the report values of the current measurement are written to (null when none).
		/// </summary>
		internal IStorageOpenRecording CurrentReportLoggingRecording
		{
			get { return openReportLoggingRecording == null ? null : openReportLoggingRecording[currentReportLoggingRecording]; }
		}
	}
}
