/*
 * Turns the outputs of two measurement state machines, Leq and RT impulse, into actions on the
 * frontend, the function block, the noise generator, the analog output and the temporary relation,
 * and publishes feedback and machine-state parameters. UpdateStateLeq and UpdateStateRTImpulse
 * take their output from the transition arguments and run one switch each, and both throw on an
 * output they don't handle. After its switch, the Leq handler publishes the current state only
 * under certain conditions. Every handled RT impulse case ends in DoNoFunction, which always
 * publishes the state. RelationSelectorParameter picks the relation selector setup parameter for
 * the active function.
 */
using System;


using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Handles the outputs of the Leq measurement state machine.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected void UpdateStateLeq(object o, BALeqMeasurementStateMachine.TransitionArgs args)
        {
            // Read once before the switch, so the B2 checks in the escape case and after the
            // switch both see the same function value.
            var function = (BACalculation.SuppFunc)setupParameters[SetupDefinition.BAFunction].Value;
            // Kept so it can be passed to InitStarMeasurement in the start cases.
            var outputState = args.stateOutputs;

            switch (args.stateOutputs)
            {
                case BALeqMeasurementStateMachine.StateOutputs.DoNoFunction:
                    // Nothing is sent to the frontend here; only the feedback is set to Recording.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Recording;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoInitializeHalted:
                    // Going to halted also switches preset time mode off, which the autorange step
                    // later switches back on.
                    FE_Wait(true);
                    ClearTemporaryRelation();
                    SerialMeasurementInit();
                    frontend.Settings.PresetTimeMode = TOnOff.EOff;
                    // Reset some levels for the stateoutput won't do this at all.
                    baStateFunctionBlock.StartAutorange = false;
                    // All three start flags are cleared together so that no escape, buildup or
                    // autorange request from an earlier state stays set in the function block.
                    baStateFunctionBlock.StartEscape = false;
                    baStateFunctionBlock.StartBuildup = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStopPaused:
                    // A stop from paused passes false to FE_WaitStopReset. The running stop below
                    // passes true.
                    FE_WaitStopReset(false);
                    ClearTemporaryRelation();
                    SuspendUpdate(false);
                    ResetParametersDisplayBuffers();
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStopStored:
                    // Same steps as DoStopPaused.
                    FE_WaitStopReset(false);
                    ClearTemporaryRelation();
                    SuspendUpdate(false);
                    ResetParametersDisplayBuffers();
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStopRunning:
                    // Only this stop also turns off the noise generator and analog output, because
                    // they may have been switched on during buildup or serial band measurement.
                    FE_WaitStopReset(true);
                    ClearTemporaryRelation();
                    SuspendUpdate(false);
                    ResetParametersDisplayBuffers();
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStopRunningCalib: // Calibration
                    // The calibration stop only waits, stops and resumes updates. It leaves the
                    // temporary relation and display buffers as they are.
                    FE_WaitStopReset(true);
                    SuspendUpdate(false);
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPauseRunning:
                    // Events are stopped before the relation is saved with true. The noise
                    // generator and analog output are then turned off.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Pause;
                    FE_Wait(true);
                    StopActiveEvents();
                    SaveTemporaryRelation(true);
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPauseRunningCalib:  // Calibration mode...
                    // The calibration pause only sets feedback and waits. It saves no relation and
                    // doesn't touch the noise generator.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Pause;
                    FE_Wait(true);
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPauseEscape:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Pause;
                    // Clearing both flags keeps the function block from going on to buildup when
                    // the escape time ends. The noise generator is not touched here, unlike
                    // DoPauseBuildup.
                    baStateFunctionBlock.StartEscape = false;
                    baStateFunctionBlock.StartBuildup = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPauseFromPresetptReached:
                    // Only the excitation is silenced. The feedback value is not changed.
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPauseBuildup:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Pause;
                    baStateFunctionBlock.StartEscape = false;
                    baStateFunctionBlock.StartBuildup = false;
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStartPaused:
                    // Starts the escape phase again with the configured escapeTime and buildup
                    // off. Unlike the running start, the frontend is not reset first.
                    InitStarMeasurement(outputState);
                    baStateFunctionBlock.EscapeTime = escapeTime;
                    baStateFunctionBlock.StartEscape = true;
                    baStateFunctionBlock.StartBuildup = false;
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStartRunning:
                case BALeqMeasurementStateMachine.StateOutputs.DoStartEscape:
                case BALeqMeasurementStateMachine.StateOutputs.DoStartBuildup:
                    // These three outputs share one restart path, which differs only in the noise
                    // generator step at the end.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Start;
                    // FE_Wait(true) is called only when the function block reports that it is
                    // running.
                    if (baStateFunctionBlock.Running)
                    {
                        FE_Wait(true);
                    }

                    // The frontend is reset and the relation cleared before InitStarMeasurement,
                    // so the new measurement starts from empty data.
                    frontend.Reset();
                    ClearTemporaryRelation();
                    InitStarMeasurement(outputState);
                    baStateFunctionBlock.EscapeTime = escapeTime;
                    baStateFunctionBlock.StartEscape = true;
                    baStateFunctionBlock.StartBuildup = false;

                    // DoStartEscape leaves the noise generator and analog output as they were.
                    // DoStartRunning and DoStartBuildup switch them off.
                    if (args.stateOutputs != BALeqMeasurementStateMachine.StateOutputs.DoStartEscape)
                    {
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                    }
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStartStored:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Start;
                    // Any sound playback is stopped before the frontend reset. This start path
                    // does not call ClearTemporaryRelation.
                    if (model.SoundPlayer != null)
                    {
                        model.SoundPlayer.StopPlaying();
                    }
                    frontend.Reset();

                    InitStarMeasurement(outputState);
                    baStateFunctionBlock.EscapeTime = escapeTime;
                    baStateFunctionBlock.StartEscape = true;
                    baStateFunctionBlock.StartBuildup = false;
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStartAfterInternalCalib:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Recording;
                    // Perform the hard start
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoResetPaused:
                    // DoResetPaused and DoResetStored run the same steps.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    frontend.Reset();
                    ClearTemporaryRelation();
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoResetStored:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    frontend.Reset();
                    ClearTemporaryRelation();
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStorePaused:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Store;
                    // Blocks the calling thread for WarningPeriodMs before FE_Wait(false).
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(WarningPeriodMs);
                    FE_Wait(false);
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStoreRunning:
                    // Same sequence as DoPauseRunning, except that the feedback is set to Store.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Store;
                    FE_Wait(true);
                    StopActiveEvents();
                    SaveTemporaryRelation(true);
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoEscapeTimeReachedEscape:
                    // For B2 the buildup time is set to 0, and the noise generator and analog
                    // output stay off. Other functions use buildUpTime and switch on the analog
                    // output and then the noise generator. StartBuildup is set in both branches.
                    if (function == BACalculation.SuppFunc.B2)
                    {
                        baStateFunctionBlock.BuildupTime = 0;
                    }
                    else
                    {
                        baStateFunctionBlock.BuildupTime = buildUpTime;
                        frontend.Settings.AnalogOutputOn = true;
                        SetNoiseGenerator(true);
                    }
                    baStateFunctionBlock.StartBuildup = true;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoBuildupTimeReachedBuildup:
                    // startCmd is set back to 0 when buildup ends.
                    startCmd = 0;
                    // With autorange on, preset time mode is switched on and both channels get
                    // input gain 30 before the frontend thread starts.
                    if (DoAutorange)
                    {
                        frontend.Settings.PresetTimeMode = TOnOff.EOn;
                        foreach (TChannels arange in new[] { TChannels.Ch1, TChannels.Ch2 })
                        {
                            frontend.Settings.SetInputgain(arange, 30);
                        }
                    }
                    ThreadFrontendStart();
                    // StartAutorange is always set. DoAutorange is copied into the block so that
                    // it can tell whether ranging really takes place.
                    baStateFunctionBlock.StartAutorange = true;
                    baStateFunctionBlock.DoAutorange = DoAutorange;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoAutorangeDone:
                    // Without autorange nothing happens here, because the frontend was already
                    // started when buildup ended.
                    if (DoAutorange)
                    {
                        ThreadFrontendPauseStart();
                    }
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoPresetPauseptReached:
                    // At a preset pause point, events are stopped and the relation is saved with
                    // true, without waiting on the frontend.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Pause;
                    StopActiveEvents();
                    SaveTemporaryRelation(true);
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoStorePresetPauseptReached:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Store;
                    // After the warning delay the relation is saved with false and the store
                    // thread is started. Then the excitation is switched off.
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(WarningPeriodMs);
                    StopActiveEvents();
                    SaveTemporaryRelation(false);
                    StartThreadStore();
                    SetNoiseGenerator(false);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoDiskRemovedPaused:
                    // When the disk is removed, the paused state passes false to FE_WaitReset and
                    // the running state passes true. Only the running state also turns off the
                    // analog output.
                    FE_WaitReset(false);
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoDiskRemovedRunning:
                    FE_WaitReset(true);
                    frontend.Settings.AnalogOutputOn = false;
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoDiskRemovedStored:
                    // In the stored state, removing the disk only resets the frontend.
                    frontend.Reset();
                    break;

                case BALeqMeasurementStateMachine.StateOutputs.DoNextSerialFrequencyBand:
                    // Read by string key here, rather than through a SetupDefinition constant.
                    var bandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
                    // Determine the next band to measure on
                    this.SetLeqAveragerCpb(SerialFrequencyBandIndex);
                    // Tell the frontend the frequency
                    this.SetFrequency(SerialFrequencyBandIndex);
                    // Put the noise generator on the band to measure
                    frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, BkIndexToMeasureSerially, BkIndexToMeasureSerially);
                    // BkIndexToMeasureSerially is passed as both ends of the noise generator
                    // range, so one band is excited. Then the analog output is switched on, then
                    // the noise generator, and buildup starts with buildUpTime.
                    frontend.Settings.AnalogOutputOn = true;
                    SetNoiseGenerator(true);
                    // Start buildup
                    baStateFunctionBlock.BuildupTime = buildUpTime;
                    baStateFunctionBlock.StartBuildup = true;
                    break;

                default:
                    // Any output without a case stops handling with an exception that names the
                    // output.
                    throw new Exception("Unknown output from measurement state machine:" +
                        args.stateOutputs.ToString());
            }//switch


            // The current state is published only if autorange is on or the machine is not in
            // BuildUp, and then not when the function is B2 and the state is Running. For example,
            // with DoAutorange false and state BuildUp nothing is published, and with function L1
            // and state Running it is published.
            if (DoAutorange || stateMachine.CurrentState != States.BuildUp)
            {
                // Don't perform this function when AR is done,
                // because then the state BAUtorangeFinished has already
                // been set and the next state is not yet set.

                if (function != BACalculation.SuppFunc.B2 || stateMachine.CurrentState != States.Running)
                {
                    // Do not set the state to Measurement on extleqmeasure
                    outputParameters[OutputParameterType.MeasurementMachine].SetValue(stateMachine.CurrentState);
                }
            }
        }

        /// <summary>
        /// Resets the values in the fast display buffer and the range finder
        /// buffer. Is normally done if no new depeng data wil be generated,
        /// for instance when we are halted
        /// </summary>
        protected virtual void ResetParametersDisplayBuffers()
        {
            // Both the normal and the fast display buffer are reset, and the range finder buffer
            // named in the summary is not touched here.
            baDisplayBuffer.ResetParameters();
            baFastDisplayBuffer.ResetParameters();
        }

        internal IParameter RelationSelectorParameter
        {
            get
            {
                // Read from model.SetupParameters each time the property is read, rather than from
                // the setupParameters field used in UpdateStateLeq.
                BACalculation.SuppFunc func = (BACalculation.SuppFunc)model.SetupParameters[SetupDefinition.BAFunction].Value;

                // In case of flutter, use the TW1 setup...
                if (BACalculation.SuppFunc.L1andL2 == func)
                {
                    // L1andL2 has no selector of its own and uses the L1 one.
                    func = BACalculation.SuppFunc.L1;
                }

                // The key is RelationSelector followed by the enum name, for example
                // RelationSelector + "L1" for both L1 and L1andL2.
                return model.SetupParameters[SetupDefinition.RelationSelector + func.ToString()];
            }
        }

        /// <summary>
        /// Handles outputs of the RT impulse state machine. Each handled case does its own steps
        /// and then jumps with goto case to DoNoFunction, so, unlike the Leq handler, every handled
        /// output ends by publishing the current state. An unknown output throws before anything is
        /// published.
        /// </summary>
        protected void UpdateStateRTImpulse(object o, BARTImpulseMeasurementStateMachine.TransitionArgs args)
        {
            // Passed to InitStarMeasurement in the start and reset cases.
            BARTImpulseMeasurementStateMachine.StateOutputs outputState = args.stateOutputs;

            switch (args.stateOutputs)
            {
                case BARTImpulseMeasurementStateMachine.StateOutputs.DoInitializeHalted:
                    // The frontend is paused while Unlock is true. Preset time mode is switched on
                    // here, while the Leq halted init switches it off.
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;
                    ClearTemporaryRelation();
                    frontend.Settings.PresetTimeMode = TOnOff.EOn;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStopPaused:
                    // Paused passes false to FE_WaitStopReset, while running and wait-for-trigger
                    // pass true.
                    FE_WaitStopReset(false);
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStopRunning:
                    FE_WaitStopReset(true);
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStopWaitForTrigger:
                    FE_WaitStopReset(true);
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStopStopped:
                    // Stopped uses FE_StopReset without waiting. Stored also skips clearing the
                    // relation.
                    FE_StopReset();
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStopStored:
                    FE_StopReset();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoPauseRunning:
                    // The RT pause from running sets the feedback to Reset, not Pause, and resets
                    // the frontend after the wait.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    FE_WaitReset(true);
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoPausewfpause:
                    // Marks RT data as available before the relation is saved with true. The start
                    // cases set this flag back to false.
                    model.SetupParameters[SetupDefinition.RTDataAvailable].ValueBoolean = true;
                    SaveTemporaryRelation(true);
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoPausewfpauseStore:
                    // The relation is saved with false here, and the store-continue thread is
                    // started after the save.
                    SaveTemporaryRelation(false);
                    StartThreadStoreContinue();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoPauseWaitForTrigger:
                    // Same steps as DoPauseRunning, for the wait-for-trigger state.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    FE_WaitReset(true);
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStartPaused:
                    // The relation is cleared before InitStarMeasurement and FE_ResetStart. RT
                    // data is then marked as not available.
                    ClearTemporaryRelation();
                    InitStarMeasurement(outputState);
                    FE_ResetStart();
                    model.SetupParameters[SetupDefinition.RTDataAvailable].ValueBoolean = false;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStartAfterInternalCalibStopped:
                    Unlock = true;
                    (frontend as FrontendRT).StartAfterCalibration();
                    Unlock = false;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStartStopped:
                    // Same steps as DoStartPaused, except that the relation is not cleared first
                    // and the feedback is set to Recording.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Recording;
                    InitStarMeasurement(outputState);
                    FE_ResetStart();
                    model.SetupParameters[SetupDefinition.RTDataAvailable].ValueBoolean = false;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStartStored:
                    if (model.SoundPlayer != null)
                    {
                        model.SoundPlayer.StopPlaying();
                    }
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Start;
                    InitStarMeasurement(outputState);
                    FE_ResetStart();
                    model.SetupParameters[SetupDefinition.RTDataAvailable].ValueBoolean = false;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoMeasurementDone:
                    // When the measurement is done, a pause thread is started. The feedback is not
                    // changed here.
                    StartThreadPause();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoResetPaused:
                    // Resets the frontend and clears the relation. Unlike the running reset, it
                    // does not start again.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    frontend.Reset();
                    ClearTemporaryRelation();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoResetRunning:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Start;
                    // A reset while running waits, clears the relation and starts a fresh
                    // measurement through FE_ResetStart. The feedback is set to Start.
                    FE_Wait(true);
                    ClearTemporaryRelation();
                    InitStarMeasurement(outputState);
                    FE_ResetStart();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoResetWaitForTrigger:
                    // Same restart sequence as DoResetRunning.
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Start;
                    FE_Wait(true);
                    ClearTemporaryRelation();
                    InitStarMeasurement(outputState);
                    FE_ResetStart();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoResetStopped:
                    // Resets the frontend without setting feedback. The stored variant below also
                    // sets the feedback to Reset.
                    frontend.Reset();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoResetStored:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Reset;
                    frontend.Reset();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoStorePaused:
                    outputParameters[OutputParameterType.FeedBack].Value = FeedBack.Store;
                    // Blocks for WarningPeriodMs, then calls FE_Wait(false), the same way as the
                    // Leq handler.
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(WarningPeriodMs);
                    FE_Wait(false);
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoDiskRemovedPaused:
                    // Paused passes false to FE_WaitReset, while running and wait-for-trigger pass
                    // true. Only running also turns off the analog output.
                    FE_WaitReset(false);
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoDiskRemovedRunning:
                    FE_WaitReset(true);
                    frontend.Settings.AnalogOutputOn = false;
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoDiskRemovedWaitForTrigger:
                    FE_WaitReset(true);
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoDiskRemovedStored:
                case BARTImpulseMeasurementStateMachine.StateOutputs.DoDiskRemovedStopped:
                    // Stored and stopped states only reset the frontend.
                    frontend.Reset();
                    goto case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction;

                default:
                    // An unhandled output throws here, so DoNoFunction is not reached and no state
                    // is published.
                    throw new Exception("Unknown output from measurement state machine:" +
                        args.stateOutputs.ToString());

                case BARTImpulseMeasurementStateMachine.StateOutputs.DoNoFunction:
                    // Every handled case arrives here through goto case, so the machine state
                    // parameter is always updated at the end.
                    outputParameters[OutputParameterType.MeasurementMachine].SetValue(stateMachine.CurrentState);
                    break;
            }//switch
        }//of method
    }//of class
}
