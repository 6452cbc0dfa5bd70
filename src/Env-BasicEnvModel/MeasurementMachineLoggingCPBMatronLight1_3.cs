/*
 * Sets up a logging measurement machine for a light CPB frontend that measures only in third
 * octaves. It also defines a subclass for when measurements are unsupported, whose operations do
 * nothing and report neutral values. Setup is narrowed first: the bandwidth is pinned to third
 * octaves and guarded by a before-change handler, and the trigger input and sound recording value
 * lists are trimmed by index. Creation then runs in steps. Function blocks and display buffers are
 * built and wired to element 1 of the frontend outputs, and display buffers are wired to the
 * function blocks, with logging and non-logging CPB max/min and Leq blocks kept on separate paths.
 * Frontend commands are passed to blocks, watchdog and display buffers in a fixed order.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region MeasurementMachine

    /// <summary>
    /// The CPB/Matron measurement machine for light frontend.
    /// </summary>
    internal class MeasurementMachineLoggingCPBMatronLight1_3 : MeasurementMachineLoggingCPB
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model using this MeasurementMachine.</param>
        /// <param name="templateModel">The template model using this MeasurementMachine.</param>
        /// <param name="outputParameters">The MeasurementMachine template parameters.</param>
        /// <param name="measurementsSupported">True if the current CPU supports measurements.</param>
        public MeasurementMachineLoggingCPBMatronLight1_3(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }
        #endregion

        #region MeasurementMachine overridden methods/properties

        /// <summary>
        /// Disconnects parameter change event handlers.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            // Detaching is left to the shared internal helper, in the same way that
            // InitializeExtraSetupParameterEvents attaches through its internal helper.
            InternalDisconnectSetupParameterEventHandlers();
        }

        /// <summary>
        /// Event handler for CpbBandwidth parameter before change events.
        /// </summary>
        /// <param name="sender">The sender object (not used).</param>
        /// <param name="eventArgs">The event parameters for this event.</param>
        protected override void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // Events whose sender is not an IParameter are ignored, and the change goes through
            // unchecked.
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            // Only changes to the value are checked; other parts of the parameter change without a
            // check.
            ParameterChange change = eventArgs.Part;
            if (change != ParameterChange.Value)
                return;
            // Any DSPCpbBandwidth other than ThirdOctaves is refused by setting Fail, so the
            // parameter stays at the value InitializeExtraSetupParameters pins.
            DSPCpbBandwidth newValue = (DSPCpbBandwidth)eventArgs.NewValue;
            // Can not set bandwidth
            if (newValue != DSPCpbBandwidth.ThirdOctaves)
                eventArgs.Fail = true;
        }

        /// <summary>
        /// Event handler for ExtendedLowFrequency parameter before change events.
        /// </summary>
        /// <param name="sender">The sender object (not used).</param>
        /// <param name="eventArgs">The event parameters for this event.</param>
        protected override void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange change = eventArgs.Part;
            if (change != ParameterChange.Value)
                return;
            // Turning the option on is always refused. Turning it off needs the setup change to be
            // confirmed: when confirmed, ActionsBeforeChange runs before the new value takes
            // effect, and otherwise the change fails. In the no-measurement subclass,
            // ConfirmChange returns true and ActionsBeforeChange is empty, so turning it off
            // always goes through there.
            bool newValue = (bool)eventArgs.NewValue;
            if (newValue)
                eventArgs.Fail = true;
            else if (ConfirmChange(ConfirmedChange.Setup))
                ActionsBeforeChange();
            else
                eventArgs.Fail = true;
        }


        /// <summary>
        /// Initializes trigger input setup parameters.
        /// </summary>
        protected override void InitializeTriggerInputSetupParameters()
        {
            // The list is trimmed only when measurements are supported; otherwise the full list
            // stays and only the enable state and value below are set.
            if (measurementsSupported)
            {
                IParameter parameter = setupParameters["TriggerInputType"];
                // Records are removed from the highest index down, so each index still names the
                // record at that position in the untrimmed list. Indices 4, 3, 2 and 0 go, leaving
                // the record that was at index 1 and any that were beyond 4.
                ValueDomainListRecord record = parameter.List[4];
                parameter.List.Remove(record);
                record = parameter.List[3];
                parameter.List.Remove(record);
                record = parameter.List[2];
                parameter.List.Remove(record);
                record = parameter.List[0];
                parameter.List.Remove(record);
            }
            // Enabled and set to VoltageLevel in both cases, so the value is defined even when the
            // list was left whole.
            setupParameters["TriggerInputType"].Enabled = true;
            setupParameters["TriggerInputType"].Value = TriggerInputType.VoltageLevel;
        }

        /// <summary>
        /// Adjust the sound recording valud domain to show correct sound recording modes
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter parameter = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord record = null;
            // The post-recording offset of the sound recording block is set to 1 each time the
            // mode list is adjusted.
            soundRecordingBlock.PostRecordingOffset = 1;
            // As with the trigger list, removal runs from high to low index so that every index
            // refers to the untrimmed list. Indices 9, 8, 7, 6, 5, 3, 2 and 1 go, keeping the
            // records that were at 0 and 4 and any that were after 9.
            record = parameter.List[9];
            parameter.List.Remove(record);		// Leq30min SIL3
            record = parameter.List[8];
            parameter.List.Remove(record);		// Leq15min SIL3
            record = parameter.List[7];
            parameter.List.Remove(record);		// Leq30min PSIL
            record = parameter.List[6];
            parameter.List.Remove(record);		// Leq15min PSIL
            record = parameter.List[5];
            parameter.List.Remove(record);		// Leq30min SIL
            record = parameter.List[3];
            parameter.List.Remove(record);		// Leq30min A
            record = parameter.List[2];
            parameter.List.Remove(record);		// Leq15min A
            record = parameter.List[1];
            parameter.List.Remove(record);		// Leq10s A
            // TriggerInput, the mode left at index 4, is forced so the value never points at a
            // removed mode.
            parameter.Value = SoundRecordingMode.TriggerInput;
            // Only the first record whose value is 5 is removed, and the loop stops at once,
            // because removing while iterating shifts the later indices. If no record has that
            // value, the list is left as it is.
            parameter = setupParameters["SoundRecordingFrequencyWeighting"];
            for (int i = 0; i < parameter.List.Count; i++)
            {
                if ((int)parameter.List[i].Value == 5) // SILDB0
                {
                    record = parameter.List[i];
                    parameter.List.Remove(record);
                    break;
                }
            }
        }
        #region TaiSIL stuff
        /// <summary>
        /// Returns a list of the valid SetFrequency values for a TaiSIL measurement.
        /// </summary>
        /// <returns>The SetFrequency value list.</returns>
        protected override String[] TaiSILSetFrequencyList()
        {
            CpbBandwidth bandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
            // Always returns the light third-octave list, which matches the bandwidth pinned to
            // ThirdOctaves in InitializeExtraSetupParameters.
            return CPBParameterGroup.LightThirdFrequencyList;
        }
        #endregion
        #endregion
        #region IMeasurementMachine methods/properties

        #region Setup parameters

        /// <summary>
        /// Initializes the SetupParameters database with the parameters affected by the CPB measurement machine.
        /// </summary>
        public override void InitializeExtraSetupParameters()
        {
            // The bandwidth is fixed at ThirdOctaves and made disabled and inactive before the
            // shared initialization runs, in line with CpbBandwidthBeforeChangeHandler, which
            // refuses any other value.
            setupParameters["CPBBandwidth"].Value = DSPCpbBandwidth.ThirdOctaves;
            setupParameters["CPBBandwidth"].Enabled = false;
            setupParameters["CPBBandwidth"].Active = false;
            InternalInitializeExtraSetupParameters();
        }

        /// <summary>
        /// Initializes the extra SetupParameters database with the parameters affected by the CPB measurement machine.
        /// </summary>
        public override void InitializeExtraSetupParameterEvents()
        {
            InternalInitializeExtraSetupParameterEvents();
        }
        #endregion

        #region Outputs

        /// <summary>
        /// Creates set of MeasurementOutputs.
        /// </summary>
        /// <remarks>
        /// Creates MeasurementOutputs from Light frontends.
        /// </remarks>
        /// <param name="measurementsSupported">True if the current CPU supports measurements.</param>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {

            // Each of the four output sets comes from its display buffer type's static factory and
            // is handed to the buffer only if the buffer already exists. When this runs before
            // CreateDisplayBuffers, as in the no-measurement subclass's Initialize, only the
            // output fields are set.
            slowMeasurementOutputs = (MeasurementOutput[])LoggingCPBLightSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (slowDisplayBuffer != null)
                slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
            fastMeasurementOutputs = (MeasurementOutput[])CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastDisplayBuffer != null)
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
            loggingMeasurementOutputs = (MeasurementOutput[])LoggingCPBLightDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;
            fastLoggingMeasurementOutputs = (MeasurementOutput[])FastLoggingDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastLoggingDisplayBuffer != null)
                fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;

            FreqWeight cpbFreqWeight;
            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;
            // With measurements supported, the weightings come from the frontend settings.
            // Otherwise fixed AC broadband and Z peak and CPB weightings are used, and the
            // frontend is not read.
            if (measurementsSupported)
            {
                broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = frontend.Settings.PeakFreqWeight;
                cpbFreqWeight = frontend.Settings.CpbFreqWeight;
            }
            else
            {
                broadBandFreqWeight = BroadBandFreqWeight.AC;
                peakFreqWeight = FreqWeight.Z;
                cpbFreqWeight = FreqWeight.Z;
            }
            // The slow, fast and logging outputs get broadband, peak and CPB weightings; the fast
            // logging outputs get only the broadband weighting.
            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, loggingMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
        }
        #endregion

        #region Measurement functions

        /// <summary>
        /// Create DisplayBuffers.
        /// </summary>
        protected override void CreateDisplayBuffers()
        {
            CreateCPBLoggingLightDisplayBuffers();
        }

        /// <summary>
        /// Creates DisplayBuffers.
        /// </summary>
        protected void CreateCPBLoggingLightDisplayBuffers()
        {
            // The slow and both logging buffers receive the frontend, and only the slow buffer
            // also receives the template model; the fast buffer gets neither.
            slowDisplayBuffer = new LoggingCPBLightSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
            fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
            loggingDisplayBuffer = new LoggingCPBLightDisplayBuffer(this, model, frontend, outputParameters);
            fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this, model, frontend, outputParameters);
        }

        /// <summary>
        /// Creates FunctionBlocks.
        /// </summary>
        protected override void CreateFunctionBlocks()
        {
            // Order matters: CreateLoggingCPBLightFunctionBlocks sets the weighting on
            // leqAveragerCpb, so CreateCPBLightFunctionBlocks must run first to create that
            // averager.
            CreateSLMFunctionBlocks();
            SetupSLMFunctionBlocks();
            CreateCPBLightFunctionBlocks();
            CreateLoggingSLMFunctionBlocks();
            CreateLoggingInternalTriggerLevel();
            CreateLoggingCPBLightFunctionBlocks();
        }

        protected void CreateCPBLightFunctionBlocks()
        {
            // The non-logging CPB blocks ignore back-erase, and this averager has Total set, which
            // the logging averager does not.
            maxMinCpb = new MaxMinCpb();
            leqAveragerCpb = new LeqAveragerCpb();
            leqAveragerCpb.IgnoreBackErase = true;
            leqAveragerCpb.Total = true;
            maxMinCpb.IgnoreBackErase = true;
        }

        protected void CreateLoggingCPBLightFunctionBlocks()
        {
            // The logging CPB blocks are separate instances from the non-logging ones, so the two
            // sets accumulate independently; both logging blocks ignore back-erase.
            maxMinCpbLogging = new MaxMinCpb();
            leqAveragerCpbLogging = new LeqAveragerCpb();
            maxMinCpbLogging.IgnoreBackErase = true;
            leqAveragerCpbLogging.IgnoreBackErase = true;
            // Both averagers take the CPB weighting from the frontend settings, so the frontend
            // must exist at this point. The connect methods set the same weighting again when
            // wiring.
            leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
            leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
        }

        protected override void ConnectDisplayBuffersToFrontend()
        {
            ConnectCPBLoggingLightDisplayBuffersToFrontend();
        }
        protected void ConnectCPBLoggingLightDisplayBuffersToFrontend()
        {
            // The frontend outputs are cast to OutputsCPB, which throws InvalidCastException for
            // any other type. Every input below takes element 1 of the output arrays.
            OutputsCPB loggingCPBOutputs = (OutputsCPB)frontend.Outputs;
            CPBFastDisplayBuffer cpbFast = (CPBFastDisplayBuffer)fastDisplayBuffer;
            // The fast buffer gets the broadband and CPB instantaneous levels.
            cpbFast.LinstInput = loggingCPBOutputs.LInstOutput[1];
            cpbFast.LCPBinstInput = loggingCPBOutputs.CpbLInstOutput[1];

            // The fast logging buffer gets the instantaneous, 100 ms Leq and 100 ms overload
            // outputs.
            fastLoggingDisplayBuffer.Linst100msInput = loggingCPBOutputs.LInstOutput[1];
            fastLoggingDisplayBuffer.Leq100msInput = loggingCPBOutputs.Leq100msOutput[1];
            fastLoggingDisplayBuffer.OverloadInput = loggingCPBOutputs.Overload100msOutput[1];

            LoggingCPBLightSlowDisplayBuffer loggingCpbDisplayBuffer = (LoggingCPBLightSlowDisplayBuffer)slowDisplayBuffer;
            // The slow buffer gets the peak, instantaneous and max outputs; the logging buffer
            // below gets the same instantaneous and max outputs, but no peak.
            loggingCpbDisplayBuffer.Lpeak1sInput = loggingCPBOutputs.LpkOutput[1];
            loggingCpbDisplayBuffer.LinstInput = loggingCPBOutputs.LInstOutput[1];
            loggingCpbDisplayBuffer.LsplInput = loggingCPBOutputs.LMaxOutput[1];

            loggingDisplayBuffer.LinstInput = loggingCPBOutputs.LInstOutput[1];
            loggingDisplayBuffer.LsplInput = loggingCPBOutputs.LMaxOutput[1];
        }

        protected override void ConnectFunctionBlocksToFrontend()
        {
            // SLM blocks are connected before the CIC setup steps, and the CPB light blocks before
            // their logging counterparts, following the same sequence as CreateFunctionBlocks.
            ConnectSLMFunctionBlocksToFrontend();
            SetupCICSLMFunctionBlocks();						// Handle CICSound if LAeqLogging
            SetupCICInternalTriggerLevel();				// Handle CICSound in the case of internalTriggerLevel
            ConnectCPBLightFunctionBlocksToFrontend();
            ConnectSLMLoggingFunctionBlocksToFrontend();
            ConnectLoggingInternalTriggerLevelToFrontend();
            ConnectCPBLoggingLightFunctionBlocksToFrontend();
        }

        protected void ConnectCPBLightFunctionBlocksToFrontend()
        {
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;
            // The non-logging CPB blocks read element 1 of the CPB max, min and Leq outputs, and
            // only they receive the calibration's automatic CIC running state.
            maxMinCpb.CpbMaxInput = outputsCPB.CpbMaxOutput[1];
            maxMinCpb.CpbMinInput = outputsCPB.CpbMinOutput[1];
            leqAveragerCpb.LeqCpbInput = outputsCPB.CpbLeqOutput[1];
            leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
            maxMinCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
            leqAveragerCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
        }
        protected void ConnectCPBLoggingLightFunctionBlocksToFrontend()
        {
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;

            // The logging blocks read the same frontend outputs as the non-logging ones, so both
            // sets see the same input and differ in set-up and in which commands reach them.
            maxMinCpbLogging.CpbMaxInput = outputsCPB.CpbMaxOutput[1];
            maxMinCpbLogging.CpbMinInput = outputsCPB.CpbMinOutput[1];
            leqAveragerCpbLogging.LeqCpbInput = outputsCPB.CpbLeqOutput[1];
            leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
        }

        protected override void ConnectDisplayBuffersToFunctionBlocks()
        {
            // The slow buffer is fed from the non-logging CPB blocks and the logging buffer from
            // the logging ones, keeping the two averaging paths apart.
            ConnectSLMDisplayBuffersToFunctionBlocks();
            ConnectCPBLightDisplayBuffersToFunctionBlocks();
            ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
            ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks();
        }
        protected void ConnectCPBLightDisplayBuffersToFunctionBlocks()
        {
            // Every Leq output of the non-logging averager, including SIL, PSIL, SIL3 and TaiSIL,
            // feeds the slow buffer alongside max and min.
            LoggingCPBLightSlowDisplayBuffer cpbLightSlow = (LoggingCPBLightSlowDisplayBuffer)slowDisplayBuffer;
            cpbLightSlow.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
            cpbLightSlow.LminCpbInput = maxMinCpb.CpbMinOutput;
            cpbLightSlow.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
            cpbLightSlow.LeqSILInput = leqAveragerCpb.LeqSILOutput;
            cpbLightSlow.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
            cpbLightSlow.LeqSIL3Input = leqAveragerCpb.LeqSIL3Output;
            cpbLightSlow.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;
        }
        protected void ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks()
        {
            // The logging buffer is cast to LoggingCPBLightDisplayBuffer and fed only from the
            // logging blocks.
            LoggingCPBLightDisplayBuffer cpbLight = (LoggingCPBLightDisplayBuffer)loggingDisplayBuffer;
            cpbLight.LmaxCpbInput = maxMinCpbLogging.CpbMaxOutput;
            cpbLight.LminCpbInput = maxMinCpbLogging.CpbMinOutput;
            cpbLight.LeqCpbInput = leqAveragerCpbLogging.LeqCpbOutput;
            cpbLight.LeqSILInput = leqAveragerCpbLogging.LeqSILOutput;
            cpbLight.LeqPSILInput = leqAveragerCpbLogging.LeqPSILOutput;
            cpbLight.LeqSIL3Input = leqAveragerCpbLogging.LeqSIL3Output;
            cpbLight.LeqTaiSILInput = leqAveragerCpbLogging.LeqTaiSILOutput;
        }
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // Calibration and the logging blocks receive every command except None, Reset
            // included.
            if (commandType != CommandType.None)
            {
                calibration.CommandHandler(commandType, data);
                taktMaxLogging.CommandHandler(commandType, data);
                maxMinPeakLogging.CommandHandler(commandType, data);
                leqAveragerLogging.CommandHandler(commandType, data);
                statisticsLogging.CommandHandler(commandType, data);
                maxMinCpbLogging.CommandHandler(commandType, data);
                leqAveragerCpbLogging.CommandHandler(commandType, data);
                leqDifferencesLogging.CommandHandler(commandType, data);
                weatherAveragerLogging.CommandHandler(commandType, data);
            }
            // NB! watchdog must be before displayBuffer!
            if (watchdog != null)
                watchdog.CommandHandler(commandType, data);
            // The non-logging blocks receive every command except None and Reset, so a Reset
            // reaches the logging blocks but leaves these untouched.
            switch (commandType)
            {
                case CommandType.None:
                    break;
                case CommandType.Reset:
                    break;
                default:
                    taktMax.CommandHandler(commandType, data);
                    maxMinPeak.CommandHandler(commandType, data);
                    leqAverager.CommandHandler(commandType, data);
                    movingLAeq.CommandHandler(commandType, data);
                    gpsData.CommandHandler(commandType, data);
                    statistics.CommandHandler(commandType, data);
                    maxMinCpb.CommandHandler(commandType, data);
                    leqAveragerCpb.CommandHandler(commandType, data);
                    leqDifferences.CommandHandler(commandType, data);
                    internalLevelTrigger.CommandHandler(commandType, data);
                    soundRecordingBlock.CommandHandler(commandType, data);
                    loggingOverview.CommandHandler(commandType, data);
                    weatherAverager.CommandHandler(commandType, data);
                    break;
            }

            // All four display buffers receive every command, None included, after the function
            // blocks and watchdog have handled it.
            loggingDisplayBuffer.CommandHandler(commandType, data);
            fastLoggingDisplayBuffer.CommandHandler(commandType, data);
            fastDisplayBuffer.CommandHandler(commandType, data);
            slowDisplayBuffer.CommandHandler(commandType, data);
            if (commandType == CommandType.BackErase)
			{
                // After a back-erase, both load windows are widened to the full DateTime range,
                // the fast logging time is marked dirty and the freeze time is cleared.
                loadLoggingTimeBegin = System.DateTime.MinValue;
                loadLoggingTimeEnd = System.DateTime.MaxValue;
                loadFastLoggingTimeBegin = System.DateTime.MinValue;
                loadFastLoggingTimeEnd = System.DateTime.MaxValue;
				currentFastLoggingTimeDirty = true;
				freezeTime = System.DateTime.MinValue;
			}
			if (commandType == CommandType.Start)
			{
				// On Start, the first and second CIC parameters are reset only when the slow
				// buffer is not suspending updates; the LAeq dT result is reset on every Start.
				if (!slowDisplayBuffer.SuspendUpdate)
				{
					ResetCICParameters("First");
					ResetCICParameters("Second");
				}
				ResetLAeqdTResult();
			}
        }
        #endregion
        #endregion
    }


    /// <summary>
    /// Passes false to the base constructor, so the trigger input list is not trimmed and outputs
    /// use fixed weightings. Every operation here does nothing and returns a neutral result.
    /// </summary>
    internal class NoMeasurementMachineLoggingCPBMatronLight1_3 :
        MeasurementMachineLoggingCPBMatronLight1_3,
        IMeasurementMachine
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model using this MeasurementMachine.</param>
        /// <param name="templateModel">The template model using this MeasurementMachine.</param>
        /// <param name="outputParameters">The MeasurementMachine template parameters.</param>
        public NoMeasurementMachineLoggingCPBMatronLight1_3(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }
        #endregion
        #region IMeasurementMachine Members

        /// <summary>
        /// Reports that nothing is blocked from storing, nothing is stored and no CPU load exists.
        /// </summary>
        public override bool CantStore
        {
            get
            {
                return false;
            }
        }

        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override string FrontendName
        {
            get
            {
                return "No frontend";
            }
        }

        public override bool HasStored
        {
            get
            {
                return false;
            }
        }

        public override void Initialize()
        {
            // Outputs are built with measurements off before base initialization, so the fixed
            // weightings are used and the frontend settings are not read.
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Passes straight to the base implementation, which attaches outputs only to buffers
            // that already exist.
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// Measurement, storage and calibration commands all do nothing.
        /// </summary>
        public override void BackErase()
        {
        }

        public override void DataStored()
        {
        }

        public override void DataNotStored()
        {
        }

        public override void PauseContinue()
        {
        }

        public override void ReInitialize(bool suspend)
        {
        }

        public override void Reset()
        {
        }

        public override void Start()
        {
        }

        public override void StartUp()
        {
        }

        public override void Stop()
        {
        }

        public override void Store()
        {
        }

        public override void StartCalibration()
        {
        }

        public override void ContinueCalibration()
        {
        }

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// Always reads false and ignores writes.
        /// </summary>
        public override bool TestSignal
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override bool ConfirmChange(ConfirmedChange change)
        {
            // Every change is confirmed, so ExtendedLowFrequencyBeforeChangeHandler lets turning
            // the option off through without asking.
            return true;
        }

        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // No annotations are created; callers get null.
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        #endregion

        #region MeasurementMachine overriden methods/properties

        /// <summary>
        /// The before and after change hooks do nothing.
        /// </summary>
        protected override void ActionsBeforeChange()
        {
        }

        protected override void ActionsAfterChange()
        {
        }

        /// <summary>
        /// Never reports long measuring, never allows preset time and never asks for a setup change
        /// warning.
        /// </summary>
        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false;
        }

        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        {
        }
        #endregion
    }
    #endregion
}
