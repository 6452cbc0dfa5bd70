/*
 * Holds the parameter-change handlers and measurement-machine members for a reverberation time
 * measurement machine. Before-change handlers either accept a setup change, calling
 * ActionsBeforeChange first, or reject it by setting eventArgs.Fail. Most setup changes are
 * blocked while the working project's T2 relations hold data. The after-change handler maps the
 * measurement state parameter onto the MeasState output and the user's last state. Decay results
 * flow from reverberationDecay into reverberationTimeDisplayBuffer when a decay stops. A
 * background loop refreshes TimeRemaining and, inside the Enter/Leave critical region, checks the
 * wind screen and CCLD status; Dispose stops that loop before releasing the function blocks.
 */
using System;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
	{
//BeforeChange methods****************************************************************************
    protected virtual void NoPosPerSourceBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        // Both checks must pass. Because && short-circuits, the confirmation dialog is never shown
        // when CriticalSetupChangeAllowed already refused the change, for example when the project
        // holds data.
        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            // ActionsBeforeChange runs before the receiver list is rebuilt below, so it sees the
            // project as it was before the change.
            ActionsBeforeChange();
            // Receivers are rebuilt only when MeasAllPos is on. Otherwise the new count is
            // accepted without touching the project. The stored value is cast to int and then to
            // the enum.
            if ((MeasAllPos)(int)setupParameters["MeasAllPos"].Value == MeasAllPos.on)
            {
                // NewValue is the requested number of positions per source. verifyNoPositions
                // counts receivers assigned so far and ends at sources times wanted positions.
                int wantedNoPositions = (int)eventArgs.NewValue;
                int verifyNoPositions = 0;
                // With no working project, the as-cast gives null and the rebuild is skipped, but
                // the change is still accepted because Fail stays false.
                IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
                if (project != null)
                {
                    // Example: with 2 sources, 3 wanted and 4 existing receivers, receivers 0 to 2
                    // get source 0 and receiver 3 gets source 1. Two new receivers are then
                    // created for source 1, and verifyNoPositions ends at 6.
                    for (int i = 0; i < project.Functions["T2"].Sources.Count; i++)
                    {
                        for (int j = 0; j < wantedNoPositions; j++)
                        {
                            // Existing receivers are reused in list order and only reassigned to
                            // the current source. New receivers are created only once every
                            // existing one has been used.
                            if (verifyNoPositions < project.Functions["T2"].Receivers.Count)
                            {
                                project.Functions["T2"].Receivers[verifyNoPositions].Source =
                                    project.Functions["T2"].Sources[i].Name;
                            }
                            else
                            {
                                // Each created receiver gets a freshly generated name and is tied
                                // to the current source in the same call.
                                project.Functions["T2"].CreateReceiver(
                                    project.Functions["T2"].GenerateReceiverName(),
                                    project.Functions["T2"].Sources[i].Name);
                            }
                            verifyNoPositions++;
                        }
                    }
                    // Surplus receivers are removed from the end until the count equals sources
                    // times wanted positions. Example: 1 source, 2 wanted and 5 existing gives
                    // three deletions. The loop relies on Delete reducing Receivers.Count.
                    while (project.Functions["T2"].Receivers.Count > verifyNoPositions)
                    {
                        project.Functions["T2"].Receivers[project.Functions["T2"].Receivers.Count - 1].Delete();
                    }
                }
            }
        }
        else
        {
            // Setting Fail rejects the change so the parameter keeps its old value.
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// A lower frequency change is a critical setup change. It goes through only when
    /// CriticalSetupChangeAllowed passes and the user confirms, and otherwise it is rejected.
    /// </summary>
    protected virtual void LowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Follows the same rule as the lower frequency handler: project data or a declined
    /// confirmation rejects the change.
    /// </summary>
    protected virtual void HigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Never sets Fail, so every change to this parameter goes through without confirmation and
    /// without ActionsBeforeChange.
    /// </summary>
    protected virtual void WBLowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }
    }

    /// <summary>
    /// Like the wideband lower frequency handler, this never rejects a change.
    /// </summary>
    protected virtual void WBHigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }
    }

    /// <summary>
    /// Never rejects a change and never calls ActionsBeforeChange.
    /// </summary>
    protected virtual void EnsembleAveragingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }
    }

    /// <summary>
    /// Unlike the handlers above, this one does not check the sender type and looks only at Part
    /// before applying the critical setup rule.
    /// </summary>
    protected virtual void GeneratorTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Same rule as the generator type handler: no sender check, then the critical setup check plus
    /// confirmation.
    /// </summary>
    protected virtual void NoiseTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
                    
        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// The noise level is guarded by the same critical setup check and confirmation as the noise
    /// type.
    /// </summary>
    protected virtual void NoiseLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
                    
        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Equalization type changes follow the same critical setup and confirmation rule.
    /// </summary>
    protected virtual void SoundSourceEqualizationTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
                    
        if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
        {
            ActionsBeforeChange();
        }
        else
        {
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Never sets Fail or calls ActionsBeforeChange, so build-up time changes always go through.
    /// </summary>
    protected virtual void BuildUpTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
    }

    /// <summary>
    /// The veto applies only when measurementsSupported is true; otherwise the change passes
    /// without ActionsBeforeChange. CriticalSetupChangeAllowed is not consulted, so data in the
    /// project does not block this change, and only the user's confirmation does.
    /// </summary>
    protected override void SoundRecordingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)             
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (measurementsSupported)
        {
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                // Change Settings
                ActionsBeforeChange();
            }
            else
            {
                // Not allowed => return old value
                eventArgs.Fail = true;
            }
        }
    }

    /// <summary>
    /// Needs only the user's confirmation; stored project data does not block a sample frequency
    /// change.
    /// </summary>
    protected override void SoundRecordingSampleFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)             
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (ConfirmChange(ConfirmedChange.Setup))
        {
            // Change Settings
            ActionsBeforeChange();
        }
        else
        {
            // Not allowed => return old value
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Guarded by confirmation only, like the other sound recording settings.
    /// </summary>
    protected override void MaxPeakRecordingLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (ConfirmChange(ConfirmedChange.Setup))
        {
            // Change Settings
            ActionsBeforeChange();
        }
        else
        {
            // Not allowed => return old value
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Automatic gain control changes need confirmation only and are not blocked by project data.
    /// </summary>
    protected override void AutomaticGainControlBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (ConfirmChange(ConfirmedChange.Setup))
        {
            // Change Settings
            ActionsBeforeChange();
        }
        else
        {
            // Not allowed => return old value
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Frequency weighting changes need confirmation only.
    /// </summary>
    protected override void SoundRecordingFrequencyWeightingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        if (ConfirmChange(ConfirmedChange.Setup))
        {
            // Change Settings
            ActionsBeforeChange();
        }
        else
        {
            // Not allowed => return old value
            eventArgs.Fail = true;
        }
    }

    /// <summary>
    /// Overrides the base handler but never sets Fail, so every max input level change is accepted.
    /// </summary>
    protected override void MaxInputLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

    }

    /// <summary>
    /// The pre-recording time handler and the post, minimum, maximum and limited recording time
    /// handlers below accept every change without confirmation.
    /// </summary>
    protected override void SoundRecordingPreRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
    }

    protected override void SoundRecordingPostRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
    }

    protected override void SoundRecordingMinimumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
    }

    protected override void SoundRecordingMaximumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }
    }

    protected override void SoundRecordingLimitedRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

    }

    /// <summary>
    /// Trigger input type changes are never rejected here.
    /// </summary>
    protected override void TriggerInputTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

    }

