/*
 * Drives the NMT streaming side of the measurement machine. CreateStreamer checks the storage path
 * and settings, builds a StreamerManager from system and setup parameters and starts a background
 * UI-updater thread. Suspend closes the streamer and UnSuspend builds a new one. Public commands
 * such as Start, Stop, Reset and the calibration methods run state machine transitions between
 * Enter and Leave, and UpdateState turns each state output into averager resets, frontend
 * pause/start/stop calls and FeedBack values. MeasurementMachineAfterChangeHandler mirrors the
 * state into MeasState and the user's last state, and StartUp uses the user's initial last state
 * and template type to decide whether to restart an interrupted logging run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Math = System.Math;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal partial class MeasurementMachineNMT : MeasurementMachineBase, IDatasourceNotification, IStreamerNotification, IConnectionInfo
    {
        #region NMT streamer

        /// <summary>
        /// Returns the streamer's NoiseAcquisition. It returns null when lC.Valid() is false
        /// (checked only while a template model is loaded) or when the storage device is named
        /// "main". A path that does not exist throws ArgumentException, and a null lC throws
        /// ArgumentNullException. The m_StreamerManager field and the UI thread field are
        /// overwritten on every successful call.
        /// </summary>
        public INoiseAcquisition CreateStreamer(string path, bool start, PRIROLOR.BasicEnv.Hardware.SlmGeneration slmGeneration)
        {
            // A bare drive name such as "E:" gets a separator appended ("E:\" on Windows), so the
            // existence check and the manager use the drive root rather than that drive's current
            // directory.
            if (path.EndsWith(":"))
            {
                path += Path.DirectorySeparatorChar;
            }
            // Both early returns below switch the progress indicator off again before leaving.
            ProgressIndicator(true);
            // Any earlier streamer is closed before the checks, so it is closed even when this
            // call then returns null or throws.
            CloseStreamer(true);
            DebugPrint.Trace("Creating Streamer");
            if (model.TemplateModel != null)
            {
                if (lC == null)
                {
                    throw new ArgumentNullException("Licence object");
                }
                if (!lC.Valid())
                {
                    ProgressIndicator(false);
                    return null;
                }
            }
            if (!Directory.Exists(path))
            {
                throw new ArgumentException("Data storage path does not exist");
            }
            // The "main" storage device is refused with an error popup, and no streamer is
            // created.
            if (model.CurrentDevice.StorageDevice.Name == "main")
            {
                ProgressIndicator(false);
                model.QueryUser(
                    model.Localization.GetString("GUI.InvalidChoiseInternalDisk"),
                    PopUpButtons.Ok, PopUpSeverity.Error);
                return null;
            }

            // nmtSoundRecordingBlock is only enabled when it is present.
            if (nmtSoundRecordingBlock != null)
            {
                nmtSoundRecordingBlock.Enable();
            }

            // get the NMT host and port from the config

            ulong boardSerial = (ulong)setupParameters["BKSerialNumber"].ValueInt64;
            // Server, port and instance name are passed unchanged to the StreamerManager
            // constructor below; the board serial is read as Int64 and cast to ulong.
            string serverName = systemParameters["ServerName"].ValueString;
            int portNumber = systemParameters["PortNumber"].ValueInt32;
            string instanceName = systemParameters["InstanceName"].ValueString;
            // retriggerMeas is true exactly when AutoConnect is No, and false for every other
            // AutoConnect value.
            bool retriggerMeas =
                ((NMTAutoConnect)systemParameters["AutoConnect"].Value == NMTAutoConnect.No) ? true : false;

            // Retention is held in seconds and turned into whole days by integer division: 172800
            // s gives 2, 100000 s gives 1, and anything under 86400 s gives 0.
            uint storeAfterDays = (uint)(systemParameters["DatastoreRetention"].ValueInt32 / (3600 * 24));

            // Restarting the connection timer and zeroing the total connection time happen
            // together under StreamerUILock, the lock taken around these streamer UI fields.
            lock (m_StreamerInfo.StreamerUILock)
            {
                m_StreamerInfo.StreamerStart.Reset();
                m_StreamerInfo.StreamerStart.Start();
                m_StreamerInfo.ConnectionTimeTotal = TimeSpan.Zero;
            }

            // Connection outputs are zeroed or marked undefined, and StreamerStart is stamped with
            // the current UTC time, before the new manager is built.
            outputParameters["ConnectionTime"].Value = TimeSpan.Zero;
            outputParameters["ResendStatus"].Undefined = true;
            outputParameters["ConnectResponse"].Undefined = true;
            outputParameters["StreamerStart"].Value = new PRIROLOR.Platform.Utility.DateTimeZone(DateTime.UtcNow);
            // This object is passed in two constructor arguments and then registered as a
            // datasource, so the manager calls back into this class; slmGeneration is passed as
            // its integer value.
            m_StreamerManager = new StreamerManager(serverName, portNumber, instanceName, 0x0E37, 'A', boardSerial,
                path, this, this, false, storeAfterDays, true, retriggerMeas, (int) slmGeneration);
            m_StreamerManager.RegisterDatasource(this);
            // OnUpdateStreamerUI runs on a background thread at below-normal priority, so this
            // thread does not keep the process alive at exit.
            m_StreamerInfo.StreamerUIThread = new Thread(OnUpdateStreamerUI);
            m_StreamerInfo.StreamerUIThread.Priority = ThreadPriority.BelowNormal;
            m_StreamerInfo.StreamerUIThread.Name = "NMT Streamer UI Updater";
            m_StreamerInfo.StreamerUIThread.IsBackground = true;
            m_StreamerInfo.StreamerUIThread.Start();
            // With start false the manager is created but not started; Start() later calls
            // StartStreamer on the stored manager.
            if (start)
            {
                m_StreamerManager.StartStreamer();
                m_StreamerManager.ReadyForMeasurementSetup();
            }
            // Clears only the bit with value 2 in NMTStatus and leaves the other status bits as
            // they are.
            model.OutputParameters["NMTStatus"].ValueInt32 &= ~2;

            ProgressIndicator(false);
            return m_StreamerManager.NoiseAcquisition;
        }

        #endregion



        /// <summary>
        /// Sets the Enabled flag of a fixed group of system and setup parameters to one value, so
        /// the whole group is enabled or disabled at once.
        /// </summary>
        private void EnableServerControlledParameters(bool enable)
        {
            systemParameters["TimeZone"].Enabled = enable;
            setupParameters["BroadBandFreqWeight"].Enabled = enable;
            setupParameters["PeakFreqWeight"].Enabled = enable;
            setupParameters["CpbFreqWeight"].Enabled = enable;
            setupParameters["CPBBandwidth"].Enabled = enable;
            systemParameters["TransducerId"].Enabled = enable;
            setupParameters["SoundField"].Enabled = enable;
            setupParameters["WindScreenCorrection"].Enabled = enable;
            setupParameters["WindScreenAutoDetect"].Enabled = enable;
            setupParameters["Input"].Enabled = enable;
        }

        /// <summary>
        /// Loads the NMT defaults: manual stop mode, and a preset timespan that is disabled and
        /// inactive but still preset to 30 s. It also sets fixed frequency weightings, turns
        /// frontend sound recording on, and sets the service state to Init with the Ready message.
        /// </summary>
        public void InitializeNMTSetupParameter()
        {
            setupParameters["StopMode"].Value = StopMode.Manual;
            setupParameters["PresetTimespan"].Enabled = false;
            setupParameters["PresetTimespan"].Active = false;
            setupParameters["PresetTimespan"].ValueTimeSpan = TimeSpan.FromSeconds(30);
            setupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.AC;
            setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;
            setupParameters["CpbFreqWeight"].Value = FreqWeight.C;
            setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.Off;
            setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.C;
            // MaxPeakRecordingLevel takes the first entry of its own list, so that list must hold
            // at least one entry.
            IParameter maxPeakParameter = setupParameters["MaxPeakRecordingLevel"];
            maxPeakParameter.Value = maxPeakParameter.List[0].Value;
            frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
            outputParameters["ServiceState"].Value = NMTServiceStates.Init;
            // Clears only the bit with value 4 in NMTStatus.
            outputParameters["NMTStatus"].ValueInt32 &= ~4;
            outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.Ready");
        }

        /// <summary>
        /// Detaches the NMT sound bit depth handlers first, then lets the base class detach its own
        /// handlers.
        /// </summary>
        public override void DisconnectSoundRecordingParameterEventHandlers()
        {
            setupParameters["SoundBitsPerSample"].AfterChange -= NMTSoundBitsPerSampleAfterChangeHandler;
            setupParameters["SoundBitsPerSample"].BeforeChange -= NMTSoundBitsPerSampleBeforeChangeHandler;
            base.DisconnectSoundRecordingParameterEventHandlers();
        }

        /// <summary>
        /// Detaches the before- and after-change handlers of the NMT setup parameters, then calls
        /// the base class. Connection and limit parameters such as ServerName or BatteryLowLimit
        /// only have AfterChange handlers detached here.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            setupParameters["StopMode"].AfterChange -= StopModeAfterChangeHandler;
            setupParameters["StopMode"].BeforeChange -= StopModeBeforeChangeHandler;
            setupParameters["PresetTimespan"].AfterChange -= PresetTimespanAfterChangeHandler;
            setupParameters["PresetTimespan"].BeforeChange -= PresetTimespanBeforeChangeHandler;
            setupParameters["CPBBandwidth"].AfterChange -= CpbBandwidthAfterChangeHandler;
            setupParameters["CPBBandwidth"].BeforeChange -= CpbBandwidthBeforeChangeHandler;
            setupParameters["BroadBandFreqWeight"].AfterChange -= BroadBandFreqWeightAfterChangeHandler;
            setupParameters["BroadBandFreqWeight"].BeforeChange -= BroadBandFreqWeightBeforeChangeHandler;
            setupParameters["CpbFreqWeight"].AfterChange -= CpbFreqWeightAfterChangeHandler;
            setupParameters["CpbFreqWeight"].BeforeChange -= CpbFreqWeightBeforeChangeHandler;
            systemParameters["ServerName"].AfterChange -= ServerNameAfterChangeHandler;
            systemParameters["PortNumber"].AfterChange -= PortNumberAfterChangeHandler;
            systemParameters["InstanceName"].AfterChange -= InstanceNameAfterChangeHandler;
            setupParameters["BKSerialNumber"].AfterChange -= BKSerialNumberAfterChangeHandler;
            systemParameters["AutoConnect"].AfterChange -= AutoConnectAfterChangeHandler;
            systemParameters["DatastoreRetention"].AfterChange -= DatastoreRetentionAfterChangeHandler;
            setupParameters["TemperatureHighLimit"].AfterChange -= TemperatureHighLimitAfterChangeHandler;
            setupParameters["BatteryLowLimit"].AfterChange -= BatteryLowLimitAfterChangeHandler;
            setupParameters["PhysicalUnit"].AfterChange -= PhysicalUnitAfterChangeHandler;
            setupParameters["ModemTemperatureHighLimit"].AfterChange -= ModemTemperatureHighLimitAfterChangeHandler;
            setupParameters["ModemPowerInterval"].AfterChange -= ModemPowerIntervalAfterChangeHandler;
            setupParameters["TemperatureControlledModemPower"].AfterChange -= TemperatureControlledModemPowerAfterChangeHandler;
            setupParameters["TimeControlledModemPower"].AfterChange -= TimeControlledModemPowerAfterChangeHandler;
            base.DisconnectSetupParameterEventHandlers();
        }

        #region IDatasourceNotification Members


        /// <summary>
        /// Implementing the interface <see cref="IDatasourceNotification"/>.
        /// </summary>
        /// <returns>
        /// Return <b>true</b> if app license is valid otherwise <b>false</b>.
        /// </returns>
        public bool LC()
        {
            // When the check fails, the streamer is closed and the display buffer's
            // NoiseAcquisition is cleared. slowDisplayBuffer must be an NMTDisplayBuffer, or the
            // cast throws InvalidCastException.
            bool valid = lC.Valid();
            if (!valid)
            {
                CloseStreamer(true);
                ((NMTDisplayBuffer)slowDisplayBuffer).NoiseAcquisition = null;
            }
            return valid;
        }


        /// <summary>
        /// Maps each state output of the measurement state machine to its side effects. Every
        /// handled output ends with a WarningPeriodMs sleep and then publishes the state machine's
        /// current state.
        /// </summary>
        protected void UpdateState(object o, NMTMeasurementStateMachine.TransitionArgs args)
        {
            switch (args.stateOutputs)
            {
                case NMTMeasurementStateMachine.StateOutputs.DoNoFunction:
                    outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    break;

                // Entering the stopped state clears and halts both averagers, restarts the
                // frontend by pausing, resetting and starting it, and turns preset time mode off.
                case NMTMeasurementStateMachine.StateOutputs.DoInitializeStopped:
                    nmtLeqAverager.Reset();
                    nmtMax.Reset();
                    nmtLeqAverager.Running = false;
                    nmtMax.Running = false;
                    Unlock = true;
                    frontend.Pause();
                    frontend.Reset();
                    frontend.Start();
                    Unlock = false;
                    frontend.Settings.PresetTimeMode = PRIROLOR.BasicEnv.Hardware.TOnOff.EOff;
                    break;

                case NMTMeasurementStateMachine.StateOutputs.DoPauseRunning:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    nmtLeqAverager.Running = false;
                    nmtMax.Running = false;
                    Unlock = true;
                    Unlock = false;
                    StopActiveEvents();
                    break;

                // FeedBack is Start when no time has elapsed yet and Continue when the display
                // buffer already holds elapsed time.
                case NMTMeasurementStateMachine.StateOutputs.DoStartPaused:
                    if (slowDisplayBuffer.ElapsedTime == 0)
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Start;
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Continue;
                    }

                    nmtLeqAverager.Running = true;
                    nmtMax.Running = true;
                    break;

                // Starting from running reports Continue but clears both averagers, whereas
                // DoStartPaused keeps their values and only sets them running.
                case NMTMeasurementStateMachine.StateOutputs.DoStartRunning:
                    outputParameters["FeedBack"].Value = FeedBack.Continue;
                    nmtLeqAverager.Reset();
                    nmtMax.Reset();
                    Unlock = true;
                    Unlock = false;
                    break;

                // After internal calibration the frontend is paused and started again, and
                // FeedBack reports Start.
                case NMTMeasurementStateMachine.StateOutputs.DoStartAfterInternalCalib:
                    outputParameters["FeedBack"].Value = FeedBack.Start;
                    frontend.Pause();
                    frontend.Start();
                    break;

                // The three stop outputs share one teardown. Data stores and the sound recording
                // control are reset, the recorded sound is deleted, the frontend is paused and
                // then stopped, and SuspendUpdate is called with false.
                case NMTMeasurementStateMachine.StateOutputs.DoStopPaused:
                case NMTMeasurementStateMachine.StateOutputs.DoStopRunning:
                case NMTMeasurementStateMachine.StateOutputs.DoStopRunningCalib:
                    oneMinuteData.Reset(0);
                    eventData.Running = false;
                    variableMinuteData.Reset();
                    continuousSoundRecordingControl.Reset();
                    nmtSoundRecordingBlock.DeleteSound();
                    Unlock = true;

                    frontend.Pause();
                    frontend.Stop();

                    Unlock = false;
                    SuspendUpdate(false);
                    break;

                // Reset while paused clears both averagers and reports Reset, but does not touch
                // the frontend.
                case NMTMeasurementStateMachine.StateOutputs.DoResetPaused:
                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    nmtLeqAverager.Reset();
                    nmtMax.Reset();
                    StopActiveEvents();
                    break;

                case NMTMeasurementStateMachine.StateOutputs.DoDiskRemovedPaused:
                    Unlock = true;
                    Unlock = false;
                    break;

                case NMTMeasurementStateMachine.StateOutputs.DoDiskRemovedRunning:
                    Unlock = true;
                    Unlock = false;
                    break;
                // Any other output throws, so a new state output needs its own case here.
                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs);
            }

            // Blocks the calling thread for WarningPeriodMs before the new state is published.
            Thread.Sleep(WarningPeriodMs);

            outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
        }

        #endregion

        #region Get/Set

        /// <summary>
        /// The getter returns the stored value; the setter keeps only whole seconds.
        /// </summary>
        public DateTime CurrentTime
        {
          get
          {
            return currentTime;
          }
          set
          {
            // Adding half a second of ticks before integer division rounds to the nearest second:
            // 10:00:00.6 becomes 10:00:01, 10:00:00.4 becomes 10:00:00, and an exact half rounds
            // up. The rebuilt DateTime has Kind Unspecified because only ticks are passed.
            long currentDateTimeInSeconds = (value.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond;
            currentTime = new DateTime(currentDateTimeInSeconds * TimeSpan.TicksPerSecond);
          }
        }

        public DateTime CurrentLocalTime
        {
          get
          {
            // Adds SummerTimeCorrection and the time zone Bias, taken as minutes, to currentTime;
            // a Bias of 60 adds one hour.
            return currentTime + SummerTimeCorrection() +
                   new TimeSpan(TimeSpan.TicksPerMinute * BKTimeZone.CurrentTimeZone.Bias);
          }
        }

        #endregion

        /// <summary>
        /// Acts only when the sender is an IParameter and the change's Part includes the 0x20000
        /// flag. When measurements are supported, it then maps the new state to MeasState and the
        /// current user's LastMeasState.
        /// </summary>
        protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            if (((int)eventArgs.Part & 0x20000) == 0)
            {
                return;
            }
            if (measurementsSupported)
            {
                switch ((States)parameter.Value)
                {
                    // A running calibration is reported as Stopped to both MeasState and the user.
                    case States.RunningCalib:
                        outputParameters["MeasState"].Value = States.Stopped;
                        model.CurrentUser.LastMeasState = States.Stopped;
                        break;

                    case States.Stopped:
                        outputParameters["MeasState"].Value = States.Stopped;
                        model.CurrentUser.LastMeasState = States.Stopped;
                        break;

                    // Paused with zero elapsed time counts as Stopped, so a measurement that never
                    // accumulated time is not shown as paused.
                    case States.Paused:
                        if (slowDisplayBuffer.ElapsedTime == 0)
                        {
                            outputParameters["MeasState"].Value = States.Stopped;
                            model.CurrentUser.LastMeasState = States.Stopped;
                        }
                        else
                        {
                            outputParameters["MeasState"].Value = States.Paused;
                            model.CurrentUser.LastMeasState = States.Paused;
                        }
                        break;

                    case States.Running:
                        outputParameters["MeasState"].Value = States.Running;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;

                    // Any other state leaves MeasState and LastMeasState unchanged.
                    default:
                        break;
                }
            }
        }

        public override void BackErase()
        {
        }

        protected override void StopActiveEvents()
        {
        }

        public override void DataStored()
        {
        }

        public override void DataNotStored()
        {
        }

        /// <summary>
        /// Sets Init. Passing false leaves SuspendUpdate as it was rather than clearing it.
        /// </summary>
        public override void ReInitialize(bool suspend)
        {
            Init = true;
            if (suspend)
            {
                slowDisplayBuffer.SuspendUpdate = suspend;
            }
        }

        /// <summary>
        /// Runs the Reset transition between Enter and Leave, the same bracket used by Stop and
        /// Start.
        /// </summary>
        public override void Reset()
        {
            Enter();
            stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Reset);
            Leave();
        }

        /// <summary>
        /// Copies the instrument serial number into BKSerialNumber before the Initialize
        /// transition. When a streamer manager exists, the serial is also pushed to the manager and
        /// the manager is started; with no manager, only the parameter and the state machine
        /// change.
        /// </summary>
        public override void Start()
        {
            setupParameters["BKSerialNumber"].Value = (long)model.PersistentData.SystemInfo.InstrumentSerialNumber;
            if (m_StreamerManager != null) m_StreamerManager.BKSerialNumber = (ulong)setupParameters["BKSerialNumber"].ValueInt64;
            if (m_StreamerManager != null) m_StreamerManager.StartStreamer();
            Enter();
            stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Initialize);
            Leave();
        }

        public override void StartCICCalibration(CICType typeOfCIC)
        {
        }

        public override void StopCICCalibration()
        {
        }

        /// <summary>
        /// Requires the Paused state; otherwise it clears startCalibrationInProgress, calls Leave
        /// and throws InvalidOperationException. It returns without change if a calibration is
        /// already active or the setup change is not confirmed, and asks the user when a CCLD
        /// transducer is on the top socket. Every exit path calls Leave once.
        /// </summary>
        public override void StartCalibration()
        {
            Enter();
            if (stateMachine.CurrentState != States.Paused)
            {
                startCalibrationInProgress = false;
                Leave();
                throw new InvalidOperationException("MeasurementMachineNMT.StartCalibration - must be 'Paused' before starting Calibration");
            }
            if (calibration.CalibrationActive || !ConfirmChange(ConfirmedChange.Setup))
            {
                Leave();
                return;
            }
            if (CCLDTransducerOnTopSocket())
            {
                PopUpAnswer answer =
                    model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
                        PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                if (answer == PopUpAnswer.Cancel)
                {
                    Leave();
                    return;
                }
            }
            // While startCalibrationInProgress is set, StopCalibration returns without acting; the
            // flag is cleared again once the StartAfterInternalCalib transition has run.
            calibration.CalibrationActive = true;
            startCalibrationInProgress = true;
            stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
            do
            {
                frontend.Settings.DoInternalCalibration();
                frontend.Settings.CalibrationSignal = true;
                // Init is true only while CalibrationSettings(true) applies the calibration
                // settings.
                Init = true;
                CalibrationSettings(true);
                Init = false;
                stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.StartAfterInternalCalib);
                startCalibrationInProgress = false;
                Leave();
            } while (false);
        }

        public override void ContinueCalibration()
        {
        }

        /// <summary>
        /// Resets Init and refCount and starts the machine. For a recovered project, every model
        /// user is marked busy while the project is marked clean and the markers are repaired.
        /// </summary>
        public override void StartUp()
        {
            Init = false;
            refCount = 0;
            Start();
            if (model.RecoveredProject != null)
            {
                for (int iii = 0; iii < model.ModelUsers.Count; iii++)
                {
                    model.ModelUsers[iii].WaitBusy(true);
                }
                model.SystemParameters["ProjectDirty"].SetValue(false);

                templateModel.RepairMarkers();
                for (int iii = 0; iii < model.ModelUsers.Count; iii++)
                {
                    model.ModelUsers[iii].WaitBusy(false);
                }
            }

            #region TotalAutoStart
            // Without a timer start, an interrupted logging run is restarted only when
            // RestartProjectAutomatic equals "yes" in any letter case. With a timer start, the
            // auto starter is started instead, if one exists.
            bool timerStart = model.Timers.TimerStart;
            if (!timerStart)
            {
                bool bAutoRestart = (ConfigurationManager.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES");
                
                // Only a run whose initial last state was Running and whose last template is one
                // of the listed logging types qualifies.
                if ((model.CurrentUser.initialLastMeasState == States.Running) &&
                    ((model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLMLight") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_1") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_3") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM-M") ||
                     (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB-M1_3")))
                {
                    if (bAutoRestart)
                    {
                        for (int iii = 0; iii < model.ModelUsers.Count; iii++)
                        {
                            model.ModelUsers[iii].WaitBusy(true);
                        }

                        bool isCLogging = false;
                        // ContinuousLogging is read only for the two enhanced logging templates;
                        // for the others isCLogging stays false.
                        if ((model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB") ||
                            (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM"))
                        {
                            isCLogging = setupParameters["ContinuousLogging"].ValueBoolean;
                        }

                        if (isCLogging)
                        {
                            PauseContinue();
                        }
                        else
                        {
                            // Restarts only when time remains, and shortens the total logging
                            // timespan by the elapsed total first. For example, 3600 s planned and
                            // 1200 s elapsed leaves 2400 s before PauseContinue. If the elapsed
                            // time has reached the planned time, nothing is restarted.
                            long logTime = (long)setupParameters["TotalLoggingTimespan"].ValueTimeSpan.TotalSeconds;

                            IParameterArray totals = (IParameterArray)outputParameters["ElapsedTime-Group"];
                            IParameter totalTime = totals[0];
                            long secsSinceStart = (long)totalTime.ValueTimeSpan.TotalSeconds;
                            if (logTime - secsSinceStart > 0)
                            {
                                // AlwaysUpdate is switched on only for this one assignment.
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = true;
                                setupParameters["TotalLoggingTimespan"].ValueTimeSpan =
                                    setupParameters["TotalLoggingTimespan"].ValueTimeSpan -
                                    totalTime.ValueTimeSpan;
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = false;
                                PauseContinue();
                            }
                        }
                        // The initial state becomes Paused after the attempt, whether or not a
                        // restart happened, so the Running check above fails on later calls.
                        model.CurrentUser.initialLastMeasState = States.Paused;
                        for (int iii = 0; iii < model.ModelUsers.Count; iii++)
                        {
                            model.ModelUsers[iii].WaitBusy(false);
                        }
                    }
                }
                #endregion
            }
            else if(autoStarter!=null)
                    autoStarter.Start();
        }

        public override void Stop()
        {
            Enter();
            stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
            Leave();
        }

        public override void Store()
        {
        }

        /// <summary>
        /// The wind screen detection thread is told to stop and joined first, then the frontend is
        /// suspended inside Enter/Leave, and the streamer is closed last; UnSuspend runs these
        /// steps in reverse and builds a new streamer.
        /// </summary>
        public override void Suspend()
        {
            base.Suspend();

            windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();

            Enter();
            frontend.Suspend();
            Leave();

            CloseStreamer(true);
        }

        /// <summary>
        /// The frontend is resumed only when measurements are supported, and a new wind screen
        /// detection thread replaces the one joined in Suspend.
        /// </summary>
        public override void UnSuspend()
        {
            Enter();
            if (measurementsSupported)
            {
                frontend.UnSuspend();
                frontend.Start();
            }

            base.UnSuspend();

            windScreenAutoDetectRunning = true;
            windScreenAutoDetectThread = new Thread(WindScreenAutoDetectThread);
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);
            Leave();

            // CreateStreamer starts the new streamer at once; its result, which may be null, is
            // stored as is.
            m_NoiseAcquisition = CreateStreamer(model.CurrentDevice.StorageDevice.DevicePath, true, model.SlmGeneration);
        }

        /// <summary>
        /// Returns without action when no calibration is active or a calibration start or stop is
        /// already in progress. stopCalibrationInProgress blocks re-entry, and it and
        /// CalibrationActive are cleared only after Leave.
        /// </summary>
        public override void StopCalibration()
        {
            Enter();
            if (calibration.CalibrationActive == false || startCalibrationInProgress || stopCalibrationInProgress)
            {
                Leave();
                return;
            }

            stopCalibrationInProgress = true;
            Init = true;
            CalibrationSettings(false);
            Init = false;
            frontend.Settings.CalibrationSignal = false;
            stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Initialize);
            Leave();
            calibration.CalibrationActive = false;
            stopCalibrationInProgress = false;
        }

    }
}
