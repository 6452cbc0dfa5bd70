/*
 * Builds, wires and tears down the signal graph of a sound level meter that adds report logging on
 * top of CPB logging. It creates SLM and CPB accumulator blocks, four internal level triggers
 * merged through one switch, a timer trigger, a CIC check, alarms and a report display buffer.
 * Wiring runs in fixed stages: create the blocks, feed them from the frontend's channel 1 outputs,
 * chain them to each other, then attach them to the display buffers. Most stages call the plain
 * SLM, CPB and logging variants first, since later stages read fields those calls fill in. Setup
 * parameter handlers are attached during initialization and detached by the Disconnect methods,
 * and Dispose releases the held blocks, alarms and buffers.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Sound Level Meter, Extended modules, data logging, CPB.
    /// BLTosiDOC_Generic_SLM_Extended_Modules_Logging_CPB
    /// </summary>
    partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
    {
        /// <summary>
        /// Disconnects the setup parameter event handlers
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            // Each removal builds a new delegate, but C# delegate removal matches by target and
            // method, so it detaches the instance subscribed earlier. Removing a handler that was
            // never attached does nothing. Keep every line here paired with a matching
            // subscription, or a handler will stay attached after disconnection.
            setupParameters["LoggingPeriodTimespan-Report"].AfterChange -= new ParameterEventHandler(LoggingPeriodTimespanNamePeriodAfterChangeHandler);
            setupParameters["LoggingPeriodTimespan-Report"].BeforeChange -= new ParameterBeforeChangeEventHandler(LoggingPeriodTimespanNamePeriodBeforeChangeHandler);

            setupParameters["SaveLoggedDataAt"].AfterChange -= new ParameterEventHandler(SaveLoggedDataAtNameAfterChangeHandler);
            setupParameters["SaveLoggedDataAt"].BeforeChange -= new ParameterBeforeChangeEventHandler(SaveLoggedDataAtNameBeforeChangeHandler);

            setupParameters["ContinuousLogging"].BeforeChange -= new ParameterBeforeChangeEventHandler(ContinuousLoggingBeforeChangeHandler);


            // These five parameters each get a BeforeChange and an AfterChange handler; the
            // BeforeChange removals are grouped first, then the AfterChange ones.
            setupParameters["DayStartHour"].BeforeChange -= new ParameterBeforeChangeEventHandler(DayStartHourBeforeChangeHandler);
            setupParameters["EveningStartHour"].BeforeChange -= new ParameterBeforeChangeEventHandler(EveningStartHourBeforeChangeHandler);
            setupParameters["NightStartHour"].BeforeChange -= new ParameterBeforeChangeEventHandler(NightStartHourBeforeChangeHandler);
            setupParameters["EveningPenalty"].BeforeChange -= new ParameterBeforeChangeEventHandler(EveningPenaltyBeforeChangeHandler);
            setupParameters["NightPenalty"].BeforeChange -= new ParameterBeforeChangeEventHandler(NightPenaltyBeforeChangeHandler);

            setupParameters["DayStartHour"].AfterChange -= new ParameterEventHandler(DayStartHourAfterChangeHandler);
            setupParameters["EveningStartHour"].AfterChange -= new ParameterEventHandler(EveningStartHourAfterChangeHandler);
            setupParameters["NightStartHour"].AfterChange -= new ParameterEventHandler(NightStartHourAfterChangeHandler);
            setupParameters["EveningPenalty"].AfterChange -= new ParameterEventHandler(EveningPenaltyAfterChangeHandler);
            setupParameters["NightPenalty"].AfterChange -= new ParameterEventHandler(NightPenaltyAfterChangeHandler);

            // These three removals undo the subscriptions made in
            // InitializeExtraSetupParameterEvents at the end of this class.
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].AfterChange -= new ParameterEventHandler(StatisticsCpbEnhancedLoggingSelectorAfterChangeHandler);
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].BeforeChange -= new ParameterBeforeChangeEventHandler(StatisticsCpbEnhancedLoggingSelectorBeforeChangeHandler);

            setupParameters["UserInterfaceLock"].AfterChange -= new ParameterEventHandler(UserInterfaceLockAfterChangeHandler);

            setupParameters["TimerTriggerPeriod"].AfterChange -= new ParameterEventHandler(TimerTriggerPeriodAfterChangeHandler);
            setupParameters["TimerTriggerPeriod"].BeforeChange -= new ParameterBeforeChangeEventHandler(TimerTriggerPeriodBeforeChangeHandler);

            setupParameters["TimerTriggerSyncWithClock"].AfterChange -= new ParameterEventHandler(TimerTriggerSyncWithClockAfterChangeHandler);
            setupParameters["TimerTriggerSyncWithClock"].BeforeChange -= new ParameterBeforeChangeEventHandler(TimerTriggerSyncWithClockBeforeChangeHandler);

            setupParameters["TimerTriggerEnable"].AfterChange -= new ParameterEventHandler(TimerTriggerEnableAfterChangeHandler);
            setupParameters["TimerTriggerEnable"].BeforeChange -= new ParameterBeforeChangeEventHandler(TimerTriggerEnableBeforeChangeHandler);

            setupParameters["TimerTriggerDuration"].AfterChange -= new ParameterEventHandler(TimerTriggerDurationAfterChangeHandler);
            setupParameters["TimerTriggerDuration"].BeforeChange -= new ParameterBeforeChangeEventHandler(TimerTriggerDurationBeforeChangeHandler);

            // The four check parameters share one AfterChange handler and one BeforeChange
            // handler. DailyCIC has its own AfterChange handler and shares only the BeforeChange
            // handler. Each shared handler is removed once per parameter, because each parameter's
            // event holds its own subscription.
            setupParameters["DailyCIC"].AfterChange -= new ParameterEventHandler(DailyCICAfterChangeHandler);
            setupParameters["DailyCIC"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["FirstCheck"].AfterChange -= new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["FirstCheck"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["SecondCheck"].AfterChange -= new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["SecondCheck"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["ThirdCheck"].AfterChange -= new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["ThirdCheck"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["FourthCheck"].AfterChange -= new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["FourthCheck"].BeforeChange -= new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);

            // The base removes its own handlers only after this class has removed the
            // enhanced-logging ones.
            base.DisconnectSetupParameterEventHandlers();
        }

        /// <summary>
        /// Disconnects the Internal Level Trigger setup parameter event handlers
        /// </summary>
        public override void DisconnectInternalLevelTriggerSetupParameterEventHandlers()
        {
            // The loop bound of 4 matches the size of the internalLevelTriggerEnhanced array
            // created in CreateEnhancedLoggingSLMFunctionBlocks.
            for (int index = 0; index < 4; index++)
            {
                // The first trigger's parameters carry no suffix, so the keys are, for example,
                // "ILTrigger", "ILTrigger1", "ILTrigger2" and "ILTrigger3". A missing key fails at
                // the dictionary lookup, not at the removal.
                string triggerNumber = (index == 0) ? "" : index.ToString();

                // For each of the four triggers, ten parameters are handled, each with an
                // AfterChange and a BeforeChange handler. All triggers share the same handler
                // methods, so the handlers themselves must tell the triggers apart.
                setupParameters["ILTrigger" + triggerNumber].AfterChange -= new ParameterEventHandler(ILTriggerEnhancedAfterChangeHandler);
                setupParameters["ILTrigger" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(ILTriggersBeforeChangeHandler);

                setupParameters["StartTime" + triggerNumber].AfterChange -= new ParameterEventHandler(StartTimesAfterChangeHandler);
                setupParameters["StartTime" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StartTimesBeforeChangeHandler);

                setupParameters["StopTime" + triggerNumber].AfterChange -= new ParameterEventHandler(StopTimesAfterChangeHandler);
                setupParameters["StopTime" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StopTimesBeforeChangeHandler);

                setupParameters["HoldOffTime" + triggerNumber].AfterChange -= new ParameterEventHandler(HoldOffTimesAfterChangeHandler);
                setupParameters["HoldOffTime" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(HoldOffTimesBeforeChangeHandler);

                setupParameters["LevelSlope" + triggerNumber].AfterChange -= new ParameterEventHandler(LevelSlopesAfterChangeHandler);
                setupParameters["LevelSlope" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(LevelSlopesBeforeChangeHandler);

                setupParameters["StartLevel" + triggerNumber].AfterChange -= new ParameterEventHandler(StartLevelsAfterChangeHandler);
                setupParameters["StartLevel" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StartLevelsBeforeChangeHandler);

                setupParameters["StartDuration" + triggerNumber].AfterChange -= new ParameterEventHandler(StartDurationsAfterChangeHandler);
                setupParameters["StartDuration" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StartDurationsBeforeChangeHandler);

                setupParameters["StopLevel" + triggerNumber].AfterChange -= new ParameterEventHandler(StopLevelsAfterChangeHandler);
                setupParameters["StopLevel" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StopLevelsBeforeChangeHandler);

                setupParameters["StopDuration" + triggerNumber].AfterChange -= new ParameterEventHandler(StopDurationsAfterChangeHandler);
                setupParameters["StopDuration" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(StopDurationsBeforeChangeHandler);

                setupParameters["BBParameter" + triggerNumber].AfterChange -= new ParameterEventHandler(BBParametersAfterChangeHandler);
                setupParameters["BBParameter" + triggerNumber].BeforeChange -= new ParameterBeforeChangeEventHandler(BBParametersBeforeChangeHandler);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="PRIROLOR.BasicEnv.Application.BasicEnv.MeasurementMachineEnhancedLogging"/> object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag guards the whole body, including the call to the base, so a second
            // Dispose call skips all the work below.
            if (!this.disposed)
            {
                // Managed blocks are released only on the explicit disposing path; the base still
                // runs on both paths.
                if (disposing)
                {
                    // Each field is disposed and then set to null, so no other code in this class
                    // can use a released block.
                    if (maxMinPeakEnhancedLogging != null)
                    {
                        maxMinPeakEnhancedLogging.Dispose();
                        maxMinPeakEnhancedLogging = null;
                    }

                    if (taktMaxEnhancedLogging != null)
                    {
                        taktMaxEnhancedLogging.Dispose();
                        taktMaxEnhancedLogging = null;
                    }

                    if (leqAveragerEnhancedLogging != null)
                    {
                        leqAveragerEnhancedLogging.Dispose();
                        leqAveragerEnhancedLogging = null;
                    }

                    if (leqAveragerCpbEnhancedLogging != null)
                    {
                        leqAveragerCpbEnhancedLogging.Dispose();
                        leqAveragerCpbEnhancedLogging = null;
                    }

                    if (maxMinCpbEnhancedLogging != null)
                    {
                        maxMinCpbEnhancedLogging.Dispose();
                        maxMinCpbEnhancedLogging = null;
                    }

                    if (leqDifferencesEnhancedLogging != null)
                    {
                        leqDifferencesEnhancedLogging.Dispose();
                        leqDifferencesEnhancedLogging = null;
                    }

                    if (statisticsEnhancedLogging != null)
                    {
                        statisticsEnhancedLogging.Dispose();
                        statisticsEnhancedLogging = null;
                    }

                    if (statisticsEnhancedLoggingCpb != null)
                    {
                        statisticsEnhancedLoggingCpb.Dispose();
                        statisticsEnhancedLoggingCpb = null;
                    }


                    // The array itself is kept, but each of its four slots is disposed and
                    // cleared.
                    if (internalLevelTriggerEnhanced != null)
                    {
                        for (int channelIndex = 0; channelIndex < 4; channelIndex++)
                        {
                            internalLevelTriggerEnhanced[channelIndex].Dispose();
                            internalLevelTriggerEnhanced[channelIndex] = null;
                        }
                    }

                    // The switch is released after the triggers that feed its inputs.
                    if (internalLevelTriggerEnhancedSwitch != null)
                    {
                        internalLevelTriggerEnhancedSwitch.Dispose();
                        internalLevelTriggerEnhancedSwitch = null;
                    }

                    // This line runs only on the disposing path and detaches dummyHandler from the
                    // start date/time parameter.
                    paramStartDateTimeProfileReport.AfterChange -= new ParameterEventHandler(dummyHandler);

                    // The CIC check holds a reference to this machine, since it was created with
                    // this. It is released before ClosePeriodRecordings runs.
                    if (onTimeCICCheck != null)
                    {
                        onTimeCICCheck.Dispose();
                        onTimeCICCheck = null;
                    }

                    // Period recordings are closed before the report and CIC alarms are disposed.
                    ClosePeriodRecordings();

                    if (reportAlarm != null)
                    {
                        reportAlarm.Dispose();
                        reportAlarm = null;
                    }

                    if (thirdCICAlarm != null)
                    {
                        thirdCICAlarm.Dispose();
                        thirdCICAlarm = null;
                    }

                    if (fourthCICAlarm != null)
                    {
                        fourthCICAlarm.Dispose();
                        fourthCICAlarm = null;
                    }
                }
                // The base is disposed last, after this class has released everything it created
                // on top of it.
                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// The base buffers are released first, then the report logging buffer that this class
        /// adds. The field is nulled so a later call skips it.
        /// </summary>
        protected override void DisposeDisplayBuffers()
        {
            // Base display buffers must be disposed before the report buffer is released here.
            base.DisposeDisplayBuffers();

            if (reportLoggingDisplayBuffer != null)
            {
                reportLoggingDisplayBuffer.Dispose();
                reportLoggingDisplayBuffer = null;
            }
        }

        /// <summary>
        /// Base initialization runs first with false; the enhanced settings and setup parameters
        /// are applied afterwards.
        /// </summary>
        public override void Initialize(bool createFuntionBlocks)
        {
            // Base initialization runs before anything here, since the code below reads frontend
            // settings and setup parameters.
            base.Initialize(false);

            // When measurements are supported, total period logging is switched on with a log rate
            // of 60 × 60 × 24 = 86,400, computed in long arithmetic. The frontend settings must be
            // a SettingsEnhancedLogging, or the cast throws InvalidCastException.
            if (measurementsSupported)
            {
                ((SettingsEnhancedLogging)frontend.Settings).TotalPeriodLogging = true;
                ((SettingsEnhancedLogging)frontend.Settings).TotalPeriodLogRate = 60L * 60L * 24L;
            }
            // Handlers are attached first and parameter values are initialized second.
            InitializeEnhancedLoggingSetupParameterEvents();
            InitializeEnhancedLoggingSetupParameters();
        }

        /// <summary>
        /// This override does not call the base. All five display buffers this class uses are
        /// created by the helper below.
        /// </summary>
        protected override void CreateDisplayBuffers()
        {
            // Create CPB display buffers
            CreateCPBEnhancedLoggingDisplayBuffers();
        }

        /// <summary>
        /// Creates the CPB enhanced logging Display buffers.
        /// </summary>
        protected void CreateCPBEnhancedLoggingDisplayBuffers()
        {
            // The slow buffer is the enhanced CPB type, so later casts to
            // EnhancedLoggingCPBSlowDisplayBuffer depend on this line. It also receives
            // templateModel, which the other buffers do not.
            slowDisplayBuffer = new EnhancedLoggingCPBSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
            // The fast buffer is created as CPBFastDisplayBuffer;
            // ConnectCPBEnhancedLoggingDisplayBuffersToFrontend casts back to this type.
            fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
            loggingDisplayBuffer = new LoggingCPBDisplayBuffer(this, model, frontend, outputParameters);
            fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this, model, frontend, outputParameters);
            // The report logging buffer is the one addition over the plain CPB logging buffers.
            // DisposeDisplayBuffers releases it separately.
            reportLoggingDisplayBuffer = new ReportLoggingDisplayBuffer(this, model, frontend, outputParameters);
        }

        /// <summary>
        /// Creation order follows the layering: plain SLM, CPB and logging blocks first, enhanced
        /// blocks last. Later connect stages read fields from every layer, so each field must exist
        /// before connection starts.
        /// </summary>
        protected override void CreateFunctionBlocks()
        {
            // SLM
            CreateSLMFunctionBlocks();
            // SLM blocks are set up right after creation, before any CPB or logging block is
            // created.
            SetupSLMFunctionBlocks();

            // CPB
            CreateCPBFunctionBlocks();

            // Logging SLM
            CreateLoggingSLMFunctionBlocks();

            // Logging CPB
            CreateLoggingCPBFunctionBlocks();

            // Enhanced Logging SLM
            CreateEnhancedLoggingSLMFunctionBlocks();

            // Enhanced Logging CPB
            CreateEnhancedLoggingCPBFunctionBlocks();
        }

        /// <summary>
        /// Creates the enhanced logging SLM function blocks.
        /// </summary>
        protected void CreateEnhancedLoggingSLMFunctionBlocks()
        {
            // The max/min/peak and Leq averager blocks are bound to channel 1 and the frontend;
            // the remaining SLM blocks take no channel.
            maxMinPeakEnhancedLogging              = new MaxMinPeak(TChannels.Ch1, frontend);
            taktMaxEnhancedLogging                 = new TaktMax();
            leqAveragerEnhancedLogging             = new LeqAverager(TChannels.Ch1, frontend);
            statisticsEnhancedLogging              = new Statistics();
            leqDifferencesEnhancedLogging          = new LeqDifferences();
            // The weather averager reads from weatherHandler, so that field must already be set
            // when this method runs.
            weatherAveragerEnhancedLogging = new WeatherAverager(weatherHandler);

            // IgnoreBackErase is set to true on each of these blocks right after creation.
            maxMinPeakEnhancedLogging.IgnoreBackErase              = true;
            taktMaxEnhancedLogging.IgnoreBackErase                 = true;
            leqAveragerEnhancedLogging.IgnoreBackErase             = true;
            statisticsEnhancedLogging.IgnoreBackErase              = true;
            weatherAveragerEnhancedLogging.IgnoreBackErase         = true;

            // The timer trigger's output later drives the sound recording block's timer input.
            timerTrigger = new TimerTrigger(frontend);
            
            // The CIC check receives this machine as well as the frontend; Dispose releases it.
            onTimeCICCheck = new OnTimeCICCheck(frontend, this);

            // There are exactly four enhanced level triggers. This count is hard-coded again in
            // the loops of Dispose, the Disconnect method and the frontend connection.
            internalLevelTriggerEnhanced = new InternalLevelTriggerEnhanced[4];

            for (int channelIndex = 0; channelIndex < 4; channelIndex++)
            {
                // Each trigger is a separate instance built from the same arguments.
                internalLevelTriggerEnhanced[channelIndex] = new InternalLevelTriggerEnhanced(this, frontend);
            }

            // The switch merges the four trigger outputs into one set of outputs. The sound
            // recording block and the CIC check read from the switch, not from the individual
            // triggers.
            internalLevelTriggerEnhancedSwitch = new InternalLevelTriggerEnhancedSwitch(this);

            // These assignments read each trigger's TriggedOutput, so they must follow the loop
            // that fills the array.
            internalLevelTriggerEnhancedSwitch.TriggedInput0 = internalLevelTriggerEnhanced[0].TriggedOutput;
            internalLevelTriggerEnhancedSwitch.TriggedInput1 = internalLevelTriggerEnhanced[1].TriggedOutput;
            internalLevelTriggerEnhancedSwitch.TriggedInput2 = internalLevelTriggerEnhanced[2].TriggedOutput;
            internalLevelTriggerEnhancedSwitch.TriggedInput3 = internalLevelTriggerEnhanced[3].TriggedOutput;
        }

        /// <summary>
        /// Creates the enhanced logging CPB function blocks.
        /// </summary>
        protected void CreateEnhancedLoggingCPBFunctionBlocks()
        {
            // The CPB enhanced blocks are created without channel or frontend arguments; their
            // inputs are assigned in ConnectCPBEnhancedLoggingFunctionBlocksToFrontend.
            maxMinCpbEnhancedLogging         = new MaxMinCpb();
            leqAveragerCpbEnhancedLogging    = new LeqAveragerCpb();
            statisticsEnhancedLoggingCpb     = new StatisticsCpb();

            // IgnoreBackErase is set to true on all three CPB enhanced blocks, as on the SLM
            // enhanced blocks.
            maxMinCpbEnhancedLogging.IgnoreBackErase         = true;
            leqAveragerCpbEnhancedLogging.IgnoreBackErase    = true;
            statisticsEnhancedLoggingCpb.IgnoreBackErase     = true;
        }

        /// <summary>
        /// This override does not call the base; all frontend links of the display buffers go
        /// through the helper below.
        /// </summary>
        protected override void ConnectDisplayBuffersToFrontend()
        {
            // Connect CPB display buffers
            ConnectCPBEnhancedLoggingDisplayBuffersToFrontend();
        }

        /// <summary>
        /// Connects the CPB enhanced logging Display buffers to the frontend.
        /// </summary>
        protected void ConnectCPBEnhancedLoggingDisplayBuffersToFrontend()
        {
            // The frontend outputs are cast to OutputsCPB. Every input below is taken from channel
            // 1 of those outputs.
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;

            // FastDisplayBuffer
            CPBFastDisplayBuffer fDB = (CPBFastDisplayBuffer)fastDisplayBuffer;
            // The fast display buffer takes both the broadband and the CPB instantaneous outputs.
            fDB.LinstInput      = outputsCPB.LInstOutput[(int)TChannels.Ch1];
            fDB.LCPBinstInput   = outputsCPB.CpbLInstOutput[(int)TChannels.Ch1];

            // fastLoggingDisplayBuffer
            fastLoggingDisplayBuffer.Linst100msInput  = outputsCPB.LInstOutput[(int)TChannels.Ch1];
            // The fast logging buffer takes the instantaneous level, Leq and overload outputs,
            // each at 100 ms.
            fastLoggingDisplayBuffer.Leq100msInput    = outputsCPB.Leq100msOutput[(int)TChannels.Ch1];
            // The overload input is wired only to the fast logging buffer.
            fastLoggingDisplayBuffer.OverloadInput = outputsCPB.Overload100msOutput[(int)TChannels.Ch1];

            // SlowDisplayBuffer
            EnhancedLoggingCPBSlowDisplayBuffer sDB = (EnhancedLoggingCPBSlowDisplayBuffer)slowDisplayBuffer;
            // The slow buffer, logging buffer and report buffer all feed LsplInput from
            // LMaxOutput, not from a separate SPL output.
            sDB.Lpeak1sInput   = outputsCPB.LpkOutput[(int)TChannels.Ch1];
            sDB.LinstInput     = outputsCPB.LInstOutput[(int)TChannels.Ch1];
            // This is the same mapping used by the logging buffer and the report buffer below.
            sDB.LsplInput      = outputsCPB.LMaxOutput[(int)TChannels.Ch1];

            // LoggingDisplayBuffer
            loggingDisplayBuffer.LinstInput    = outputsCPB.LInstOutput[(int)TChannels.Ch1];
            // The logging buffer and the report buffer take the same two frontend outputs.
            loggingDisplayBuffer.LsplInput     = outputsCPB.LMaxOutput[(int)TChannels.Ch1];

            // ReportLoggingDisplayBuffer
            reportLoggingDisplayBuffer.LinstInput    = outputsCPB.LInstOutput[(int)TChannels.Ch1];
            // The report buffer's block-level inputs are attached later, in the
            // ConnectDisplayBuffersToFunctionBlocks stage.
            reportLoggingDisplayBuffer.LsplInput     = outputsCPB.LMaxOutput[(int)TChannels.Ch1];
        }

        /// <summary>
        /// The base connection steps run first, so the fields they set, such as calibration, are
        /// ready before the enhanced blocks read them.
        /// </summary>
        protected override void ConnectFunctionBlocksToFrontend()
        {
            // SLM
            ConnectSLMFunctionBlocksToFrontend();
            // CIC setup runs right after the SLM blocks are connected to the frontend, before any
            // CPB connection.
            SetupCICSLMFunctionBlocks();

            // CPB
            ConnectCPBFunctionBlocksToFrontend();

            // Logging SLM
            ConnectSLMLoggingFunctionBlocksToFrontend();

            // Logging CPB
            ConnectCPBLoggingFunctionBlocksToFrontend();

            // Enhanced Logging SLM
            ConnectSLMEnhancedLoggingFunctionBlocksToFrontend();

            // Enhanced Logging CPB
            ConnectCPBEnhancedLoggingFunctionBlocksToFrontend();
        }

        /// <summary>
        /// Connects the SLM enhanced logging function blocks to frontend.
        /// </summary>
        protected void ConnectSLMEnhancedLoggingFunctionBlocksToFrontend()
        {
            // Every enhanced SLM input below comes from channel 1 of the CPB frontend outputs.
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;

            // The max/min/peak and Leq averager blocks take the whole output set. TaktMax and the
            // statistics block take single channel 1 outputs.
            maxMinPeakEnhancedLogging.FrontendInputs = outputsCPB;
            taktMaxEnhancedLogging.LMaxInput         = outputsCPB.LMaxOutput[(int)TChannels.Ch1];
            leqAveragerEnhancedLogging.FrontendInputs = outputsCPB;
            // The statistics block receives both the 10 ms instantaneous level and the 1 s Leq.
            statisticsEnhancedLogging.LInst10msInput = outputsCPB.LInst10msOutput[(int)TChannels.Ch1];
            statisticsEnhancedLogging.Leq1sInput     = outputsCPB.LeqOutput[(int)TChannels.Ch1];

            // Each enhanced block shares the same AutomaticCICRunning value from calibration, so
            // calibration must already be set.
            maxMinPeakEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;
            taktMaxEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;
            leqAveragerEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;
            statisticsEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;

            // All four triggers receive identical inputs, all from channel 1.
            for (int channelIndex = 0; channelIndex < 4; channelIndex++)
            {
                internalLevelTriggerEnhanced[channelIndex].LimInput = outputsCPB.LimOutput[(int)TChannels.Ch1];
                internalLevelTriggerEnhanced[channelIndex].LeqInput = outputsCPB.LeqOutput[(int)TChannels.Ch1];
                internalLevelTriggerEnhanced[channelIndex].LMaxInput = outputsCPB.LMaxOutput[(int)TChannels.Ch1];
                internalLevelTriggerEnhanced[channelIndex].LMinInput = outputsCPB.LMinOutput[(int)TChannels.Ch1];
                internalLevelTriggerEnhanced[channelIndex].LpkInput = outputsCPB.LpkOutput[(int)TChannels.Ch1];
                // Two of these inputs come from other blocks: leqAveragerCpb and movingLAeq. Both
                // must exist before this method runs.
                internalLevelTriggerEnhanced[channelIndex].LACZeqInput = leqAveragerCpb.LeqTaiSIL1sOutput;
                internalLevelTriggerEnhanced[channelIndex].AutomaticCicRunning = calibration.AutomaticCICRunning;
                internalLevelTriggerEnhanced[channelIndex].MovLAeqInput = movingLAeq.LAeqOutput;
            }

            // The sound recording block starts from the switch's combined output and its start and
            // stop durations, plus the timer trigger's output as a separate input.
            soundRecordingBlock.TriggedInput = internalLevelTriggerEnhancedSwitch.TriggedOutput;
            soundRecordingBlock.TriggerStartDuration = internalLevelTriggerEnhancedSwitch.StartDurationOutput;
            soundRecordingBlock.TriggerStopDuration = internalLevelTriggerEnhancedSwitch.StopDurationOutput;
            soundRecordingBlock.TimerTriggerInput = timerTrigger.TimerTriggerOutput;

            // CIC check
            onTimeCICCheck.LevelTriggerEnhancedInput = internalLevelTriggerEnhancedSwitch.TriggedOutput;
        }

        /// <summary>
        /// Connects the CPB enhanced logging function blocks to frontend.
        /// </summary>
        protected void ConnectCPBEnhancedLoggingFunctionBlocksToFrontend()
        {
            // Only the CPB max, min, Leq and instantaneous outputs of channel 1 are used here.
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;

            maxMinCpbEnhancedLogging.CpbMaxInput             = outputsCPB.CpbMaxOutput[(int)TChannels.Ch1];
            maxMinCpbEnhancedLogging.CpbMinInput             = outputsCPB.CpbMinOutput[(int)TChannels.Ch1];
            leqAveragerCpbEnhancedLogging.LeqCpbInput        = outputsCPB.CpbLeqOutput[(int)TChannels.Ch1];
            // The CPB statistics block is fed from instantaneous CPB levels, not from CPB Leq.
            statisticsEnhancedLoggingCpb.CpbInput            = outputsCPB.CpbLInstOutput[(int)TChannels.Ch1];

            // The CPB enhanced blocks share the calibration's AutomaticCICRunning value, like the
            // SLM enhanced blocks.
            maxMinCpbEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;
            leqAveragerCpbEnhancedLogging.AutomaticCicRunning = calibration.AutomaticCICRunning;
            statisticsEnhancedLoggingCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
        }

        /// <summary>
        /// Only the SLM layers have block-to-block links here; no CPB step is called.
        /// </summary>
        protected override void ConnectFunctionBlocks()
        {
            // SLM Function blocks
            ConnectSLMFunctionBlocks();

            // Logging function blocks
            ConnectSLMLoggingFunctionBlocks();

            // Enhanced logging function blocks
            ConnectSLMEnhancedLoggingFunctionBlocks();
        }

        /// <summary>
        /// Connect the SLM enhanced logging function blocks.
        /// </summary>
        protected void ConnectSLMEnhancedLoggingFunctionBlocks()
        {
            // Leq differences
            leqDifferencesEnhancedLogging.LeqAveragerInputs = leqAveragerEnhancedLogging.Outputs;
            // The LTm5 output of TaktMax also feeds the report buffer's LTeqInput, so one output
            // has two consumers.
            leqDifferencesEnhancedLogging.LTeqInput         = taktMaxEnhancedLogging.LTm5Output;
        }

        /// <summary>
        /// Connections the display buffers to function blocks.
        /// </summary>
        protected override void ConnectDisplayBuffersToFunctionBlocks()
        {
            // Connect SLM display buffers
            ConnectSLMDisplayBuffersToFunctionBlocks();

            // Connect CPB display buffers
            ConnectCPBDisplayBuffersToFunctionBlocks();

            // Connect SLM logging display buffer
            ConnectSLMLoggingDisplayBuffersToFunctionBlocks();

            // Connect CPB logging display buffer
            ConnectCPBLoggingDisplayBuffersToFunctionBlocks();

            // Connect SLM enhanced logging display buffer
            ConnectSLMEnhancedLoggingDisplayBuffersToFunctionBlocks();

            // Connect CPB enhanced logging display buffer
            ConnectCPBEnhancedLoggingDisplayBuffersToFunctionBlocks();
        }

        /// <summary>
        /// Connect the SLM enhanced logging display buffers to function blocks.
        /// </summary>
        protected void ConnectSLMEnhancedLoggingDisplayBuffersToFunctionBlocks()
        {
            // EnhancedLoggingSLMDisplayBuffer
            reportLoggingDisplayBuffer.PeaksOverInput        = maxMinPeakEnhancedLogging.PeaksOverOutput;
            // The peak counts, limits, time of peak and extremes all come from the one enhanced
            // max/min/peak block.
            reportLoggingDisplayBuffer.PeaksUpperLimitInput  = maxMinPeakEnhancedLogging.PeaksUpperLimitOutput;
            reportLoggingDisplayBuffer.PeaksLowerLimitInput  = maxMinPeakEnhancedLogging.PeaksLowerLimitOutput;
            reportLoggingDisplayBuffer.TimeOfMaxPeakInput    = maxMinPeakEnhancedLogging.TimeOfMaxPeakOutput;
            reportLoggingDisplayBuffer.LmaxInput             = maxMinPeakEnhancedLogging.LMaxOutput;
            reportLoggingDisplayBuffer.LminInput             = maxMinPeakEnhancedLogging.LMinOutput;
            reportLoggingDisplayBuffer.LpeakInput            = maxMinPeakEnhancedLogging.LpkMaxOutput;
            reportLoggingDisplayBuffer.LTeqInput             = taktMaxEnhancedLogging.LTm5Output;
            // MaxLAeqdTInput comes from movingLAeq, which is shared with the level triggers'
            // MovLAeqInput.
            reportLoggingDisplayBuffer.MaxLAeqdTInput        = movingLAeq.MaxLAeqOutput;
            reportLoggingDisplayBuffer.LeqAveragerInputs     = leqAveragerEnhancedLogging.Outputs;
            reportLoggingDisplayBuffer.StatisticsInput       = statisticsEnhancedLogging.FullStatisticsOutput;
            // The three Leq difference inputs rely on leqDifferencesEnhancedLogging, whose inputs
            // were wired in ConnectSLMEnhancedLoggingFunctionBlocks.
            reportLoggingDisplayBuffer.LAIeq_LAeqInput       = leqDifferencesEnhancedLogging.LAIeq_LAeqOutput;
            reportLoggingDisplayBuffer.LCeq_LAeqInput        = leqDifferencesEnhancedLogging.LCeq_LAeqOutput;
            reportLoggingDisplayBuffer.LTeq_LAeqInput        = leqDifferencesEnhancedLogging.LTeq_LAeqOutput;
            // The weather averages come from the averager built on weatherHandler.
            reportLoggingDisplayBuffer.WeatherAveragerInputs = weatherAveragerEnhancedLogging.Outputs;

            ((EnhancedLoggingCPBSlowDisplayBuffer)slowDisplayBuffer).LeqAveragerInputs    = leqAverager.Outputs;
        }

        /// <summary>
        /// Connect the CPB enhanced logging display buffers to function blocks.
        /// </summary>
        protected void ConnectCPBEnhancedLoggingDisplayBuffersToFunctionBlocks()
        {
            // The report buffer's CPB inputs come only from the three CPB enhanced blocks.
            reportLoggingDisplayBuffer.LmaxCpbInput = maxMinCpbEnhancedLogging.CpbMaxOutput;
            reportLoggingDisplayBuffer.LminCpbInput = maxMinCpbEnhancedLogging.CpbMinOutput;
            reportLoggingDisplayBuffer.LeqCpbInput = leqAveragerCpbEnhancedLogging.LeqCpbOutput;
            // The SIL, PSIL, SIL3 and TaiSIL inputs all come from the CPB enhanced Leq averager.
            reportLoggingDisplayBuffer.LeqSILInput = leqAveragerCpbEnhancedLogging.LeqSILOutput;
            reportLoggingDisplayBuffer.LeqPSILInput = leqAveragerCpbEnhancedLogging.LeqPSILOutput;
            reportLoggingDisplayBuffer.LeqSIL3Input = leqAveragerCpbEnhancedLogging.LeqSIL3Output;
            reportLoggingDisplayBuffer.LeqTaiSILInput = leqAveragerCpbEnhancedLogging.LeqTaiSILOutput;
            // The CPB statistics output goes to a separate input from the broadband statistics
            // input.
            reportLoggingDisplayBuffer.StatisticsInputCpb = statisticsEnhancedLoggingCpb.FullStatisticsOutput;
        }

        /// <summary>
        /// Base logging setup runs first, then the two CIC alarms and the report alarm are created;
        /// Dispose releases all three.
        /// </summary>
        protected override void InitializeLoggingStuff()
        {
            base.InitializeLoggingStuff();

            // Each CIC alarm is bound to its own status output parameter; an unknown key fails at
            // the lookup.
            thirdCICAlarm = new CICAlarm(model, outputParameters["ThirdCICStatus"]);
            fourthCICAlarm = new CICAlarm(model, outputParameters["FourthCICStatus"]);
            // The report alarm needs only the model.
            reportAlarm = new ReportAlarm(model);
        }

        /// <summary>
        /// This runs after the base values are set, so these values override any the base assigned.
        /// </summary>
        public override void InitializeExtraSetupParameters()
        {
            base.InitializeExtraSetupParameters();

            // Always off at restart
            IParameter paramSelectCPBEnhancedLogging = setupParameters["StatisticsCpbEnhancedLoggingSelector"];
            // The CPB statistics selector starts off and enabled at every restart, whatever value
            // it held before.
            paramSelectCPBEnhancedLogging.ValueBoolean = false;
            paramSelectCPBEnhancedLogging.Enabled = true;
        }

        /// <summary>
        /// Base handlers are attached first, then three more. DisconnectSetupParameterEventHandlers
        /// removes these three by matching method.
        /// </summary>
        public override void InitializeExtraSetupParameterEvents()
        {
            base.InitializeExtraSetupParameterEvents();

            // A second call would subscribe each handler again, and each later removal detaches
            // only one copy.
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].AfterChange += new ParameterEventHandler(StatisticsCpbEnhancedLoggingSelectorAfterChangeHandler);
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].BeforeChange += new ParameterBeforeChangeEventHandler(StatisticsCpbEnhancedLoggingSelectorBeforeChangeHandler);
            setupParameters["UserInterfaceLock"].AfterChange += new ParameterEventHandler(UserInterfaceLockAfterChangeHandler);
        }
    }
}