//AfterChange ***********************************************
    protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        // Part is tested as a flag set here. A change that includes Value together with other
        // parts is still handled, whereas the before-change handlers require Part to equal Value
        // exactly.
        if ((eventArgs.Part & ParameterChange.Value) == 0)
        {
            // Only resolve changes to parameter value...
            return;
        }

        if (measurementsSupported)
        {
            // The sender's value is read as a state of the state machine, so this handler is meant
            // for the state parameter. Each case sets both the displayed MeasState and the user's
            // LastMeasState.
            switch ((RTMeasurementStateMachine.States)p.Value)
            {
                case RTMeasurementStateMachine.States.Error:
                    {
                        outputParameters["MeasState"].Value = States.Error;
                        model.CurrentUser.LastMeasState = States.Error;
                        break;
                    }
                // Halted is reported the same way as Error.
                case RTMeasurementStateMachine.States.Halted:
                    {
                        outputParameters["MeasState"].Value = States.Error;
                        model.CurrentUser.LastMeasState = States.Error;
                        break;
                    }
                case RTMeasurementStateMachine.States.Paused:
                    {
                        outputParameters["MeasState"].Value = States.Paused;
                        model.CurrentUser.LastMeasState = States.Paused;
                        break;
                    }
                // These intermediate states leave both outputs unchanged, so the previously shown
                // state stays visible.
                case RTMeasurementStateMachine.States.PausedBeforeStore:
                case RTMeasurementStateMachine.States.wfstore:
                case RTMeasurementStateMachine.States.wfpause:
                case RTMeasurementStateMachine.States.wfpauseStore:
                    {
                        break;
                    }
                case RTMeasurementStateMachine.States.RunningImpulse:
                    {
                        outputParameters["MeasState"].Value = States.Running;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;
                    }
                case RTMeasurementStateMachine.States.RunningInterrupted:
                    {
                        outputParameters["MeasState"].Value = States.Running;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;
                    }
                // WaitForTrigger, Escape and Buildup show their own state in MeasState but record
                // Running as the user's last state.
                case RTMeasurementStateMachine.States.WaitForTrigger:
                    {
                        outputParameters["MeasState"].Value = States.WaitForTrigger;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;
                    }
                case RTMeasurementStateMachine.States.Escape:
                    {
                        outputParameters["MeasState"].Value = States.Escape;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;
                    }
                case RTMeasurementStateMachine.States.Buildup:
                    {
                        outputParameters["MeasState"].Value = States.BuildUp;
                        model.CurrentUser.LastMeasState = States.Running;
                        break;
                    }
                // Stored and Stopped are also reported as Error, in both MeasState and
                // LastMeasState.
                case RTMeasurementStateMachine.States.Stored:
                case RTMeasurementStateMachine.States.Stopped:
                    {
                        outputParameters["MeasState"].Value = States.Error;
                        model.CurrentUser.LastMeasState = States.Error;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    protected virtual void UpdatePersistentOverload_AfterChange(object sender, ParameterEventArgs eventArgs)
    {
        IParameter p = sender as IParameter;
        if (p == null)
        {
            // sender is not a parameter!
            return;
        }

        // Requires Part to equal Value exactly, unlike the bitwise test in the handler above.
        if (eventArgs.Part != ParameterChange.Value)
        {
            // Only resolve changes not triggered by parameter regulation...
            return;
        }

        // The parameter value is taken as an int array and only element 0 is examined. The output
        // is true when that element has the OVERLOADED bit set, regardless of its other bits.
        outputParameters["PersistentOverload"].ValueBoolean = (((int[])p.Value)[0] & CalculationSupport.OVERLOADED) != 0;
    }

// Handlers of sub moduls messages
    protected override void frontend_ExecuteCommand(CommandType command, object data)
    {
        // The decay, GPS, sound recording and calibration blocks receive every command, including
        // None. The display buffers and the state block receive only real commands.
        reverberationDecay.CommandHandler(command, data); // Model to function block communication
        gpsData.CommandHandler(command, data);
        soundRecordingBlock.CommandHandler(command, data);
        calibration.CommandHandler(command, data);
        if (command != CommandType.None)
        {
            reverberationTimeDisplayBuffer.CommandHandler(command, data);
            fastDisplayBuffer.CommandHandler(command, data); // Model to function block communication
            rtStateFunctionBlock.CommandHandler(command, data);
        }
    }


//functions for common for all measurement machines

    public void ReverberationDecay_StateChange(ReverberationDecay.ReverberationDecayState stateChange, object data)
    {
        // Receives state notifications from reverberationDecay, which Dispose unsubscribes, and
        // turns them into state machine transitions or result hand-over.
        switch (stateChange)
        {
            case ReverberationDecay.ReverberationDecayState.Activated:
                {
                    // With impulsive excitation the activation itself counts as the trigger.
                    if ((Excitation)(int)setupParameters["Excitation"].Value == Excitation.Impulsive)
                    {
                        stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Trigged);
                    }
                    break;
                }
            case ReverberationDecay.ReverberationDecayState.NextEnsemble:
                {
                    // With interrupted noise excitation each new ensemble ends the escape period.
                    if ((Excitation)(int)setupParameters["Excitation"].Value == Excitation.InterruptedNoise)
                    {
                        stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.EscapeTimeReached);
                    }
                    break;
                }
            // When a decay stops, its curve, T20, T30 and EDT values, their statuses and their
            // regressions are copied into the display buffer. Only afterwards are the relation
            // unlocked and MeasurementDone set, so the buffer already holds the results when the
            // state block sees completion.
            case ReverberationDecay.ReverberationDecayState.Stopped:
                {
                    reverberationTimeDisplayBuffer.DecayInput = reverberationDecay.DecayOutput;
                    reverberationTimeDisplayBuffer.T20Input = reverberationDecay.T20Output;
                    reverberationTimeDisplayBuffer.T30Input = reverberationDecay.T30Output;
                    reverberationTimeDisplayBuffer.EdtInput = reverberationDecay.EdtOutput;
                    reverberationTimeDisplayBuffer.T20StatusInput = reverberationDecay.T20Status;
                    reverberationTimeDisplayBuffer.T30StatusInput = reverberationDecay.T30Status;
                    reverberationTimeDisplayBuffer.EdtStatusInput = reverberationDecay.EdtStatus;
                    reverberationTimeDisplayBuffer.T20RegressionInput = reverberationDecay.T20Regression;
                    reverberationTimeDisplayBuffer.T30RegressionInput = reverberationDecay.T30Regression;
                    reverberationTimeDisplayBuffer.EdtRegressionInput = reverberationDecay.EdtRegression;
                    // Clearing RelationLocked lets the relation be changed again once the decay
                    // has finished.
                    model.SetupParameters["RelationLocked"].ValueBoolean = false;
                    rtStateFunctionBlock.MeasurementDone = true;
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// The state machine is moved into its overrun state first, then the project is saved, and only
    /// then is the user shown the error dialog.
    /// </summary>
    protected override void bufferOverrunInFrontend()
    {
        stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.BufferOverrunInFrontend);
        model.SaveProject(false);
        model.QueryUser(model.Localization.GetString("GUI.BufferOverrun"),
                   PopUpButtons.Ok, PopUpSeverity.Error);
    }

    /// <summary>
    /// Runs until windScreenAutoDetectRunning is cleared. Each sleep updates TimeRemaining, and
    /// after tempNumWindow sleeps the loop runs the wind screen and CCLD checks inside the critical
    /// region.
    /// </summary>
    protected override void WindScreenAutoDetectThread()
    {
        // These counts are numbers of sleeps. Example: if WarningPeriodMs were 1000 ms, the checks
        // would run every 3 s, or every 30 s after a deferral.
        int CHECK_EVERY_NUM_WINDOW = 3;
        int PENDING_UPDATE_WINDOW = 30;

        int tempNumWindow = CHECK_EVERY_NUM_WINDOW;
        int warningMs = WarningPeriodMs;
        int i;

        WindScreenCorrection wsNew = WindScreenCorrection.NoCorrection;
        WindScreenCorrection wsNewCh2 = WindScreenCorrection.NoCorrection;
        
        IParameter timeRemaining = outputParameters["TimeRemaining"];
        // TimeRemaining stays undefined until the first sleep has passed.
        timeRemaining.Undefined = true;
        
        // lastState starts as Paused. The first detection of Paused or Stored therefore gives no
        // warning, but the first entry into RunningImpulse does.
        RTMeasurementStateMachine.States lastState = RTMeasurementStateMachine.States.Paused;
        
        while (windScreenAutoDetectRunning)
        {
            i = 0;
            while (i < tempNumWindow)
            {
                Thread.Sleep(warningMs);
                i++;
                TimeSpan remaining = TimeRemaining();
                
                // A negative remaining time marks the output undefined instead of showing a
                // negative span.
                if (remaining.TotalSeconds < 0f)
                {
                    timeRemaining.Undefined = true;
                }
                else
                {
                    timeRemaining.ValueTimeSpan = remaining;
                }

                // The flag is checked after each sleep. Once Dispose clears it, the thread exits
                // after at most one more sleep, unless it is already in the check section below.
                if (!windScreenAutoDetectRunning)
                {
                    return;
                }
            }
            // The default period is restored here, and the branches below may lengthen it to
            // PENDING_UPDATE_WINDOW for the next pass.
            tempNumWindow = CHECK_EVERY_NUM_WINDOW;

            Enter();

            // The calibration flag is read once, under the critical region, and the same value
            // gates both blocks below.
            bool calibrationActive = calibration.CalibrationActive;
            bool updateGlobalChanged = false;
            bool updateChannelChanged = false;
 
            try
            {
                // The wind screen is checked only when no measurement is running. In other states
                // both update flags stay false, so no dialog can appear.
                if (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.Stopped)
                {
                    CheckWindScreen(out wsNew, out updateGlobalChanged, out wsNewCh2, out updateChannelChanged);
                }

                if (!calibrationActive)
                {
                    if (updateGlobalChanged || updateChannelChanged)
                    {
                        // While updates are suspended, the dialog is skipped and the next check is
                        // deferred to 30 sleeps.
                        if (WindscreenSuspendUpdate)
                        {
                            tempNumWindow = PENDING_UPDATE_WINDOW;
                            // change frequency of checks (until Insertion Loss screen closed!)
                        }
                        else
                        {
                            // Leave critical region to call confirm dialog
                            Leave();
                            // The critical region is released before this call so that members
                            // such as CantStore and HasStored are not blocked while the user
                            // answers. It is re-entered afterwards so the Leave in finally stays
                            // paired.
                            if (ConfirmWindScreenCorrection())
                            {
                                // True -> do the change
                                model.SetupParameters["WindScreenCorrection"].Value = wsNew;
                                model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch1)].Value = wsNewCh2;
                            }
                            else
                            {
                                // False -> don't do the change but also start waiting period
                                tempNumWindow = PENDING_UPDATE_WINDOW;
                            }
                            // re-enter critical region
                            Enter();
                        }
                    }
                }
                // The CCLD check also runs outside the critical region and is skipped while
                // calibration is active.
                if (!calibrationActive)
                {
                    // Leave critical region to call backend to check overload...
                    Leave();
                    // ReSharper disable RedundantAssignment
                    bool overloaded = TransducerCCLDPowered();
                    // ReSharper restore RedundantAssignment
                    // re-enter critical region.
                    Enter();

                    // A warning is shown once per entry into RunningImpulse, or once per entry
                    // into Paused or Stored, and only if the frontend reports a CCL error and no
                    // timer start is set. lastState changes only while overloaded is true, so
                    // repeated passes in the same state give no further popups.
                    if (overloaded)
                    {
                        if (stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse)
                        {
                            if (lastState != RTMeasurementStateMachine.States.RunningImpulse)
                            {
                                // Detect transition into RunningImpulse
                                if (frontend.GetCCLError && !model.Timers.TimerStart)
                                {
                                    model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                }
                                lastState = RTMeasurementStateMachine.States.RunningImpulse;
                            }
                        }
                        else if (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused
                            || stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored)
                        {
                            if (lastState != RTMeasurementStateMachine.States.Paused)
                            {
                                // Detect transition into Paused
                                if (frontend.GetCCLError && !model.Timers.TimerStart)
                                {
                                    model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                }
                                lastState = RTMeasurementStateMachine.States.Paused;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Pairs with the Enter before the try, so the region is released even if a check
                // throws.
                Leave();
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The disposed guard makes repeated calls do nothing, including the call to the base.
        if (!disposed)
        {
            if (disposing)
            {
                // The flag is cleared before Join. Otherwise the loop would never end and Join
                // would block forever.
                windScreenAutoDetectRunning = false;
                if (windScreenAutoDetectThread != null)
                {
                    windScreenAutoDetectThread.Join();
                    windScreenAutoDetectThread = null;
                }

                if (reverberationTimeDisplayBuffer != null)
                {
                    reverberationTimeDisplayBuffer.Dispose();
                    reverberationTimeDisplayBuffer = null;
                }

                if (fastDisplayBuffer != null)
                {
                    fastDisplayBuffer.Dispose();
                    fastDisplayBuffer = null;
                }
 
                if (reverberationDecay != null)
                {
                    // Unsubscribing first stops further state change callbacks from reaching the
                    // display buffer, which has already been released.
                    reverberationDecay.StateChange -= ReverberationDecay_StateChange;
                    reverberationDecay.Dispose();
                    reverberationDecay = null;
                }
                if (soundRecordingBlock != null)
                {
                    soundRecordingBlock.Dispose();
                    soundRecordingBlock = null;
                }
                
                if (stateMachine != null)
                {
                    // The frontend is stopped unless the state machine is already Halted, followed
                    // by a fixed 500 ms wait for it to settle.
                    if (stateMachine.CurrentState != RTMeasurementStateMachine.States.Halted)
                    {
                        frontend.Stop();
                        Thread.Sleep(500); // Wait until frontend has stopped...
                    }

                    stateMachine.MeasurementControl -= UpdateState;
                }
            }

            // The base part is disposed after all members of this class, and only on the first
            // call.
            base.Dispose(disposing);
        }
    }

//IMeasurementMachine functions
    public override bool CantStore
    {
        get
        {
            Enter();
            try
            {
                // Active calibration forbids storing, whatever the measurement state.
                if (calibration.CalibrationActive)
                {
                    return true;
                }
                
                // Storing is allowed only in Paused or PausedBeforeStore, and every other state
                // returns true.
                if (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.PausedBeforeStore)
                {
                    return false;
                }
                return true;
            }
            finally
            {
                Leave();
            }
        }
    }

    public bool DataInProject
    {
        get
        {
            // Returns false when there is no working project or its T2 relations are null.
            // Otherwise it returns true at the first relation that has data or is temporary.
            IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
            if ((project == null) || (project.Functions["T2"].Relations == null))
            {
                return false;
            }

            for (int i = 0; i < project.Functions["T2"].Relations.Count; i++)
            {
                if (project.Functions["T2"].Relations[i].HasData || project.Functions["T2"].Relations[i].Temporary)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool UnsavedDataInProject
    {
        get
        {
            // Unlike DataInProject, only temporary relations count here; relations that hold data
            // but are not temporary do not.
            IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
            if (project != null)
            {
                foreach (IPersistentDataRelation relation in project.Functions["T2"].Relations)
                {
                    if (relation.Temporary)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public override float SoundCpuInstantaneousLoad
    {
        get
        {
            if (soundRecordingBlock != null)
            {
                return soundRecordingBlock.CpuInstantaneousLoad;
            }
            return 0.0f;
        }
    }

    public override float DisplayBufferCpuInstantaneousLoad
    {
        get
        {
            // Both buffers must exist. If either has been released by Dispose, the result is 0
            // even though the other one is still present.
            if (reverberationTimeDisplayBuffer != null && fastDisplayBuffer != null)
            {
                return reverberationTimeDisplayBuffer.CpuInstantaneousLoad + fastDisplayBuffer.CpuInstantaneousLoad;
            }
            return 0.0f;
        }
    }

    public override float FrontendCpuInstantaneousLoad
    {
        get
        {
            return frontend.CpuInstantaneousLoad;
        }
    }

    public override string FrontendName
    {
        get { return frontend.Name; }
    }

    public override bool HasStored
    {
        get
        {
            Enter();
            // The state is read inside the critical region so it is consistent with the background
            // loop's checks.
            bool hasStored = stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored;
            Leave();
            return hasStored;
        }
    }

    public override bool TestSignal
    {
        get
        {
            return frontend.Settings.TestSignal;
        }
        set
        {
            frontend.Settings.TestSignal = value;
        }
    }

    #region IMeasurementMachine Members

    public override void BackErase()
    {
        // Back-erase here only resets the FeedBack output to NoFunction.
        outputParameters["FeedBack"].Value = FeedBack.NoFunction;
        return;
    }
    #endregion

    /// <summary>
    /// Used by the critical setup handlers before they ask for confirmation. During Init every
    /// change is allowed. Afterwards a project with measured or temporary T2 relations blocks the
    /// change and shows a warning, and the caller then sets Fail.
    /// </summary>
    bool CriticalSetupChangeAllowed()
    {
        if (Init)
        {
            return true;
        }
        
        if (DataInProject)
        {
            string message = model.Localization.GetString("GUI.Warning.CannotChangeSetup");
            model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Warning);
            return false;
        }
        return true;
    }

    }
}
