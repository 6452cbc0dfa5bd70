/*
 * Adds an enhanced "report" logging layer to the logging sound level meter machine. It creates
 * extra function blocks (max/min/peak, takt max, Leq averager, statistics, Leq differences,
 * weather averager) and four enhanced level triggers whose outputs pass through a switch into the
 * sound recording block. The override chains then wire these blocks to channel 1 frontend outputs,
 * to each other and to the display buffers, always running the base-level connect step first. It
 * also builds the measurement outputs of five display buffers and applies their frequency
 * weightings. Finally, it creates, opens, loads and closes the period recording next to the
 * logging and fast logging recordings, each under its display buffer's
 * CriticalSectionUpdateParameters lock.
 */
using System;
using System.IO;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		#region Functions

		/// <summary>
		/// Builds the enhanced logging blocks and triggers. It has to run before the Connect...
		/// methods, because they assign inputs on these fields and dereference them without null
		/// checks.
		/// </summary>
		protected void CreateEnhancedLoggingSLMFunctionBlocks()
		{
			// The max/min/peak and Leq averager blocks are bound to channel 1 of the frontend
			// only; the other blocks take no channel at construction.
			this.maxMinPeakEnhancedLogging = new MaxMinPeak(TChannels.Ch1, frontend);
            this.taktMaxEnhancedLogging = new TaktMax();
            this.leqAveragerEnhancedLogging = new LeqAverager(TChannels.Ch1, frontend);
            this.statisticsEnhancedLogging = new Statistics();
            this.leqDifferencesEnhancedLogging = new LeqDifferences();
            this.weatherAveragerEnhancedLogging = new WeatherAverager(this.weatherHandler);

			// Five of the six new blocks get IgnoreBackErase; the Leq differences block is left at
			// its default.
			this.maxMinPeakEnhancedLogging.IgnoreBackErase = true;
            this.taktMaxEnhancedLogging.IgnoreBackErase = true;
            this.leqAveragerEnhancedLogging.IgnoreBackErase = true;
			this.statisticsEnhancedLogging.IgnoreBackErase = true;
            this.weatherAveragerEnhancedLogging.IgnoreBackErase = true;

			// Create enhanced triggers
			// =================================
			this.timerTrigger = new TimerTrigger(this.frontend);
			this.onTimeCICCheck = new OnTimeCICCheck(this.frontend, this);
			// The array size of 4 matches the switch's four fixed inputs (TriggedInput0 to
			// TriggedInput3), so changing one requires changing the other and the loops that index
			// it.
			this.internalLevelTriggerEnhanced = new InternalLevelTriggerEnhanced[4];
			for (int index = 0; index < 4; index++)
			{
				internalLevelTriggerEnhanced[index] = new InternalLevelTriggerEnhanced(this, this.frontend);
			}
			this.internalLevelTriggerEnhancedSwitch = new InternalLevelTriggerEnhancedSwitch(this);
			// Each trigger's TriggedOutput feeds the switch slot with the same index, so trigger n
			// always drives input n.
			this.internalLevelTriggerEnhancedSwitch.TriggedInput0 = this.internalLevelTriggerEnhanced[0].TriggedOutput;
			this.internalLevelTriggerEnhancedSwitch.TriggedInput1 = this.internalLevelTriggerEnhanced[1].TriggedOutput;
			this.internalLevelTriggerEnhancedSwitch.TriggedInput2 = this.internalLevelTriggerEnhanced[2].TriggedOutput;
			this.internalLevelTriggerEnhancedSwitch.TriggedInput3 = this.internalLevelTriggerEnhanced[3].TriggedOutput;
		}

		/// <summary>
		/// Connect the display buffers to the frontend
		/// </summary>
		protected override void ConnectDisplayBuffersToFrontend()
		{
			// Only the enhanced method is called, and it sets inputs on all five display buffers
			// itself instead of delegating to a base connect method.
			ConnectSLMEnhancedLoggingDisplayBuffersToFrontend();
		}

		/// <summary>
		/// Connect the SLM display buffers related to Logging and Enhanced Logging to the frontend
		/// </summary>
		protected void ConnectSLMEnhancedLoggingDisplayBuffersToFrontend()
		{
			((SLMFastDisplayBuffer)this.fastDisplayBuffer).LinstInput = ((OutputsCPB)this.frontend.Outputs).LInstOutput[(int)TChannels.Ch1];

            // The fast logging buffer gets its instantaneous, 100 ms Leq and 100 ms overload
            // values, all from channel 1.
            this.fastLoggingDisplayBuffer.Linst100msInput = ((OutputsCPB)this.frontend.Outputs).LInstOutput[(int)TChannels.Ch1];
			this.fastLoggingDisplayBuffer.Leq100msInput = ((OutputsCPB)this.frontend.Outputs).Leq100msOutput[(int)TChannels.Ch1];
			this.fastLoggingDisplayBuffer.OverloadInput = ((OutputsCPB)this.frontend.Outputs).Overload100msOutput[(int)TChannels.Ch1];

            ((EnhancedLoggingSLMSlowDisplayBuffer)this.slowDisplayBuffer).Lpeak1sInput = ((OutputsCPB)this.frontend.Outputs).LpkOutput[(int)TChannels.Ch1];
			((EnhancedLoggingSLMSlowDisplayBuffer)this.slowDisplayBuffer).LinstInput = ((OutputsCPB)this.frontend.Outputs).LInstOutput[(int)TChannels.Ch1];
			((EnhancedLoggingSLMSlowDisplayBuffer)this.slowDisplayBuffer).LsplInput = ((OutputsCPB)this.frontend.Outputs).LMaxOutput[(int)TChannels.Ch1];

			// The logging and report logging buffers receive the same instantaneous and LMax
			// frontend outputs that the slow buffer's LsplInput uses.
			this.loggingDisplayBuffer.LinstInput = ((OutputsCPB)this.frontend.Outputs).LInstOutput[(int)TChannels.Ch1];
			this.loggingDisplayBuffer.LsplInput = ((OutputsCPB)this.frontend.Outputs).LMaxOutput[(int)TChannels.Ch1];

			this.reportLoggingDisplayBuffer.LinstInput = ((OutputsCPB)this.frontend.Outputs).LInstOutput[(int)TChannels.Ch1];
			this.reportLoggingDisplayBuffer.LsplInput = ((OutputsCPB)this.frontend.Outputs).LMaxOutput[(int)TChannels.Ch1];
		}

		/// <summary>
		/// Connect the function blocks to the frontend
		/// </summary>
		protected override void ConnectFunctionBlocksToFrontend()
		{
			// First call original implementation from base classes
			ConnectSLMFunctionBlocksToFrontend();
			// CIC setup runs between the SLM and logging connect steps, so the logging and
			// enhanced steps see the blocks as the SLM and CIC steps left them.
			this.SetupCICSLMFunctionBlocks();
			ConnectSLMLoggingFunctionBlocksToFrontend();
			// The enhanced step comes last; it reads the calibration's AutomaticCICRunning and the
			// outputs of the trigger switch created earlier.
			ConnectSLMEnhancedLoggingFunctionBlocksToFrontend();
		}

		protected void ConnectSLMEnhancedLoggingFunctionBlocksToFrontend()
		{
			// Max/min/peak and the Leq averager take the whole CPB outputs object, while the takt
			// max and statistics blocks get single channel-1 arrays.
			this.maxMinPeakEnhancedLogging.FrontendInputs = ((OutputsCPB)this.frontend.Outputs);

			this.taktMaxEnhancedLogging.LMaxInput = ((OutputsCPB)this.frontend.Outputs).LMaxOutput[(int)TChannels.Ch1];

			this.leqAveragerEnhancedLogging.FrontendInputs = ((OutputsCPB)this.frontend.Outputs);

			// Statistics is fed from two frontend streams: the 10 ms instantaneous level and the
			// LeqOutput array, which goes into its Leq1sInput.
			this.statisticsEnhancedLogging.LInst10msInput = ((OutputsCPB)this.frontend.Outputs).LInst10msOutput[(int)TChannels.Ch1];
			this.statisticsEnhancedLogging.Leq1sInput = ((OutputsCPB)this.frontend.Outputs).LeqOutput[(int)TChannels.Ch1];

			// The same calibration AutomaticCICRunning value is handed to four of the blocks here
			// and to every level trigger in the loop below.
			this.maxMinPeakEnhancedLogging.AutomaticCicRunning = this.calibration.AutomaticCICRunning;
            this.taktMaxEnhancedLogging.AutomaticCicRunning = this.calibration.AutomaticCICRunning;
			this.leqAveragerEnhancedLogging.AutomaticCicRunning = this.calibration.AutomaticCICRunning;
			this.statisticsEnhancedLogging.AutomaticCicRunning = this.calibration.AutomaticCICRunning;

			// Handle Events
			for (int index = 0; index < 4; index++)
			{
				// All four triggers receive identical channel-1 inputs (Lim, Leq, LMax, LMin,
				// Lpk). Nothing in this wiring tells them apart.
				this.internalLevelTriggerEnhanced[index].LimInput = ((OutputsCPB)this.frontend.Outputs).LimOutput[(int)TChannels.Ch1];
				this.internalLevelTriggerEnhanced[index].LeqInput = ((OutputsCPB)this.frontend.Outputs).LeqOutput[(int)TChannels.Ch1];
				this.internalLevelTriggerEnhanced[index].LMaxInput = ((OutputsCPB)this.frontend.Outputs).LMaxOutput[(int)TChannels.Ch1];
				this.internalLevelTriggerEnhanced[index].LMinInput = ((OutputsCPB)this.frontend.Outputs).LMinOutput[(int)TChannels.Ch1];
				this.internalLevelTriggerEnhanced[index].LpkInput = ((OutputsCPB)this.frontend.Outputs).LpkOutput[(int)TChannels.Ch1];

				this.internalLevelTriggerEnhanced[index].AutomaticCicRunning = this.calibration.AutomaticCICRunning;
			}

			// Connect recording block
			this.soundRecordingBlock.TriggedInput = this.internalLevelTriggerEnhancedSwitch.TriggedOutput;
			// The recording block takes its trigger state and start/stop durations from the switch
			// rather than from any single trigger; the timer trigger is wired separately.
			this.soundRecordingBlock.TriggerStartDuration = this.internalLevelTriggerEnhancedSwitch.StartDurationOutput;
			this.soundRecordingBlock.TriggerStopDuration = this.internalLevelTriggerEnhancedSwitch.StopDurationOutput;

			// Timing trigger
			this.soundRecordingBlock.TimerTriggerInput = this.timerTrigger.TimerTriggerOutput; 

			// Set start level trigger
            this.onTimeCICCheck.LevelTriggerEnhancedInput = this.internalLevelTriggerEnhancedSwitch.TriggedOutput;
		}

		/// <summary>
		/// Connect the function blocks together
		/// </summary>
		protected override void ConnectFunctionBlocks()
		{
			// First call original implementation from base classes
			ConnectSLMFunctionBlocks();
			ConnectSLMLoggingFunctionBlocks();
			ConnectSLMEnhancedLoggingFunctionBlocks();
		}

		/// <summary>
		/// Wires block to block; this runs from ConnectFunctionBlocks after the SLM and logging
		/// connections.
		/// </summary>
		protected void ConnectSLMEnhancedLoggingFunctionBlocks()
		{
			// Leq difference
            this.leqDifferencesEnhancedLogging.LeqAveragerInputs = this.leqAveragerEnhancedLogging.Outputs;
            // The LTeq difference uses the takt max block's LTm5 output as its LTeq reference. The
            // report buffer is fed from the same output.
            this.leqDifferencesEnhancedLogging.LTeqInput = this.taktMaxEnhancedLogging.LTm5Output;
		}

		/// <summary>
		/// Connect the display buffers to the measurement function blocks
		/// </summary>
		protected override void ConnectDisplayBuffersToFunctionBlocks()
		{
			// Base SLM and logging buffer connections run before the enhanced ones.
			ConnectSLMDisplayBuffersToFunctionBlocks();
			ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
			ConnectSLMEnhancedLoggingDisplayBuffersToFunctionBlocks();
		}

		protected void ConnectSLMEnhancedLoggingDisplayBuffersToFunctionBlocks()
		{
			// The report logging buffer reads peak counts, peak time, LMax/LMin/Lpeak and
			// statistics from the enhanced block instances, not from the base blocks.
			this.reportLoggingDisplayBuffer.PeaksOverInput = this.maxMinPeakEnhancedLogging.PeaksOverOutput;
			this.reportLoggingDisplayBuffer.PeaksUpperLimitInput = this.maxMinPeakEnhancedLogging.PeaksUpperLimitOutput;
			this.reportLoggingDisplayBuffer.PeaksLowerLimitInput = this.maxMinPeakEnhancedLogging.PeaksLowerLimitOutput;
			this.reportLoggingDisplayBuffer.TimeOfMaxPeakInput = this.maxMinPeakEnhancedLogging.TimeOfMaxPeakOutput;
			this.reportLoggingDisplayBuffer.LmaxInput = this.maxMinPeakEnhancedLogging.LMaxOutput;
			this.reportLoggingDisplayBuffer.LminInput = this.maxMinPeakEnhancedLogging.LMinOutput;
			this.reportLoggingDisplayBuffer.LpeakInput = this.maxMinPeakEnhancedLogging.LpkMaxOutput;
            this.reportLoggingDisplayBuffer.LTeqInput = this.taktMaxEnhancedLogging.LTm5Output;
			// This input is the exception: the maximum moving LAeq comes from the base movingLAeq
			// block.
			this.reportLoggingDisplayBuffer.MaxLAeqdTInput = this.movingLAeq.MaxLAeqOutput;
            this.reportLoggingDisplayBuffer.LeqAveragerInputs = this.leqAveragerEnhancedLogging.Outputs;
			this.reportLoggingDisplayBuffer.StatisticsInput = this.statisticsEnhancedLogging.FullStatisticsOutput;

			// Leq Difference
            this.reportLoggingDisplayBuffer.LAIeq_LAeqInput = this.leqDifferencesEnhancedLogging.LAIeq_LAeqOutput;
            this.reportLoggingDisplayBuffer.LCeq_LAeqInput = this.leqDifferencesEnhancedLogging.LCeq_LAeqOutput;
            this.reportLoggingDisplayBuffer.LTeq_LAeqInput = this.leqDifferencesEnhancedLogging.LTeq_LAeqOutput;

			// Weather averages reach the report buffer through the weatherHandler that was passed
			// to the averager at creation.
			this.reportLoggingDisplayBuffer.WeatherAveragerInputs = this.weatherAveragerEnhancedLogging.Outputs;

			((EnhancedLoggingSLMSlowDisplayBuffer)this.slowDisplayBuffer).LeqAveragerInputs = this.leqAverager.Outputs;
		}
        
		/// <summary>
		/// The base initialisation runs first. The two CIC alarms then require "ThirdCICStatus" and
		/// "FourthCICStatus" entries in outputParameters.
		/// </summary>
		protected override void InitializeLoggingStuff()
		{
			base.InitializeLoggingStuff();
			thirdCICAlarm = new CICAlarm(this.model, this.outputParameters["ThirdCICStatus"]);
			fourthCICAlarm = new CICAlarm(this.model, this.outputParameters["FourthCICStatus"]);
			reportAlarm = new ReportAlarm(this.model);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Only defers to the base implementation.
		/// </summary>
		public override void InitializeExtraSetupParameters()
		{
			base.InitializeExtraSetupParameters();
		}

		/// <summary>
		/// Register callbacks for user interaction events for SETUP, non output/measurement results, parameters
		/// </summary>
		public override void InitializeExtraSetupParameterEvents()
		{
			base.InitializeExtraSetupParameterEvents();

			// Registers the UserInterfaceLock handler after the base registrations, so it is added
			// alongside any handlers the base attached.
			this.setupParameters["UserInterfaceLock"].AfterChange += new ParameterEventHandler(UserInterfaceLockAfterChangeHandler);
		}

		/// <summary>
		/// Given a collection of parameters groups, create measurement outputs
		/// </summary>
		/// <param name="measurementsSupported">Whether measurement results are supported</param>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			// Slow measurement outputs
			this.slowMeasurementOutputs = (MeasurementOutput[])EnhancedLoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported, true).ToArray(typeof(MeasurementOutput));
			// The output arrays are always built, even when a buffer is null. CloseRecordings and
			// the weighting calls below iterate these arrays without checking the buffers.
			if (this.slowDisplayBuffer != null)
			{
				this.slowDisplayBuffer.MeasurementOutputs = this.slowMeasurementOutputs;
			}

			// Fast measurement outputs
			this.fastMeasurementOutputs = (MeasurementOutput[])SLMFastDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
			if (this.fastDisplayBuffer != null)
			{
				this.fastDisplayBuffer.MeasurementOutputs = this.fastMeasurementOutputs;
			}

			// Logging measurement outputs
			this.loggingMeasurementOutputs = (MeasurementOutput[])LoggingSLMDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported, true).ToArray(typeof(MeasurementOutput));
			if (this.loggingDisplayBuffer != null)
			{
				this.loggingDisplayBuffer.MeasurementOutputs = this.loggingMeasurementOutputs;
			}

			// FastLogging measurement outputs
			this.fastLoggingMeasurementOutputs = (MeasurementOutput[])FastLoggingDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
			if (this.fastLoggingDisplayBuffer != null)
			{
				this.fastLoggingDisplayBuffer.MeasurementOutputs = this.fastLoggingMeasurementOutputs;
			}

			// Enhanced Logging measurement outputs
			this.enhancedLoggingMeasurementOutputs = (MeasurementOutput[])ReportLoggingSLMDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
			if (this.reportLoggingDisplayBuffer != null)
			{
				this.reportLoggingDisplayBuffer.MeasurementOutputs = this.enhancedLoggingMeasurementOutputs;
			}

			// One weighting pair is chosen here and applied to every output array below.
			BroadBandFreqWeight broadBandFreqWeight;
			FreqWeight peakFreqWeight;
			// Without measurement results, the weightings are Z rather than
			// the current front end settings.
			if (measurementsSupported == true)
			{
				broadBandFreqWeight = this.frontend.Settings.BroadBandFreqWeight;
				peakFreqWeight = this.frontend.Settings.PeakFreqWeight;
			}
			else
			{
				// Without measurement results, the weightings are forced to ZZ broadband and Z
				// peak, whatever the frontend settings are.
				broadBandFreqWeight = BroadBandFreqWeight.ZZ;
				peakFreqWeight = FreqWeight.Z;
			}

			DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.slowMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(this.model, this.slowMeasurementOutputs, peakFreqWeight);
			DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.fastMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(this.model, this.fastMeasurementOutputs, peakFreqWeight);
			DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.loggingMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(this.model, this.loggingMeasurementOutputs, peakFreqWeight);
			// The fast logging outputs receive only the broadband weighting; no peak weighting is
			// set for them.
			DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.fastLoggingMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.enhancedLoggingMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(this.model, this.enhancedLoggingMeasurementOutputs, peakFreqWeight);
		}

		/// <summary>
		/// Set or reset suspend update for display buffers
		/// </summary>
		/// <param name="suspend"></param>
		protected override void DisplayBuffersSuspendUpdate(bool suspend)
		{
			base.DisplayBuffersSuspendUpdate(suspend);

			// The report logging buffer is dereferenced without a null check, so it must exist
			// whenever suspend is toggled.
			this.reportLoggingDisplayBuffer.SuspendUpdate = suspend;
		}

		/// <summary>
		/// Store current functionblock states, so they can be loaded at calibration stop
		/// </summary>
		public override void Store()
		{
			base.Store();

			// PrepareForSave must come before WaitForUpdateDone so that the pending update
			// includes the prepared save state.
			this.reportLoggingDisplayBuffer.PrepareForSave();

			// Wait for update so everything is initialized in the next run
			this.reportLoggingDisplayBuffer.WaitForUpdateDone();
		}

		public override float BytesRecordedPerSecond
		{
			get
			{
				// Logging bytes are divided by the logged period, fast logging bytes are
				// multiplied by 10 per second, and report bytes are divided by the report period.
				// Example: 200 B over 1 s gives 200, 50 B × 10 gives 500, and 1200 B over 60 s
				// gives 20, for a total of 720. A zero timespan makes the float division return
				// Infinity.
				IParameter currentParameter = ((IModel)this.model).SetupParameters["LoggingPeriodTimespan-Logged"];
				float returnValue = (float)this.loggingRecordingSize / (float)currentParameter.ValueTimeSpan.TotalSeconds + ((float)this.fastLoggingRecordingSize * 10);
				currentParameter = ((IModel)this.model).SetupParameters["LoggingPeriodTimespan-Report"];
				returnValue += (float)this.enhancedLoggingRecordingSize / (float)currentParameter.ValueTimeSpan.TotalSeconds;
 				return returnValue;
			}
		}

		#endregion

		#region IMeasurementMachine Members

		/// <summary>
		/// The accessors index by the working... index fields, while the open and load methods fill
		/// slots at the current... index fields, so the two can refer to different slots.
		/// </summary>
		public virtual IStorageOpenRecording OpenReportLoggingRecording
		{
			get
			{
				return this.openReportLoggingRecording[this.workingReportLoggingRecording];
			}
		}

		public override IStorageOpenRecording OpenLoggingRecording
		{
			get
			{
				return this.openLoggingRecording[this.workingLoggingRecording];
			}
		}

		public override IStorageOpenRecording OpenFastLoggingRecording
		{
			get
			{
				return this.openFastLoggingRecording[this.workingFastLoggingRecording];
			}
		}

		/// <summary>
		/// Creates a "PeriodLoggingData" recording in the temporary project with one signal group
		/// for each saved report output. It returns false when there is no report buffer or when
		/// creation returns null. On an exception, it closes any partly opened recording, clears
		/// the out value and rethrows. The buffer's update lock is held for the whole setup.
		/// </summary>
		public bool CreatePeriodRecording(out IStorageOpenRecording openRecording)
		{
			IStorageRecording storageRecording = null;
			openRecording = null;

			// Returns before the lock is taken, so the finally block never runs Leave without a
			// matching Enter.
			if (this.reportLoggingDisplayBuffer == null)
			{
				return false;
			}

			this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			try
			{
				try
				{
					int nrOfMeasurementOutputs = enhancedLoggingMeasurementOutputs.Length;

					IPersistentDataProject temporaryProject = this.model.TemporaryProject;
					IStorageFolder openStorageFolder = temporaryProject.StorageFolder;
					// Returns false with openRecording still null when the folder yields no
					// recording; the finally block still releases the lock.
					storageRecording = openStorageFolder.CreateRecording("PeriodLoggingData");

					if (storageRecording == null)
					{
						return false;
					}

					openRecording = storageRecording.CreateBegin();

					if (openRecording == null)
					{
						return false;
					}

					IParameter currentParameter = ((IModel)this.model).SetupParameters["LoggingPeriodTimespan-Report"];
					// Each block holds one sample at the report period, converted to BKTimeSpan
					// ticks. Example: a 60 s report period gives PeriodTime =
					// BKTimeSpan.FromSeconds(60). StartTime is left at MinValue.
					openRecording.BlockSize = 1;
					openRecording.PeriodTime = (long)BKTimeSpan.FromSeconds(currentParameter.ValueTimeSpan.TotalSeconds);
					openRecording.StartTime = DateTime.MinValue;

					for (int index = 0; index < nrOfMeasurementOutputs; index++)
					{
						MeasurementOutput currentMeasurementOutput = this.enhancedLoggingMeasurementOutputs[index];
						// Outputs whose Save is false get no signal group, and their SaveSignal is
						// not touched here.
						if (currentMeasurementOutput.Save == false)
						{
							continue;
						}

						IStorageSignalGroup storageSignalGroup = openRecording.CreateSignalGroup(currentMeasurementOutput.Parameter.Name);
						storageSignalGroup.DataType = currentMeasurementOutput.SaveDataType;

						if (currentMeasurementOutput.IsVector == true)
						{
							// A vector output stores Count values per sample; scalar outputs get
							// an empty dimension array.
							storageSignalGroup.Dimensions = new int[] { currentMeasurementOutput.Count };
						}
						else
						{
							storageSignalGroup.Dimensions = new int[] { };
						}

						currentMeasurementOutput.SetOpenRecording(openRecording);
						// The signal name is the BaseLocalName of the output's user object, while
						// the signal group is named after the parameter.
						currentMeasurementOutput.SaveSignal = storageSignalGroup.CreateSignal(((BasicEnvUserObject)((UserObject)currentMeasurementOutput.Parameter.UserObject).SpecificUserObject).BaseLocalName);
					}
				}
				catch (Exception)
				{
					// Closes the half-built recording so it is not left open, then rethrows the
					// original exception to the caller.
					if (openRecording != null)
					{
						openRecording.Close();
					}
					openRecording = null;
					throw;
				}
			}
			finally
			{
				this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
			}

			return true;
		}

		/// <summary>
		/// Closes every open report logging recording. An IOException from Close is ignored, and
		/// the slot is set to null either way, so a second call does nothing for those slots.
		/// </summary>
		public void ClosePeriodRecordings()
		{
			// When the report buffer is null, no lock is taken, and the finally block skips Leave
			// to match.
			if (this.reportLoggingDisplayBuffer != null)
			{
				this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				for (int recordingsIndex = 0; recordingsIndex < this.openReportLoggingRecording.Length; recordingsIndex++)
				{
					if (this.openReportLoggingRecording[recordingsIndex] != null)
					{
						try
						{
							this.openReportLoggingRecording[recordingsIndex].Close();
						}
						catch (System.IO.IOException)
						{
						}
						this.openReportLoggingRecording[recordingsIndex] = null;
					}
				}
			}
			finally
			{
				if (this.reportLoggingDisplayBuffer != null)
				{
					this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
			}
		}

		/// <summary>
		/// Holds the machine lock throughout. While a calibration is active, it returns at once and
		/// leaves all recordings open, so results from the calibration run keep being stored.
		/// </summary>
		public override void CloseRecordings()
		{
			this.Enter();
			if (this.calibration != null && this.calibration.CalibrationActive == true)
			{
				// Leave is called by hand here because this early return happens before the
				// try/finally that would otherwise release the lock.
				this.Leave();
				return;
			}
			try
			{
				// Closes files in the order fast logging, logging, period, markers, then clears
				// the marker descriptions, before resetting the outputs.
				CloseFastLoggingRecordings();
				CloseLoggingRecordings();
				ClosePeriodRecordings();
				CloseMarkerFiles();
				ClearMarkerDescriptionParameters();

				// When there are no measurement results (in loading mode) there are no recordings defined for these measurement outputs
				// Clean up anyway because of updating displays...    (Not to mention problems anticipated with realtime streaming!)
				if (this.fastLoggingDisplayBuffer != null)
				{
					this.fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				}
				// Each output array is marked Undefined under its own buffer's lock. These arrays
				// must already exist from CreateSetMeasurementOutputs, or Length throws.
				int loggingMeasurementOutputCount = this.fastLoggingMeasurementOutputs.Length;
				for (int index = 0; index < loggingMeasurementOutputCount; index++)
				{
					MeasurementOutput currentMeasurementOutput = this.fastLoggingMeasurementOutputs[index];
					currentMeasurementOutput.Undefined();
				}
				if (this.fastLoggingDisplayBuffer != null)
				{
					this.fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}

				// When there are no measurement results (in loading mode) there are no recordings defined for these measurement outputs
				// Clean up anyway because of updating displays...    (Not to mention problems anticipated with realtime streaming!)
				if (this.loggingDisplayBuffer != null)
				{
					this.loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				}
				loggingMeasurementOutputCount = this.loggingMeasurementOutputs.Length;
				for (int index = 0; index < loggingMeasurementOutputCount; index++)
				{
					MeasurementOutput currentMeasurementOutput = this.loggingMeasurementOutputs[index];
					currentMeasurementOutput.Undefined();
				}
				if (this.loggingDisplayBuffer != null)
				{
					this.loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}

				// When there are no measurement results (in loading mode) there are no recordings defined for these measurement outputs
				// Clean up anyway because of updating displays...    (Not to mention problems anticipated with realtime streaming!)
				if (this.slowDisplayBuffer != null)
				{
					this.slowDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				}
				int slowMeasurementOutputCount = this.slowMeasurementOutputs.Length;
				for (int index = 0; index < slowMeasurementOutputCount; index++)
				{
					MeasurementOutput currentMeasurementOutput = this.slowMeasurementOutputs[index];
					currentMeasurementOutput.Undefined();
				}
				if (this.slowDisplayBuffer != null)
				{
					this.slowDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}

				// When there are no measurement results (in loading mode) there are no recordings defined for these measurement outputs
				// Clean up anyway because of updating displays...    (Not to mention problems anticipated with realtime streaming!)
				if (this.fastDisplayBuffer != null)
				{
					this.fastDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				}
				int fastMeasurementOutputCount = this.fastMeasurementOutputs.Length;
				for (int index = 0; index < fastMeasurementOutputCount; index++)
				{
					MeasurementOutput currentMeasurementOutput = this.fastMeasurementOutputs[index];
					currentMeasurementOutput.Undefined();
				}
				if (this.fastDisplayBuffer != null)
				{
					this.fastDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}

				// When there are no measurement results (in loading mode) there are no recordings defined for these measurement outputs
				// Clean up anyway because of updating displays...    (Not to mention problems anticipated with realtime streaming!)
				if (this.reportLoggingDisplayBuffer != null)
				{
					this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				}
				loggingMeasurementOutputCount = this.enhancedLoggingMeasurementOutputs.Length;
				for (int index = 0; index < loggingMeasurementOutputCount; index++)
				{
					MeasurementOutput currentMeasurementOutput = this.enhancedLoggingMeasurementOutputs[index];
					currentMeasurementOutput.Undefined();
				}
				if (this.reportLoggingDisplayBuffer != null)
				{
					this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Open recording named localname
		/// Update measurementOutput saveSignal
		/// </summary>
		public override bool LoadRecordings(IPersistentDataProject project)
		{
			// Freeze mode is switched on before any recordings are opened for playback.
			this.setupParameters["FreezeMode"].ValueBoolean = true;

			if (MeasurementMachineBase.traceParameterUsage.TraceInfo == true)
			{
				TraceOutputParameterUsage("LoadRecordings Start");
			}

			IStorageFolder storageFolder = project.StorageFolder;

			// Initialize current measurement output savesignal to null to be sure load is OK
			// Depending on stored results not all signals are initialized from loaded recordings
            int outputParameterCount = this.outputParameters.Count;
            for (int index = 0; index < outputParameterCount; index++)
            {
                UserObject userObject = this.outputParameters[index].UserObject as UserObject;
                if (userObject != null)
                {
                    MeasurementOutput measurementOutput = userObject.MeasurementOutput as MeasurementOutput;
                    if (measurementOutput != null)
                    {
                        measurementOutput.SaveSignal = null;
                    }
                }
            }

			// The fast logging open result is ignored, and loadResult is overwritten by the period
			// result. The method's return therefore reflects only whether the period recording
			// opened.
			this.OpenTheFastLoggingRecording(storageFolder, out this.openFastLoggingRecording[this.currentFastLoggingRecording]);
			bool loadResult = this.OpenTheLoggingRecording(storageFolder, out this.openLoggingRecording[this.currentLoggingRecording]);
			loadResult = this.OpenThePeriodLoggingRecording(storageFolder, out this.openReportLoggingRecording[this.currentReportLoggingRecording]);
			OpenMarkerFile(project, "MarkerFile.dat");

			// Replaces the current profile annotation container with one backed by this project's
			// "ProfileAnnotations" store.
			this.templateModel.ProfileAnnotationContainers[this.templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer(project, "ProfileAnnotations", 0);

			long beginTime;
			long endTime;

			// Assumes the logging recording opened. GetTimes is called on it without a null check.
			this.openLoggingRecording[this.currentLoggingRecording].GetTimes(out beginTime, out endTime);

			// Example: a StartTime of 10:00:00 with beginTime equal to 5 s gives a first timestamp
			// of 10:00:05.
			DateTime firstMeasurementOutcomeTimestamp = this.openLoggingRecording[this.currentLoggingRecording].StartTime + new BKTimeSpan(beginTime).TimeSpan;

			// Go back to beginning
			this.loadLoggingTimeBegin = DateTime.MinValue;
			this.loadLoggingTimeEnd = DateTime.MaxValue;

			this.loadFastLoggingTimeBegin = DateTime.MinValue;
			this.loadFastLoggingTimeEnd = DateTime.MaxValue;

			this.loadReportTimeBegin = DateTime.MinValue;
			this.loadReportTimeEnd = DateTime.MaxValue;

			this.loadCurrentLoggingTime = firstMeasurementOutcomeTimestamp;
			this.loadCurrentFastLoggingTime = firstMeasurementOutcomeTimestamp;

			this.freezeTime = DateTime.MinValue;

			// The time zone and the local-time flag are copied from the stored StartDateTime
			// output, so the cursor is shown in the measurement's own zone.
			IParameter startDateTimeParameter = this.outputParameters["StartDateTime"];
			BKTimeZone timeZone = ((DateTimeZone)startDateTimeParameter.Value).TimeZone;
			bool localTime = (bool)startDateTimeParameter.ValueBoolean;

			this.setupParameters["CurrentLoggingTime-Set"].Value = new DateTimeZone(firstMeasurementOutcomeTimestamp, timeZone, localTime);

			// For the Total result group, the cursor is set to the measurement start time instead
			// of the first logged sample.
			if (this.resultSelector == OutputParameterGroupIndex.Total)
			{
				this.setupParameters["CurrentLoggingTime-Set"].Value = this.outputParameters["StartDateTime"].Value;
			}

			if (MeasurementMachineBase.traceParameterUsage.TraceInfo == true)
			{
				TraceOutputParameterUsage("LoadRecordings End");
			}

			return loadResult;
		}


		/// <summary>
		/// Open recordings during a calibration run, so that results of all CICs can be stored
		/// </summary>
		public override void OpenRecordings()
		{
			// Unlike LoadRecordings, this uses the current project and ignores every open result.
			// It also leaves freeze mode and the time cursors untouched.
			IStorageFolder storageFolder = ((IModel)this.model).CurrentProject.StorageFolder;
			this.OpenTheFastLoggingRecording(storageFolder, out this.openFastLoggingRecording[this.currentFastLoggingRecording]);
			this.OpenTheLoggingRecording(storageFolder, out this.openLoggingRecording[this.currentLoggingRecording]);
			this.OpenThePeriodLoggingRecording(storageFolder, out this.openReportLoggingRecording[this.currentReportLoggingRecording]);

			OpenMarkerFile(((IModel)this.model).CurrentProject, "MarkerFile.dat");
			this.templateModel.ProfileAnnotationContainers[this.templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer(((IModel)this.model).CurrentProject, "ProfileAnnotations", 0);
		}

		/// <summary>
		/// Sums the load of all five buffers, and reports 0 if any of them is missing. Example: 0.1
		/// + 0.2 + 0.05 + 0.05 + 0.1 = 0.5.
		/// </summary>
		public override float DisplayBufferCpuInstantaneousLoad
		{
			get
			{
				if (this.slowDisplayBuffer != null && this.fastDisplayBuffer != null &&
				this.loggingDisplayBuffer != null && this.fastLoggingDisplayBuffer != null && this.reportLoggingDisplayBuffer != null)
				{
					return this.slowDisplayBuffer.CpuInstantaneousLoad + this.fastDisplayBuffer.CpuInstantaneousLoad +
						this.loggingDisplayBuffer.CpuInstantaneousLoad + this.fastLoggingDisplayBuffer.CpuInstantaneousLoad + this.reportLoggingDisplayBuffer.CpuInstantaneousLoad;
				}
				else
				{
					return 0.0f;
				}
			}
		}

	
		#endregion
	}
}
