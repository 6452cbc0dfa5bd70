/*
 * Reacts to changes of the FFT measurement's setup parameters (signal type, averaging type,
 * averaged spectra, triggers, spectra per trigger, measurement mode and frequency weightings) and
 * keeps dependent parameters, the frontend SettingsFFT and the averaging totals in step. Most
 * parameters have a pair of handlers. The before-change handler validates the value or asks
 * ConfirmChange, sets eventArgs.Fail to refuse it, and calls ActionsBeforeChange when it is
 * accepted. The after-change handler rewrites dependent values, calls SetDspAverageNumber and
 * CalculateAverageTime, then ActionsAfterChange and SetupParameterChanged(true). Before-handlers
 * record in doStartAgainAvgType or doStartAgainAvgNum whether the measurement was running, and the
 * matching after-handler restarts it with Start and PauseContinue. In triggered mode a background
 * thread polls currentTriggerState once a second to drive trigger transitions of the state
 * machine.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
    using System.Collections.Generic;

    /// <summary>
    /// Basic functionality of the 2270-J FFT measurement.
    /// Implementation of the state-machine that controls the measurement flow.
    /// </summary>
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region GUI handling of setting change 

        /// <summary>
        /// Handle after signal type is changed.
        /// </summary>
        private void SignalTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {

            // Every handler here casts the sender to IParameter and silently ignores events whose
            // sender is anything else.
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            // Only value changes are handled; every other part of the change falls to the empty
            // default case.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // Init is held true while dependent parameters are rewritten below, and is set
                    // back to its earlier value just before ActionsAfterChange, so a caller's own
                    // setting survives.
                    bool isInit = this.Init;
                    this.Init = true;

                    IParameter measParam = this.model.SetupParameters["MeasurementMode"];

                    FFTSpan span = (FFTSpan)this.model.SetupParameters["Span"].Value;
                    FFTLines lines = (FFTLines)this.model.SetupParameters["Lines"].Value;

                    // Quotient of the span's hash code over the lines' hash code. The
                    // noise-bandwidth display below is this value for a Rectangular window and 1.5
                    // times it for Hanning, so a quotient of 2 shows 3 with Hanning and 2 with
                    // Rectangular.
                    double scaleFactor = span.GetHashCode() / (double)lines.GetHashCode();

                    // Only in Triggered mode does the signal type change the window and the
                    // spectra-per-trigger count; in every other mode the window is simply set back
                    // to Hanning.
                    if (MeasMode.Triggered == (MeasMode)measParam.Value)
                    {
                        IParameter numOfSpectraPerTriggerParam = this.model.SetupParameters["NumberOfSpectraPerTrigger"];
                        var _ = (short)this.model.SetupParameters["NumberOfTriggers"].Value;

                        // A continuous signal gets the Hanning window, and the per-trigger count
                        // saved when the signal last left Continuous is put back.
                        if (SignalType.Continuous == (SignalType)param.Value)
                        {
                            IParameter winTypeParam = this.model.SetupParameters["WindowType"];
                            winTypeParam.SetValue(WindowType.Hanning);

                            if (this.measurementsSupported)
                            {
                                ((SettingsFFT)this.frontend.Settings).WindowType = (short)WindowType.Hanning;
                            }

                            // Restores the count stored in numberOfSpectresPerTrigger by the
                            // non-continuous branch below.
                            this.model.SetupParameters["NumberOfSpectraPerTrigger"].SetValue(this.numberOfSpectresPerTrigger);

                            this.setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * scaleFactor;
                        }
                        else
                        {
                            IParameter winTypeParam = this.model.SetupParameters["WindowType"];
                            winTypeParam.SetValue(WindowType.Rectangular);

                            // The current count is saved before being forced to 1, so switching
                            // back to Continuous restores it: 8 spectra per trigger become 1 now
                            // and 8 again later.
                            this.numberOfSpectresPerTrigger = (short)numOfSpectraPerTriggerParam.Value;
                            numOfSpectraPerTriggerParam.SetValue((short)1);

                            if (this.measurementsSupported)
                            {
                                ((SettingsFFT)this.frontend.Settings).WindowType = (short)WindowType.Rectangular;
                            }

                            this.setupParameters["NoiseBandwidthDisplay"].Value = scaleFactor;
                        }

                        // The per-trigger count may have changed above, so the DSP total is
                        // recomputed from triggers times spectra per trigger.
                        this.SetDspAverageNumber(AveragingType.Linear);
                    }
                    else
                    {
                        IParameter winTypeParam = this.model.SetupParameters["WindowType"];
                        winTypeParam.SetValue(WindowType.Hanning);

                        this.setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * scaleFactor;
                    }

                    // Average time is recomputed in every mode because the window or the spectra
                    // count may have changed, and measurementControl.Update runs only after all
                    // parameters are rewritten.
                    this.CalculateAverageTime();
                    this.measurementControl.Update();

                    this.Init = isInit;
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Handle before number of average triggers is changed.
        /// </summary>
        private void NumberOfTriggersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    short numberOfSpectraPerTrig = (short)this.model.SetupParameters["NumberOfSpectraPerTrigger"].Value;
                    // The proposed trigger count times the current spectra per trigger is the
                    // total of averaged spectra. For example, 8 spectra per trigger and 20
                    // triggers give 160, which is refused if it is above MAX_ALLOWED.
                    float totalNumOfSpectra = numberOfSpectraPerTrig * (short)eventArgs.NewValue;

                    // Above the limit the change is refused and the localized warning is shown to
                    // the user.
                    if (totalNumOfSpectra > MAX_ALLOWED) // Max number of average spectra
                    {
                        eventArgs.Fail = true;

                        string strMessage = this.model.Localization.GetString("GUI.Warning.InvalidAveragedSpectra");
                        PopUpAnswer answer = this.model.QueryUser(strMessage, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                        if (answer == PopUpAnswer.Cancel)
                        {
                            eventArgs.Fail = true;
                        }
                    }
                    else if (this.ConfirmChange(ConfirmedChange.Setup))
                    {
                        // Within the limit the user must still confirm the setup change: declining
                        // refuses it, and accepting runs ActionsBeforeChange. Unlike the
                        // spectra-per-trigger handler, confirmation is asked here even when
                        // measurements are not supported.
                        this.ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle After number of average triggers is changed.
        /// </summary>
        private void NumberOfTriggersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // A zero or negative trigger count is replaced by 1, and the averaging
                    // recomputation is skipped in this call; ActionsAfterChange and
                    // SetupParameterChanged still run.
                    if ((short)param.Value <= 0)
                    {
                        param.SetValue((short)1);
                    }
                    else
                    {
                        IParameter avgSpectraParam = this.model.SetupParameters["NumberOfAverageSpectra"];
                        IParameter numSpectraParam = this.model.SetupParameters["NumberOfSpectraPerTrigger"];

                        IParameter measurementModeParam = this.setupParameters["MeasurementMode"];
                        // Only in Triggered mode does NumberOfAverageSpectra follow triggers times
                        // spectra per trigger, e.g. 10 triggers × 4 spectra = 40.
                        if (MeasMode.Triggered == (MeasMode)measurementModeParam.Value)
                        {
                            avgSpectraParam.SetValue((short)param.Value * (short)numSpectraParam.Value);
                        }

                        // In non-Manual modes SetDspAverageNumber does not use its argument; it
                        // uses triggers times spectra per trigger plus the running counter.
                        this.SetDspAverageNumber(AveragingType.Linear);
                        this.CalculateAverageTime();
                    }

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle before average type is changed.
        /// </summary>
        protected virtual void AveragingTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            // Cleared on every event, so a restart request left from an earlier change never
            // carries into AveragingTypeAfterChangeHandler.
            this.doStartAgainAvgType = false;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // Without measurement support nothing is confirmed, the change always passes,
                    // and isCancel is left untouched.
                    if (this.measurementsSupported)
                    {
                        // Check if measurement is running, store the old value to process in the 'changed' if the measurement is running
                        //

                        this.doStartAgainAvgType = this.IsRunning() ? true : false;

                        // The running state captured just above is what
                        // AveragingTypeAfterChangeHandler uses to restart; isCancel records
                        // whether the user declined the confirmation.
                        if (this.ConfirmChange(ConfirmedChange.Setup))
                        {
                            eventArgs.Fail = false;
                            this.isCancel = false;
                            this.ActionsBeforeChange();
                        }
                        else
                        {
                            this.isCancel = true;
                            eventArgs.Fail = true;
                        }
                    }

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle after average type is changed.
        /// </summary>
        private void AveragingTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Value and Undefined changes are handled alike, so making the parameter undefined
                // also reapplies the averaging configuration.
                case ParameterChange.Value:

                case ParameterChange.Undefined:

                    IParameter measStateParam = this.model.OutputParameters["MeasState"];
                    IParameter numOfAvgSpectraParam = this.model.SetupParameters["NumberOfAverageSpectra"];

                    // The frontend is told the new averaging type before the spectra count is
                    // switched.
                    if (this.measurementsSupported)
                    {
                        ((SettingsFFT)this.frontend.Settings).AveragingType = (short)(AveragingType)param.Value;
                    }

                    //
                    // Averaging parameters
                    //
                    if (AveragingType.Exponential == (AveragingType)param.Value)
                    {
                        ((IValueDomainInterval)numOfAvgSpectraParam.ValueDomain.Elements[0]).Min = 0;
                        ((IValueDomainInterval)numOfAvgSpectraParam.ValueDomain.Elements[0]).Max = AVG_NO_EXPO;
                        // Exponential averaging limits NumberOfAverageSpectra to 0..AVG_NO_EXPO
                        // and brings back the count last used with exponential averaging. Each
                        // averaging type therefore keeps its own remembered count.
                        numOfAvgSpectraParam.ValueInt32 = this.expoAvgSpectra;

                        if (this.measurementsSupported)
                        {
                            ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = this.expoAvgSpectra;
                        }
                    }
                    else
                    {
                        ((IValueDomainInterval)numOfAvgSpectraParam.ValueDomain.Elements[0]).Min = 0;
                        ((IValueDomainInterval)numOfAvgSpectraParam.ValueDomain.Elements[0]).Max = MAX_ALLOWED; // Max number of average spectra
                        // Linear averaging uses the range 0..MAX_ALLOWED and restores the last
                        // linear count.
                        numOfAvgSpectraParam.ValueInt32 = this.linearAvgSpectra;

                        // For linear only to make sure we update the dsp if we have switched to exp, then back to linear without having changed the
                        // num average parameter
                        //
                        if (this.linearAvgSpectra == this.expoAvgSpectra && this.measurementsSupported)
                        {
                            ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = this.linearAvgSpectra;
                        }
                    }

                    // Average time is recomputed once the type and count are both settled.
                    this.CalculateAverageTime();

                    // Restarts with Start then PauseContinue only when the before-change handler
                    // saw the measurement running and stopRestart is not set.
                    if (this.doStartAgainAvgType && !this.stopRestart)
                    {
                        this.Start();
                        this.PauseContinue();
                    }

                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle averaging spectra before change.
        /// </summary>
        protected virtual void AverageSpectraBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // Reset for each value event, so a restart is requested only for this change.
                    this.doStartAgainAvgNum = false;

                    int val = (int)eventArgs.NewValue;
                    var __ = (int)this.model.SetupParameters["NumberOfAverageSpectra"].Value;

                    // ValidateAverageSpectra takes the proposed value by reference and may adjust
                    // it. When it fails, the adjusted value is written to the parameter and the
                    // change is refused before any confirmation is asked.
                    if (!this.ValidateAverageSpectra(ref val))
                    {
                        param.Value = val;
                        eventArgs.Fail = true;
                        return;
                    }

                    // As in the averaging-type handler, the confirmation and the restart flag
                    // apply only when measurements are supported.
                    if (this.measurementsSupported)
                    {
                        // Check if measurement is running, store the old value to process in the 'changed' if the measurement is running
                        //
                        this.doStartAgainAvgNum = this.IsRunning() ? true : false;

                        if (this.ConfirmChange(ConfirmedChange.Setup))
                        {
                            eventArgs.Fail = false;
                            this.ActionsBeforeChange();
                            this.isCancel = false;
                        }
                        else
                        {
                            eventArgs.Fail = true;
                            this.isCancel = true;
                        }
                    }

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle after averaging spectra change.
        /// </summary>
        private void AverageSpectraAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                case ParameterChange.Undefined:

                    IParameter measState = this.model.OutputParameters["MeasState"];

                    IParameter averagingTypeParam = this.model.SetupParameters["AveragingType"];

                    // The new count is cached per averaging type, which feeds the restore in
                    // AveragingTypeAfterChangeHandler, and the DSP total is recomputed with the
                    // matching type.
                    if (AveragingType.Exponential == (AveragingType)averagingTypeParam.Value)
                    {
                        this.expoAvgSpectra = param.ValueInt32;
                        // With exponential averaging in Manual mode, the DSP total is the
                        // parameter value alone, without the running linear counter.
                        this.SetDspAverageNumber(AveragingType.Exponential);
                    }
                    else
                    {
                        this.linearAvgSpectra = param.ValueInt32;
                        this.SetDspAverageNumber(AveragingType.Linear);
                    }

                    this.CalculateAverageTime();

                    // Unlike the averaging-type restart, this one does not consult stopRestart.
                    if (this.doStartAgainAvgNum)
                    {
                        this.Start();
                        this.PauseContinue();
                    }

                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle before measurement mode is changed.
        /// </summary>
        private void MeasurementModeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // Without measurement support the mode change passes unconfirmed.
                    if (this.measurementsSupported)
                    {
                        if (this.ConfirmChange(ConfirmedChange.Setup))
                        {
                            this.ActionsBeforeChange();
                            this.isCancel = false;
                        }
                        else
                        {
                            eventArgs.Fail = true;
                            this.isCancel = true;
                        }
                    }

                    break;

                default: break;
            }

        }

        /// <summary>
        /// Update window Type valueDomainList because of none steady mode difference.
        /// </summary>
        /// <param name="measMode">current measurement mode</param>
        private void UpdateWindowTypeValueDomainList(MeasMode measMode)
        {
            IParameter winTypeParam = this.model.SetupParameters["WindowType"];
            // The list is cleared first, so repeated calls never duplicate entries.
            winTypeParam.ValueDomain.List.Clear();

            ValueDomainListRecord hanningRecord = new ValueDomainListRecord();
            ValueDomainListRecord rectangularRecord = new ValueDomainListRecord();

            // Manual mode and any unlisted mode offer only Hanning. Triggered mode also offers
            // Rectangular, which SignalTypeAfterChangeHandler selects for non-continuous signals.
            switch (measMode)
            {
                case MeasMode.Manual:
                    hanningRecord.Value = WindowType.Hanning;
                    hanningRecord.Text = this.model.Localization.GetString("GUI.FFTSpectrum.Graph.Hanning");
                    winTypeParam.ValueDomain.List.Add(hanningRecord);
                    break;
                case MeasMode.Triggered:
                    hanningRecord.Value = WindowType.Hanning;
                    hanningRecord.Text = this.model.Localization.GetString("GUI.FFTSpectrum.Graph.Hanning");
                    rectangularRecord.Value = WindowType.Rectangular;
                    rectangularRecord.Text = this.model.Localization.GetString("GUI.FFTSpectrum.Graph.Rectangular");
                    winTypeParam.ValueDomain.List.Add(hanningRecord);
                    winTypeParam.ValueDomain.List.Add(rectangularRecord);
                    break;
                default:
                    hanningRecord.Value = WindowType.Hanning;
                    hanningRecord.Text = this.model.Localization.GetString("GUI.FFTSpectrum.Graph.Hanning");
                    winTypeParam.ValueDomain.List.Add(hanningRecord);
                    break;
            }
        }
        
        /// <summary>
        /// Empty virtual hook that derived classes can override. MeasurementModeAfterChangeHandler
        /// calls it after a value change, once the mode's dependent parameters are set and before
        /// measurementControl.Update.
        /// </summary>
        protected internal virtual void UpdateMeasurementModeParameters()
        {
        }
        
        /// <summary>
        /// Handle after measurement mode is changed.
        /// </summary>
        private void MeasurementModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // An Undefined change only rebuilds the window-type list and, in Manual mode with
                // measurement support, sets the sound channel mode. It changes no parameter values
                // and starts no trigger thread.
                case ParameterChange.Undefined:
                    IParameter windowTypeParam = this.model.SetupParameters["WindowType"];

                    if ((MeasMode)param.Value == MeasMode.Manual)
                    {
                        this.UpdateWindowTypeValueDomainList(MeasMode.Manual);

                        if (!this.measurementsSupported) break;
                        this.soundRecordingBlock.ChannelMode = "SQ0";
                    }
                    else
                    {
                        this.UpdateWindowTypeValueDomainList(MeasMode.Triggered);
                    }

                    break;

                    case ParameterChange.Value:

                    // A value change first passes the new mode to the vibration unit conversion.
                    this.vibrationUnitConversionScaled.MeasurementMode = (MeasMode)param.Value;
                    IParameter currentTriggerParam = this.outputParameters["CurrentTrigger"];

                    IParameter triggerTypeParam = this.model.SetupParameters["TriggerType"];
                    IParameter tachoParam = this.model.SetupParameters["Tacho"];

                    // In Manual mode the window is set to Hanning only, the average-number output
                    // becomes defined and the current-trigger output undefined, and the frontend
                    // gets the NumberOfAverageSpectra value directly.
                    if ((MeasMode)param.Value == MeasMode.Manual)
                    {
                        IParameter windowType = this.model.SetupParameters["WindowType"];
                        windowType.SetValue(WindowType.Hanning);

                        this.UpdateWindowTypeValueDomainList(MeasMode.Manual);

                        IParameter currentAvgNum = this.model.OutputParameters["CurrentAverageNumber"];
                        currentAvgNum.Undefined = false;
                        currentTriggerParam.Undefined = true;

                        if (this.measurementsSupported)
                        {
                            ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = (int)this.model.SetupParameters["NumberOfAverageSpectra"].Value;
                        }

                        if (this.measurementsSupported)
                        {
                            this.soundRecordingBlock.ChannelMode = "SQ0";
                        }

                        // Setting Stop makes TriggerTrafficLightThread leave its loop on its next
                        // one-second pass.
                        Thread.Sleep(5);
                        this.currentTriggerState = TriggerState.Stop;
                    }
                    else
                    {
                        // Any mode other than Manual is handled as triggered: the channel mode is
                        // chosen and the trigger polling thread started, then averaging, signal
                        // type and window are forced.
                        if (this.measurementsSupported)
                        {
                            // One channel mode string is used only when the sample frequency is 48
                            // kHz, the trigger is external and the mode is Triggered; every other
                            // combination uses the other string.
                            if ((SoundSampleFrequency)this.setupParameters["SoundSampleFrequency"].Value == SoundSampleFrequency.SF48kHz
                               && (TriggerType)this.setupParameters["TriggerType"].Value == TriggerType.External
                               && (MeasMode)this.setupParameters["MeasurementMode"].Value == MeasMode.Triggered)
                            {
                                this.soundRecordingBlock.ChannelMode = "SQ4";
                            }
                            else
                            {
                                this.soundRecordingBlock.ChannelMode = "SQ0";
                            }

                            // The state is set to None before the thread starts, so the thread
                            // idles until a trigger state is posted.
                            this.currentTriggerState = TriggerState.None;

                            // The new thread replaces the reference in triggerThread. An older
                            // trigger thread then fails its Thread.CurrentThread check and exits
                            // on its next pass, so only the newest thread drives transitions.
                            this.triggerThread = new Thread(this.TriggerTrafficLightThread);
                            this.triggerThread.Name = "Trigger Traffic Light Thread";
                            this.triggerThread.Start();
                        }

                        // Triggered mode always starts with linear averaging, a continuous signal
                        // and a Hanning window offered alongside Rectangular.
                        IParameter averagingTypeParam = this.model.SetupParameters["AveragingType"];
                        averagingTypeParam.SetValue(AveragingType.Linear);

                        IParameter signalTypeParam = this.model.SetupParameters["SignalType"];
                        signalTypeParam.SetValue(SignalType.Continuous);

                        IParameter winTypeParam = this.model.SetupParameters["WindowType"];
                        winTypeParam.SetValue(WindowType.Hanning);

                        this.UpdateWindowTypeValueDomainList(MeasMode.Triggered);

                        // NumberOfAverageSpectra becomes triggers × spectra per trigger, e.g. 4
                        // triggers × 8 spectra = 32. The product of two shorts is an int, and the
                        // same product goes to the frontend when measurements are supported.
                        short numOfTriggers = (short)this.model.SetupParameters["NumberOfTriggers"].Value;
                        short numOfSpectraPerTrig = (short)this.model.SetupParameters["NumberOfSpectraPerTrigger"].Value;
                        
                        IParameter numOfAvgSpectra = this.model.SetupParameters["NumberOfAverageSpectra"];
                        numOfAvgSpectra.SetValue(numOfTriggers * numOfSpectraPerTrig);

                        if (this.measurementsSupported)
                        {
                            ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = numOfTriggers * numOfSpectraPerTrig;
                            currentTriggerParam.Undefined = false;
                            this.SetDspAverageNumber(AveragingType.Linear);
                        }
                    }

                    // The derived-class hook runs after the mode-specific parameters are set and
                    // before measurementControl.Update.
                    this.UpdateMeasurementModeParameters();
                    this.measurementControl.Update();

                    if (this.measurementsSupported)
                    {
                        // The new mode is also written to the frontend settings as a short.
                        MeasMode measMode = (MeasMode)param.Value;
                        ((SettingsFFT)this.frontend.Settings).MeasurementMode = (short)measMode.GetHashCode();
                    }

                    // Average time is recomputed last, because the mode, window and counts may all
                    // have changed above.
                    this.CalculateAverageTime();
                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// For handling external triger signals and handling the traffic lights
        /// </summary>
        private void TriggerTrafficLightThread()
        {
            // The flag is set on entry; the loop also ends as soon as triggerThread points to a
            // different thread.
            this.bTriggerThreadRunning = true;

            while (this.bTriggerThreadRunning && Thread.CurrentThread == this.triggerThread)
            {
                // Handle the trigger traffic light
                //
                switch (this.currentTriggerState)
                {
                    // TriggerWait performs the TriggerWaiting transition once, between Enter and
                    // Leave, then returns to None so the transition is not repeated.
                    case TriggerState.TriggerWait:
                        this.Enter();
                        this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.TriggerWaiting);

                        this.currentTriggerState = TriggerState.None;

                        this.Leave();
                        break;

                    // TriggerReceived performs TriggerEscape and then posts TriggerWait, so about
                    // a second later the next pass moves the machine back to waiting for a
                    // trigger.
                    case TriggerState.TriggerReceived:
                        this.Enter();
                        this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.TriggerEscape);

                        this.currentTriggerState = TriggerState.TriggerWait;

                        this.Leave();
                        break;

                    // Stop clears the running flag; the loop still sleeps once more before it
                    // exits.
                    case TriggerState.Stop:
                        this.bTriggerThreadRunning = false;
                        break;

                    // None and Halted leave the state machine untouched, and the thread keeps
                    // polling.
                    case TriggerState.None:
                        break;

                    case TriggerState.Halted:
                        break;

                    default:
                        break;
                }

                // States are polled once per second, so a newly posted state can take up to a
                // second to be acted on.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Handle before number of spectra before change.
        /// </summary>
        private void NumberOfSpectraPerTriggerBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    short numberOfTriggersParam = (short)this.model.SetupParameters["NumberOfTriggers"].Value;
                    // Mirrors NumberOfTriggersBeforeChangeHandler: the proposed spectra per
                    // trigger times the current trigger count is checked against MAX_ALLOWED, e.g.
                    // 5 triggers × 30 spectra = 150.
                    float totalNumOfSpectra = numberOfTriggersParam * (short)eventArgs.NewValue;

                    if (totalNumOfSpectra > MAX_ALLOWED) // Max number of average spectra
                    {
                        eventArgs.Fail = true;

                        string strMessage = this.model.Localization.GetString("GUI.Warning.InvalidAveragedSpectra");
                        PopUpAnswer answer = this.model.QueryUser(strMessage, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                        if (answer == PopUpAnswer.Cancel)
                        {
                            eventArgs.Fail = true;
                        }
                    }
                    else if (this.measurementsSupported)
                    {
                        // Here confirmation is asked only when measurements are supported; without
                        // support, a value within the limit passes unconfirmed.
                        if (this.ConfirmChange(ConfirmedChange.Setup))
                        {
                            this.ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                    }

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handle after number of spectra change.
        /// </summary>
        private void NumberOfSpectraPerTriggerAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    var __ = this.model.SetupParameters["HoldOffTime"];
                
                    // A zero or negative count becomes 1 and the vibration unit conversion is
                    // given 1; otherwise it is given the new count.
                    if ((short)param.Value <= 0)
                    {
                        param.SetValue((short)1);
                        this.vibrationUnitConversionScaled.SpectrasPerTrigger = 1;
                    }
                    else
                    {
                        this.vibrationUnitConversionScaled.SpectrasPerTrigger = (short)param.Value;
                    }
                    
                    // measurementControl.Update runs right after the conversion receives the count
                    // and before the average totals are updated.
                    this.measurementControl.Update();
                    
                    IParameter avgSpectraParam = this.model.SetupParameters["NumberOfAverageSpectra"];
                    IParameter numOfTriggersParam = this.model.SetupParameters["NumberOfTriggers"];

                    IParameter measurementModeParam = this.setupParameters["MeasurementMode"];
                    // NumberOfAverageSpectra follows spectra per trigger × triggers only in
                    // Triggered mode.
                    if (MeasMode.Triggered == (MeasMode)measurementModeParam.Value)
                    {
                        avgSpectraParam.SetValue((short)param.Value * (short)numOfTriggersParam.Value);
                    }

                    // The frontend count, the DSP total and the average time are updated only with
                    // measurement support; without it this handler does not call
                    // CalculateAverageTime.
                    if (this.measurementsSupported)
                    {
                        ((SettingsFFT)this.frontend.Settings).NoOfSpectraPerTrigger = (short)param.Value;

                        var __1 = (short)this.model.SetupParameters["NumberOfTriggers"].Value;
                        this.SetDspAverageNumber(AveragingType.Linear);

                        this.CalculateAverageTime();
                    }

                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);
                    break;

                default: break;
            }
        }
        #endregion GUI handling of setting change 

        #region General functions

        /// <summary>
        /// Set the total resulting number of average spectra.
        /// </summary>
        protected void SetDspAverageNumber(AveragingType avgType)
        {
            // Manual mode takes the total from NumberOfAverageSpectra, and other modes from
            // triggers × spectra per trigger. For linear averaging, and always in non-Manual
            // modes, linAvgSpectraCounter is added: 100 spectra with 30 already counted give 130.
            IParameter measurementModeParam = this.setupParameters["MeasurementMode"];
            if ((MeasMode)measurementModeParam.Value == MeasMode.Manual)
            {
                IParameter numOfAvgSpectraParam = this.setupParameters["NumberOfAverageSpectra"];

                if (avgType == AveragingType.Linear)
                {
                    this.linAvgSpectraTotal = (int)numOfAvgSpectraParam.Value + this.linAvgSpectraCounter;
                }
                else
                {
                    // Exponential averaging in Manual mode ignores the counter.
                    this.linAvgSpectraTotal = (int)numOfAvgSpectraParam.Value;
                }
            }
            else
            {
                short numOfTriggers = (short)this.setupParameters["NumberOfTriggers"].Value;
                short numberOfSpectraPerTrigger = (short)this.setupParameters["NumberOfSpectraPerTrigger"].Value;
                int totalNumOfSpectra = numOfTriggers * numberOfSpectraPerTrigger;

                this.linAvgSpectraTotal = totalNumOfSpectra + this.linAvgSpectraCounter;
            }

            // The cap at MAX_ALLOWED is applied only with measurement support; without it
            // linAvgSpectraTotal keeps the uncapped value.
            if (this.measurementsSupported)
            {
                if (this.linAvgSpectraTotal > MAX_ALLOWED) // Max number of average spectra
                {
                    this.linAvgSpectraTotal = MAX_ALLOWED;
                }

                ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = (int)this.linAvgSpectraTotal;
            }
        }

        /// <summary>
        /// Set the total resulting number of average spectra.
        /// </summary>
        protected void SetDspAverageNumber()
        {
            // Unlike the overload that takes an averaging type, this one resets
            // linAvgSpectraCounter to 0 and sets the total without adding it and without the
            // MAX_ALLOWED cap; for example, 6 triggers × 10 spectra set 60 with the counter at 0.
            IParameter measurementModeParam = this.setupParameters["MeasurementMode"];
            if ((MeasMode)measurementModeParam.Value == MeasMode.Manual)
            {
                IParameter numOfAvgSpectraParam = this.setupParameters["NumberOfAverageSpectra"];

                this.linAvgSpectraTotal = (int)numOfAvgSpectraParam.Value;
                this.linAvgSpectraCounter = 0;

                if (this.measurementsSupported)
                {
                    ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = (int)this.linAvgSpectraTotal;
                }
            }
            else
            {
                short numOfTriggers = (short)this.setupParameters["NumberOfTriggers"].Value;
                short numberOfSpectraPerTrigger = (short)this.setupParameters["NumberOfSpectraPerTrigger"].Value;
                int totalNumOfSpectra = numOfTriggers * numberOfSpectraPerTrigger;

                this.linAvgSpectraTotal = totalNumOfSpectra;
                this.linAvgSpectraCounter = 0;

                if (this.measurementsSupported)
                {
                    ((SettingsFFT)this.frontend.Settings).NoOfAverageSpectra = (int)this.linAvgSpectraTotal;
                }
            }
        }

        /// <summary>
        /// Is the measurement currently ongoing.
        /// </summary>
        protected bool IsRunning()
        {
            // A missing state machine counts as not running. Running and WaitForTrigger are the
            // only running states, and this result is what the before-change handlers store for
            // the restart.
            if (this.stateMachine != null)
            {
                if (this.stateMachine.CurrentState == MeasurementStateMachine.States.Running || 
                    this.stateMachine.CurrentState == MeasurementStateMachine.States.WaitForTrigger)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion General functions

        #region Genenerate output voltage

        /// <summary>
        /// Handler for adjusting the setup when generator settings changed!
        /// </summary>
        protected override void AuxOutputAfterChangeHandlerDerived()
        {
            // At most one voltage generator thread is started here: a new one is created only when
            // none exists or the previous one has finished.
            if (this.measurementsSupported)
            {
                if (this.voltageGeneratorThread == null || 
                    this.voltageGeneratorThread.IsAlive == false)
                {
                    this.voltageGeneratorThread = new Thread(this.GenerateOutputVoltage);
                    // The stop flag is cleared before Start, so the new thread does not see a stop
                    // request left from the previous run.
                    this.stopGeneratingVoltageThread = false;
                    this.voltageGeneratorThread.Name = "VoltageGenerator";
                    this.voltageGeneratorThread.Start();
                }
            }
        }

        /// <summary>
        /// Select the spectrum type used for tone assessment and redo the assessment.
        /// </summary>
        /// <param name="spectrumType">spectrum type to assess</param>
        public override void SelectedSpectrumType(string spectrumType)
        {
            // The earlier tone result is cleared before DoToneAssessment reruns with the newly
            // selected spectrum type.
            this.postProcessing.ToneAssessmentSpectrumType = spectrumType;
            this.model.OutputParameters["IsToneDetected"].Value = false;
            this.DoToneAssessment();
        }

        /// <summary>
        /// Handle before change of peak frequency weighting mode.
        /// </summary>
        protected virtual void PeakFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    
                    // Confirmation gates the change as in the other before-handlers, but isCancel
                    // is left as it was.
                    if( this.ConfirmChange(ConfirmedChange.Setup))
                    {
                        this.ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;

                default: break;
            }

        }

        /// <summary>
        /// Handle before change of broadband mode.
        /// </summary>
        protected virtual void BroadBandFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                   
                    // Same gate as the peak weighting handler, but isCancel also records whether
                    // the user declined.
                    if( this.ConfirmChange(ConfirmedChange.Setup))
                    {
                        this.ActionsBeforeChange();
                        this.isCancel = false;
                    }
                    else
                    {
                        eventArgs.Fail = true;
                        this.isCancel = true;
                    }

                    break;

                default: break;
            }
        }
        #endregion Genenerate output voltage
    }
}
