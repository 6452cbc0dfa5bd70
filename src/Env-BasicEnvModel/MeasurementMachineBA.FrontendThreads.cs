/*
 * Turns each output of the interrupted-noise measurement state machine into actions on the
 * frontend, the sound recording block, the noise generator and the escape/buildup timers held in
 * baStateFunctionBlock. The FE_* helpers combine pause, stop, reset and waiting for sound. Each
 * helper keeps Unlock true only around the frontend or sound calls that may block. Pausing at
 * measurement end, starting after buildup, finishing autorange and store-and-continue run on newly
 * created threads; each of these takes Enter/Leave and then fires a transition back into
 * stateMachine. After every handled output, the current state is published to the
 * "MeasurementMachine" output parameter, except while in BuildUp with autorange off.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
    using PRIROLOR.Platform.Utility.Win32;
    using PRIROLOR.BasicEnv;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.BasicEnv.Hardware;
    using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
    using PRIROLOR.BasicEnv.Calculations;

    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Dispatches on args.stateOutputs. Each case performs the side effects of one transition,
        /// then the current state is published after the switch. An output with no case throws;
        /// DoNoFunction does nothing but still reaches the publication step.
        /// </summary>
        protected void UpdateStateRTInterrupted(object o, BARTInterruptedMeasurementStateMachine.TransitionArgs args)
        {
            BARTInterruptedMeasurementStateMachine.StateOutputs stateOutputs = args.stateOutputs;
            switch (stateOutputs)
            {
                // Pauses the frontend and re-initialises the serial measurement. It then clears
                // all four phase flags in the function block, so no escape, buildup or autorange
                // phase is left requested, with preset time mode switched on.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoInitializeHalted:
                    this.Unlock = true;
                    this.frontend.Pause();
                    this.Unlock = false;
                    this.ClearTemporaryRelation();
                    this.SerialMeasurementInit();
                    this.frontend.Settings.PresetTimeMode = TOnOff.EOn;
                    this.baStateFunctionBlock.MeasurementDone = false;
                    this.baStateFunctionBlock.StartAutorange = false;
                    this.baStateFunctionBlock.StartEscape = false;
                    this.baStateFunctionBlock.StartBuildup = false;
                    break;
                // Stop variants differ by the frontend's prior activity. Paused and running states
                // wait for sound (running also pauses first) before stopping; stopped and stored
                // states only stop and reset.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopPaused:
                    this.FE_WaitStopReset(false);
                    this.ClearTemporaryRelation();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopRunning:
                    this.FE_WaitStopReset(true);
                    this.ClearTemporaryRelation();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopStopped:
                    this.FE_StopReset();
                    this.ClearTemporaryRelation();
                    break;
                // Unlike the other stop variants, a stored measurement keeps its temporary
                // relation.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopStored:
                    this.FE_StopReset();
                    break;
                // Stopping from escape or buildup also switches off the noise generator and the
                // analog output, because both phases may have turned them on.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopEscape:
                    this.FE_StopReset();
                    this.ClearTemporaryRelation();
                    this.baStateFunctionBlock.StartEscape = false;
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStopBuildup:
                    this.FE_WaitStopReset(true);
                    this.ClearTemporaryRelation();
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                // Shows Store feedback and pauses, then waits for sound and resets the frontend.
                // It switches off excitation and resumes post-processing updates with false.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoPauseRunning:
                    this.outputParameters["FeedBack"].Value = FeedBack.Store;
                    this.FE_WaitReset(true);
                    this.ClearTemporaryRelation();
                    this.SerialMeasurementInit();
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    this.templateModel.PostProcessingResumeUpdate(false);
                    break;
                // Marks real-time data as available and saves the temporary relation with true.
                // The Store variant below saves with false and then stores the project on a
                // separate thread.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoPausewfpause:
                    this.model.SetupParameters["RTDataAvailable"].ValueBoolean = true;
                    this.SaveTemporaryRelation(true);
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoPausewfpauseStore:
                    this.SaveTemporaryRelation(false);
                    this.StartThreadStoreContinue();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoPauseEscape:
                    this.ClearTemporaryRelation();
                    this.SerialMeasurementInit();
                    this.baStateFunctionBlock.StartEscape = false;
                    this.frontend.Settings.AnalogOutputOn = false;
                    this.templateModel.PostProcessingResumeUpdate(false);
                    break;
                // Pauses and waits for sound only if the function block still reports Running. The
                // frontend is reset either way.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoPauseBuildup:
                    if (this.baStateFunctionBlock.Running)
                    {
                        this.FE_Wait(true);
                    }

                    this.frontend.Reset();
                    this.ClearTemporaryRelation();
                    this.SerialMeasurementInit();
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    this.baStateFunctionBlock.StartBuildup = false;
                    this.baStateFunctionBlock.StartEscape = false;
                    this.templateModel.PostProcessingResumeUpdate(false);
                    break;
                // The start variants share a pattern. Each resets the frontend and calls
                // InitStarMeasurement with the triggering output. It loads escapeTime and requests
                // the escape phase with buildup off, then marks real-time data as not available.
                // Buildup is requested later, on an escape-time-reached output.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStartPaused:
                    this.FE_WaitReset(false);
                    this.ClearTemporaryRelation();
                    this.InitStarMeasurement(stateOutputs);
                    this.SerialMeasurementInit();
                    this.baStateFunctionBlock.EscapeTime = this.escapeTime;
                    this.baStateFunctionBlock.StartEscape = true;
                    this.baStateFunctionBlock.StartBuildup = false;
                    this.model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStartAfterInternalCalibStopped:
                    this.Unlock = true;
                    ((FrontendRT)this.frontend).StartAfterCalibration();
                    this.Unlock = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStartStopped:
                    this.frontend.Reset();
                    this.InitStarMeasurement(stateOutputs);
                    this.baStateFunctionBlock.EscapeTime = this.escapeTime;
                    this.baStateFunctionBlock.StartEscape = true;
                    this.baStateFunctionBlock.StartBuildup = false;
                    this.model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStartStored:
                    // A sound still playing from a stored measurement is stopped before recording
                    // starts again; a null SoundPlayer is skipped.
                    if (this.model.SoundPlayer != null)
                    {
                        this.model.SoundPlayer.StopPlaying();
                    }

                    this.outputParameters["FeedBack"].Value = FeedBack.Recording;
                    this.frontend.Reset();
                    this.InitStarMeasurement(stateOutputs);
                    this.baStateFunctionBlock.EscapeTime = this.escapeTime;
                    this.baStateFunctionBlock.StartEscape = true;
                    this.baStateFunctionBlock.StartBuildup = false;
                    this.model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoMeasurementDone:
                    // The frontend pause runs on its own thread, which then fires PauseContinue.
                    // Generator and analog output are switched off here at once, possibly before
                    // that pause has completed.
                    this.StartThreadPause();
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetPaused:
                    this.outputParameters["FeedBack"].Value = FeedBack.Store;
                    this.frontend.Reset();
                    this.ClearTemporaryRelation();
                    break;
                // Running, escape and buildup resets all restart from the escape phase with
                // Recording feedback. They wait for sound only if the function block reports
                // Running.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetRunning:
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetEscape:
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetBuildup:
                    this.outputParameters["FeedBack"].Value = FeedBack.Recording;
                    if (this.baStateFunctionBlock.Running)
                    {
                        this.FE_Wait(true);
                    }

                    this.frontend.Reset();
                    this.ClearTemporaryRelation();
                    this.InitStarMeasurement(stateOutputs);
                    this.baStateFunctionBlock.EscapeTime = this.escapeTime;
                    this.baStateFunctionBlock.StartEscape = true;
                    this.baStateFunctionBlock.StartBuildup = false;
                    // Only a reset from buildup switches off excitation here.
                    if (args.stateOutputs == BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetBuildup)
                    {
                        this.SetNoiseGenerator(false);
                        this.frontend.Settings.AnalogOutputOn = false;
                    }

                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetStopped:
                    this.frontend.Reset();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoResetStored:
                    this.outputParameters["FeedBack"].Value = FeedBack.Store;
                    this.frontend.Reset();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoStorePaused:
                    // Shows PauseStore feedback and sleeps WarningPeriodMs on the calling thread
                    // before waiting for sound. It waits without pausing the frontend.
                    this.outputParameters["FeedBack"].Value = FeedBack.PauseStore;
                    Thread.Sleep(WarningPeriodMs);
                    this.FE_Wait(false);
                    break;
                // Escape time elapsed: loads buildUpTime, requests the buildup phase and switches
                // the noise generator on. The escape variant below also turns the analog output
                // on; this running variant leaves the analog output as it is.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoEscapeTimeReachedRunning:
                    this.baStateFunctionBlock.BuildupTime = this.buildUpTime;
                    this.baStateFunctionBlock.StartBuildup = true;
                    this.SetNoiseGenerator(true);
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoEscapeTimeReachedEscape:
                    this.baStateFunctionBlock.BuildupTime = this.buildUpTime;
                    this.baStateFunctionBlock.StartBuildup = true;
                    this.frontend.Settings.AnalogOutputOn = true;
                    this.SetNoiseGenerator(true);
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoBuildupTimeReachedBuildup:
                    // Buildup time elapsed. With autorange active, preset time mode is switched on
                    // and both channels get input gain 30 before the start thread runs. The
                    // function block then receives StartAutorange and the current DoAutorange
                    // value.
                    this.startCmd = 0;
                    if (this.DoAutorange)
                    {
                        this.frontend.Settings.PresetTimeMode = TOnOff.EOn;
                        foreach (TChannels c in new TChannels[] { TChannels.Ch1, TChannels.Ch2 })
                        {
                            this.frontend.Settings.SetInputgain(c, 30);
                        }
                    }

                    this.ThreadFrontendStart();
                    this.baStateFunctionBlock.StartAutorange = true;
                    this.baStateFunctionBlock.DoAutorange = this.DoAutorange;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoBuildupTimeReachedRunningBuildup:
                    this.SetNoiseGenerator(false);
                    break;
                // With autorange, the threaded path refreshes full scale for both channels and
                // restarts the frontend with preset time off. It fires AutorangeDone and only then
                // switches the generator off. Without autorange, the generator is switched off
                // directly.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoAutorangeDone:
                    if (this.DoAutorange)
                    {
                        this.ThreadFrontendPauseStartGeneratorOff();
                    }
                    else
                    {
                        this.SetNoiseGenerator(false);
                    }

                    break;
                // Disk removal while paused or in escape waits for sound without pausing first.
                // Running and buildup pause first. Stopped and stored states only reset.
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedPaused:
                    this.FE_WaitReset(false);
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedRunning:
                    this.FE_WaitReset(true);
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedStopped:
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedStored:
                    this.frontend.Reset();
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedEscape:
                    this.FE_WaitReset(false);
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoDiskRemovedBuildup:
                    this.FE_WaitReset(true);
                    this.SetNoiseGenerator(false);
                    this.frontend.Settings.AnalogOutputOn = false;
                    break;
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoNextSerialFrequencyBand:
                {
                    CpbBandwidth bandwidth = (CpbBandwidth)this.setupParameters["CPBBandwidth"].Value;
                    this.AdjustSingleFrequencyBandToCopy(this.SerialFrequencyBandIndex);
                    this.SetFrequency(this.SerialFrequencyBandIndex);
                    DateTime dt = DateTime.Now;
                    Kernel.NKDbgPrintfW(dt.ToString("BkIndexToMeasureSerially: " + this.BkIndexToMeasureSerially.ToString() + "\r\n"));
                    this.frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, this.BkIndexToMeasureSerially, this.BkIndexToMeasureSerially);
                    // Buildup for a serial band lasts one unit longer than buildUpTime; for
                    // example a buildUpTime of 5 gives 6.
                    this.baStateFunctionBlock.BuildupTime = this.buildUpTime + 1;
                    this.baStateFunctionBlock.StartBuildup = true;
                    this.frontend.Settings.AnalogOutputOn = true;
                    this.SetNoiseGenerator(true);
                    break;
                }

                // Case order does not affect matching, so DoNoFunction below is still handled
                // although it is listed after default.
                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());
                case BARTInterruptedMeasurementStateMachine.StateOutputs.DoNoFunction:
                    break;
            }

            // The state is skipped only when autorange is off and the state is BuildUp. For
            // example, BuildUp with autorange on is published, and BuildUp with autorange off is
            // not.
            if (this.DoAutorange || this.stateMachine.CurrentState != States.BuildUp)
            {
                this.outputParameters["MeasurementMachine"].SetValue(this.stateMachine.CurrentState);
            }
        }

        /// <summary>
        /// Resets before starting; Unlock is raised only around Start.
        /// </summary>
        protected void FE_ResetStart()
        {
            this.frontend.Reset();
            this.Unlock = true;
            this.frontend.Start();
            this.Unlock = false;
        }

        /// <summary>
        /// Stops under Unlock, then resets after Unlock has been lowered.
        /// </summary>
        protected void FE_StopReset()
        {
            this.Unlock = true;
            this.frontend.Stop();
            this.Unlock = false;
            this.frontend.Reset();
        }

        /// <summary>
        /// Optionally pauses, then blocks until the sound recording block reports completion.
        /// Unlock stays true for the whole wait.
        /// </summary>
        protected void FE_Wait(bool wPause)
        {
            this.Unlock = true;
            if (wPause)
            {
                this.frontend.Pause();
            }

            this.soundRecordingBlock.WaitForSoundDone();
            this.Unlock = false;
        }

        /// <summary>
        /// Same as FE_Wait, then resets the frontend once Unlock is lowered.
        /// </summary>
        protected void FE_WaitReset(bool wPause)
        {
            this.Unlock = true;
            if (wPause)
            {
                this.frontend.Pause();
            }

            this.soundRecordingBlock.WaitForSoundDone();
            this.Unlock = false;
            this.frontend.Reset();
        }

        /// <summary>
        /// Pause (optional), the wait for sound and Stop all happen while Unlock is true. The reset
        /// follows after Unlock is lowered.
        /// </summary>
        protected void FE_WaitStopReset(bool wPause)
        {
            this.Unlock = true;
            if (wPause)
            {
                this.frontend.Pause();
            }

            this.soundRecordingBlock.WaitForSoundDone();
            this.frontend.Stop();
            this.Unlock = false;
            this.frontend.Reset();
        }

        /// <summary>
        /// True only when doDoAutorange is set and the "Autorange" parameter is both enabled and
        /// On. If any of the three is false, the result is false.
        /// </summary>
        private bool DoAutorange
        {
            get
            {
                bool flag = false;
                if (this.doDoAutorange)
                {
                    if ((this.setupParameters["Autorange"].Enabled) && ((Autorange)this.setupParameters["Autorange"].Value == Autorange.On))
                    {
                        flag = true;
                    }
                }

                return flag;
            }
        }

        /// <summary>
        /// Runs DoPause on a new thread; the thread quantum is applied only after Start has
        /// returned.
        /// </summary>
        private void StartThreadPause()
        {
            Thread thread = new Thread(new ThreadStart(this.DoPause));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// Pauses the frontend, then fires PauseContinue, all between Enter and Leave.
        /// </summary>
        private void DoPause()
        {
            this.Enter();
            this.Unlock = true;
            this.frontend.Pause();
            this.Unlock = false;
            this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
            this.Leave();
        }

        private void ThreadFrontendStart()
        {
            Thread thread = new Thread(new ThreadStart(this.DoStart));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// A DisplayBufferElapsedTime of 0 means nothing has been acquired yet, so the frontend is
        /// started with Reset feedback. Any other value continues the measurement with Continue
        /// feedback.
        /// </summary>
        private void DoStart()
        {
            this.Enter();
            if (this.DisplayBufferElapsedTime == 0)
            {
                this.outputParameters["FeedBack"].Value = FeedBack.Reset;
                this.Unlock = true;
                this.frontend.Start();
                this.Unlock = false;
            }
            else
            {
                this.outputParameters["FeedBack"].Value = FeedBack.Continue;
                this.Unlock = true;
                this.frontend.Continue();
                this.Unlock = false;
            }

            this.Leave();
        }

        private void ThreadFrontendPauseStart()
        {
            Thread thread = new Thread(new ThreadStart(this.DoPauseStart));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// Init is forced true while full scale and the RangeSetting parameters are refreshed for
        /// both channels, then restored to its earlier value. A gain of 0 maps to Low and any other
        /// gain to High; for example, gain 30 maps to High. The frontend is paused if needed,
        /// restarted with preset time off, and AutorangeDone is fired.
        /// </summary>
        private void DoPauseStart()
        {
            bool init = this.Init;
            this.Init = true;
            foreach (TChannels c in new TChannels[] { TChannels.Ch1, TChannels.Ch2 })
            {
                this.UpdateFullScale(c);
                this.setupParameters["RangeSetting" + Model.ChannelName(c)].Value = (this.frontend.Settings.GetInputgain(c) == 0) ? RangeSetting.Low : RangeSetting.High;
            }

            this.Init = init;
            this.Enter();
            this.Unlock = true;
            if (!this.frontend.IsPaused)
            {
                this.frontend.Pause();
            }

            this.frontend.Settings.PresetTimeMode = TOnOff.EOff;
            this.frontend.Start();
            this.Unlock = false;
            this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.AutorangeDone);
            this.Leave();
        }

        private void ThreadFrontendPauseStartGeneratorOff()
        {
            Thread thread = new Thread(new ThreadStart(this.DoPauseStartGeneratorOff));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// Same sequence as DoPauseStart but without writing RangeSetting parameters. The noise
        /// generator is switched off only after Leave.
        /// </summary>
        private void DoPauseStartGeneratorOff()
        {
            bool init = this.Init;
            this.Init = true;
            foreach (TChannels c in new TChannels[] { TChannels.Ch1, TChannels.Ch2 })
            {
                this.UpdateFullScale(c);
            }

            this.Init = init;
            this.Enter();
            this.Unlock = true;
            if (!this.frontend.IsPaused)
            {
                this.frontend.Pause();
            }

            this.frontend.Settings.PresetTimeMode = TOnOff.EOff;
            this.frontend.Start();
            this.Unlock = false;
            this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.AutorangeDone);
            this.Leave();
            this.SetNoiseGenerator(false);
        }

        private void StartThreadStoreContinue()
        {
            Thread thread = new Thread(new ThreadStart(this.DoStoreContinue));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// SaveProject always runs first because of short-circuit order. PauseContinue is fired
        /// only if the save returns true, TriggerRepeat is on and excitation is interrupted noise;
        /// otherwise the machine stays where it is.
        /// </summary>
        private void DoStoreContinue()
        {
            if ((this.model.SaveProject(false) && ((TriggerRepeat)this.setupParameters["TriggerRepeat"].Value == TriggerRepeat.on)) && ((Excitation)this.setupParameters["Excitation"].Value == Excitation.InterruptedNoise))
            {
                this.Enter();
                this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
                this.Leave();
            }
        }

        /// <summary>
        /// Named thread "BADoStore"; DoStore ignores the result of SaveProject.
        /// </summary>
        private void StartThreadStore()
        {
            Thread thread = new Thread(new ThreadStart(this.DoStore));
            thread.Name = "BADoStore";
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        private void DoStore()
        {
            this.model.SaveProject(false);
        }

        /// <summary>
        /// Blocks on stateEvent only when wait is true; otherwise it returns at once.
        /// </summary>
        protected virtual void WaitForMajorState(bool wait)
        {
            if (wait)
            {
                this.stateEvent.WaitOne();
            }
        }

        /// <summary>
        /// doDoAutorange is set before anything that can throw, so it is set even if deletion
        /// fails. The names of SoundRec annotations are collected first and deleted by name in a
        /// second pass. The collection is therefore not changed while it is being indexed. Any
        /// exception, including a null project or a missing function or relation, is traced and
        /// swallowed; deletions already done stay in place.
        /// </summary>
        protected virtual void DeleteSoundRecordingAnnotations()
        {
            try
            {
                this.doDoAutorange = true;
                ArrayList list = new ArrayList();
                IPersistentDataFunctionProject currentFunctionProject = (this.model.CurrentFunctionProject != null) ? this.model.CurrentFunctionProject : (this.model.TemporaryProject as IPersistentDataFunctionProject);
                string str = this.RelationSelectorParameter.ValueString;
                IPersistentDataRelation relation = currentFunctionProject.Functions[this.currentFunction.ToString()].Relations[str];
                IPersistentDataAnnotationCollection annotations = relation.Annotations;
                int count = annotations.Count;
                for (int i = 0; i < count; i++)
                {
                    if (annotations[i].Type == PersistentDataAnnotationType.SoundRec)
                    {
                        list.Add(annotations[i].Name);
                    }
                }

                count = list.Count;
                for (int j = 0; j < count; j++)
                {
                    annotations[(string)list[j]].Delete();
                }
            }
            catch (Exception exception)
            {
                DebugPrint.Trace("Delete Sound Recording Annotations: " + exception.Message);
            }
        }

        /// <summary>
        /// Does nothing unless measurementsSupported. After the gain is set, full scale for that
        /// channel is recomputed.
        /// </summary>
        public void SetFrontendInputGain(TChannels channel, int gain)
        {
            if (this.measurementsSupported)
            {
                this.frontend.Settings.SetInputgain(channel, gain);
                this.UpdateFullScale(channel);
            }
        }
    }
}
