/*
 * Reacts to changes of the BA measurement machine's setup and result parameters. Each handler
 * checks which part of the parameter changed (Value, Undefined or ValueDomain) and updates the
 * state that depends on it. Function, input and standard/task changes rewrite the shared
 * ChannelUsed selection, enable or disable dependent parameters, recompute room averages and
 * results, and save the setup to the project. Several handlers share the awaitChangesToSetup
 * counter, the doResultCalculations flag and the Init flag. The two flags are saved, overridden
 * and restored around nested parameter writes, so that the handlers those writes fire do not
 * recalculate or reinitialise too early. The input-related overrides run their base behaviour and
 * then rerun the relation selector handler.
 */
#region Using

using System.Text;
using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.BasicEnv.Calculations;
using System.Collections.Generic;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// MeasurementMachine extended with BA Statistical measurement functionality
    /// </summary>
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {

#region Row 41, Standard calculations

        /// <summary>
        /// Handling the action of Change Row 413, Function.
        /// </summary>
        protected virtual void BAFunctionAfterChange(object sender, ParameterEventArgs e)
		{
            // TemplateDirty is captured here and written back at the end, so the setup rewrites
            // below leave the flag as it was on entry, whether it was set or clear.
            bool oldTemplateDirtyValue = this.systemParameters["TemplateDirty"].ValueBoolean;

            IParameter parameter = (IParameter)sender;
			// Only Value and Undefined changes are acted on. A ValueDomain change falls through
			// the switch, and only the TemplateDirty restore at the end runs.
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
			    {
			        // Counts a pending setup change, as the input and standard/task handlers in
			        // this file also do.
			        awaitChangesToSetup++;

			        // The selected function is cached in currentFunction. LevelPlannedAfterChange
			        // and ReverbPlannedAfterChange read it later, and the relation selector
			        // rewiring below keys on it.
			        this.currentFunction = (BACalculation.SuppFunc) parameter.Value;
			        // Channel, state machine and simulation settings are only touched when
			        // measurements are supported. Otherwise only the generator setup, the
			        // post-change actions, the relation selector handling and the save below run.
			        if (this.measurementsSupported)
			        {
			            // Enter and Leave bracket the state machine and settings changes of the
			            // switch, and Leave runs after whichever case was taken.
			            Enter();
			            // Channel1 is only a default for the local variable. For a function
			            // outside L1, L2, B2 and T2, such as L1andL2, no case matches and
			            // ChannelUsed is left unchanged.
			            ChannelUsed channelUsed = ChannelUsed.Channel1;
			            switch (this.currentFunction)
			            {
			                // L1, L2 and B2 share one pattern: use the Leq state machine, copy the
			                // function's own input parameter into ChannelUsed, set the matching
			                // simulation type and switch one-second Leq on.
			                case BACalculation.SuppFunc.L1:
			                    stateMachine.UseLeqStateMachine = true;
			                    // Whatever channel L1Input holds becomes ChannelUsed, so the
			                    // measurement listens on the input chosen for this function.
			                    channelUsed = (ChannelUsed)model.SetupParameters[SetupDefinition.L1Input].Value;
			                    model.SetupParameters[SetupDefinition.ChannelUsed].Value = channelUsed;
			                    
			                    ((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.L1;
			                    ((SettingsBA)frontend.Settings).Leq1Sec = true;
			                    break;
			                case BACalculation.SuppFunc.L2:
			                    stateMachine.UseLeqStateMachine = true;
			                    channelUsed = (ChannelUsed)model.SetupParameters[SetupDefinition.L2Input].Value;
			                    model.SetupParameters[SetupDefinition.ChannelUsed].Value = channelUsed;
			                    
			                    ((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.L2;
			                    ((SettingsBA)frontend.Settings).Leq1Sec = true;
			                    break;
			                case BACalculation.SuppFunc.B2:
			                    stateMachine.UseLeqStateMachine = true;
			                    channelUsed = (ChannelUsed)model.SetupParameters[SetupDefinition.B2Input].Value;
			                    model.SetupParameters[SetupDefinition.ChannelUsed].Value = channelUsed;
			                    
			                    ((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.B2;
			                    ((SettingsBA)frontend.Settings).Leq1Sec = true;
			                    break;
			                // T2 is the only case that turns the Leq state machine and one-second
			                // Leq off. Its simulation type also depends on the Excitation
			                // parameter.
			                case BACalculation.SuppFunc.T2:
			                    stateMachine.UseLeqStateMachine = false;
			                    channelUsed = (ChannelUsed)model.SetupParameters[SetupDefinition.T2Input].Value;
			                    model.SetupParameters[SetupDefinition.ChannelUsed].Value = channelUsed;
			                    // Impulsive excitation selects the impulse simulation, and any
			                    // other excitation value selects interrupted noise.
			                    if (((Excitation) model.SetupParameters[SetupDefinition.Excitation].Value) == Excitation.Impulsive)
			                    {
			                        ((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2Impulse;
			                    }
			                    else
			                    {
			                        ((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2InterruptedNoise;
			                    }
			                    ((SettingsBA)frontend.Settings).Leq1Sec = false;
			                    break;
			            }

			            Leave();

			            // The display buffer receives the new function only after the switch, so
			            // it matches the channel and state machine just set.
			            this.baDisplayBuffer.Function = this.currentFunction;
                    }

                    // These steps run whether or not measurements are supported.
                    SetupGenerator();
			        ActionsAfterChange();
			        // The RelationSelector subscription follows the function. The handler is
			        // removed from the parameter keyed by RelationSelector plus
			        // FunctionBeforeValue, the value domain is refreshed, and the handler is
			        // attached to the parameter keyed by the current function. Switching from L1
			        // to T2, for example, detaches from the L1-keyed parameter and attaches to the
			        // T2-keyed one. Without the removal, the earlier parameter would keep invoking
			        // RelationSelector_AfterChange. templateModel must be a BAModel for the cast
			        // to succeed.
			        if (this.templateModel != null)
			        {
			            setupParameters[SetupDefinition.RelationSelector + FunctionBeforeValue.ToString()].AfterChange -= RelationSelector_AfterChange;
			            ((BAModel) this.templateModel).UpdateRelationSelectorValueDomain();
			            setupParameters[SetupDefinition.RelationSelector + this.currentFunction.ToString()].AfterChange += RelationSelector_AfterChange;
			        }

			        // Saving comes after all dependent parameters are updated, so the stored setup
			        // reflects the new function.
			        SaveSetupToProject(true);
            }
                    break;
            }
            // Runs for every change part, including ValueDomain.
            this.systemParameters["TemplateDirty"].SetValue(oldTemplateDirtyValue);
        }

        #endregion

        #region InputXXX wrappers calls baseimplementation and adds the function which calculates the reduction values

        /// <summary>
        /// Each override in this region runs the base handler first and then sends a synthetic
        /// Value change for RelationSelectorParameter, so RelationSelector_AfterChange runs against
        /// the updated input state.
        /// </summary>
        protected override void InputAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.InputAfterChangeHandler(sender, eventArgs);
            RelationSelector_AfterChange(RelationSelectorParameter, new ParameterEventArgs(ParameterChange.Value));
        }


        /// <summary>
        /// Unlike the neighbouring overrides, this one does not call the base handler; only the
        /// relation selector handler runs.
        /// </summary>
        protected override void TransducerIdAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            RelationSelector_AfterChange(RelationSelectorParameter, new ParameterEventArgs(ParameterChange.Value));
        }


        protected override void SoundFieldAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.SoundFieldAfterChangeHandler(sender, eventArgs);
            RelationSelector_AfterChange(RelationSelectorParameter, new ParameterEventArgs(ParameterChange.Value));
        }

        protected override void WindScreenAutoDetectAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.WindScreenAutoDetectAfterChangeHandler(sender, eventArgs);
            RelationSelector_AfterChange(RelationSelectorParameter, new ParameterEventArgs(ParameterChange.Value));
        }

        protected override void WindScreenCorrectionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.WindScreenCorrectionAfterChangeHandler(sender, eventArgs);
            RelationSelector_AfterChange(RelationSelectorParameter, new ParameterEventArgs(ParameterChange.Value));
        }

        #endregion

        #region setup parameters


        /// <summary>
        /// Correct for background noise. Both for BA and T-10
        /// </summary>
        private void CorrectForBackgroundNoise_AfterChange(object sender, ParameterEventArgs e)
        {
            // Only the L2 side is touched here: its relation parameters are reloaded and its room
            // average recomputed before the results are recalculated.
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    LoadRelationParametersLeq(BACalculation.SuppFunc.L2);
                    CalculateRoomAverageLeq(BACalculation.SuppFunc.L2);
                    ResultCalculations();

                    // Reported as a non-critical setup change, whereas the input handlers call
                    // SetupParameterChanged.
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called when any of the parameters affecting whether room volume measurement should be re-done, 
        /// is changed.
        /// </summary>
        private void RecalculationNeeded_AfterChange(object sender, ParameterEventArgs e)
        {
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The sender's name decides which room average is recalculated.
                    // ReceivingRoomVolume recomputes L2, SourceRoomVolume recomputes L1, and any
                    // other sender only reruns the result calculations.
                    string name = ((IParameter) sender).Name;
                    if (name == SetupDefinition.ReceivingRoomVolume)
                    {
                        CalculateRoomAverageLeq(BACalculation.SuppFunc.L2);
                    }
                    else if (name == SetupDefinition.SourceRoomVolume)
                    {
                        CalculateRoomAverageLeq(BACalculation.SuppFunc.L1);
                    }
                    ResultCalculations();
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Level measurement is enabled/disabled.
        /// </summary>
        private void LevelPlannedAfterChange(object sender, ParameterEventArgs e)
        {
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:	
                    // Off disables the level source count, the L1 and L2 counts per source and the
                    // level flow. On enables them all, except NoOfL1PerSource, which stays
                    // disabled for the Facade task.
                    if ((OffOn)parameter.Value == OffOn.off)
                    {
                        setupParameters[SetupDefinition.NoOfLevelSources].Enabled = false;
                        setupParameters[SetupDefinition.NoOfL1PerSource].Enabled = false;
                        setupParameters[SetupDefinition.NoOfL2PerSource].Enabled = false;
                        setupParameters[SetupDefinition.LevelMeasFlow].Enabled = false;
                    }
                    else
                    {
                        setupParameters[SetupDefinition.NoOfLevelSources].Enabled = true;
                        setupParameters[SetupDefinition.NoOfL2PerSource].Enabled = true;
                        setupParameters[SetupDefinition.LevelMeasFlow].Enabled = true;
                        if (currentTask == BACalculation.SuppTask.Facade)
                        {
                            setupParameters[SetupDefinition.NoOfL1PerSource].Enabled = false;
                        }
                        else
                        {
                            setupParameters[SetupDefinition.NoOfL1PerSource].Enabled = true;
                        }
                    }

                    // The value domain refresh and ActionsAfterChange run only for a real Value
                    // change, not for Undefined. The refresh is further limited to the level
                    // functions L1, L2 and L1andL2.
                    if (e.Part == ParameterChange.Value)
                    {
                        if (currentFunction == BACalculation.SuppFunc.L1 || currentFunction == BACalculation.SuppFunc.L2 || currentFunction == BACalculation.SuppFunc.L1andL2)
                        {
                            ((BAModel)this.templateModel).UpdateRelationSelectorValueDomain();
                        }

                        ActionsAfterChange();
                    }

                    SetupParameterChanged(true);
                    break;

                // A value domain change only flags the setup as changed.
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Measuring L1 on input 1
        /// </summary>
        protected virtual void L1InputAfterChange(object sender, ParameterEventArgs e)
        {
            // ChannelUsed is rewritten only when the active BAFunction is L1. Changing the input
            // of an inactive function just stores the choice until BAFunctionAfterChange copies it
            // into ChannelUsed. The L2, B2 and T2 input handlers below follow the same sequence.
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    awaitChangesToSetup++;
                    
                    // The function is read from the BAFunction parameter, not from the cached
                    // currentFunction.
                    BACalculation.SuppFunc suppFunc = (BACalculation.SuppFunc) this.model.SetupParameters[SetupDefinition.BAFunction].Value;
                    if (suppFunc == BACalculation.SuppFunc.L1)
                    {
                        model.SetupParameters[SetupDefinition.ChannelUsed].Value = parameter.Value;
                    }

                    // ActionsAfterChange is skipped for Undefined, but the setup is still flagged
                    // as changed and saved.
                    if (e.Part == ParameterChange.Value)
                    {
                        ActionsAfterChange();
                    } 
                    if (measurementsSupported)
                    {
                        // The sound recording enable state is refreshed because the active input
                        // may have changed.
                        this.soundRecordingParamEnableDisable.Update();
                    }
                    SetupParameterChanged(true);

                    SaveSetupToProject(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Measuring L2 on input App 1
        /// </summary>
        protected virtual void L2InputAfterChange(object sender, ParameterEventArgs e)
        {
            // Same sequence as L1InputAfterChange, applied only when the active function is L2.
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    awaitChangesToSetup++;
                    BACalculation.SuppFunc suppFunc = (BACalculation.SuppFunc) this.model.SetupParameters[SetupDefinition.BAFunction].Value;
                    if (suppFunc == BACalculation.SuppFunc.L2)
                    {
                        model.SetupParameters[SetupDefinition.ChannelUsed].Value = parameter.Value;
                    }
                    
                    if (e.Part == ParameterChange.Value)
                    {
                        ActionsAfterChange();
                    }
                    if (measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }
                    SetupParameterChanged(true);
                    
                    SaveSetupToProject(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Measuring Normalizing level on input B 2
        /// </summary>
        protected void B2InputAfterChange(object sender, ParameterEventArgs e)
        {
            // Same sequence, applied only when the active function is B2; unlike the other input
            // handlers, this method is not virtual.
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    awaitChangesToSetup++;

                    BACalculation.SuppFunc suppFunc = (BACalculation.SuppFunc)this.model.SetupParameters[SetupDefinition.BAFunction].Value;
                    if (suppFunc == BACalculation.SuppFunc.B2)
                    {
                        model.SetupParameters[SetupDefinition.ChannelUsed].Value = parameter.Value;
                    }
                    
                    if (e.Part == ParameterChange.Value)
                    {

                        ActionsAfterChange();
                    }
                    if (measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }
                    SetupParameterChanged(true);
                    
                    SaveSetupToProject(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Measuring input 2 on input T2
        /// </summary>
        protected virtual void T2InputAfterChange(object sender, ParameterEventArgs e)
        {
            // Same sequence, applied only when the active function is T2.
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    awaitChangesToSetup++;

                    BACalculation.SuppFunc suppFunc = (BACalculation.SuppFunc)this.model.SetupParameters[SetupDefinition.BAFunction].Value;
                    if (suppFunc == BACalculation.SuppFunc.T2)
                    {
                        model.SetupParameters[SetupDefinition.ChannelUsed].Value = parameter.Value;
                    }
                    
                    if (e.Part == ParameterChange.Value)
                    {
                        ActionsAfterChange();
                    }
                    if (measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }
                    SetupParameterChanged(true);
                    
                    SaveSetupToProject(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }


        /// <summary>
        /// Reverb is enabled/disabled.
        /// </summary>
        private void ReverbPlannedAfterChange(object sender, ParameterEventArgs e)
        {
            IParameter parameter = (IParameter)sender;
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:	
                    // Off disables the reverberation source count, the T2 count per source and the
                    // reverb flow. On enables all three, with no task-based exception.
                    if ((OffOn)parameter.Value == OffOn.off)
                    {
                        setupParameters[SetupDefinition.NoOfReverbSources].Enabled = false;
                        setupParameters[SetupDefinition.NoOfT2PerSource].Enabled = false;
                        setupParameters[SetupDefinition.ReverbMeasFlow].Enabled = false;
                    }
                    else
                    {
                        setupParameters[SetupDefinition.NoOfReverbSources].Enabled = true;
                        setupParameters[SetupDefinition.NoOfT2PerSource].Enabled = true;
                        setupParameters[SetupDefinition.ReverbMeasFlow].Enabled = true;
                    }
                    // Only a real Value change refreshes the relation selector domain, and only
                    // while the current function is T2.
                    if (e.Part == ParameterChange.Value)
                    {
                        if (currentFunction == BACalculation.SuppFunc.T2)
                        {
                            ((BAModel)this.templateModel).UpdateRelationSelectorValueDomain();
                        }

                        ActionsAfterChange();
                    }
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The number of decays is changed.
        /// </summary>
		protected void NoOfDecays_AfterChange(object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// The sender's integer value is passed to AdjustNoEnsembleAverages; for
						// example, 3 decays sends 3. Without measurement support, only the
						// non-critical change flag is set.
						AdjustNoEnsembleAverages((int)((IParameter)sender).Value);
					}
					SetupParameterNotCriticalChanged(true);
					break;

				case ParameterChange.ValueDomain:
					SetupParameterNotCriticalChanged(true);
					break;
			}
		}

        /// <summary>
        /// BAStandard and Measurement task are changed.
        /// </summary>
        protected virtual void BAStandardTask_AfterChange(object sender, ParameterEventArgs e)
        {
            // Serves both the BAStandard and the BATask parameters; the sender's name selects the
            // path taken below.
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    awaitChangesToSetup++;

                    // Result calculations are suppressed while the many parameter writes below
                    // fire their own handlers. The flag is restored just before the
                    // ResultCalculations call at the end.
                    bool orgDoResultCalc = doResultCalculations;
                    this.doResultCalculations = false;

                    // Task and standard are both re-read from the parameters, whichever one sent
                    // the change, so the cached values match the setup.
                    currentTask = (BACalculation.SuppTask)setupParameters[SetupDefinition.BATask].Value;
                    currentStandard = (BACalculation.SuppStd)setupParameters[SetupDefinition.BAStandard].Value;

                    if (measurementsSupported)
					{
						AdjustStandard(currentStandard);

					}

                    UpdateValueDomainResultSpectrum();


                    // A standard change takes isInit from Init. A task change instead reconfigures
                    // the generator, the L1/L2 mode and the inputs, and may set isInit itself.
                    // When isInit ends up true, UpdateValueDomainBAFunction is skipped.
                    IParameter source = sender as IParameter;
                    bool isInit = false;
                    if (source.Name == SetupDefinition.BAStandard)
                    {
                        isInit = Init;
                    }
                    else
                    {
                        switch (currentTask)
                        {
                            case BACalculation.SuppTask.Airborne:
                            case BACalculation.SuppTask.Impact:

                                setupParameters[SetupDefinition.GeneratorTypeBAL].Enabled = true;

                                // Leaving Facade restores the internal generator and, for the
                                // "DUALCHBA" template, the MeasL1andL2 mode remembered in
                                // measL1andL2. isInit becomes true only when that restore actually
                                // changes the parameter's value.
                                if (this.TaskBeforeValue == BACalculation.SuppTask.Facade)
                                {
                                    setupParameters[SetupDefinition.GeneratorTypeBAL].Value = GeneratorType.Internal;
                                    if(model.TemplateModel.TemplateTypeName == "DUALCHBA")
                                    {
                                        IParameter measL1andL2Parameter = setupParameters[SetupDefinition.MeasL1andL2];
                                        isInit = measL1andL2 != (SimmultaneousSeparate)measL1andL2Parameter.Value;
                                        measL1andL2Parameter.Value = measL1andL2;
                                        measL1andL2Parameter.Enabled = true;
                                    }
                                }

                                if (setupParameters[SetupDefinition.LevelPlannedMeas].ValueBoolean)
                                {
                                    setupParameters[SetupDefinition.NoOfL1PerSource].Enabled = true;
                                }

                                // L1Input is enabled here only when L1 and L2 are not measured
                                // simultaneously; this path never disables it.
                                if ((SimmultaneousSeparate)setupParameters[SetupDefinition.MeasL1andL2].Value != SimmultaneousSeparate.Simultaneously)
                                {
                                    setupParameters[SetupDefinition.L1Input].Enabled = true;
                                }

                                break;

                            case BACalculation.SuppTask.Facade:
                                // Entering Facade on the "DUALCHBA" template stores the current
                                // MeasL1andL2 mode in measL1andL2, forces Separately and locks the
                                // parameter. If the mode was Simultaneously, for example, it is
                                // remembered, isInit is true, and a later switch to Airborne or
                                // Impact puts it back.
                                if (model.TemplateModel.TemplateTypeName == "DUALCHBA")
                                {
                                    IParameter measL1andL2Parameter = setupParameters[SetupDefinition.MeasL1andL2];
                                    isInit = SimmultaneousSeparate.Separately != (SimmultaneousSeparate)measL1andL2Parameter.Value;
                                    this.measL1andL2 = (SimmultaneousSeparate)measL1andL2Parameter.Value;
                                    measL1andL2Parameter.Value = SimmultaneousSeparate.Separately;
                                    measL1andL2Parameter.Enabled = false;
                                    
                                }
                                
                                // Facade always uses the external generator and disables both
                                // L1-per-source and L1Input.
                                setupParameters[SetupDefinition.GeneratorTypeBAL].Value = GeneratorType.External;
                                setupParameters[SetupDefinition.GeneratorTypeBAL].Enabled = false;
                                setupParameters[SetupDefinition.NoOfL1PerSource].Enabled = false;
                                setupParameters[SetupDefinition.L1Input].Enabled = false;
                                break;
                        }
                    }

                    if (!isInit)
                    {
                        UpdateValueDomainBAFunction();
                    }

                    // All standard- and task-specific options are disabled first, and the switch
                    // below re-enables only those that apply, so nothing stays enabled from a
                    // previous combination.
                    model.SetupParameters[SetupDefinition.RubberHammer].Enabled = false;
                    model.SetupParameters[SetupDefinition.Floor].Enabled = false;
                    model.SetupParameters[SetupDefinition.Cr].Enabled = false;
                    model.SetupParameters[SetupDefinition.TrafficType].Enabled = false;
                    model.SetupParameters[SetupDefinition.CL].Enabled = false;
                    model.SetupParameters[SetupDefinition.CorrOILR].Enabled = false;
                    model.SetupParameters[SetupDefinition.CorrOITL].Enabled = false;

                    // Apply6dBRule starts enabled for every task except Facade, and the deviation
                    // check and curve increment start enabled. The ISO, ASTM and CTE cases may
                    // override these three defaults; any other standard keeps them.
                    model.SetupParameters[SetupDefinition.Apply6dBRule].Enabled = currentTask != BACalculation.SuppTask.Facade;
                    model.SetupParameters[SetupDefinition.ApplyStandardDeviationCheck].Enabled = true;
                    model.SetupParameters[SetupDefinition.ReferenceCurveIncrement].Enabled = true;

                    switch (currentStandard)
                    {
                        case BACalculation.SuppStd.ISO:
                        case BACalculation.SuppStd.ASTM:
                            // For ISO or ASTM with Facade, RubberHammer is enabled, and Floor is
                            // enabled only while RubberHammer is on. Any other task disables the 6
                            // dB rule, the deviation check and the curve increment. Impact also
                            // enables Cr and CL, and TrafficType as well under ISO.
                            if (currentTask == BACalculation.SuppTask.Facade)
                            {
                                var rubberHammer = model.SetupParameters[SetupDefinition.RubberHammer];
                                rubberHammer.Enabled = true;
                                model.SetupParameters[SetupDefinition.Floor].Enabled = OffOn.on == (OffOn) rubberHammer.Value;
                            }
                            else
                            {
                                if (currentTask == BACalculation.SuppTask.Impact)
                                {
                                    model.SetupParameters[SetupDefinition.Cr].Enabled = true;
                                    if (currentStandard == BACalculation.SuppStd.ISO)
                                    {
                                        model.SetupParameters[SetupDefinition.TrafficType].Enabled = true;
                                    }
                                    model.SetupParameters[SetupDefinition.CL].Enabled = true;
                                }
                                model.SetupParameters[SetupDefinition.Apply6dBRule].Enabled = false;
                                model.SetupParameters[SetupDefinition.ApplyStandardDeviationCheck].Enabled = false;
                                model.SetupParameters[SetupDefinition.ReferenceCurveIncrement].Enabled = false;
                            }
                            break;

                        case BACalculation.SuppStd.CTE:
                            // CTE enables the two CorrOI corrections only for Impact. It always
                            // disables Apply6dBRule and the deviation check but leaves
                            // ReferenceCurveIncrement enabled.
                            if (currentTask == BACalculation.SuppTask.Impact)
                            {
                                model.SetupParameters[SetupDefinition.CorrOILR].Enabled = true;
                                model.SetupParameters[SetupDefinition.CorrOITL].Enabled = true;
                            }
                            model.SetupParameters[SetupDefinition.Apply6dBRule].Enabled = false;
                            model.SetupParameters[SetupDefinition.ApplyStandardDeviationCheck].Enabled = false;
                            break;
                    }

                    bool alreadyInMeasurement;
                    // Frequency range and bandwidth are only touched outside initialisation, when
                    // the project holds no saved data and no measurement is already under way.
                    // Because of short-circuit evaluation, SavedDataInProject is only called when
                    // Init is false.
                    if (!Init && 
                        !this.SavedDataInProject(out alreadyInMeasurement) &&
                        !alreadyInMeasurement)
                    {
                        bool oldInit = Init;
                        // Init is raised while the frequency settings are written, so handlers
                        // fired by those writes see an initialisation in progress; it is then
                        // restored.
                        Init = true;
                        
                        // A standard change always resets frequency and bandwidth. A task change
                        // resets them only when the minimum range for the new combination falls
                        // outside the previous range. If the old range ran from index 5 to 20 and
                        // the new one needs 3 to 18, first 3 < 5 triggers a reset; a need of 6 to
                        // 18 keeps the existing range.
                        if (source.Name == SetupDefinition.BAStandard)
                        {
                            setFreqAndBandwidth(currentStandard, currentTask);
                        }
                        else
                        {
                            BACalculation.SuppStd measStd = (BACalculation.SuppStd)this.model.SetupParameters[SetupDefinition.BAStandard].Value;
                            BACalculation.SuppTask measTask = (BACalculation.SuppTask)this.model.SetupParameters[SetupDefinition.BATask].Value;
                            BandwidthCpb minimalBandwidth = BandwidthCpb.Octaves;
                            short first = 0;
                            short last = 0;
                            string firstName = null, lastName = null;
                            // The minimal bandwidth and band names are filled in as well, but only
                            // the first and last indices are compared.
                            baCalculation.GetMinimumFrequencyRange(measStd, measTask, ref minimalBandwidth, ref first, ref last, ref firstName, ref lastName);
                            
                            if (first < this.oldFrequencyFirstIndex || last > this.oldFrequencyLastIndex)
                            {
                                setFreqAndBandwidth(currentStandard, currentTask);
                            }
                        }

                        Init = oldInit;
                    }

                    // When the handler was not entered during initialisation, the room averages
                    // for B2, L1 and L2 are recomputed under a raised Init flag, which is then
                    // restored.
                    if (!Init)
                    {
                        bool oldInit = Init;
                        Init = true;

                        CalculateRoomAverageLeq(BACalculation.SuppFunc.B2);
                        CalculateRoomAverageLeq(BACalculation.SuppFunc.L1);
                        CalculateRoomAverageLeq(BACalculation.SuppFunc.L2);

                        Init = oldInit;
                    }
                    // The flag is restored before ResultCalculations, so this call follows
                    // doResultCalculations as it was on entry.
                    this.doResultCalculations = orgDoResultCalc;
                    ResultCalculations();

                    ActionsAfterChange();

                    SaveSetupToProject(true);

                    break;

                // Value domain changes of standard or task need no action.
                case ParameterChange.ValueDomain:
                    break;
            }
        }

        #endregion

        #region Result Parameters

        /// <summary>
        /// A seleted reference Curve reduction spectrum is changed
        /// </summary>
        private void SelectedRefCurveReductionSpectrum_AfterChange(object sender, ParameterEventArgs e)
        {
            // Any value change of the selected reference curve reruns the results; value domain
            // changes are ignored.
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ResultCalculations();
                    break;

                case ParameterChange.ValueDomain:
                    break;

            }
        }

        /// <summary>
        /// Selected Reduction Parameter is changed
        /// </summary>
        private void SelectedReductionParameter_AfterChange(object sender, ParameterEventArgs e)
        {
            switch (e.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:

                    // The selected reduction parameter decides which rating parameters the three
                    // VP selectors offer. The calculation returns that list plus default indices;
                    // each selector's list is rebuilt and each selector is set to its own default.
                    baCalculation.GetReductionRatingParameters(currentStandard,
                                                               currentTask, 
                                                               setupParameters[SetupDefinition.SelectedReductionParameter].Value,
                                                               out ratingParameters,
                                                               out defaultRatingParameter);

                    // The lists are cleared before the null check, so a null result leaves all
                    // three selectors empty and skips ResultCalculations.
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP1].ValueDomain.List.Clear();
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP2].ValueDomain.List.Clear();
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP3].ValueDomain.List.Clear();

                    if (ratingParameters == null)
                    {
                        break;
                    }

                    
                    int count = ratingParameters.Length;
                    for (int i = 0; i < count; i++)
                    {
                        // Each record holds the rating value as an integer and a localised text
                        // keyed by "BASingleValues." plus the value's name. The same record
                        // instance is added to all three lists.
                        ValueDomainListRecord item = new ValueDomainListRecord();
                        item.Value = (int)ratingParameters[i];
                        item.Text = model.Localization.GetString("BASingleValues." + ratingParameters[i]);

                        setupParameters[SetupDefinition.SelectedReductionRatingParameterVP1].ValueDomain.List.Add(item);
                        setupParameters[SetupDefinition.SelectedReductionRatingParameterVP2].ValueDomain.List.Add(item);
                        setupParameters[SetupDefinition.SelectedReductionRatingParameterVP3].ValueDomain.List.Add(item);
                    }

                    // doResultCalculations is switched off during the three default writes and
                    // restored before the single ResultCalculations call below.
                    bool doResultCalc = doResultCalculations;
                    this.doResultCalculations = false;
                    // defaultRatingParameter holds indices into ratingParameters, one per
                    // selector. Defaults {0, 2, 1}, for example, give VP1 the first, VP2 the third
                    // and VP3 the second rating parameter. It needs at least three entries, each
                    // within the list's length.
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP1].Value = ratingParameters[defaultRatingParameter[0]];
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP2].Value = ratingParameters[defaultRatingParameter[1]];
                    setupParameters[SetupDefinition.SelectedReductionRatingParameterVP3].Value = ratingParameters[defaultRatingParameter[2]];
                    this.doResultCalculations = doResultCalc;

                    ResultCalculations();
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        /// <summary>
        /// Selected Reduction Rating Parameter is changed
        /// </summary>
        private void SelectedReductionRatingParameter_AfterChange(object sender, ParameterEventArgs e)
        {
            // Only an explicit Value change reruns the results; Undefined is ignored here, unlike
            // in the other result handlers.
            switch (e.Part)
            {
                case ParameterChange.Value:
                    ResultCalculations();
                    break;

                case ParameterChange.ValueDomain:
                    break;

                case ParameterChange.Undefined:
                    break;
            }
        }

        #endregion

    }
}
