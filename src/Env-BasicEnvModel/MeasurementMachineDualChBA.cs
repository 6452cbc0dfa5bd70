/*
 * Runs a two-channel building-acoustics measurement with two parallel processing chains. One chain
 * uses single-channel function blocks fed from element 1 of each frontend output array; the other
 * uses multi-channel blocks fed from the whole arrays. Each chain ends in its own slow and fast
 * display buffers. Initialize builds and wires both chains once. After that, the ChannelUsed setup
 * parameter (BothChannels or not) decides at every call which chain gets frontend commands, which
 * buffers report time, load and resets, and whether persistence goes through the base class or
 * through paired relations. Event handlers are connected in InitializeBASetupParameterEvents and
 * removed in DisconnectSetupParameterEventHandlers.
 */
using System;
using System.Collections;
using System.IO;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Measurement machine for dual channel BA-environment.
    /// </summary>
    public class MeasurementMachineDualChBA : MeasurementMachineBA, IMeasurementMachine
    {
        #region Attributes

        /// <summary>
        /// DualChannel BADisplayBuffer instance.
        /// </summary>
        protected BADisplayBufferDualCh baDisplayBufferDualCh;

        /// <summary>
        /// DualChannel Fast display buffer instance.
        /// </summary>
        protected BAFastDisplayBufferDualCh baFastDisplayBufferDualCh;

        /// <summary>
        /// Input value before MeasureL1-/L2-simultaneously parameter changed to MeasureSimultanously.
        /// </summary>
        protected ChannelUsed L2InputBeforeMeasL1andL2Simultaneously;

        /// <summary>
        /// Cpb range adjust dual channel function block to adapt cpb calulations in speed critical tasks.
        /// </summary>
        protected CPBRangeAdjustMultiChannel cpbRangeAdjustDualCh;

        /// <summary>
        /// Leq ave cpb dual channel function block.
        /// </summary>
        protected LeqAveragerCpbMultiChannel leqAveragerCpbDualCh;

        /// <summary>
        /// Revevrberation Decay dual channel function block.
        /// </summary>
        protected ReverberationDecayMultiChannel reverberationDecayDualCh;

        /// <summary>
        /// MeasurementL1andL2Simultaneously value befor parameter value has been changed.
        /// </summary>
        protected SimmultaneousSeparate MeasL1andL2BeforeValue;       

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MeasurementMachineDualChBA class.
        /// </summary>
        /// <param name="model">The model to be supported.</param>
        /// <param name="templateModel">The template model instance.</param>
        /// <param name="outputParameters">The output parameters.</param>
        public MeasurementMachineDualChBA(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel,
            IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, true)
        {
        }

        /// <summary>
        /// Creates an instance of MeasurementMachineDualChBA.
        /// </summary>
        /// <param name="model">The model to be supported.</param>
        /// <param name="templateModel">The template model instance.</param>
        /// <param name="outputParameters">The output parameters.</param>
        /// <param name="measurementsSupported"> true, if measurements are supported. False, if only "static" vertical is supported.</param>
        protected MeasurementMachineDualChBA(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel,
            IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }

        #endregion Constructors

        #region Parameter Eventhandler

        /// <summary>
        /// Called before th Autorange parameter is changed. Checks whether the autorange can be changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void AutorangeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // Handlers are attached to setup parameters. A sender that is not an IParameter is
            // ignored, and because Fail is left unset the change goes ahead.
            IParameter parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Only value changes need confirmation; enabling or domain changes pass straight
            // through. A refused template confirmation sets Fail, which vetoes the autorange
            // switch before it is applied. An accepted one runs ActionsBeforeChange first.
            if (eventArgs.Part == ParameterChange.Value)
            {
                if (ConfirmChange(ConfirmedChange.Template))
                {
                    ActionsBeforeChange();
                }
                else
                {
                    eventArgs.Fail = true;
                }
            }
        }

        /// <summary>
        /// Called before the MeasL1andL2 parameter is changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void MeasL1andL2_BeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // While the machine is still initializing, MeasL1andL2 changes go through without
            // checks. MeasL1andL2BeforeValue is then not updated, so MeasL1andL2_AfterChange
            // compares against whatever value that field held before.
            if (this.Init)
            {
                return;
            }
            IParameter parameter = sender as IParameter;
            string strFuncShowWarning;
            if (null == parameter)
            {
                return;
            }

            ParameterChange partChanged = eventArgs.Part;
            switch (partChanged)
            {
                case ParameterChange.Value:
                    // Switching between simultaneous and separate measurement is refused when the
                    // project already holds saved data for L1 or for L2. The user only gets a
                    // warning with an OK button, and no confirmation is asked.
                    if (SavedDataInProject(BACalculation.SuppFunc.L1.ToString()) ||
                        SavedDataInProject(BACalculation.SuppFunc.L2.ToString()))
                    {
                        strFuncShowWarning =
                            this.model.Localization.GetString("GUI.Warning.CannotChangeSetup");

                        // warning
                        this.model.QueryUser(strFuncShowWarning, PopUpButtons.Ok, PopUpSeverity.Warning);
                        // Fail vetoes the change before it is applied, and the early return skips
                        // the template confirmation below.
                        eventArgs.Fail = true;
                        return;
                    }
                    if (this.ConfirmChange(ConfirmedChange.Template))
                    {
                        // The value read here is still the one in force before the change.
                        // MeasL1andL2_AfterChange needs it to tell a Separately-to-Simultaneously
                        // switch from the reverse, and so to back up or restore L2Input.
                        this.MeasL1andL2BeforeValue = (SimmultaneousSeparate)parameter.Value;

                        this.ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;

                default:
                    // Do nothing
                    break;
            }

        }

        /// <summary>
        /// Called before the range setting of channel 1 of 2 is changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void RangeSettingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Undefined is treated like a value change. A manual range is only accepted in
            // two-channel mode. For a single channel the change fails without asking the user,
            // which matches ChannelUsedAfterChangeHandlerDerived disabling both range settings in
            // that mode.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (((ChannelUsed)this.setupParameters["ChannelUsed"].Value) != ChannelUsed.BothChannels)
                    {
                        eventArgs.Fail = true;
                    }
                    else
                    {
                        if (this.ConfirmChange(ConfirmedChange.Template))
                        {
                            this.ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called after the generator type has changed.
        /// </summary>
        /// <param name="sender">The Parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected override void GeneratorTypeBAL_AfterChangeHandler(object sender,
            ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Only the level functions L1, L2 and L1andL2 let the generator type drive AuxOutput
            // and the frontend's internal-generator flag. For B2 and T2 only the enabling of the
            // BAL parameters changes.
            bool readonly_standard_mod = currentFunction == BACalculation.SuppFunc.L1 ||
                                         currentFunction == BACalculation.SuppFunc.L2 ||
                                         currentFunction == BACalculation.SuppFunc.L1andL2;

            switch (eventArgs.Part)
            {
                default:
                    break;

                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // Internal enables all five BAL parameters. External keeps build-up and escape
                    // time but disables noise type, noise level and equalization. Off leaves only
                    // escape time enabled. For the level functions, AuxOutput becomes Generator
                    // for Internal and External and Off for Off.
                    switch ((GeneratorType)parameter.Value)
                    {
                        case GeneratorType.Internal:
                            this.setupParameters["NoiseTypeBAL"].Enabled = true;
                            this.setupParameters["NoiseLevelBAL"].Enabled = true;
                            this.setupParameters["BuildUpTimeBAL"].Enabled = true;
                            this.setupParameters["EscapeTimeBAL"].Enabled = true;
                            this.setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = true;
                            if( readonly_standard_mod )
                                this.setupParameters["AuxOutput"].Value = AUXOutputType.Generator;
                            break;
                        case GeneratorType.External:
                            this.setupParameters["NoiseTypeBAL"].Enabled = false;
                            this.setupParameters["NoiseLevelBAL"].Enabled = false;
                            this.setupParameters["BuildUpTimeBAL"].Enabled = true;
                            this.setupParameters["EscapeTimeBAL"].Enabled = true;
                            this.setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = false;
                            if( readonly_standard_mod )
                                this.setupParameters["AuxOutput"].Value = AUXOutputType.Generator;
                            break;
                        case GeneratorType.Off:
                            this.setupParameters["NoiseTypeBAL"].Enabled = false;
                            this.setupParameters["NoiseLevelBAL"].Enabled = false;
                            this.setupParameters["BuildUpTimeBAL"].Enabled = false;
                            this.setupParameters["EscapeTimeBAL"].Enabled = true;
                            this.setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = false;
                            if( readonly_standard_mod )
                                this.setupParameters["AuxOutput"].Value = AUXOutputType.Off;
                            break;
                    }

                    // The frontend flag is written only where measurements are supported, and only
                    // for the level functions. It is true for GeneratorType.Internal and false for
                    // External and Off.
                    if (this.measurementsSupported)
                    {
                        if( readonly_standard_mod )
                            this.frontend.Settings.NoiseGeneratorInternal =
                            ((GeneratorType)parameter.Value) == GeneratorType.Internal;
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                // A value-domain change only marks the setup as changed. It neither alters
                // enabling nor runs ActionsAfterChange.
                case ParameterChange.ValueDomain:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the L1Input parameter is changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="e">Information about the change.</param>
        protected override void L1InputAfterChange(object sender,
    ParameterEventArgs e)
        {
            IParameter parameter;

            // The sender is cast directly rather than with as, so a non-IParameter sender throws
            // InvalidCastException here, unlike in the handlers that check for null.
            parameter = (IParameter)sender;

            switch (e.Part)
            {
                default:
                    break;

                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // awaitChangesToSetup is incremented before the parameter writes that follow,
                    // as in every input and function after-change handler in this class.
                    this.awaitChangesToSetup++;

                    BACalculation.SuppFunc suppFunc =
                        (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;

                    // ChannelUsed follows L1Input only while L1 is the active function. Measured
                    // separately, the chosen input channel is taken over. Measured simultaneously,
                    // BothChannels is written whatever L1Input holds.
                    if (suppFunc == BACalculation.SuppFunc.L1)
                    {
                        if ((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value ==
                            SimmultaneousSeparate.Separately)
                        {
                            this.model.SetupParameters["ChannelUsed"].Value = (ChannelUsed)parameter.Value;
                        }
                        else
                        {
                            this.model.SetupParameters["ChannelUsed"].Value = ChannelUsed.BothChannels;
                        }
                    }
                    // ActionsAfterChange runs only for a real value change, not for Undefined. The
                    // setup is still marked changed and saved to the project in both cases.
                    if (e.Part == ParameterChange.Value)
                    {
                        this.ActionsAfterChange();
                    }
                    if (this.measurementsSupported)
                    {
                        // Sound recording parameters are re-enabled or disabled to fit the new
                        // input, but only where measurements are supported.
                        this.soundRecordingParamEnableDisable.Update();
                    }

                    this.SetupParameterChanged(true);
                    // SaveSetupToProject(true) stores the input change in the project right away,
                    // as the L2 and T2 handlers also do.
                    this.SaveSetupToProject(true);
                    break;

                case ParameterChange.ValueDomain:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the L2Input parameter is changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="e">Information about the change.</param>
        protected override void L2InputAfterChange(object sender,
    ParameterEventArgs e)
        {
            IParameter parameter;

            parameter = (IParameter)sender;

            switch (e.Part)
            {
                default:
                    break;

                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    this.awaitChangesToSetup++;

                    BACalculation.SuppFunc suppFunc =
                        (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;

                    // Mirrors L1InputAfterChange for L2. ChannelUsed follows L2Input only while L2
                    // is active and measured separately; in simultaneous mode it becomes
                    // BothChannels. Other active functions leave ChannelUsed untouched.
                    if (suppFunc == BACalculation.SuppFunc.L2)
                    {
                        if ((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value ==
                            SimmultaneousSeparate.Separately)
                        {
                            this.model.SetupParameters["ChannelUsed"].Value = (ChannelUsed)parameter.Value;
                        }
                        else
                        {
                            this.model.SetupParameters["ChannelUsed"].Value = ChannelUsed.BothChannels;
                        }
                    }
                    if (e.Part == ParameterChange.Value)
                    {
                        this.ActionsAfterChange();
                    }
                    if (this.measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }

                    this.SetupParameterChanged(true);
                    // As with L1, the setup is saved even when the change was only Undefined.
                    this.SaveSetupToProject(true);

                    break;

                case ParameterChange.ValueDomain:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the T2Input parameter is changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="e">Information about the change.</param>
        protected override void T2InputAfterChange(object sender,
    ParameterEventArgs e)
        {
            IParameter parameter;

            parameter = (IParameter)sender;

            switch (e.Part)
            {
                default:
                    break;

                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    this.awaitChangesToSetup++;

                    BACalculation.SuppFunc suppFunc =
                        (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;

                    // T2 has no simultaneous mode here. Whenever T2 is the active function,
                    // ChannelUsed is copied straight from T2Input, which may itself be
                    // BothChannels.
                    if (suppFunc == BACalculation.SuppFunc.T2)
                    {
                        this.model.SetupParameters["ChannelUsed"].Value = (ChannelUsed)parameter.Value;
                    }

                    if (e.Part == ParameterChange.Value)
                    {
                        this.ActionsAfterChange();
                    }
                    if (this.measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }

                    this.SetupParameterChanged(true);
                    this.SaveSetupToProject(true);

                    break;

                case ParameterChange.ValueDomain:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the MeasL1andL2 parameter has changed.
        /// </summary>
        /// <param name="sender">The Parameter.</param>
        /// <param name="e">Information about the change.</param>
        private void MeasL1andL2_AfterChange(object sender,
            ParameterEventArgs e)
        {
            // Only Value and Undefined changes act. Other parts, such as enabling, fall to the
            // empty default.
            switch (e.Part)
            {
                default:
                    break;

                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    this.awaitChangesToSetup++;

                    IParameter l1Input = this.setupParameters["L1Input"];
                    IParameter l2Input = this.setupParameters["L2Input"];
                    // Entering simultaneous mode pins L1 to channel 1 and L2 to channel 2, and
                    // disables both so the user cannot edit them. The separate-mode L2 input is
                    // backed up first, but only on a real Separately-to-Simultaneously switch. A
                    // repeated Simultaneously therefore does not overwrite the backup with the
                    // pinned Channel2.
                    if (((IParameter)sender).Value.Equals(SimmultaneousSeparate.Simultaneously))
                    {
                        if (this.MeasL1andL2BeforeValue == SimmultaneousSeparate.Separately)
                        {
                            this.L2InputBeforeMeasL1andL2Simultaneously = (ChannelUsed)this.setupParameters["L2Input"].Value;
                        }
                        l1Input.Enabled = false;
                        l1Input.Value = ChannelUsed.Channel1;
                        l2Input.Enabled = false;
                        l2Input.Value = ChannelUsed.Channel2;

                        // Task adjustment. 
                        if (this.currentTask == BACalculation.SuppTask.Impact)
                        {
                            // UpdateValueDomainBAFunction offers only L2 for the impact task and
                            // never L1andL2, so simultaneous measurement moves the task to
                            // Airborne.
                            this.currentTask = BACalculation.SuppTask.Airborne;
                        }
                    }
                    else
                    {
                        // Back in separate mode, L1Input stays locked for the impact task and is
                        // editable otherwise, while L2Input is always freed. L2Input gets its
                        // backed-up value back only when the previous mode was Simultaneously.
                        // L1Input keeps the Channel1 it was pinned to.
                        if (this.currentTask == BACalculation.SuppTask.Impact)
                        {
                            l1Input.Enabled = false;
                        }
                        else
                        {
                            l1Input.Enabled = true;
                        }

                        l2Input.Enabled = true;

                        if (this.MeasL1andL2BeforeValue == SimmultaneousSeparate.Simultaneously)
                        {
                            l2Input.Value = this.L2InputBeforeMeasL1andL2Simultaneously;
                        }
                    }
                    // Rebuilding the BAFunction list can move the selection, so ChannelUsed is
                    // derived from the returned function, not the old one. Example: Separately
                    // with L2 active and L2Input Channel2 gives Channel2. Switching to
                    // Simultaneously turns L2 into L1andL2 and ChannelUsed into BothChannels.
                    BACalculation.SuppFunc currentFunc = this.UpdateValueDomainBAFunction();

                    // Channel1 is the fallback for any function the switch below does not list.
                    ChannelUsed channelUsed = ChannelUsed.Channel1;
                    switch (currentFunc)
                    {
                        case BACalculation.SuppFunc.L1:
                            channelUsed = (ChannelUsed)this.model.SetupParameters["L1Input"].Value;
                            break;
                        case BACalculation.SuppFunc.L2:
                            channelUsed = (ChannelUsed)this.model.SetupParameters["L2Input"].Value;
                            break;
                        case BACalculation.SuppFunc.B2:
                            channelUsed = (ChannelUsed)this.model.SetupParameters["B2Input"].Value;
                            break;
                        case BACalculation.SuppFunc.T2:
                            channelUsed = (ChannelUsed)this.model.SetupParameters["T2Input"].Value;
                            break;
                        case BACalculation.SuppFunc.L1andL2:
                            channelUsed = ChannelUsed.BothChannels;
                            break;
                    }
                    // ChannelUsed is written only after the inputs and the function list are
                    // settled. It is followed by ActionsAfterChange, the recording-parameter
                    // update and a save.
                    this.model.SetupParameters["ChannelUsed"].Value = channelUsed;

                    this.ActionsAfterChange();
                    if (this.measurementsSupported)
                    {
                        this.soundRecordingParamEnableDisable.Update();
                    }

                    this.SetupParameterChanged(true);
                    this.SaveSetupToProject(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the BAFunction parameter has changed.
        /// </summary>
        /// <param name="sender">The Parameter.</param>
        /// <param name="e">Information about the change.</param>
        protected override void BAFunctionAfterChange(object sender,
            ParameterEventArgs e)
        {
            // TemplateDirty is read here and written back at the end. The many parameter writes
            // done while switching functions thus leave the template's dirty state as it was.
            bool isDirty = this.systemParameters["TemplateDirty"].ValueBoolean;

            IParameter parameter;
            parameter = (IParameter)sender;


            switch (e.Part)
            {
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    this.awaitChangesToSetup++;

                    // currentFunction is updated first, because the channel choice, generator
                    // setup and relation selector wiring below all read it.
                    this.currentFunction = (BACalculation.SuppFunc)parameter.Value;
                    ChannelUsed channelUsed;
                    Excitation excitation;
                    BACalculation.SuppFunc functionToSetup;

                    if (this.measurementsSupported)
                    {
                        // Frontend and state-machine settings for the new function are changed
                        // between Enter and Leave.
                        this.Enter();

                        channelUsed = ChannelUsed.Channel1;
                        switch (this.currentFunction)
                        {
                            case BACalculation.SuppFunc.L1andL2:
                                {
                                    // L1andL2 requires MeasL1andL2 to be Simultaneously, and L1
                                    // and L2 require Separately; any other pairing throws
                                    // InvalidOperationException. L1, L2, L1andL2 and B2 all use
                                    // the Leq state machine with one-second Leq. Each takes its
                                    // channel from its own input parameter, except L1andL2, which
                                    // uses BothChannels.
                                    if (((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value) !=
                                        SimmultaneousSeparate.Simultaneously)
                                    {
                                        throw new InvalidOperationException(
                                            "Parameter mismatch between MeasL1andL2 and Function.");
                                    }
                                    this.stateMachine.UseLeqStateMachine = true;
                                    channelUsed = ChannelUsed.BothChannels;
                                    ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.L1andL2;
                                    ((SettingsBA)this.frontend.Settings).Leq1Sec = true;
                                }
                                break;

                            case BACalculation.SuppFunc.L1:
                                {
                                    if (((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value) !=
                                        SimmultaneousSeparate.Separately)
                                    {
                                        throw new InvalidOperationException(
                                            "Parameter mismatch between MeasL1andL2 and Function.");
                                    }
                                    this.stateMachine.UseLeqStateMachine = true;
                                    channelUsed = (ChannelUsed)this.model.SetupParameters["L1Input"].Value;
                                    ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.L1;
                                    ((SettingsBA)this.frontend.Settings).Leq1Sec = true;
                                }
                                break;

                            case BACalculation.SuppFunc.L2:
                                {
                                    if (((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value) !=
                                        SimmultaneousSeparate.Separately)
                                    {
                                        throw new InvalidOperationException(
                                            "Parameter mismatch between MeasL1andL2 and Function.");
                                    }
                                    this.stateMachine.UseLeqStateMachine = true;
                                    channelUsed = (ChannelUsed)this.model.SetupParameters["L2Input"].Value;
                                    ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.L2;
                                    ((SettingsBA)this.frontend.Settings).Leq1Sec = true;
                                }
                                break;

                            case BACalculation.SuppFunc.B2:
                                {
                                    this.stateMachine.UseLeqStateMachine = true;
                                    channelUsed = (ChannelUsed)this.model.SetupParameters["B2Input"].Value;
                                    ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.B2;
                                    ((SettingsBA)this.frontend.Settings).Leq1Sec = true;
                                }
                                break;

                            case BACalculation.SuppFunc.T2:
                                {
                                    // T2 switches off both the Leq state machine and one-second
                                    // Leq. The frontend simulation type comes from Excitation:
                                    // InterruptedNoise selects the interrupted-noise type, and any
                                    // other excitation selects the impulse type.
                                    this.stateMachine.UseLeqStateMachine = false;
                                    channelUsed = (ChannelUsed)this.model.SetupParameters["T2Input"].Value;
                                    excitation = (Excitation)this.model.SetupParameters["Excitation"].Value;
                                    if (excitation == Excitation.InterruptedNoise)
                                    {
                                        ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2InterruptedNoise;
                                    }
                                    else
                                    {
                                        ((SettingsBA)this.frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2Impulse;
                                    }
                                    ((SettingsBA)this.frontend.Settings).Leq1Sec = false;
                                }
                                break;
                        }

                        // ChannelUsed gets the channel chosen for the new function. When only one
                        // channel is measured, the channel-2 LACF and LCZF outputs are marked
                        // Undefined.
                        this.model.SetupParameters["ChannelUsed"].Value = channelUsed;

                        if (channelUsed != ChannelUsed.BothChannels)
                        {
                            this.outputParameters["LACF-Ch2"].Undefined = true;
                            this.outputParameters["LCZF-Ch2"].Undefined = true;
                        }

                        this.Leave();

                        // Both slow display buffers get the new function, whichever chain is
                        // active at the moment.
                        this.baDisplayBuffer.Function = this.currentFunction;
                        this.baDisplayBufferDualCh.Function = this.currentFunction;
                    }

                    // The generator setup and ActionsAfterChange run even where measurements are
                    // not supported.
                    this.SetupGenerator();
                    this.ActionsAfterChange();

                    if (this.templateModel != null)
                    {
                        // Disconnect event on old relation selector parameter.
                        functionToSetup = (BACalculation.SuppFunc.L1andL2 == this.FunctionBeforeValue) ? BACalculation.SuppFunc.L1 : this.FunctionBeforeValue;
                        // RelationSelector_AfterChange is moved from the previous function's
                        // selector to the new one's, with L1andL2 mapped to the L1 selector both
                        // times. The value domain is updated in between. Example: going from
                        // L1andL2 to T2 unhooks RelationSelectorL1 and hooks RelationSelectorT2.
                        this.setupParameters["RelationSelector" + functionToSetup.ToString()].AfterChange -= this.RelationSelector_AfterChange;

                        // Switch to correct relation selector parameter.
                        ((BAModel)this.templateModel).UpdateRelationSelectorValueDomain();

                        // Connect event to RelationSelector
                        functionToSetup = (BACalculation.SuppFunc.L1andL2 == this.currentFunction) ? BACalculation.SuppFunc.L1 : this.currentFunction;
                        this.setupParameters["RelationSelector" + functionToSetup.ToString()].AfterChange += this.RelationSelector_AfterChange;
                    }
                    // The setup is saved last, after the relation selector has been switched.
                    this.SaveSetupToProject(true);

                    break;
            }
            // TemplateDirty is restored for every change part, including those for which the
            // switch did nothing.
            this.systemParameters["TemplateDirty"].SetValue(isDirty);
        }

        /// <summary>
        /// Called after the Autorange setting has been changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void AutorangeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                default:
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // RangeSetting is channel 1's range, and the parameter named with the Ch2
                    // channel name is channel 2's.
                    IParameter rangeSetting = this.setupParameters["RangeSetting"];
                    IParameter rangeSetting1 =
                        this.setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)];

                    bool autorange = ((Autorange)parameter.Value) == Autorange.On;

                    ChannelUsed channelUsed = (ChannelUsed)this.setupParameters["ChannelUsed"].Value;
                    // Range settings are editable only when both channels are used and autorange
                    // is off. Example: BothChannels with autorange On disables both. Channel1 or
                    // Channel2 disables both whatever the autorange value.
                    switch (channelUsed)
                    {
                        case ChannelUsed.Channel1:
                            rangeSetting.Enabled = false;
                            rangeSetting1.Enabled = false;
                            break;
                        case ChannelUsed.Channel2:
                            rangeSetting.Enabled = false;
                            rangeSetting1.Enabled = false;
                            break;
                        case ChannelUsed.BothChannels:
                            rangeSetting.Enabled = !autorange;
                            rangeSetting1.Enabled = !autorange;
                            break;
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called after the range setting of channel 1 has been changed.
        /// </summary>
        /// <param name="sender">The parameter.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void RangeSettingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Both range parameters share this handler, and the channel is resolved from the
            // parameter's name. Low maps to an input gain of 0, and any other range setting to 30.
            TChannels channel = Model.GetChannel(parameter.Name);

            RangeSetting rangeSetting = (RangeSetting)parameter.Value;
            int inputGain = (rangeSetting == RangeSetting.Low) ? 0 : 30;

            switch (eventArgs.Part)
            {
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // The gain is sent to the frontend only in two-channel mode.
                    // ActionsAfterChange and the setup-changed mark run in either mode.
                    if (((ChannelUsed)this.setupParameters["ChannelUsed"].Value) == ChannelUsed.BothChannels)
                    {
                        this.SetFrontendInputGain(channel, inputGain);
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                // When a range parameter is enabled again in two-channel mode, for example after
                // AutorangeAfterChangeHandler switches autorange off, its current gain is
                // reapplied. Being disabled sends nothing to the frontend.
                case ParameterChange.Enabled:

                    if (((ChannelUsed)this.setupParameters["ChannelUsed"].Value) == ChannelUsed.BothChannels)
                    {
                        if (parameter.Enabled)
                        {
                            this.SetFrontendInputGain(channel, inputGain);
                        }
                    }
                    break;
            }
        }

        #endregion Parameter Eventhandler

        #region Template Macro functions

        protected override void ChannelUsedAfterChangeHandlerDerived(ChannelUsed channelUsed)
        {
            // Only measuring setups create the display buffers, decay block and state block used
            // here, so otherwise nothing happens.
            if (this.measurementsSupported)
            {
                // enabled holds one flag per channel, index 0 for channel 1 and index 1 for
                // channel 2, and is passed to the dual-channel decay block. Example: Channel2
                // gives {false, true}, and BothChannels gives {true, true}.
                bool[] enabled = new bool[2];

                bool autorange;
                switch (channelUsed)
                {
                    case ChannelUsed.Channel1:
                    case ChannelUsed.Channel2:

                        // With a single channel, both range settings and autorange are disabled,
                        // and the dual-channel display buffer is switched to one-channel
                        // operation.
                        this.model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Enabled = false;
                        this.model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Enabled =
                            false;
                        this.model.SetupParameters["Autorange"].Enabled = false;
                        if (channelUsed == ChannelUsed.Channel1)
                        {
                            enabled[0] = true;
                        }
                        else
                        {
                            enabled[1] = true;
                        }
                        // Initialize display buffer for one-channel measurement
                        this.baDisplayBufferDualCh.DualChannel = false;
                        break;

                    case ChannelUsed.BothChannels:
                        // In two-channel mode autorange is editable again, and the range settings
                        // follow it: they are enabled only while autorange is off.
                        autorange = (Autorange.On == (Autorange)this.model.SetupParameters["Autorange"].Value);
                        this.model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Enabled = !autorange;
                        this.model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Enabled = !autorange;
                        this.model.SetupParameters["Autorange"].Enabled = true;

                        enabled[0] = true;
                        enabled[1] = true;

                        // Initialize display buffer for two-channel measurement
                        this.baDisplayBufferDualCh.DualChannel = true;
                        break;
                }
                // After the per-channel enabling, both dual-channel buffers refresh their local
                // parameter names for the new selection, and the state block learns the channel
                // used.
                this.reverberationDecayDualCh.EnableChannel(enabled);

                this.baFastDisplayBufferDualCh.SetLocalParameterNames(channelUsed);
                this.baDisplayBufferDualCh.SetLocalParameterNames();

                this.baStateFunctionBlock.ChannelUsed = channelUsed;
            }
        }

        /// <summary>
        /// Called after the Lzeq status changes to adjust persistent overload.
        /// </summary>
        /// <param name="sender">The parameter owner.</param>
        /// <param name="eventArgs">Information about the change.</param>
        protected virtual void UpdatePersistentOverloadCh2_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Sets channel-2 persistent overload from the OVERLOADED bit in the first element of
            // the int array held by the changed output. It is hooked to both LeqStatus-Ch2 and
            // T20Status-Ch2, so whichever changed last decides, and it can clear the flag as well
            // as set it.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    this.outputParameters["PersistentOverload-Ch2"].ValueBoolean =
                        0 != (((int[])parameter.Value)[0] & CalculationSupport.OVERLOADED);
                    break;

                default:
                    break;
            }
        }

        #endregion Template Macro functions

        #region Initialize Measurement

        /// <summary>
        /// Create all processing blocks and connects them according to a correct data flow.
        /// </summary>
        public override void Initialize()
        {
            // Without measurement support, no serial ports, function blocks or frontend
            // initialization are set up; only base.Initialize(false) runs.
            if (this.measurementsSupported)
            {
                // Initialize serial ports
                this.InitializeSerialPorts();

                // FunctionBlocks

                // Create all FunctionBlocks
                this.baDisplayBuffer = new BADisplayBuffer(this, this.model, this.frontend, this.outputParameters);
                this.baFastDisplayBuffer = new BAFastDisplayBuffer(this, this.model, this.outputParameters);

                this.baDisplayBufferDualCh = new BADisplayBufferDualCh(this, this.model, this.frontend, this.outputParameters);
                this.baFastDisplayBufferDualCh = new BAFastDisplayBufferDualCh(this, this.model, this.outputParameters);

                // The display buffers are created before this call, so its null checks find the
                // dual-channel buffers and pass them their measurement outputs.
                this.CreateSetMeasurementOutputs(true);

                // These are the single-channel chain blocks; below they read element 1 of the
                // frontend output arrays.
                this.reverberationDecay = new ReverberationDecay();
                this.cpbRangeAdjust = new CPBRangeAdjust();
                this.leqAveragerCpb = new LeqAveragerCpb();
                this.baStateFunctionBlock = new BAStateFunctionBlock(this, this.frontend, this.model);
                this.soundRecordingBlock = new SoundRecordingBlock((Application.Model)this.model, this, this.frontend);
                this.calibration = new Calibration(this.frontend);

                // The dual-channel counterparts are sized for 2 channels and start with both
                // channels enabled. ChannelUsedAfterChangeHandlerDerived later narrows the decay
                // block's channels.
                this.cpbRangeAdjustDualCh = new CPBRangeAdjustMultiChannel(2);
                this.leqAveragerCpbDualCh = new LeqAveragerCpbMultiChannel(2);
                this.cpbRangeAdjustDualCh.EnableChannel(new bool[] { true, true });
                this.leqAveragerCpbDualCh.EnableChannel(new bool[] { true, true });
                this.reverberationDecayDualCh = new ReverberationDecayMultiChannel(2);

                // Create all FunctionBlocks connected to slots
                OutputsRT outputs = (OutputsRT)this.frontend.Outputs;

                // Connect FunctionBlocks
                this.baFastDisplayBuffer.LinstInput = outputs.LInstOutput[1];
                // Single-channel wiring: instantaneous CPB passes through cpbRangeAdjust to the
                // fast buffer. CPB Leq passes through cpbRangeAdjust and leqAveragerCpb to the
                // slow buffer. The same CPB Leq also feeds reverberationDecay, whose decay, T20,
                // T30, status and regression outputs go to the slow buffer.
                this.baFastDisplayBuffer.LCPBinstInput = this.cpbRangeAdjust.CpbInstOutput;
                this.baDisplayBuffer.LeqInput = this.leqAveragerCpb.LeqCpbOutput;
                this.baDisplayBuffer.LeqStatusInput = this.leqAveragerCpb.LeqCpbStatusOutput;

                this.cpbRangeAdjust.CpbInstInput = outputs.CpbLInstOutput[1];

                this.reverberationDecay.CpbInput = outputs.CpbLeqOutput[1];
                this.reverberationDecay.GeneratorOnInput = outputs.NoiseGeneratorOutput[1];

                this.cpbRangeAdjust.CpbLeqInput = outputs.CpbLeqOutput[1];
                this.leqAveragerCpb.LeqCpbInput = this.cpbRangeAdjust.CpbLeqOutput;
                this.leqAveragerCpb.OverloadInput = outputs.OverloadOutput[1];

                this.baDisplayBuffer.DataAvailableInput = this.reverberationDecay.DataAvailableOutput;
                this.reverberationDecay.OverloadInput = outputs.FastOverloadOutput[1];
                this.baDisplayBuffer.OverloadInput = outputs.OverloadOutput[1];
                this.baDisplayBuffer.CalibrationStateInput = this.calibration.CurrentCalibStateOutput;
                this.baDisplayBuffer.ElapsedTimeInputLeq = this.leqAveragerCpb.ElapsedTimeOutput;
                this.baDisplayBuffer.ElapsedTimeInputRT = this.reverberationDecay.ElapsedTimeOutput;

                this.baDisplayBuffer.DecayInput = this.reverberationDecay.DecayOutput;
                this.baDisplayBuffer.T20Input = this.reverberationDecay.T20Output;
                this.baDisplayBuffer.T30Input = this.reverberationDecay.T30Output;
                this.baDisplayBuffer.T20StatusInput = this.reverberationDecay.T20Status;
                this.baDisplayBuffer.T30StatusInput = this.reverberationDecay.T30Status;
                this.baDisplayBuffer.T20RegressionInput = this.reverberationDecay.T20Regression;
                this.baDisplayBuffer.T30RegressionInput = this.reverberationDecay.T30Regression;

                this.baDisplayBuffer.LinstInput = outputs.LInstOutput[1];

                this.baDisplayBuffer.GpsDataInputs = this.gpsData.Outputs;

                // Connect state transition events
                this.reverberationDecay.StateChange += this.BADualChDecay_StateChange;
                // Calibration is wired once, from the single-channel outputs only, and
                // frontend_ExecuteCommand sends commands to it from both chains.
                this.calibration.Leq100msInput = outputs.CalibrationLeq100msOutput[1];
                this.calibration.LeqCpbInput = outputs.CpbLeqOutput[1];
                this.calibration.NoOfInputSamplesPerSec = 5;

                // Dual-channel wiring mirrors the single-channel wiring but passes whole output
                // arrays instead of element 1. The dual-channel slow buffer additionally gets
                // underrange.
                this.baFastDisplayBufferDualCh.LinstInput = outputs.LInstOutput;
                this.baFastDisplayBufferDualCh.LCPBinstInput = this.cpbRangeAdjustDualCh.CpbInstOutput;
                this.baDisplayBufferDualCh.LeqInput = this.leqAveragerCpbDualCh.LeqCpbOutput;
                this.baDisplayBufferDualCh.LeqStatusInput = this.leqAveragerCpbDualCh.LeqCpbStatusOutput;

                this.cpbRangeAdjustDualCh.CpbInstInput = outputs.CpbLInstOutput;
                this.cpbRangeAdjustDualCh.CpbLeqInput = outputs.CpbLeqOutput;
                this.leqAveragerCpbDualCh.LeqCpbInput = this.cpbRangeAdjustDualCh.CpbLeqOutput;
                this.leqAveragerCpbDualCh.OverloadInput = outputs.OverloadOutput;

                this.reverberationDecayDualCh.CpbInput = outputs.CpbLeqOutput;
                this.reverberationDecayDualCh.GeneratorOnInput = outputs.NoiseGeneratorOutput;
                this.reverberationDecayDualCh.OverloadInput = outputs.FastOverloadOutput;
                // Both decay blocks report to the same state handler, which picks the chain to
                // rewire from ChannelUsed at the moment of the event.
                this.reverberationDecayDualCh.StateChange += this.BADualChDecay_StateChange;

                this.reverberationDecayDualCh.EnableChannel(new bool[] { true, true });

                this.baDisplayBufferDualCh.DataAvailableInput = this.reverberationDecayDualCh.DataAvailableOutput;
                this.baDisplayBufferDualCh.ElapsedTimeInputRT = this.reverberationDecayDualCh.ElapsedTimeOutput;

                this.baDisplayBufferDualCh.DecayInput = this.reverberationDecayDualCh.DecayOutput;
                this.baDisplayBufferDualCh.T20Input = this.reverberationDecayDualCh.T20Output;
                this.baDisplayBufferDualCh.T30Input = this.reverberationDecayDualCh.T30Output;
                this.baDisplayBufferDualCh.T20StatusInput = this.reverberationDecayDualCh.T20Status;
                this.baDisplayBufferDualCh.T30StatusInput = this.reverberationDecayDualCh.T30Status;
                this.baDisplayBufferDualCh.T20RegressionInput = this.reverberationDecayDualCh.T20Regression;
                this.baDisplayBufferDualCh.T30RegressionInput = this.reverberationDecayDualCh.T30Regression;
                // The shared state block reads overload and peak levels for all channels,
                // whichever chain is active.
                this.baStateFunctionBlock.OverloadInput = outputs.OverloadOutput;
                this.baStateFunctionBlock.LpkInput = outputs.LpkOutput;

                this.baDisplayBufferDualCh.OverloadInput = outputs.OverloadOutput;
                this.baDisplayBufferDualCh.UnderrangeInput = outputs.UnderrangeOutput;

                this.baDisplayBufferDualCh.ElapsedTimeInputLeq = this.leqAveragerCpbDualCh.ElapsedTimeOutput;

                this.baDisplayBufferDualCh.LinstInput = outputs.LInstOutput;
                this.baDisplayBufferDualCh.GpsDataInputs = this.gpsData.Outputs;

                // Backup L2input before changed to symultaneously with BA
                this.L2InputBeforeMeasL1andL2Simultaneously = (ChannelUsed)this.model.SetupParameters["L2Input"].Value;

                // The frontend is initialized last, after every block is wired to its outputs.
                // L2Input was backed up just before, so a later return from simultaneous mode has
                // a value to restore.
                this.frontend.Initialize();
            }
            // The base initialization gets false for its flag whatever measurementsSupported is.
            base.Initialize(false);
        }

        #endregion Initialize Measurement

        #region Commands to Frontend

        /// <summary>
        /// Called when the model issues commands.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="data">Data associated to the command.</param>
        protected override void frontend_ExecuteCommand(CommandType command, object data)
        {
            // Nothing is forwarded while frontend commands are disabled.
            if (this.frontendCommandEnabled)
            {
                // Commands go only to the chain that matches the current mode, except the axis
                // descriptor: it reaches both, so each chain has its band offset when the mode changes.
                bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
                // In the single-channel branch, processing blocks, sound recording, calibration
                // and GPS get every command. The display buffers and the state block get every
                // command except AxisDescriptor.
                if (!simultaneously || CommandType.AxisDescriptor == command)
                {
                    this.reverberationDecay.CommandHandler(command, data);
                    this.cpbRangeAdjust.CommandHandler(command, data);
                    this.leqAveragerCpb.CommandHandler(command, data);
                    this.soundRecordingBlock.CommandHandler(command, data);
                    this.calibration.CommandHandler(command, data);
                    this.gpsData.CommandHandler(command, data);

                    if (CommandType.AxisDescriptor != command)
                    {
                        this.baDisplayBuffer.CommandHandler(command, data);
                        this.baFastDisplayBuffer.CommandHandler(command, data);
                        this.baStateFunctionBlock.CommandHandler(command, data);
                    }
                }
                if (simultaneously || CommandType.AxisDescriptor == command)
                {
                    this.reverberationDecayDualCh.CommandHandler(command, data);
                    this.cpbRangeAdjustDualCh.CommandHandler(command, data);
                    this.leqAveragerCpbDualCh.CommandHandler(command, data);
                    // Sound recording gets commands only while MeasState is defined. While
                    // Running, Start and Continue are counted in startCmd, and the recorder gets a
                    // command only once the count passes 1, after which it restarts. Example: the
                    // first Start gives 1 and is held back; a second Start or Continue gives 2, is
                    // forwarded and resets to 0. Other commands while Running are not forwarded
                    // here.
                    if (!this.outputParameters["MeasState"].Undefined)
                    {
                        if ((States.Running == (States)this.outputParameters["MeasState"].Value))
                        {
                            this.startCmd += (((command == CommandType.Start) || (command == CommandType.Continue)) ? 1 : 0);

                            if (this.startCmd > 1)
                            {
                                this.soundRecordingBlock.CommandHandler(command, data);
                                this.startCmd = 0;
                            }
                        }
                        else
                        {
                            this.soundRecordingBlock.CommandHandler(command, data);
                        }
                    }
                    // An AxisDescriptor command runs through both branches, so calibration and GPS
                    // receive it twice. Any other command reaches them once.
                    this.calibration.CommandHandler(command, data);
                    this.gpsData.CommandHandler(command, data);

                    if (CommandType.AxisDescriptor != command)
                    {
                        this.baDisplayBufferDualCh.CommandHandler(command, data);
                        this.baFastDisplayBufferDualCh.CommandHandler(command, data);
                        this.baStateFunctionBlock.CommandHandler(command, data);
                    }
                }
            }
        }

        #endregion Commands to Frontend

        #region State Transition Events Handling

        /// <summary>
        /// Handles the state changes of the reverberation decay function blocks.
        /// </summary>
        /// <param name="stateChange">The state transition to this state.</param>
        /// <param name="data">Data associated with the transition.</param>
        public void BADualChDecay_StateChange(ReverberationDecay.ReverberationDecayState stateChange,
            object data)
        {
            // ChannelUsed is read when the event arrives, so events from either decay block rewire
            // the display buffer of the chain that is active now.
            bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
            switch (stateChange)
            {
                case ReverberationDecay.ReverberationDecayState.Stopped:

                    // On Stopped, the active slow buffer's decay, T20, T30, status and regression
                    // inputs are reassigned from its decay block's current outputs, the same
                    // assignments Initialize makes.
                    if (!simultaneously)
                    {
                        this.baDisplayBuffer.DecayInput = this.reverberationDecay.DecayOutput;
                        this.baDisplayBuffer.T20Input = this.reverberationDecay.T20Output;
                        this.baDisplayBuffer.T30Input = this.reverberationDecay.T30Output;
                        this.baDisplayBuffer.T20StatusInput = this.reverberationDecay.T20Status;
                        this.baDisplayBuffer.T30StatusInput = this.reverberationDecay.T30Status;
                        this.baDisplayBuffer.T20RegressionInput = this.reverberationDecay.T20Regression;
                        this.baDisplayBuffer.T30RegressionInput = this.reverberationDecay.T30Regression;
                    }
                    else
                    {
                        this.baDisplayBufferDualCh.DecayInput = this.reverberationDecayDualCh.DecayOutput;
                        this.baDisplayBufferDualCh.T20Input = this.reverberationDecayDualCh.T20Output;
                        this.baDisplayBufferDualCh.T30Input = this.reverberationDecayDualCh.T30Output;
                        this.baDisplayBufferDualCh.T20StatusInput = this.reverberationDecayDualCh.T20Status;
                        this.baDisplayBufferDualCh.T30StatusInput = this.reverberationDecayDualCh.T30Status;
                        this.baDisplayBufferDualCh.T20RegressionInput = this.reverberationDecayDualCh.T20Regression;
                        this.baDisplayBufferDualCh.T30RegressionInput = this.reverberationDecayDualCh.T30Regression;
                    }
                    BACalculation.SuppFunc suppFunc =
                        (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;

                    // Only for T2 does a stopped decay mark the measurement as done in the state
                    // block.
                    if (suppFunc == BACalculation.SuppFunc.T2)
                    {
                        this.baStateFunctionBlock.MeasurementDone = true;
                    }
                    break;

                case ReverberationDecay.ReverberationDecayState.Activated:

                    // Activated advances the state machine only for impulsive excitation, and
                    // NextEnsemble only for interrupted noise. Other pairings are ignored.
                    if (Excitation.Impulsive == (Excitation)this.setupParameters["Excitation"].Value)
                    {
                        this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Trigged);
                    }
                    break;

                case ReverberationDecay.ReverberationDecayState.NextEnsemble:
                    if (Excitation.InterruptedNoise == (Excitation)this.setupParameters["Excitation"].Value)
                    {
                        this.stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.EscapeTimeReached);
                    }
                    break;

                default:
                    break;
            }
        }

        #endregion State Transition Events Handling

        #region Template specific methods

        /// <summary>
        /// Creates all template specific measurement outputs.
        /// </summary>
        /// <param name="measurementsSupported">true, if measurements are supported. False, if only "static" vertical is supported.</param>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // The base outputs are created first. The slow and fast output arrays are then
            // replaced by the dual-channel lists built from the same output parameters.
            base.CreateSetMeasurementOutputs(measurementsSupported);

            this.slowMeasurementOutputs =
                (MeasurementOutput[])BADisplayBufferDualCh.CreateMeasurementOutputs(this.templateModel.TemplateModelType, outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            this.fastMeasurementOutputs =
                (MeasurementOutput[])BAFastDisplayBufferDualCh.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            // Before Initialize has created the dual-channel buffers, the arrays are only stored.
            // Once the buffers exist, they are handed over here.
            if (null != this.baDisplayBufferDualCh)
            {
                // Does not use Template Model so set explicitly.
                this.baDisplayBufferDualCh.MeasurementOutputs = this.slowMeasurementOutputs;
            }
            if (null != this.baFastDisplayBufferDualCh)
            {
                // Does not use Template Model so set explicitly.
                this.baFastDisplayBufferDualCh.MeasurementOutputs = this.fastMeasurementOutputs;
            }
        }

        /// <summary>
        /// Adjust setup parameters for reverberation time calculation. This is necessary to adjust
        /// the line spektrum function blocks according to the current temporal resolution.
        /// </summary>
        /// <param name="bandwidth">Selected 1/1- or 1/3-octave bandwidth</param>
        /// <param name="lowerIndex">The starting index in the 1/1- or 1/3-octave frequency bands.</param>
        /// <param name="higherIndex">The end index in the 1/1- or 1/3-octave frequency bands.</param>
        /// <param name="axisDescriptor">This parameter is a descriptor for the used band description.</param>
        protected override void AdjustFrequencyRangeFunctionBlocks(CpbBandwidth bandwidth, short lowerIndex,
            short higherIndex, AxisDescriptor axisDescriptor)
        {
            // Both chains get the same band range, whichever is active.
            if (this.measurementsSupported)
            {
                this.leqAveragerCpb.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                this.reverberationDecay.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                this.cpbRangeAdjust.FrequencyRange(bandwidth, lowerIndex, higherIndex);

                this.leqAveragerCpbDualCh.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                this.reverberationDecayDualCh.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                this.cpbRangeAdjustDualCh.FrequencyRange(bandwidth, lowerIndex, higherIndex);

                // Connect FunctionBlocks
                this.baFastDisplayBuffer.LCPBinstInput = this.cpbRangeAdjust.CpbInstOutput;
                this.baDisplayBuffer.LeqInput = this.leqAveragerCpb.LeqCpbOutput;
                this.baDisplayBuffer.LeqStatusInput = this.leqAveragerCpb.LeqCpbStatusOutput;
                this.baDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);
                this.baFastDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);

                this.baFastDisplayBufferDualCh.LCPBinstInput = this.cpbRangeAdjustDualCh.CpbInstOutput;
                this.baDisplayBufferDualCh.LeqInput = this.leqAveragerCpbDualCh.LeqCpbOutput;
                this.baDisplayBufferDualCh.LeqStatusInput = this.leqAveragerCpbDualCh.LeqCpbStatusOutput;
                this.baDisplayBufferDualCh.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);
                this.baFastDisplayBufferDualCh.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);

                // The new range is kept in currentBandwidth, currentLowerIndex and
                // currentUpperIndex and passed to the frontend's noise generator.
                this.currentBandwidth = bandwidth;
                this.currentLowerIndex = lowerIndex;
                this.currentUpperIndex = higherIndex;

                this.frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, lowerIndex, higherIndex);
            }

            // Set axistype in parameters.
            foreach (IParameter parameter in ((BAModel)this.templateModel).UpdateAxisDescriptorParameters)
            {
                // Axis descriptor parameters are updated even without measurement support.
                this.SetAxisDescriptor(parameter, axisDescriptor);
            }
        }

        /// <summary>
        /// Change the calibration active settings.
        /// </summary>
        /// <param name="active">The calibration active setting.</param>
        protected override void AdjustCalibrationActive(bool active)
        {
            // This method and the other Adjust methods below write the same value to both decay
            // blocks, so the chain that is not active stays in step. SetLeqAveragerCpb does the
            // same for both averagers.
            this.reverberationDecay.CalibrationActive = active;
            this.reverberationDecayDualCh.CalibrationActive = active;
        }

        /// <summary>
        /// Change the max decay time.
        /// </summary>
        /// <param name="newDecayTime">The new locked amount.</param>
        protected override void AdjustMaxDecayTime(int newDecayTime)
        {
            this.reverberationDecay.MaxDecayTime = newDecayTime;
            this.reverberationDecayDualCh.MaxDecayTime = newDecayTime;
        }

        /// <summary>
        /// Change the number of ensemble averages.
        /// </summary>
        /// <param name="newNoEnsembleAverages">The new number of ensemble averages.</param>
        protected override void AdjustNoEnsembleAverages(int newNoEnsembleAverages)
        {
            this.reverberationDecay.NoEnsembleAverages = newNoEnsembleAverages;
            this.reverberationDecayDualCh.NoEnsembleAverages = newNoEnsembleAverages;
        }

        /// <summary>
        /// Inform about a reverberation method change.
        /// </summary>
        /// <param name="newMethod">The new reverberation method.</param>
        protected override void AdjustReverberationMethod(Excitation newMethod)
        {
            this.reverberationDecay.ReverberationMethod = newMethod;
            this.reverberationDecayDualCh.ReverberationMethod = newMethod;
        }

        /// <summary>
        /// Change the Single Frequency Band to be copied.
        /// </summary>
        /// <param name="newFrequency">The new node.</param>
        protected override void AdjustSingleFrequencyBandToCopy(int newFrequency)
        {
            this.reverberationDecay.SingleFrequencyBandToCopy = newFrequency;
            this.reverberationDecayDualCh.SingleFrequencyBandToCopy = newFrequency;
        }

        /// <summary>
        /// Inform about standard change.
        /// </summary>
        /// <param name="newStandard">The new standard.</param>
        protected override void AdjustStandard(BACalculation.SuppStd newStandard)
        {
            this.reverberationDecay.Standard = newStandard;
            this.reverberationDecayDualCh.Standard = newStandard;
        }

        /// <summary>
        /// Change the trigger level.
        /// </summary>
        /// <param name="newLevel">The new locked amount.</param>
        protected override void AdjustTriggerLevel(short newLevel)
        {
            this.reverberationDecay.TriggerLevel = newLevel;
            this.reverberationDecayDualCh.TriggerLevel = newLevel;
        }

        /// <summary>
        /// Sets local parameter names for display buffers.
        /// </summary>
        protected override void SetLocalParameterNameDisplayBuffer()
        {
            // Each dual-channel buffer is skipped while it has not been created. The fast buffer's
            // names depend on ChannelUsed, read at call time.
            base.SetLocalParameterNameDisplayBuffer();
            if (null != this.baDisplayBufferDualCh)
            {
                this.baDisplayBufferDualCh.SetLocalParameterNames();
            }
            if (this.baFastDisplayBufferDualCh != null)
            {
                ChannelUsed channelUsed = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value;
                this.baFastDisplayBufferDualCh.SetLocalParameterNames(channelUsed);
            }
        }

        /// <summary>
        /// The elapsed time for the DisplayBuffer.
        /// </summary>
        protected override long DisplayBufferElapsedTime
        {
            get
            {
                // The elapsed time comes from the slow buffer of the chain that ChannelUsed
                // selects.
                bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
                return simultaneously ? this.baDisplayBufferDualCh.ElapsedTime : this.baDisplayBuffer.ElapsedTime;
            }
        }

        /// <summary>
        /// Gets the CPU instantaneous load for the DisplayBuffer.
        /// </summary>
        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                // In two-channel mode the load is the sum of the dual-channel slow and fast
                // buffers, or 0 while either has not been created. Otherwise the base value is
                // used.
                bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
                if (!simultaneously)
                {
                    return base.DisplayBufferCpuInstantaneousLoad;
                }
                else
                {
                    if (null != this.baDisplayBufferDualCh &&
                    null != this.baFastDisplayBufferDualCh)
                    {
                        return this.baDisplayBufferDualCh.CpuInstantaneousLoad +
                            this.baFastDisplayBufferDualCh.CpuInstantaneousLoad;
                    }
                    else
                    {
                        return 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Wait for calculation of display buffer to be done.
        /// </summary>
        protected override void WaitForUpdateDone()
        {
            // Only the active chain's slow display buffer is waited for.
            bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
            if (!simultaneously)
            {
                base.WaitForUpdateDone();
            }
            else
            {
                this.baDisplayBufferDualCh.WaitForUpdateDone();
            }
        }

        /// <summary>
        /// Sets the DSP bandwidth.
        /// </summary>
        /// <param name="dSPCpbBandwidth">Selected bandwidth.</param>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            // After the base call, the dual-channel fast buffer also gets the DSP bandwidth once
            // it exists.
            base.SetDspCpbBandwidth(dSPCpbBandwidth);
            if (null != this.baFastDisplayBufferDualCh)
            {
                this.baFastDisplayBufferDualCh.DSPBandwidth = dSPCpbBandwidth;
            }
        }

        /// <summary>
        /// Reset display buffers.
        /// </summary>
        protected override void ResetParametersDisplayBuffers()
        {
            // Buffers must be reset at start measurement
            bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
            // Only the active chain is reset; in two-channel mode that means both the dual-channel
            // slow and fast buffers.
            if (!simultaneously)
            {
                base.ResetParametersDisplayBuffers();
            }
            else
            {
                this.baDisplayBufferDualCh.ResetParameters();
                this.baFastDisplayBufferDualCh.ResetParameters();
            }
        }

        /// <summary>
        /// Sets the leqaveragercpb.
        /// </summary>
        /// <param name="frequencyBandIndex">The frequency band index.</param>
        protected override void SetLeqAveragerCpb(int frequencyBandIndex)
        {
            this.leqAveragerCpb.SingleFrequencyBandToCopy = frequencyBandIndex;
            this.leqAveragerCpbDualCh.SingleFrequencyBandToCopy = frequencyBandIndex;
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">True, if called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // All work, including base.Dispose, runs only while disposed is false.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (null != this.baDisplayBufferDualCh)
                    {
                        this.baDisplayBufferDualCh.Dispose();
                        this.baDisplayBufferDualCh = null;
                    }
                    if (null != this.baFastDisplayBufferDualCh)
                    {
                        this.baFastDisplayBufferDualCh.Dispose();
                        this.baFastDisplayBufferDualCh = null;
                    }

                    // The shared state handler is unhooked from both decay blocks, since
                    // Initialize subscribed it to each one.
                    if (null != this.reverberationDecay)
                    {
                        this.reverberationDecay.StateChange -= this.BADualChDecay_StateChange;
                    }
                    if (null != this.reverberationDecayDualCh)
                    {
                        this.reverberationDecayDualCh.StateChange -= this.BADualChDecay_StateChange;
                        this.reverberationDecayDualCh.Dispose();
                    }
                    if (null != this.cpbRangeAdjustDualCh)
                    {
                        this.cpbRangeAdjustDualCh.Dispose();
                        this.cpbRangeAdjustDualCh = null;
                    }
                    if (null != this.leqAveragerCpbDualCh)
                    {
                        this.leqAveragerCpbDualCh.Dispose();
                        this.leqAveragerCpbDualCh = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Initializes setup parameter events.
        /// </summary>
        protected override void InitializeBASetupParameterEvents()
        {
            // Both range parameters share one pair of handlers. Each subscription here has a
            // matching removal in DisconnectSetupParameterEventHandlers. Adding one without the
            // other leaves a handler attached after disconnection.
            this.setupParameters["MeasL1andL2"].AfterChange += this.MeasL1andL2_AfterChange;
            this.setupParameters["MeasL1andL2"].BeforeChange += this.MeasL1andL2_BeforeChangeHandler;

            this.setupParameters["Autorange"].AfterChange += this.AutorangeAfterChangeHandler;
            this.setupParameters["Autorange"].BeforeChange += this.AutorangeBeforeChangeHandler;

            this.setupParameters["RangeSetting"].AfterChange += this.RangeSettingAfterChangeHandler;
            this.setupParameters["RangeSetting"].BeforeChange += this.RangeSettingBeforeChangeHandler;

            this.setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                this.RangeSettingAfterChangeHandler;
            this.setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].BeforeChange +=
                this.RangeSettingBeforeChangeHandler;

            base.InitializeBASetupParameterEvents();

            // Connect output hooks.
            this.outputParameters["LeqStatus-Ch2"].AfterChange += this.UpdatePersistentOverloadCh2_AfterChange;
            // The channel-2 output hooks are attached after the base setup events.
            this.outputParameters["T20Status-Ch2"].AfterChange += this.UpdatePersistentOverloadCh2_AfterChange;
        }

        /// <summary>
        /// Disconnect the setup parameter event handlers.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            // Removes exactly the handlers that InitializeBASetupParameterEvents added, in the
            // same order around the base call.
            this.setupParameters["MeasL1andL2"].AfterChange -= this.MeasL1andL2_AfterChange;
            this.setupParameters["MeasL1andL2"].BeforeChange -= this.MeasL1andL2_BeforeChangeHandler;

            this.setupParameters["Autorange"].AfterChange -= this.AutorangeAfterChangeHandler;
            this.setupParameters["Autorange"].BeforeChange -= this.AutorangeBeforeChangeHandler;

            this.setupParameters["RangeSetting"].AfterChange -= this.RangeSettingAfterChangeHandler;
            this.setupParameters["RangeSetting"].BeforeChange -= this.RangeSettingBeforeChangeHandler;

            this.setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].AfterChange -=
                this.RangeSettingAfterChangeHandler;
            this.setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].BeforeChange -=
                this.RangeSettingBeforeChangeHandler;

            base.DisconnectSetupParameterEventHandlers();

            // Disconnect output hooks.
            this.outputParameters["LeqStatus-Ch2"].AfterChange -= this.UpdatePersistentOverloadCh2_AfterChange;
            this.outputParameters["T20Status-Ch2"].AfterChange -= this.UpdatePersistentOverloadCh2_AfterChange;
        }

        #endregion Template specific methods

        #region Relation instant storage

        /// <summary>
        /// Deletes all annotations (time histories) belonsing to sound recording.
        /// </summary>
        protected override void DeleteSoundRecordingAnnotations()
        {
            try
            {
                // Single-channel mode defers to the base. In two-channel mode the current function
                // project is used, or the temporary project when none is current.
                bool simultaneously = (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels;
                if (!simultaneously)
                {
                    base.DeleteSoundRecordingAnnotations();
                }
                else
                {
                    // doDoAutorange is set to true before the deletion, as ClearTemporaryRelation
                    // also does.
                    this.doDoAutorange = true;

                    ArrayList recordingNames = new ArrayList();

                    IPersistentDataFunctionProject project;
                    project = (this.model.CurrentFunctionProject != null) ? this.model.CurrentFunctionProject :
                        this.model.TemporaryProject as IPersistentDataFunctionProject;

                    // For L1andL2 the annotations are looked up under the L2 function, in the
                    // relation named by the relation selector.
                    string func = this.model.SetupParameters["BAFunction"].Value.ToString();
                    if (func == BACalculation.SuppFunc.L1andL2.ToString())
                    {
                        func = BACalculation.SuppFunc.L2.ToString();
                    }
                    string relation = this.RelationSelectorParameter.ValueString;

                    IPersistentDataRelation persistentDataRelation = project.Functions[func].Relations[relation];
                    IPersistentDataAnnotationCollection annotationCollection = persistentDataRelation.Annotations;
                    int count = annotationCollection.Count;
                    // Names are gathered in a first pass and deleted by name in a second pass, so
                    // the deletions cannot shift the indices the scan uses.
                    for (int i = 0; i < count; i++)
                    {
                        if (annotationCollection[i].Type == PersistentDataAnnotationType.SoundRec)
                        {
                            recordingNames.Add(annotationCollection[i].Name);
                        }
                    }

                    count = recordingNames.Count;
                    for (int i = 0; i < count; i++)
                    {
                        annotationCollection[(string)recordingNames[i]].Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing function or relation, is caught and
                // traced instead of being rethrown.
                DebugPrint.Trace("Delete Sound Recording Annotations: " + ex.Message);
            }
        }

        /// <summary>
        /// Finds and deletes a temporary relation in the project.
        /// </summary>
        /// <param name="delete">True, if relation is to be deleted, otherwise false.</param>
        ///<returns>True, if no relation was found or relation could be deleted, otherwise false.</returns>
        internal override bool FindAndDeleteTemporaryRelation(bool delete)
        {
            // The paired-relation logic applies when both channels are used or the function is
            // L1andL2; every other case goes to the base.
            if (ChannelUsed.BothChannels != (ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value &&
                BACalculation.SuppFunc.L1andL2 != this.currentFunction)
            {
                return base.FindAndDeleteTemporaryRelation(delete);
            }

            IPersistentDataFunctionProject project =
                (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;

            // Without a working project the method returns false and asks nothing.
            if (null == project)
            {
                return false;
            }

            IPersistentDataRelation persistentDataRelation = null;
            IPersistentDataRelation persistentDataRelation2 = null;
            // L1andL2 pairs the SxRy relations under L1 and L2. Any other function pairs SxRy and
            // SzRy under the current function.
            if (BACalculation.SuppFunc.L1andL2 == this.currentFunction)
            {
                persistentDataRelation = project.Functions[BACalculation.SuppFunc.L1.ToString()].Relations["SxRy"];
                persistentDataRelation2 = project.Functions[BACalculation.SuppFunc.L2.ToString()].Relations["SxRy"];
            }
            else
            {
                persistentDataRelation = project.Functions[this.currentFunction.ToString()].Relations["SxRy"];
                persistentDataRelation2 = project.Functions[this.currentFunction.ToString()].Relations["SzRy"];
            }

            // If either relation exists, the user must confirm the reset. Yes returns true and
            // deletes the existing relations only when delete is set. No returns false and keeps
            // them. When neither exists, true is returned without asking.
            if (null != persistentDataRelation ||
                null != persistentDataRelation2)
            {
                // Exist, must be deleted
                // yes/no
                string strFuncShowWarning =
                    this.model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");

                PopUpAnswer popUpAnswer;
                popUpAnswer = this.model.QueryUser(strFuncShowWarning,
                    PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                if (popUpAnswer == PopUpAnswer.Yes)
                {
                    if (delete)
                    {
                        if (null != persistentDataRelation)
                        {
                            persistentDataRelation.Delete();
                        }
                        if (null != persistentDataRelation2)
                        {
                            persistentDataRelation2.Delete();
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the current recording to a relation in the working project.
        /// </summary>
        /// <param name="load">True, if all new values should be loaded selected to the model, otherwise false.</param>
        /// <returns>True, if success, otherwise false.</returns>
        protected override bool SaveTemporaryRelation(bool load)
        {
            if ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value != ChannelUsed.BothChannels)
            {
                // Single-channel mode uses the base save.
                return base.SaveTemporaryRelation(load);
            }

            // Save relation.
            IPersistentDataFunctionProject project;
            // The project is read with as, so a value of another type counts as no project and
            // leads to false.
            project = this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

            if (null != project)
            {
                // Create recording persistency instances.
                IStorageRecording recording;
                IStorageRecording recording2;

                if (BACalculation.SuppFunc.L1andL2 == this.currentFunction)
                {
                    IPersistentDataRelation persistentDataRelation = project.Functions[BACalculation.SuppFunc.L1.ToString()].
                        Relations["SxRy"];
                    IPersistentDataRelation persistentDataRelation2 = project.Functions[BACalculation.SuppFunc.L2.ToString()].
                        Relations["SxRy"];

                    // Both relations must already exist, as InitStarMeasurement creates them. If
                    // either is missing, nothing is written and the method ends with false. Each
                    // relation's Data recording is reused, or created when absent.
                    if (persistentDataRelation != null && persistentDataRelation2 != null)
                    {
                        recording = persistentDataRelation.StorageFolder.GetRecording("Data");
                        if (recording == null)
                        {
                            recording = persistentDataRelation.StorageFolder.CreateRecording("Data");
                        }
                        recording2 = persistentDataRelation2.StorageFolder.GetRecording("Data");
                        if (recording2 == null)
                        {
                            recording2 = persistentDataRelation2.StorageFolder.CreateRecording("Data");
                        }
                        ((DualChBAModel)this.templateModel).WriteRecording(BACalculation.SuppFunc.L1, recording);
                        ((DualChBAModel)this.templateModel).WriteRecording(BACalculation.SuppFunc.L2, recording2);
                        // After writing, doDoAutorange is cleared. With load set, the values are
                        // reloaded through the Leq loader, which for L1andL2 loads both L1 and L2.
                        this.doDoAutorange = false;
                        if (load)
                        {
                            this.LoadRelationParametersLeq(this.currentFunction);
                        }
                        return true;
                    }
                }
                else
                {
                    IPersistentDataRelation persistentDataRelation = project.Functions[this.currentFunction.ToString()].
                        Relations["SxRy"];
                    IPersistentDataRelation persistentDataRelation2 = project.Functions[this.currentFunction.ToString()].
                        Relations["SzRy"];

                    if (persistentDataRelation != null && persistentDataRelation2 != null)
                    {
                        recording = persistentDataRelation.StorageFolder.GetRecording("Data");
                        if (recording == null)
                        {
                            recording = persistentDataRelation.StorageFolder.CreateRecording("Data");
                        }
                        recording2 = persistentDataRelation2.StorageFolder.GetRecording("Data");
                        if (recording2 == null)
                        {
                            recording2 = persistentDataRelation2.StorageFolder.CreateRecording("Data");
                        }
                        ((DualChBAModel)this.templateModel).DualWriteRecording(this.currentFunction, recording, true);
                        ((DualChBAModel)this.templateModel).DualWriteRecording(this.currentFunction, recording2, false);
                        // The same recording call writes the Sx relation with true and the Sz
                        // relation with false. Reloading uses the reverberation loader for T2 and
                        // the Leq loader otherwise.
                        this.doDoAutorange = false;
                        if (load)
                        {
                            if (BACalculation.SuppFunc.T2 == this.currentFunction)
                            {
                                this.LoadRelationParametersRT();
                            }
                            else
                            {
                                this.LoadRelationParametersLeq(this.currentFunction);
                            }
                        }
                        return true;
                    }
                }
            }
            // Reached when there is no working project or a relation is missing.
            return false;
        }

        /// <summary>
        /// Sends a transition.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>True, if both measurements existed.</returns>
        protected override bool InitStarMeasurement(object state)
        {
            // Returns whether the temporary relations already existed before this call.
            // Single-channel mode defers to the base, and a missing working project throws
            // InvalidOperationException.
            if ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value != ChannelUsed.BothChannels)
            {
                return base.InitStarMeasurement(state);
            }

            IPersistentDataFunctionProject project =
                (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;

            if (null != project)
            {
                bool existed = false;
                if (BACalculation.SuppFunc.L1andL2 == this.currentFunction)
                {
                    IPersistentDataFunction functionToMove1 = project.Functions[BACalculation.SuppFunc.L1.ToString()];
                    IPersistentDataFunction functionToMove2 = project.Functions[BACalculation.SuppFunc.L2.ToString()];

                    IPersistentDataRelation persistentDataRelation = functionToMove1.Relations["SxRy"];
                    IPersistentDataRelation persistentDataRelation2 = functionToMove2.Relations["SxRy"];
                    // existed is true only when both relations are present. Otherwise both are
                    // created with CreateRelationBegin.
                    existed = null != persistentDataRelation && null != persistentDataRelation2;

                    IParameter parameter = this.RelationSelectorParameter;
                    string parameterValueString = parameter.ValueString;

                    // With planned level measurement, the relations take the selector's current
                    // value as their measurement name. Otherwise each is named from its own
                    // function's counter, as Pos plus at least two digits. Example: counters 3 and
                    // 5 give Pos 03 under L1 and Pos 05 under L2.
                    if (this.model.SetupParameters["LevelPlannedMeas"].ValueBoolean)
                    {
                        if (!existed)
                        {
                            persistentDataRelation = functionToMove1.CreateRelationBegin("SxRy");
                            persistentDataRelation.MeasurementName = parameterValueString;
                            // New relations are created as temporary and excluded, with their
                            // properties set between CreateRelationBegin and CreateRelationEnd.
                            persistentDataRelation.Temporary = true;
                            persistentDataRelation.Excluded = true;
                            persistentDataRelation.CreateRelationEnd();

                            persistentDataRelation2 = functionToMove2.CreateRelationBegin("SxRy");
                            persistentDataRelation2.MeasurementName = parameterValueString;
                            persistentDataRelation2.Temporary = true;
                            persistentDataRelation2.Excluded = true;
                            persistentDataRelation2.CreateRelationEnd();
                        }
                        else if (parameterValueString != "SxRy")
                        {
                            // Exist, move; while the selector still names the temporary relation
                            // (a paused measurement continued), the relations keep their names.
                            persistentDataRelation.MeasurementName = parameterValueString;
                            persistentDataRelation2.MeasurementName = parameterValueString;
                        }
                    }
                    else
                    {
                        if (!existed)
                        {
                            persistentDataRelation = functionToMove1.CreateRelationBegin("SxRy");
                            persistentDataRelation.MeasurementName = "Pos " +
                                functionToMove1.MeasurementCounter.ToString("D2");
                            persistentDataRelation.Temporary = true;
                            persistentDataRelation.Excluded = true;
                            persistentDataRelation.CreateRelationEnd();

                            persistentDataRelation2 = functionToMove2.CreateRelationBegin("SxRy");
                            persistentDataRelation2.MeasurementName = "Pos " +
                                functionToMove2.MeasurementCounter.ToString("D2");
                            persistentDataRelation2.Temporary = true;
                            persistentDataRelation2.Excluded = true;
                            persistentDataRelation2.CreateRelationEnd();
                        }
                        else
                        {
                            persistentDataRelation.MeasurementName = "Pos " +
                                functionToMove1.MeasurementCounter.ToString("D2");
                            persistentDataRelation2.MeasurementName = "Pos " +
                                functionToMove2.MeasurementCounter.ToString("D2");
                        }
                    }
                    // The selector is pointed at SxRy only at the end, after its previous value
                    // has been read and used for naming.
                    parameter.Value = "SxRy";
                }
                else
                {
                    string functionName = this.currentFunction.ToString();

                    if ((ChannelUsed)this.model.SetupParameters[functionName + "Input"].Value !=
                        ChannelUsed.BothChannels)
                    {
                        // Outside L1andL2, the function's own input parameter must be
                        // BothChannels, or InvalidOperationException is thrown.
                        throw new InvalidOperationException("DualCh, InitStarMeasurement, " + functionName + "Input");
                    }

                    IPersistentDataFunction functionToMove = project.Functions[functionName];

                    IPersistentDataRelation persistentDataRelation = functionToMove.Relations["SxRy"];
                    IPersistentDataRelation persistentDataRelation2 = functionToMove.Relations["SzRy"];
                    existed = null != persistentDataRelation && null != persistentDataRelation2;

                    IParameter parameter = this.RelationSelectorParameter;
                    string parameterValueString = parameter.ValueString;

                    if (this.Planned(this.currentFunction))
                    {
                        // Get relation names.
                        string relationName;
                        string relationName2;
                        ((DualChBAModel)this.templateModel).GetRelationNames(functionName, parameterValueString, out relationName, out relationName2);

                        if (!existed)
                        {
                            persistentDataRelation = functionToMove.CreateRelationBegin("SxRy");
                            persistentDataRelation.MeasurementName = relationName;
                            persistentDataRelation.Temporary = true;
                            persistentDataRelation.Excluded = true;
                            persistentDataRelation.CreateRelationEnd();

                            persistentDataRelation2 = functionToMove.CreateRelationBegin("SzRy");
                            persistentDataRelation2.MeasurementName = relationName2;
                            persistentDataRelation2.Temporary = true;
                            persistentDataRelation2.Excluded = true;
                            persistentDataRelation2.CreateRelationEnd();
                        }
                        else
                        {
                            // Exist, move
                            persistentDataRelation.MeasurementName = relationName;
                            persistentDataRelation2.MeasurementName = relationName2;
                        }
                    }
                    else
                    {
                        // Unplanned, the two relations take consecutive numbers from one counter.
                        // Example: counter 7 names SxRy Pos 07 and SzRy Pos 08. D2 pads only to
                        // two digits, so 123 gives Pos 123.
                        int measurementCounter = functionToMove.MeasurementCounter;

                        if (!existed)
                        {
                            persistentDataRelation = functionToMove.CreateRelationBegin("SxRy");
                            persistentDataRelation.MeasurementName = "Pos " + measurementCounter.ToString("D2");
                            persistentDataRelation.Temporary = true;
                            persistentDataRelation.Excluded = true;
                            persistentDataRelation.CreateRelationEnd();

                            persistentDataRelation2 = functionToMove.CreateRelationBegin("SzRy");
                            measurementCounter++;
                            persistentDataRelation2.MeasurementName = "Pos " + measurementCounter.ToString("D2");
                            persistentDataRelation2.Temporary = true;
                            persistentDataRelation2.Excluded = true;
                            persistentDataRelation2.CreateRelationEnd();
                        }
                        else
                        {
                            persistentDataRelation.MeasurementName ="Pos " + measurementCounter.ToString("D2");
                            persistentDataRelation2.MeasurementName = "Pos " + (measurementCounter + 1).ToString("D2");
                        }
                    }
                    parameter.Value = "SxRy";
                }
                // The trace records whether the relations were found or created, and the state
                // that was passed in.
                DebugPrint.Trace("InitStarMeasurement: Sx/zRy " + ((existed) ? "existed in " : "created in ") +
                    state.ToString());
                return existed;
            }

            throw new InvalidOperationException("MeasurementMachineBA.InitStarMeasurement - no working project");
        }

        /// <summary>
        /// Changes the relation to the next in a star measurement.
        /// </summary>
        /// <param name="function">The function.</param>
        internal override void ActivateNextRelation(BACalculation.SuppFunc function)
        {
            string functionName;
            switch (function)
            {
                // For L1andL2, manual level flow does nothing. In planned mode the base
                // NextRelation, called without a function name, advances the selection.
                case BACalculation.SuppFunc.L1andL2:
                    if ((MeasurementFlow)this.model.SetupParameters["LevelMeasFlow"].Value ==
                        MeasurementFlow.Manual)
                    {
                        return;
                    }
                    if (this.Planned(function))
                    {
                        // Check need for updating position number.
                        this.NextRelation();
                    }
                    break;

                default:
                    functionName = function.ToString();
                    // For other functions the input decides. In two-channel mode, unplanned
                    // selects the last relation whatever the flow. Planned returns in manual flow,
                    // where T2 reads ReverbMeasFlow and the rest read LevelMeasFlow, and otherwise
                    // steps over a relation pair.
                    if (ChannelUsed.BothChannels == (ChannelUsed)this.model.SetupParameters[functionName + "Input"].Value)
                    {
                        if (!this.Planned(function))
                        {
                            this.LastRelation();
                        }
                        else
                        {
                            if (BACalculation.SuppFunc.T2 == function)
                            {
                                if ((MeasurementFlow)this.model.SetupParameters["ReverbMeasFlow"].Value ==
                                    MeasurementFlow.Manual)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if ((MeasurementFlow)this.model.SetupParameters["LevelMeasFlow"].Value ==
                                    MeasurementFlow.Manual)
                                {
                                    return;
                                }
                            }
                            this.NextRelation(functionName);
                        }
                    }
                    else
                    {
                        // In single-channel mode, manual flow returns first. Otherwise a planned
                        // measurement advances through the base NextRelation.
                        if (BACalculation.SuppFunc.T2 == function)
                        {
                            if ((MeasurementFlow)this.model.SetupParameters["ReverbMeasFlow"].Value ==
                                MeasurementFlow.Manual)
                            {
                                return;
                            }
                        }
                        else
                        {
                            if ((MeasurementFlow)this.model.SetupParameters["LevelMeasFlow"].Value ==
                                MeasurementFlow.Manual)
                            {
                                return;
                            }
                        }
                        if (this.Planned(function))
                        {
                            // Check need for updating position number.
                            this.NextRelation();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Select last (frontmost) relation in the list.
        /// </summary>
        private void LastRelation()
        {
            // Selects the last entry of the first element of the selector's value domain. The list
            // needs at least one entry, since count - 1 is used as the index.
            IParameter parameter = this.RelationSelectorParameter;
            IValueDomainExplicitList valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
            int count = valueDomain.ListValues.Length;
            parameter.Value = valueDomain.ListValues[count - 1];
        }

        /// <summary>
        /// Selects next relation in the list.
        /// </summary>
        /// <param name="funcName">The function name.</param>
        private void NextRelation(string funcName)
        {
            // Relations come in pairs. The selector value maps to names A and B, B must directly
            // follow A in the list, and the entry after B is selected, wrapping to the first.
            // Example: with list P1, P2, P3, P4, A=P1 and B=P2 selects P3, while A=P3 and B=P4
            // selects P1.
            string relationAName;
            string relationBName;
            IParameter parameter = this.RelationSelectorParameter;
            IValueDomainExplicitList valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
            int count = valueDomain.ListValues.Length;

            ((DualChBAModel)this.templateModel).GetRelationNames(funcName, parameter.ValueString, out relationAName, out relationBName);

            for (int i = 0; i < count; i++)
            {
                if (relationAName == (string)valueDomain.ListValues[i])
                {
                    // If A is the last entry, it has no partner and InvalidDataException is
                    // thrown, as it is when the following entry is not B. If A is not in the list
                    // at all, the selection stays as it is.
                    if (i == count - 1)
                    {
                        throw new InvalidDataException("ActivateNextRelation: Uneven number of positions.");
                    }
                    int next = i + 1;
                    if (relationBName == (string)valueDomain.ListValues[next])
                    {
                        if (next == count - 1)
                        {
                            // Select first relation again.
                            parameter.Value = valueDomain.ListValues[0];
                        }
                        else
                        {
                            // Select next relation.
                            parameter.Value = valueDomain.ListValues[next + 1];
                        }
                    }
                    else
                    {
                        throw new InvalidDataException("ActivateNextRelation: Unexpected position number.");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Clear a temporary relation.
        /// </summary>
        internal override void ClearTemporaryRelation()
        {
            if ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value != ChannelUsed.BothChannels)
            {
                base.ClearTemporaryRelation();
                return;
            }
            // doDoAutorange is set to true before the temporary relations are removed.
            this.doDoAutorange = true;

            // Remove temporary relation.
            IPersistentDataFunctionProject project =
                this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

            if (null != project)
            {
                IPersistentDataRelation persistentDataRelation = null;
                IPersistentDataRelation persistentDataRelation2 = null;
                if (BACalculation.SuppFunc.L1andL2 == this.currentFunction)
                {
                    persistentDataRelation = project.Functions[BACalculation.SuppFunc.L1.ToString()].Relations["SxRy"];
                    persistentDataRelation2 = project.Functions[BACalculation.SuppFunc.L2.ToString()].Relations["SxRy"];
                }
                else
                {
                    IPersistentDataRelationCollection relations =
                        project.Functions[this.currentFunction.ToString()].Relations;
                    persistentDataRelation = relations["SxRy"];
                    persistentDataRelation2 = relations["SzRy"];
                }
                // Each deletion is tried on its own and any exception is swallowed, so a failing
                // first delete does not stop the second.
                try
                {
                    if (null != persistentDataRelation)
                    {
                        persistentDataRelation.Delete();
                    }
                }
                catch
                {
                }
                try
                {
                    if (null != persistentDataRelation2)
                    {
                        persistentDataRelation2.Delete();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loads all value of the relation.
        /// </summary>
        /// <param name="function">Loads all values from the LxSxRy or NPL relation on T2 function.</param>
        public override void LoadRelationParametersLeq(BACalculation.SuppFunc function)
        {
            // Only L1andL2 is handled here. Both L1 and L2 are loaded through the base with
            // reverberation measurement marked inactive, and then RelationsLoaded is set to true.
            if (BACalculation.SuppFunc.L1andL2 != function)
            {
                base.LoadRelationParametersLeq(function);
                return;
            }

            bool rtMeasActive = false;

            base.LoadRelationParametersLeq(BACalculation.SuppFunc.L1, rtMeasActive);
            base.LoadRelationParametersLeq(BACalculation.SuppFunc.L2, rtMeasActive);

            this.outputParameters["RelationsLoaded"].Value = true;            
        }

        /// <summary>
        /// Loads and interprets a relation.
        /// </summary>
        /// <param name="function">The function where to search.</param>
        /// <param name="relation">The relation.</param>
        internal override void RelationData(BACalculation.SuppFunc function, string relation)
        {
            // Nothing is loaded without a template model or for NoOfFuncs, and every function
            // other than L1andL2 goes to the base.
            if ((null == this.templateModel) ||
                (BACalculation.SuppFunc.NoOfFuncs == function))
            {
                return;
            }

            if (BACalculation.SuppFunc.L1andL2 != function)
            {
                base.RelationData(function, relation);
                return;
            }

            IPersistentDataFunctionProject project =
                this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

            if (null == project)
            {
                return;
            }

            // For L1andL2 the relation argument is replaced by the L1 selector's value, and the
            // same relation name is read under both L1 and L2.
            relation = this.setupParameters["RelationSelector" + BACalculation.SuppFunc.L1].ValueString;
            if (relation != string.Empty)
            {
                IPersistentDataRelation persistentDataRelation = project.Functions[BACalculation.SuppFunc.L1.ToString()].
                    Relations[relation];

                IPersistentDataRelation persistentDataRelation2 = project.Functions[BACalculation.SuppFunc.L2.ToString()].
                    Relations[relation];

                IStorageRecording recording = null;
                IStorageRecording recording2 = null;
                if (null != persistentDataRelation &&
                    null != persistentDataRelation2)
                {
                    recording = persistentDataRelation.StorageFolder.GetRecording("Data");
                    recording2 = persistentDataRelation2.StorageFolder.GetRecording("Data");
                }

                // Both Data recordings must exist before anything is read. Otherwise the saved L1
                // parameters are reset with the project given. An empty selector value resets them
                // without a project.
                if (null != recording &&
                    null != recording2)
                {
                    IDataDescriptorCollection dataDescriptorCollection = new DataDescriptorCollection();
                    ((DualChBAModel)this.templateModel).ReadRecording(BACalculation.SuppFunc.L1, recording,
                        dataDescriptorCollection);

                    IDataDescriptorCollection dataDescriptorCollection2 = new DataDescriptorCollection();
                    ((DualChBAModel)this.templateModel).ReadRecording(BACalculation.SuppFunc.L2, recording2,
                        dataDescriptorCollection2);
                }
                else
                {
                    this.ResetSaveParametersAll(BACalculation.SuppFunc.L1, project);
                }
            }
            else
            {
                this.ResetSaveParametersAll(BACalculation.SuppFunc.L1, null);
            }
        }

        /// <summary>
        /// Loads and interprets a relation.
        /// </summary>
        /// <param name="function">The function where to search.</param>
        /// <param name="relation">The relation for the 'Sx' signal.</param>
        /// <param name="relation2">The relation for the 'Sz' signal.</param>
        internal void RelationData(BACalculation.SuppFunc function, string relation, string relation2)
        {
            // Loads the Sx and Sz relations of one function, where true selects the Sx part in
            // DualReadRecording and false the Sz part. The project is cast directly, so a value of
            // another type throws InvalidCastException.
            IPersistentDataFunctionProject project =
                (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;

            if (null == project ||
                BACalculation.SuppFunc.NoOfFuncs == function)
            {
                return;
            }

            // If either name is empty, the saved parameters are reset without a project. If both
            // relations and both Data recordings are present, they are read. Anything else resets
            // with the project.
            if (relation != string.Empty &&
                relation2 != string.Empty)
            {
                IPersistentDataRelation persistentDataRelation = project.Functions[function.ToString()].
                    Relations[relation];

                IPersistentDataRelation persistentDataRelation2 = project.Functions[function.ToString()].
                    Relations[relation2];

                IStorageRecording recording = null;
                IStorageRecording recording2 = null;
                if (null != persistentDataRelation &&
                    null != persistentDataRelation2)
                {
                    recording = persistentDataRelation.StorageFolder.GetRecording("Data");
                    recording2 = persistentDataRelation2.StorageFolder.GetRecording("Data");
                }

                if (null != recording &&
                    null != recording2)
                {
                    IDataDescriptorCollection dataDescriptorCollection = new DataDescriptorCollection();
                    ((DualChBAModel)this.templateModel).DualReadRecording(function, recording,
                        dataDescriptorCollection, true);

                    IDataDescriptorCollection dataDescriptorCollection2 = new DataDescriptorCollection();
                    ((DualChBAModel)this.templateModel).DualReadRecording(function, recording2,
                        dataDescriptorCollection2, false);
                }
                else
                {
                    this.ResetSaveParametersAll(function, project);
                }
            }
            else
            {
                this.ResetSaveParametersAll(function, null);
            }
        }

        /// <summary>
        /// Updates the valuedomain for BAFunction.
        /// </summary>
        /// <returns>Selected BA function.</returns>
        protected override BACalculation.SuppFunc UpdateValueDomainBAFunction()
        {
            // Rebuilds the BAFunction choice list from the current task and MeasL1andL2, then maps
            // the selected function onto the new list. B2 and T2 are appended for every task.
            ValueDomainListRecord valueDomainListRecord = null;

            IParameter parameter = this.setupParameters["BAFunction"];
            BACalculation.SuppFunc selectedFunction;
            selectedFunction = (BACalculation.SuppFunc)parameter.Value;
            // The list is cleared first, so afterwards it holds only the entries added below.
            parameter.ValueDomain.List.Clear();

            switch (this.currentTask)
            {
                case BACalculation.SuppTask.Airborne:
                case BACalculation.SuppTask.Facade:
                    {
                        // Airborne and Facade offer only L1andL2 when measuring simultaneously,
                        // turning L1 or L2 into L1andL2. Measured separately, they offer L1 and L2
                        // and turn L1andL2 into L1. Example: Airborne, Separately, with L1andL2
                        // selected gives the list L1, L2, B2, T2 with L1 selected.
                        if ((SimmultaneousSeparate)this.setupParameters["MeasL1andL2"].Value ==
                            SimmultaneousSeparate.Simultaneously)
                        {
                            valueDomainListRecord = new ValueDomainListRecord();
                            valueDomainListRecord.Text = this.model.Localization.GetString("BAFunction.Enum." +
                                BACalculation.SuppFunc.L1andL2.ToString());
                            valueDomainListRecord.Value = BACalculation.SuppFunc.L1andL2;
                            parameter.ValueDomain.List.Add(valueDomainListRecord);

                            selectedFunction = (selectedFunction == BACalculation.SuppFunc.L1 ||
                                selectedFunction == BACalculation.SuppFunc.L2) ?
                                BACalculation.SuppFunc.L1andL2 : selectedFunction;
                        }
                        else
                        {
                            valueDomainListRecord = new ValueDomainListRecord();
                            valueDomainListRecord.Text =
                                this.model.Localization.GetString("BAFunction.Enum." + BACalculation.SuppFunc.L1.ToString());
                            valueDomainListRecord.Value = BACalculation.SuppFunc.L1;
                            parameter.ValueDomain.List.Add(valueDomainListRecord);

                            valueDomainListRecord = new ValueDomainListRecord();
                            valueDomainListRecord.Text = this.model.Localization.GetString("BAFunction.Enum." +
                                BACalculation.SuppFunc.L2.ToString());
                            valueDomainListRecord.Value = BACalculation.SuppFunc.L2;
                            parameter.ValueDomain.List.Add(valueDomainListRecord);

                            selectedFunction = (selectedFunction == BACalculation.SuppFunc.L1andL2) ?
                                BACalculation.SuppFunc.L1 : selectedFunction;
                        }
                    }
                    break;

                case BACalculation.SuppTask.Impact:

                    // Impact offers only L2 and turns L1 or L1andL2 into L2. Any other task gets
                    // just B2 and T2, and the selection is left as it was.
                    valueDomainListRecord = new ValueDomainListRecord();
                    valueDomainListRecord.Text =
                        this.model.Localization.GetString("BAFunction.Enum." + BACalculation.SuppFunc.L2.ToString());
                    valueDomainListRecord.Value = BACalculation.SuppFunc.L2;
                    parameter.ValueDomain.List.Add(valueDomainListRecord);

                    selectedFunction = (selectedFunction == BACalculation.SuppFunc.L1 ||
                        selectedFunction == BACalculation.SuppFunc.L1andL2) ?
                        BACalculation.SuppFunc.L2 : selectedFunction;
                    break;
            }

            valueDomainListRecord = new ValueDomainListRecord();
            valueDomainListRecord.Text = this.model.Localization.GetString("BAFunction.Enum." + BACalculation.SuppFunc.B2.ToString());
            valueDomainListRecord.Value = BACalculation.SuppFunc.B2;
            parameter.ValueDomain.List.Add(valueDomainListRecord);

            valueDomainListRecord = new ValueDomainListRecord();
            valueDomainListRecord.Text = this.model.Localization.GetString("BAFunction.Enum." + BACalculation.SuppFunc.T2.ToString());
            valueDomainListRecord.Value = BACalculation.SuppFunc.T2;
            parameter.ValueDomain.List.Add(valueDomainListRecord);

            // The parameter is written only when the mapped function differs, but the mapped value
            // is returned either way. MeasL1andL2_AfterChange derives ChannelUsed from it.
            if (selectedFunction != (BACalculation.SuppFunc)parameter.Value)
            {
                parameter.Value = selectedFunction;
            }
            return selectedFunction;
        }

        #endregion Relation instant storage
    }
}
