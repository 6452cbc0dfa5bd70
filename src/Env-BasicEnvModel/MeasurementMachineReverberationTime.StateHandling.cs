/*
 * Reacts to the reverberation-time state machine. UpdateState receives each transition output from
 * RTMeasurementStateMachine and sets the frontend, the sound recording block, the noise generator,
 * rtStateFunctionBlock and the setup and output parameters to match, then publishes the current
 * state. TimeRemaining polls AvailableDiskSpace and forces a Pause transition when a running
 * measurement has no usable space left. Some outputs need a follow-up action that is not done
 * inside the handler, so StartThreadPause, StartThreadEscapeTimeReached and
 * StartThreadStoreContinue pass it to a new thread that takes the Enter/Leave section before
 * touching the frontend or the state machine. Frontend Pause, Stop and Start calls here are made
 * with Unlock set true and set back to false right after.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.Win32;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// MeasurementMachineReverberationTime is an implementation of a concreate MeasurementMachine
	/// which is responsible to measure reverberation time. To perdorm that a number of
	/// additional blocks are handled in addition to those handeled by IMeasurementMachine.
	/// </summary>
	public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
	{
        #region Reaction on data from NMT-stream

        /// <summary>
        /// Function caled to check available disk space
        /// </summary>
        protected virtual Int64 AvailableDiskSpace(bool StartMeasurement)
		{
			// The result uses the same unit as the device's AvailableSpace and TotalSpace figures,
			// and it stays 0 if anything below throws an IOException.
			Int64 availableSpace = 0;
			Int64 reserveSpace = 0;
			// The parameter update and the device reads are all inside the try, so an IOException
			// from any of them yields 0 instead of propagating to the caller.
			try
			{
				//Update parameter value
				model.SystemParameters["AvailableSpace"].ValueInt64 = (Int64)model.CurrentDevice.AvailableSpace;
				//Minimum reserved space is 2 MB when storing sound and 512 kB when not storing sound
				if ((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
				{
					// Any sound recording mode other than Off uses the larger floor.
					reserveSpace = 2000000;
				}
				else
				{
					reserveSpace = 512000;
				}
				
				//Start new measurements only if double the space is available
				if( StartMeasurement )
				{
					// Example: with sound on and StartMeasurement true the floor becomes 4000000;
					// with sound off and StartMeasurement false it stays 512000.
					reserveSpace *= 2;
				}
				
				//Reserve at least 5% of total space (whichever is largest)
				Int64 total5Percent = (Int64)(model.CurrentDevice.TotalSpace/100)*5;
				// The 5% share divides TotalSpace by 100 first and then multiplies by 5. A
				// TotalSpace of 1000000000 gives 50000000, which replaces a floor of 4000000.
				if(total5Percent > reserveSpace)
				{
					reserveSpace = total5Percent;
				}
				
				// Continuing the example, an AvailableSpace of 30000000 minus 50000000 is
				// negative, so the result is clamped to 0 below. An AvailableSpace of 80000000
				// would give 30000000.
				availableSpace = ((Int64)model.CurrentDevice.AvailableSpace - reserveSpace);
				if(availableSpace < 0)
				{
					availableSpace = 0;
				}
				
			}
			catch(System.IO.IOException)
			{
				// TimeRemaining treats a zero from here exactly like a full disk, so a read
				// failure can also trigger the automatic pause.
				availableSpace = 0;
			}
			return availableSpace;
		}

		/// <summary>
		/// Update the time remaining.
		/// </summary>
		protected override System.TimeSpan TimeRemaining()
		{
            // The disk check runs first and outside the Enter/Leave section. StartMeasurement is
            // false, so only the single reserve applies, not the doubled one.
            Int64 availableSpace = AvailableDiskSpace(false);
			// time is never changed afterwards, so every path returns TimeSpan.MaxValue. The
			// method matters only for the disk-full pause below.
			System.TimeSpan time = System.TimeSpan.MaxValue;

			// The calibration flag is read between Enter and Leave. While calibration is active,
			// no disk-full pause is attempted whatever the space.
			Enter();
			if (calibration.CalibrationActive)
			{
				// The early return closes the section itself, because the Leave after the if is
				// not reached on this path.
				Leave();
				return time;
			}
			Leave();
			
			//Do something if there is no more space available
			if(availableSpace == 0)
			{
                // Only these five running states are paused. In any other state, such as a paused
                // or stopped one, a zero result does nothing and no message is shown.
                if (this.stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse ||
                    this.stateMachine.CurrentState == RTMeasurementStateMachine.States.Buildup ||
                    this.stateMachine.CurrentState == RTMeasurementStateMachine.States.Escape ||
                    this.stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningInterrupted ||
                    this.stateMachine.CurrentState == RTMeasurementStateMachine.States.WaitForTrigger) 
				{
					// The transition is made inside Enter/Leave. Leave sits in finally, so the
					// section is released even if DoTransition throws.
					Enter();
					try
					{

                        this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Pause);
					}
					finally
					{
						Leave();
					}

					// The user is told only after Leave, so the pop-up is not shown while this
					// method holds the section.
					model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.Information);
				}
			}
			return time;
        }

        #endregion

        #region Setup

		#endregion

		#region Reaction on database changes

        /// <summary>
        /// Increment the relation in the parameter RelationSelector
        /// and round round if Max is exceeded
        /// </summary>
        private void IncrementActiveRelation()
        {
            // Cycles RelationSelector through the first element of its value domain, which is used
            // as an explicit list. With the list [A, B, C], A becomes B and C wraps to A.
            IParameter par = setupParameters["RelationSelector"];
            // The current value is captured once before the loop, so assigning par.Value inside
            // the loop does not change what later iterations compare against.
            string currentValue = par.ValueString;
            IValueDomainExplicitList domain = par.ValueDomain.Elements[0] as IValueDomainExplicitList;
            for (int i = 0; i < domain.ListValues.Length; i++)
            {
                // If the current value is not in the list, no iteration matches and the parameter
                // is left unchanged.
                if (currentValue == (string)domain.ListValues[i])
                {
                    // The last entry wraps around to index 0.
                    if (i == domain.ListValues.Length - 1)
                    {
                        par.Value = domain.ListValues[0];
                    }
                    else
                    {
                        par.Value = domain.ListValues[i + 1];
                    }
                }
            }
        }

		#endregion Reaction on database changes

		#region State Machine Handling

		/// <summary>
		/// Update all connections in state machine according to its output
		/// </summary>
		protected void UpdateState(object o, RTMeasurementStateMachine.TransitionArgs args)
		{
            {
                // Each case below performs the side effects for one output and then jumps to the
                // DoNothing case, which publishes the state machine's current state. The default
                // branch throws for any output that is not listed.
                RTMeasurementStateMachine.StateOutputs currentStateOutput = args.stateOutputs;
                switch (currentStateOutput)
				{
                    // Stopping from Escape clears StartEscape, stops the frontend, unlocks and
                    // clears the relation, resets, and switches the noise generator and analog
                    // output off. Unlike most stop cases, it does not wait for sound recording.
                    case RTMeasurementStateMachine.StateOutputs.DoStopEscape:
						rtStateFunctionBlock.StartEscape = false;
                        Unlock = true;
                        frontend.Stop();
                        Unlock = false;
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // From Stored, the frontend is only stopped and reset; the relation lock and
                    // the temporary relation are left alone.
                    case RTMeasurementStateMachine.StateOutputs.DoStopStored:
                        Unlock = true;
                        frontend.Stop();
                        Unlock = false;
                        frontend.Reset();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // The running stop cases pause the frontend, wait for the sound recording
                    // block, and only then stop it, all inside the Unlock window. After that they
                    // remove the sound annotations and release the relation.
                    case RTMeasurementStateMachine.StateOutputs.DoStopBuildup:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Stop();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // The machine is already paused, so no Pause call comes before the sound wait,
                    // and the noise generator and analog output are not touched.
                    case RTMeasurementStateMachine.StateOutputs.DoStopPaused:
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Stop();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same sequence as DoStopBuildup, except that the noise generator and analog
                    // output are left as they are.
                    case RTMeasurementStateMachine.StateOutputs.DoStopRunningImpulse:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Stop();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same steps as the running-impulse stop.
                    case RTMeasurementStateMachine.StateOutputs.DoStopWaitForTrigger:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Stop();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same steps as the impulse stop, except that RelationLocked is cleared before
                    // the annotations are removed instead of after.
                    case RTMeasurementStateMachine.StateOutputs.DoStopRunningInterrupted:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Stop();
                        Unlock = false;
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.RemoveSoundRecordingAnnotations();
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Only pauses the frontend; parameters and sound recording are untouched.
                    case RTMeasurementStateMachine.StateOutputs.DoStartHalted:
                        Unlock = true;
                        frontend.Pause();
                        Unlock = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Starts interrupted-noise from Paused. It waits for sound, resets, loads
                    // EscapeTime and buildUpTime into rtStateFunctionBlock, and raises StartEscape
                    // with noise and analog output off. The frontend itself is not started here.
                    case RTMeasurementStateMachine.StateOutputs.DoStartInterruptedPaused:
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        frontend.Reset();
                        // EscapeTime is read again from the setup parameters on every start, so a
                        // changed setting takes effect at the next start.
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
						
                        rtStateFunctionBlock.StartEscape = true;
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Impulse start from Paused removes annotations and resets before starting. It
                    // writes no FeedBack value and leaves the relation lock unchanged.
                    case RTMeasurementStateMachine.StateOutputs.DoStartImpulsePaused:
                        this.RemoveSoundRecordingAnnotations();
                        frontend.Reset();
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Stops and resets. Unlike DoStopStored, it also removes the sound recording
                    // annotations.
                    case RTMeasurementStateMachine.StateOutputs.DoStopStopped:
                        Unlock = true;
                        frontend.Stop();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Leaves Stored by clearing FeedBack, resetting the frontend and
                    // reinitialising the serial measurement.
                    case RTMeasurementStateMachine.StateOutputs.DoResetStored:
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        frontend.Reset();
                        this.SerialMeasurementInit();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // The frontend is paused and the sound recording finished before feedback is
                    // cleared, post-processing resume is updated with false, and the relation is
                    // unlocked and cleared. The frontend reset comes last.
                    case RTMeasurementStateMachine.StateOutputs.DoPauseWaitForTrigger:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoStartImpulseStopped:
                        // A fresh start and a restart from stored use different feedback values:
                        // this one reports Start, the stored one reports ResetStart.
                        outputParameters["FeedBack"].Value = FeedBack.Start;
                        // Here InitStarMeasurement runs before frontend.Reset; the Stored variant
                        // below resets first.
                        InitStarMeasurement();
                        // The relation stays locked through the run until a stop, pause or reset
                        // case sets RelationLocked back to false.
                        model.SetupParameters["RelationLocked"].ValueBoolean = true;
                        frontend.Reset();
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        // RTDataAvailable is cleared at each start, and DoPausewfpause sets it
                        // true again.
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoResetPaused:
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        frontend.Reset();
                        // SerialMeasurementInit runs after the reset, and the temporary relation
                        // is cleared last.
                        this.SerialMeasurementInit();
                        this.ClearTemporaryRelation();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoResetStopped:
                        frontend.Reset();
                        this.SerialMeasurementInit();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoStartImpulseStored:
                        // Any playback from SoundPlayer is stopped before the new start. The null
                        // check covers a model that has no player.
                        if( model.SoundPlayer != null)
                        {
                            model.SoundPlayer.StopPlaying();
                        }
                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        frontend.Reset();
                        InitStarMeasurement();
                        model.SetupParameters["RelationLocked"].ValueBoolean = true;
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Restarts while waiting for trigger. It pauses and waits for sound, resets
                    // outside the Unlock window, and starts again, reporting ResetStart. The
                    // relation lock and the temporary relation are kept.
                    case RTMeasurementStateMachine.StateOutputs.DoResetWaitForTrigger:
                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        frontend.Reset();
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same sequence as DoPauseWaitForTrigger.
                    case RTMeasurementStateMachine.StateOutputs.DoPauseRunningImpulse:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // This output requires frontend to be a FrontendRT; for any other type the
                    // cast raises InvalidCastException.
                    case RTMeasurementStateMachine.StateOutputs.DoStartAfterInternalCalibStopped:
                        Unlock = true;
                        ((FrontendRT)frontend).StartAfterCalibration();
                        Unlock = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // SerialMeasurementInit runs inside the Unlock window after the sound
                    // recording is done, and the Store feedback is written last.
                    case RTMeasurementStateMachine.StateOutputs.DoStorePaused:
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        this.SerialMeasurementInit();
                        Unlock = false;
                        outputParameters["FeedBack"].Value = FeedBack.Store;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;
                        
                    // Marks data as available and saves the temporary relation with true. The
                    // store variant below passes false and then saves the project on another
                    // thread.
                    case RTMeasurementStateMachine.StateOutputs.DoPausewfpause:
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = true;
                        this.SaveTemporaryRelation(true);
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoPausewfpauseStore:
                        this.SaveTemporaryRelation(false);
                        this.StartThreadStoreContinue();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // The Pause transition is not issued from inside this handler; DoPause does it
                    // on a new thread.
                    case RTMeasurementStateMachine.StateOutputs.DoMeasurementDoneImpulse:
                        this.StartThreadPause();
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same as the impulse case, and it also switches the noise generator and
                    // analog output off.
                    case RTMeasurementStateMachine.StateOutputs.DoMeasurementDoneInterrupted:
                        this.StartThreadPause();
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same restart pattern as DoResetWaitForTrigger.
                    case RTMeasurementStateMachine.StateOutputs.DoResetRunningImpulse:
                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        frontend.Reset();
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Like DoPauseRunningImpulse, and it also switches the noise generator and
                    // analog output off.
                    case RTMeasurementStateMachine.StateOutputs.DoPauseRunningInterrupted:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.ClearTemporaryRelation();
                        frontend.Reset();
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Rearms the escape phase with a fresh EscapeTime and StartBuildup cleared
                    // after the frontend is paused and reset. Neither the frontend nor the noise
                    // generator is switched here.
                    case RTMeasurementStateMachine.StateOutputs.DoResetRunningInterrupted:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        frontend.Reset();
                        this.SerialMeasurementInit();
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.StartEscape = true;
                        rtStateFunctionBlock.StartBuildup = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // When the buildup time is reached, only the noise generator is switched off;
                    // analog output stays as it was.
                    case RTMeasurementStateMachine.StateOutputs.DoBuildupTimeReachedBuildup:
                        SetNoiseGenerator(false);
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // In RunningInterrupted, reaching the escape time arms buildup and turns noise
                    // on. Unlike the Escape variant, it neither sets analog output nor starts the
                    // frontend.
                    case RTMeasurementStateMachine.StateOutputs.DoEscapeTimeReachedRunningInterrupted:
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartBuildup = true;
                        SetNoiseGenerator(true);
						goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoResetBuildup:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        frontend.Reset();
                        this.SerialMeasurementInit();
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.StartEscape = true;
                        rtStateFunctionBlock.StartBuildup = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Leaving Escape arms buildup and enables analog output and noise, then starts
                    // the frontend on a new thread through StartThreadEscapeTimeReached.
                    case RTMeasurementStateMachine.StateOutputs.DoEscapeTimeReachedEscape:
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartBuildup = true;
                        frontend.Settings.AnalogOutputOn = true;
                        SetNoiseGenerator(true);
                        this.StartThreadEscapeTimeReached();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Reset from Escape rearms escape without pausing the frontend or waiting for
                    // sound.
                    case RTMeasurementStateMachine.StateOutputs.DoResetEscape:
                        frontend.Reset();
                        this.SerialMeasurementInit();
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.StartEscape = true;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Both phase flags are cleared before the frontend is paused.
                    case RTMeasurementStateMachine.StateOutputs.DoPauseBuildup:
                        rtStateFunctionBlock.StartBuildup = false;
                        rtStateFunctionBlock.StartEscape = false;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        frontend.Reset();
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.SerialMeasurementInit();
                        this.ClearTemporaryRelation();
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Interrupted start from Stopped. InitStarMeasurement and the relation lock
                    // come first, then the escape phase is armed with noise and analog output off.
                    // The frontend start follows later, from DoEscapeTimeReachedEscape.
                    case RTMeasurementStateMachine.StateOutputs.DoStartInterruptedStopped:
                        this.InitStarMeasurement();
                        model.SetupParameters["RelationLocked"].ValueBoolean = true;
                        frontend.Reset();
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartEscape = true;
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Pausing from Escape resets at once, with no Pause call and no sound wait.
                    case RTMeasurementStateMachine.StateOutputs.DoPauseEscape:
                        frontend.Reset();
                        this.RemoveSoundRecordingAnnotations();
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                        templateModel.PostProcessingResumeUpdate(false);
                        model.SetupParameters["RelationLocked"].ValueBoolean = false;
                        this.SerialMeasurementInit();
                        this.ClearTemporaryRelation();
                        rtStateFunctionBlock.StartEscape = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same as DoStartInterruptedStopped, plus the playback stop and ResetStart
                    // feedback.
                    case RTMeasurementStateMachine.StateOutputs.DoStartInterruptedStored:
                        if( model.SoundPlayer != null)
                        {
                            model.SoundPlayer.StopPlaying();
                        }
                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        this.InitStarMeasurement();
                        model.SetupParameters["RelationLocked"].ValueBoolean = true;
                        frontend.Reset();
                        rtStateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartEscape = true;
                        model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Disk removal from Stopped or Stored only resets the frontend.
                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedStopped:
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedStored:
                        frontend.Reset();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // For the running states, the reset happens inside the Unlock window. In the
                    // stop cases above it follows Unlock = false instead.
                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedWaitForTrigger:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedRunningImpulse:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Escape has no frontend Pause before the sound wait.
                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedEscape:
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedBuildup:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedRunningInterrupted:
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        SetNoiseGenerator(false);
                        frontend.Settings.AnalogOutputOn = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    case RTMeasurementStateMachine.StateOutputs.DoDiskRemovedPaused:
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        frontend.Reset();
                        Unlock = false;
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // CPBBandwidth is read before AdjustSingleFrequencyBandToCopy and SetFrequency
                    // run, so the noise range uses the value that was in place when the case
                    // began.
                    case RTMeasurementStateMachine.StateOutputs.DoFirstSerialFrequencyBand:
                        CpbBandwidth cbpCopyOfBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
                        AdjustSingleFrequencyBandToCopy(SerialFrequencyBandIndex);
                        SetFrequency(SerialFrequencyBandIndex);
                        DateTime dd = DateTime.Now;
                        // Debug trace of the current time and band index through
                        // Kernel.NKDbgPrintfW.
                        Kernel.NKDbgPrintfW(dd.ToString() + " BkIndexToMeasureSerially: " + BkIndexToMeasureSerially.ToString() + "\r\n");
                        // Lower and upper bounds are both BkIndexToMeasureSerially, so the noise
                        // generator covers a single band.
                        frontend.Settings.SetNoiseGeneratorFrequencyRange(cbpCopyOfBandwidth, BkIndexToMeasureSerially, BkIndexToMeasureSerially);
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartBuildup = true;
                        frontend.Settings.AnalogOutputOn = true;
                        SetNoiseGenerator(true);
                        // Only the first band starts the frontend, through a new thread;
                        // DoNextSerialFrequencyBand does not start it.
                        this.StartThreadEscapeTimeReached();
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    // Same steps as the first band, without the thread that starts the frontend.
                    case RTMeasurementStateMachine.StateOutputs.DoNextSerialFrequencyBand:
                        CpbBandwidth copyOfBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
                        AdjustSingleFrequencyBandToCopy(SerialFrequencyBandIndex);
                        SetFrequency(SerialFrequencyBandIndex);
                        DateTime d = DateTime.Now;
                        Kernel.NKDbgPrintfW(d.ToString() + " BkIndexToMeasureSerially: " + BkIndexToMeasureSerially.ToString() + "\r\n");
                        frontend.Settings.SetNoiseGeneratorFrequencyRange(copyOfBandwidth, BkIndexToMeasureSerially, BkIndexToMeasureSerially);
                        rtStateFunctionBlock.BuildupTime = buildUpTime;
                        rtStateFunctionBlock.StartBuildup = true;
                        frontend.Settings.AnalogOutputOn = true;
                        SetNoiseGenerator(true);
                        goto case RTMeasurementStateMachine.StateOutputs.DoNothing;

                    default:
						// Reached for any output without its own case, so each new StateOutputs
						// value needs a case here.
						throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());

					case RTMeasurementStateMachine.StateOutputs.DoNothing :
					case RTMeasurementStateMachine.StateOutputs.DoHasNotStoredDatawfstore :
                    case RTMeasurementStateMachine.StateOutputs.DoHasStoredDatawfstore:
                    case RTMeasurementStateMachine.StateOutputs.DoTriggedWaitForTrigger:
                    case RTMeasurementStateMachine.StateOutputs.DoBufferOverrunInFrontend:
					case RTMeasurementStateMachine.StateOutputs.DoNoFunction:
						// Every case except default ends here, so the MeasurementMachine output
						// parameter holds the state machine's state after that case's side
						// effects.
						outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
						break;
				}
			}
		}

		/// <summary>
		/// Called when we need to pause due to a transition
		/// if we dont have a new data ready state.
		/// Starts a thread that waits until we are beyond
		/// this transition
		/// </summary>
		private void StartThreadPause()
		{
			// The caller returns without waiting; DoPause runs on the new thread.
			Thread t = new Thread(new System.Threading.ThreadStart(DoPause));
			t.Name = "StartThreadPause";
			t.Start();
			// put our new thread and the main thread at the same priority level.
			t.SetThreadQuantum(0);

		}

		private void DoPause()
		{
			// The frontend pause and the Pause transition are made together inside one Enter/Leave
			// section.
			Enter();
			// paus the MC, no need to feed it with NMT data which may resume
			// the MC to state Wfpause.
			Unlock = true;
			frontend.Pause();
			Unlock = false;

			// the transition that took place was because we are done with the measurement
			// we now make a paus transition of the machine
			this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Pause);
			Leave();
		}


		/// <summary>
		/// Called when we need to start due to a transition
		/// if we dont have a new data ready state.
		/// Starts a thread that waits until we are beyond
		/// this transition
		/// </summary>
		private void StartThreadEscapeTimeReached()
		{
			// Runs DoStart on a new thread. DoEscapeTimeReachedEscape and
			// DoFirstSerialFrequencyBand use it.
			Thread t = new Thread(new System.Threading.ThreadStart(DoStart));
			t.Name = "StartThreadEscapeTimeReached";
			t.Start();
			// put our new thread and the main thread at the same priority level.
			t.SetThreadQuantum(0);
		}

		private void DoStart()
		{
			// Only the frontend is started; no transition is issued.
			Enter();
			// start the MC
			Unlock = true;
			frontend.Start();
			Unlock = false;
			Leave();
		}

		/// <summary>
		/// Called when we need to continue due to a transition
		/// if we dont have a new data ready state.
		/// Starts a thread that waits until we are beyond
		/// this transition
		/// </summary>
		private void StartThreadStoreContinue()
		{
			// DoStoreContinue, and with it SaveProject, runs on the new thread, outside
			// UpdateState.
			Thread t = new Thread(new System.Threading.ThreadStart(this.DoStoreContinue));
			t.Name = "StartThreadStoreContinue";
			t.Start();
			// put our new thread and the main thread at the same priority level.
			t.SetThreadQuantum(0);

		}

		private void DoStoreContinue()
		{
			// SaveProject is called without Enter. If it returns false, no transition is made and
			// the machine stays where storing left it.
			if (model.SaveProject(false))
			{
				// may be same number
				if ((TriggerRepeat)setupParameters["TriggerRepeat"].Value == TriggerRepeat.on &&
						(Excitation)setupParameters["Excitation"].Value == Excitation.Impulsive)
				{
					//continue to trig
					Enter();
					// With trigger repeat on and impulsive excitation, measurement restarts at once
					// to wait for the next trigger. Every other combination stops after storing.
					this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.StartImpulse);
					Leave();
				}
			}
		}


        /// <summary>
        /// Waits for the state event if requested.
        /// </summary>
        /// <param name="wait">true to wait for the state event</param>
        protected virtual void WaitForMajorState(bool wait)
        {
            // With wait false the method returns at once. With true it blocks the calling thread
            // until stateEvent is signalled, with no timeout.
            if (wait)
            {
                stateEvent.WaitOne();
            }
        }

		#endregion
	}
}
