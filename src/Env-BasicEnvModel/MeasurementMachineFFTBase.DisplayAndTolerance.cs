using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Implementation of the basic environment FFT measurement machine.
  /// </summary>
  public partial class MeasurementMachineFFTBase : MeasurementMachineBase
  {
    #region YAxisDisplay parameter event handler


    /// <summary>
    /// This method handles the before change event, which is raised when YAxisDisplay 
    /// about to be changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The before change parameter event arguments.</param>
    private void YAxisDisplayBeforeChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {

        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          // The result is kept in a field so that the matching after-change handler can decide
          // whether to restart the measurement.
          tw_exponential_setupChanged = ResetDuringExponentialMeas(eventArgs);

          break;

      }
    }

    /// <summary>
    /// This method handles the after change event, which is after after the 
    /// YAxisDisplay value has been changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void YAxisDisplayAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }
      // which part of the parameter has been changed.
      IModel model1 = this.model as IModel;
      switch (eventArgs.Part)
      {

        // Undefined
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
           postProcessing.YAxisDisplay = (YaxisDisplay)param.Value;
           SetupParameterChanged(true);
           break;

        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:

           // Same Init save and restore pattern as in the physical unit handler. The previous
           // value is restored, not cleared.
           bool savedInit = this.Init;
           this.Init = true;
           PRIROLOR.Platform.Utility.IParameter paramMeasState = model1.OutputParameters["MeasState"];
           PRIROLOR.Platform.Utility.IParameter paramMeasMachine = model1.OutputParameters["MeasurementMachine"];
           postProcessing.YAxisDisplay = (YaxisDisplay)param.Value; // Change to Engineering does not take effect until paused
           // The spectrum is redrawn at once only when paused, recalled or stored. Otherwise the
           // new axis display waits for the next live update.
           if ((States)paramMeasState.Value == States.Paused || ((FFTModel)this.templateModel).isRecall || (MeasurementStateMachine.States)paramMeasMachine.Value == MeasurementStateMachine.States.Stored)
           {
              postProcessing.UpdateSpectrumWhenPaused();
           }
           this.Init = savedInit;


          // Set by YAxisDisplayBeforeChangeHandler for this same change. The restart happens after
          // the display value has been applied.
          if (tw_exponential_setupChanged)
          {
            ActionsAfterChange();
            ResetStartMeasurementForTWSetupChange();
          }

          SetupParameterChanged(true);
          break;
      }
    }

    #endregion YAxisDisplay parameter event handler

    #region MaxPeakRecordingLevel parameter event handlers


    /// <summary>
    /// This method handles the before change event, which is raised when MaxPeakRecordingLevel 
    /// about to be changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The before change parameter event arguments.</param>
    protected override void MaxPeakRecordingLevelBeforeChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {

        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          // A level change caused by a physical unit change, or made while Init is set (the machine's
          // own rebuild of the level list), is not confirmed separately. Only a direct user change
          // asks for confirmation. If the user declines, the change is cancelled through Fail and
          // ActionsBeforeChange is not run.
          if (this.physicalUnitChanged == false && !Init)
          {
            if (ConfirmChange(ConfirmedChange.Setup))
            {
              ActionsBeforeChange();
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
    /// This method handles the after change event, which is after after the 
    /// MaxPeakRecordingLevel value has been changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    protected override void MaxPeakRecordingLevelAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }
      TChannels channel = PRIROLOR.BasicEnv.Application.Model.ChannelNumber(param.Name);

      // which part of the parameter has been changed.
      switch (eventArgs.Part)
      {
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
          // MEL has changed

          if (measurementsSupported)
          {
            // Determine Index of MaxPeakRecordingLevel for current group
            PRIROLOR.Platform.Utility.IParameter MaxPeakRecordingLevelParameter = setupParameters["MaxPeakRecordingLevel"+Model.ChannelName(channel)];
            int MPRLIndex;

            // Linear search for the list entry whose value equals the new level; the entry's
            // position is passed on as the MaxRecordingLevel enum. If no entry matches, the loop
            // leaves MPRLIndex equal to List.Count, so the list order must match the enum order
            // and every allowed value must be in the list.
            for (MPRLIndex = 0; MPRLIndex < MaxPeakRecordingLevelParameter.List.Count; MPRLIndex++)
              if ((double)MaxPeakRecordingLevelParameter.List[MPRLIndex].Value == param.ValueDouble) break;

            // The front end is only updated for the channel that matches the recording channel
            // selection: Ch1 for Channel1, Ch2 for Channel2. Events for
            // other channels still mark the setup as changed.
            switch ((ChannelUsed)setupParameters["SoundRecordingChannel"].Value)
            {
              case ChannelUsed.Channel1:
                if (channel == TChannels.Ch1)
                {
                  frontend.Settings.SetMaxRecordingLevel(channel, (MaxRecordingLevel)MPRLIndex);
                }
                break;
              case ChannelUsed.Channel2:
                if (channel == TChannels.Ch2)
                {
                  frontend.Settings.SetMaxRecordingLevel(channel, (MaxRecordingLevel)MPRLIndex);
                }
                break;
            }
          }
          // While a physical unit change is in progress the unit handler does its own after-change
          // work. Calling ActionsAfterChange here as well would run it twice for one user action.
          // The before-change handler skips its confirmation for the same reason.
          if (this.physicalUnitChanged == false)
          {
            ActionsAfterChange();
          }
          SetupParameterChanged(true);
          break;
        case PRIROLOR.Platform.Utility.ParameterChange.Defaulted:
          SetupParameterChanged(true);
          break;
      }
    }
    #endregion MaxPeakRecordingLevel parameter event handlers

    #region PhysicalUnit event handlers

    /// <summary>
    /// This method handles the before change event, which is raised when Physical unit 
    /// about to be changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The before change parameter event arguments.</param>
    private void PhysicalUnitBeforeChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }
      switch (eventArgs.Part)
      {

        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          // The result is stored for PhysicalUnitAfterChangeHandler, which restarts the
          // measurement when it is set.
          tw_exponential_setupChanged = ResetDuringExponentialMeas(eventArgs);
          break;
       }
    }

    /// <summary>
    /// This method handles the after change event, which is after after the 
    /// physical unit value has been changed.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void PhysicalUnitAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      // Get the Output parameters
      IModel model1 = this.model as IModel;
      PRIROLOR.Platform.Utility.IParameter paramMeasState = model1.OutputParameters["MeasState"];
      PRIROLOR.Platform.Utility.IParameter paramMeasMachine = model1.OutputParameters["MeasurementMachine"];

      // The flag is raised before the switch so that the MaxPeakRecordingLevel handlers, which can
      // be triggered while the unit is applied, can see that the change comes from here. It must
      // be cleared at the end on every path.
      physicalUnitChanged = true;
      // which part of the parameter has been changed.
      switch (eventArgs.Part)
      {

        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          // Init is forced on while derived parameters are rewritten and is then restored to its
          // previous value rather than set to false. This lets the handler be entered while Init
          // is already set.
          bool savedInit = this.Init;
          this.Init = true;

          postProcessing.PhysicalUnitType = (PhysicalUnit)param.Value;
          // The system-wide PhysicalUnit parameter is kept in step with this setup parameter.
          model1.SystemParameters["PhysicalUnit"].SetValue(param.Value);

          if (measurementsSupported)
          {
            TInputSignal inputType = TInputSignal.Microphone;
            InputEnum inputTerminal = InputEnum.TopSocket;

            // FFT only support one channel
            TChannels channelUsed = new TChannels();
            // Only one channel is used for FFT. Any ChannelUsed value other than these two leaves
            // channelUsed at the default TChannels value, which ValidChannelUsed then has to
            // reject.
            switch ((ChannelUsed)model1.SetupParameters["ChannelUsed"].Value)
            {
              case ChannelUsed.Channel1:
                channelUsed = TChannels.Ch1;
                break;
              case ChannelUsed.Channel2:
                channelUsed = TChannels.Ch2;
                break;
            }
            if (model1.ValidChannelUsed(channelUsed))
            {
              frontend.Settings.GetInput(channelUsed, out inputType, out inputTerminal);
              UpdateInputSignalParameters(inputType, channelUsed);
              UpdateUnitOfCalibrationParameters((FamilyEnum)model1.GetCurrentTransducer(channelUsed).Family, channelUsed);
            }
          }

          // The spectrum is only redrawn at once when no live data will refresh it: paused,
          // recalled or stored. A running measurement picks up the new unit on its next update.
          if ((States)paramMeasState.Value == States.Paused || ((FFTModel)this.templateModel).isRecall|| (MeasurementStateMachine.States)paramMeasMachine.Value == MeasurementStateMachine.States.Stored)
          {
            postProcessing.UpdateSpectrumWhenPaused();
          }
          this.Init = savedInit;
          // tw_exponential_setupChanged is the result stored by the before-change handler for this
          // same change. When it is set, the measurement is restarted so that the exponential
          // tolerance-window results are not built from mixed settings.
          if (tw_exponential_setupChanged)
          {
            ActionsAfterChange();
            ResetStartMeasurementForTWSetupChange();
          }

          SetupParameterChanged(true);
          break;
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
          SetupParameterChanged(true);
          break;
      }
      // Cleared unconditionally so that later MaxPeakRecordingLevel changes by the user are
      // confirmed again.
      physicalUnitChanged = false;
    }
    #endregion PhysicalUnit event handlers

    #region FrequencyCorrection event handlers


    /// <summary>
    /// Rebuilds the FrequencyCorrection choices for the given window. Only Hanning offers On; every
    /// other window offers Off alone. The value is then forced to Off, so any earlier On setting is
    /// dropped each time this runs.
    /// </summary>
    private void UpdateFCValueDomainList(WindowType windowtype)
    {

      PRIROLOR.Platform.Utility.IParameter fcparam = model.SetupParameters["FrequencyCorrection"];
      // The list is cleared before records are added, so repeated calls do not produce duplicate
      // entries.
      fcparam.ValueDomain.List.Clear();
      PRIROLOR.Platform.Utility.ValueDomainListRecord rec1 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
      PRIROLOR.Platform.Utility.ValueDomainListRecord rec2 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
      PRIROLOR.BasicEnv.Application.WindowType selectedWindow = windowtype;
      switch (selectedWindow)
      {
        case PRIROLOR.BasicEnv.Application.WindowType.Hanning:
          rec1.Value = FrequencyCorrection.Off;
          rec1.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.FCOff");
          rec2.Value = FrequencyCorrection.On;
          rec2.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.FCOn");
          fcparam.ValueDomain.List.Add(rec1);
          fcparam.ValueDomain.List.Add(rec2);
          break;
        case PRIROLOR.BasicEnv.Application.WindowType.Rectangular:
          rec1.Value = FrequencyCorrection.Off;
          rec1.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.FCOff");
          fcparam.ValueDomain.List.Add(rec1);
          break;
        default:
          rec1.Value = FrequencyCorrection.Off;
          rec1.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.FCOff");
          fcparam.ValueDomain.List.Add(rec1);
          break;
      }
      // Set after the list is rebuilt, so that Off is always one of the allowed values when it is
      // assigned.
      fcparam.Value = FrequencyCorrection.Off;



    }
    #endregion FrequencyCorrection event handlers

    #region Transducer Family / SpectrumDisplay / YAxisDisplay event handlers

    /// <summary>
    /// Update the TransducerFamily, SpectrumDisplay and YaxisDisplay
    /// in accordance with the transducer chosen by the user
    /// </summary>
    /// <param name="transducer"> Value of the Transducer Family received from the Main Unit </param>
    public void UpdateSpectrumDisplayAndYaxisParameters(string transducer)
    {
      // Get Setup Parameters
      PRIROLOR.Platform.Utility.IParameter IpparamSpectrumDisplay = this.setupParameters["SpectrumDisplay"];
      PRIROLOR.Platform.Utility.IParameter IpparamYAxisDisplay = this.setupParameters["YaxisDisplay"];
      PRIROLOR.Platform.Utility.IParameter IpparamPhysicalUnit = this.setupParameters["PhysicalUnit"];

      // The transducer string selects which choices are allowed. A value that matches no case
      // leaves every list and enabled state unchanged. The null check covers only SpectrumDisplay
      // and YaxisDisplay; PhysicalUnit is used without a check.
      switch (transducer)
      {
        case MICROPHONE:
          if (IpparamSpectrumDisplay != null && IpparamYAxisDisplay != null)
          {
            IpparamSpectrumDisplay.ValueDomain.List.Clear();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recPressure = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recWithoutCalib = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            recPressure.Value = SpectrumDisplay.Sound;
            recPressure.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Snd");
            IpparamSpectrumDisplay.ValueDomain.List.Add(recPressure);
            // A microphone allows only Sound on a dB axis. Both fields are locked and the physical
            // unit cannot be chosen.
            IpparamSpectrumDisplay.Enabled = false;
            IpparamSpectrumDisplay.Value = SpectrumDisplay.Sound;

            IpparamYAxisDisplay.ValueDomain.List.Clear();
            recWithoutCalib.Value = YaxisDisplay.dB;
            recWithoutCalib.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.dB");
            IpparamYAxisDisplay.ValueDomain.List.Add(recWithoutCalib);
            IpparamYAxisDisplay.Value = YaxisDisplay.dB;
            IpparamYAxisDisplay.Enabled = false;
            IpparamPhysicalUnit.Enabled = false;

          }
          break;
        case ACCELEROMETER:
          if (IpparamSpectrumDisplay != null && IpparamYAxisDisplay != null)
          {
            IpparamSpectrumDisplay.ValueDomain.List.Clear();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recAcc = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recVel = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recDis = new PRIROLOR.Platform.Utility.ValueDomainListRecord();

            recAcc.Value = SpectrumDisplay.Acceleration;
            recAcc.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Acc");
            recVel.Value = SpectrumDisplay.Velocity;
            recVel.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Vel");
            recDis.Value = SpectrumDisplay.Displacement;
            recDis.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Dis");
            IpparamSpectrumDisplay.ValueDomain.List.Add(recAcc);
            IpparamSpectrumDisplay.ValueDomain.List.Add(recVel);
            IpparamSpectrumDisplay.ValueDomain.List.Add(recDis);
            IpparamSpectrumDisplay.Enabled = true;
            // The user's earlier choice is kept if it is Velocity or Displacement. Any other
            // value, such as Sound or Volt left over from another transducer, falls back to
            // Acceleration.
            if ((SpectrumDisplay)IpparamSpectrumDisplay.Value != SpectrumDisplay.Velocity && (SpectrumDisplay)IpparamSpectrumDisplay.Value != SpectrumDisplay.Displacement)
              IpparamSpectrumDisplay.Value = SpectrumDisplay.Acceleration;

            IpparamYAxisDisplay.ValueDomain.List.Clear();
            PRIROLOR.Platform.Utility.ValueDomainListRecord rec32 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            PRIROLOR.Platform.Utility.ValueDomainListRecord rec42 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            rec32.Value = YaxisDisplay.dB;
            rec32.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.dB");
            rec42.Value = YaxisDisplay.Engineering;
            rec42.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Engineering");
            IpparamYAxisDisplay.ValueDomain.List.Add(rec32);
            IpparamYAxisDisplay.ValueDomain.List.Add(rec42);
            // The Y-axis value is not reset here. A dB or ENG choice made earlier stays valid
            // because both are in the new list.
            IpparamYAxisDisplay.Enabled = true;
            IpparamPhysicalUnit.Enabled = true;
          }
          break;
        case DIRECT:
        case NONE:
          if (IpparamSpectrumDisplay != null && IpparamYAxisDisplay != null)
          {
            // Direct input and no transducer both show Volt only, with a choice of dB or
            // engineering axis and no physical unit.
            IpparamSpectrumDisplay.ValueDomain.List.Clear();
            PRIROLOR.Platform.Utility.ValueDomainListRecord recVol = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            recVol.Value = SpectrumDisplay.Voltage;
            recVol.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.V");
            IpparamSpectrumDisplay.ValueDomain.List.Add(recVol);
            IpparamSpectrumDisplay.Enabled = false;
            IpparamSpectrumDisplay.Value = SpectrumDisplay.Voltage;

            IpparamYAxisDisplay.ValueDomain.List.Clear();
            PRIROLOR.Platform.Utility.ValueDomainListRecord rec31 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            PRIROLOR.Platform.Utility.ValueDomainListRecord rec41 = new PRIROLOR.Platform.Utility.ValueDomainListRecord();
            rec31.Value = YaxisDisplay.dB;
            rec31.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.dB");
            rec41.Value = YaxisDisplay.Engineering;
            rec41.Text = model.Localization.GetString("GUI.FFTSpectrum.Graph.Engineering");
            IpparamYAxisDisplay.ValueDomain.List.Add(rec31);
            IpparamYAxisDisplay.ValueDomain.List.Add(rec41);
            IpparamYAxisDisplay.Enabled = true;
            IpparamPhysicalUnit.Enabled = false;

          }
          break;
      }
    }

    #endregion Transducer Family / SpectrumDisplay / YAxisDisplay event handlers

    #region ToleranceFor After Change Handler

    /// <summary>
    /// This method handles the AfterChange parameter event for the tolerances.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    /// 
    private void ToleranceForAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      // Step 0 : Set initial parameters
      switch (eventArgs.Part)
      {
        // Undefined
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:

            // Step 1 : Update enable disable handling
            this.toleranceWindowParamEnableDisable.Update();

            // Get parameters
            PRIROLOR.Platform.Utility.IParameter toleranceCheckParam = this.model.SetupParameters["ToleranceCheck"];
            PRIROLOR.Platform.Utility.IParameter toleranceValueParam = this.model.SetupParameters["ToleranceValue"];
            PRIROLOR.Platform.Utility.IParameter toleranceWindowUpperLimitParam = this.model.SetupParameters["ToleranceWindowUpperLimit"];
            PRIROLOR.Platform.Utility.IParameter toleranceWindowLowerLimitParam = this.model.SetupParameters["ToleranceWindowLowerLimit"];
            PRIROLOR.Platform.Utility.IParameter toleranceCaptionParam = this.model.SetupParameters["ToleranceCaption"];
            bool inToleranceBatchMode = (bool)this.model.SetupParameters["ToleranceSetupBatchMode"].Value;

            // Step 2 : Get right windowValue to use depending on toleranveForValue
            string windowValueToUse = "";
            // Each tolerance target has its own stored parameter set, named by a base name plus a
            // suffix. Tolerance window 0 uses the selected window number as its suffix; the
            // single-value targets use fixed names. Any other ToleranceFor value leaves the suffix
            // empty, so the lookups below then use the base names.
            switch ((ToleranceFor)param.Value)
            {
              case ToleranceFor.FFT:
                // GetHashCode is used to get the enum's underlying number; for an int-based enum
                // this is that value. A window number of 3 gives the suffix "3", so the lookup
                // reads "ToleranceValue3".
                short toleranceWindowNumber = (short)((ToleranceWindowNumber)this.model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                windowValueToUse = toleranceWindowNumber.ToString();
                toleranceValueParam.Value = this.model.SetupParameters["ToleranceValue" + windowValueToUse].Value;
                break;
              case ToleranceFor.LAeq:
                windowValueToUse = "LAeq";
                // A tolerance value only applies to numbered windows. Single-value targets always
                // show Peak.
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
              case ToleranceFor.LBeq:
                windowValueToUse = "LBeq";
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
              case ToleranceFor.LAF:
                windowValueToUse = "LAF";
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
              case ToleranceFor.LBF:
                windowValueToUse = "LBF";
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
              case ToleranceFor.AverageRPM:
                windowValueToUse = "RPM";
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
              case ToleranceFor.InstantaneousRPM:
                windowValueToUse = "InstRPM";
                toleranceValueParam.Value = ToleranceValue.Peak;
                break;
            }

            // Step 3 : Set all parameters
            toleranceCheckParam.Value = (ToleranceCheck)this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value;

            // The units are cleared before the value is copied and set again afterwards. This
            // keeps the incoming value from being converted using the unit of the previously shown
            // window.
            toleranceWindowUpperLimitParam.Unit = null;
            toleranceWindowUpperLimitParam.UnitOutput = null;
            toleranceWindowUpperLimitParam.Value = this.model.SetupParameters["ToleranceWindowUpperLimit" + windowValueToUse].Value;
            toleranceWindowUpperLimitParam.Unit = this.model.SetupParameters["ToleranceWindowUpperLimit" + windowValueToUse].Unit;
            toleranceWindowUpperLimitParam.UnitOutput = this.model.SetupParameters["ToleranceWindowUpperLimit" + windowValueToUse].UnitOutput;

            toleranceWindowLowerLimitParam.Unit = null;
            toleranceWindowLowerLimitParam.UnitOutput = null;
            toleranceWindowLowerLimitParam.Value = this.model.SetupParameters["ToleranceWindowLowerLimit" + windowValueToUse].Value;
            toleranceWindowLowerLimitParam.Unit = this.model.SetupParameters["ToleranceWindowLowerLimit" + windowValueToUse].Unit;
            toleranceWindowLowerLimitParam.UnitOutput = this.model.SetupParameters["ToleranceWindowLowerLimit" + windowValueToUse].UnitOutput;

            toleranceCaptionParam.Value = this.model.SetupParameters["ToleranceCaption" + windowValueToUse].Value;

            // Step 7 : Set the YellowWire setup dirty flags
            if (inToleranceBatchMode)
            {
              this.model.SetupParameters["ToleranceSetupBatchMode"].SetValue(true);
            }
            SetupParameterChanged(true);
            return;
      }
    }

    /// <summary>
    /// This method handles the AfterChange parameter event for the tolerance checks.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void ToleranceCheckAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      // Step 0 : Set initial parameters
      short toleranceWindowNumber = (short)((ToleranceWindowNumber)this.model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
      // The suffix is computed up front because the Raw_TW output reset below always uses the
      // numbered window, even when a single-value target is selected.
      string windowValueToUse = ""; 

      // Step 1 : Get Parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      // Step 2 : Handle After change on setup
      switch (eventArgs.Part)
      {
        // Undefined
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:

          // Step 3 : Get attributes for comparison
          ToleranceCheck newToleranceCheck = (ToleranceCheck)param.Value;

          // Step 4 : Get ToleranceFor
          PRIROLOR.Platform.Utility.IParameter toleranceForParam = this.model.SetupParameters["ToleranceFor"];

          // Step 5 : Decide which windows should use
          switch ((ToleranceFor)toleranceForParam.Value)
          {
            // Writes the edited check back into the stored set for the selected target. For
            // single-value targets the matching value is then checked at once against its window.
            // Both rms targets check "LACeq" and both exp targets check "LACF".
            case ToleranceFor.FFT:
              this.model.SetupParameters["ToleranceCheck" + toleranceWindowNumber].Value = (ToleranceCheck)param.Value;
              windowValueToUse = toleranceWindowNumber.ToString();
              break;

            case ToleranceFor.LAeq:
               windowValueToUse = "LAeq";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
               break;
            case ToleranceFor.LBeq:
               windowValueToUse = "LBeq";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
               break;
            case ToleranceFor.LAF:
               windowValueToUse = "LAF";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("LACF");
               break;
            case ToleranceFor.LBF:
               windowValueToUse = "LBF";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("LACF");
               break;
            case ToleranceFor.AverageRPM:
               windowValueToUse = "RPM";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("Proc_LRPM");
               break;
            case ToleranceFor.InstantaneousRPM:
               windowValueToUse = "InstRPM";
               this.model.SetupParameters["ToleranceCheck" + windowValueToUse].Value = (ToleranceCheck)param.Value;
               postProcessing.CheckSingleValueOnToleranceWindow("Proc_IRPM");
               break;
          }

            // Step 6 : Update enable disable handling
            this.toleranceWindowParamEnableDisable.Update();

            bool inToleranceBatchMode = (bool)this.model.SetupParameters["ToleranceSetupBatchMode"].Value;

          // Step 7 : Toggle the Momentory_Exceedence off
            if (newToleranceCheck != ToleranceCheck.Off)
            {
              PRIROLOR.Platform.Utility.IParameter paramMomExceedence = this.model.OutputParameters["Momentory_Exceedence"];
              paramMomExceedence.SetValue(ToleranceResult.None);
              this.model.OutputParameters["Raw_TW" + toleranceWindowNumber.ToString()].Undefined = true;
            }

            // Exceedance is only evaluated here when the measurement is stopped and no batch setup
            // is running. A running measurement updates it itself.
            if(!IsRunning() && !inToleranceBatchMode)
            {
              postProcessing.CheckToleranceExceedance(false);
            }

            // tw_rms_setupChanged comes from ToleranceCheckBeforeChangeHandler for this change.
            // When it is set, the measurement is restarted for this window.
            if (tw_rms_setupChanged)
            {
              ActionsAfterChange();
              ResetStartMeasurementOnRelocation(toleranceWindowNumber);
            }

            // Step 8 : Set the YellowWire setup dirty flags
            SetupParameterChanged(true);
          return;
      }
    }

    /// <summary>
    /// This method handles the BeforeChange parameter event for the tolerance checks.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void ToleranceCheckBeforeChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          short toleranceWindowNumber = (short)((ToleranceWindowNumber)this.model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
          // Only the Appearance part is evaluated. The stored result is used by the after-change
          // handler that follows.
          tw_rms_setupChanged = RMS_TWSetupChanged("ToleranceCheck", toleranceWindowNumber, eventArgs);
          break;
      }
    }
    /// <summary>
    /// This method handles the AfterChange parameter event for the tolerance values.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void ToleranceValueAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
    {
      // Step 1 : Get Parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }
      short toleranceWindowNumber = 0;
      PRIROLOR.Platform.Utility.IParameter toleranceForParam;
      // Step 2 : Handle After change on setup
      switch (eventArgs.Part)
      {
        // Undefined
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
        case PRIROLOR.Platform.Utility.ParameterChange.Undefined:

          // Step 1 : Update enable disable handling
          this.toleranceWindowParamEnableDisable.Update();

          // Step 2 : Get ToleranceFor
          toleranceForParam = this.model.SetupParameters["ToleranceFor"];
          ToleranceFor toleranceForValue = (ToleranceFor)toleranceForParam.Value;

          // Step 3 : Nip out value if only TW0
          if (toleranceForValue == ToleranceFor.FFT)
          {
            toleranceWindowNumber = (short)((ToleranceWindowNumber)this.model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
            this.model.SetupParameters["ToleranceValue" + toleranceWindowNumber].Value = (ToleranceValue)param.Value;
          }
          if (!IsRunning())
          {
                postProcessing.CheckToleranceExceedance(false);
              }

          if (tw_rms_setupChanged)
          {
            ActionsAfterChange();
            // After the reset, a measurement that was running before is resumed through the
            // PauseContinue transition. Enter and Leave surround the transition on the state
            // machine.
            if (this.wasRunning == true)
            {
              this.Enter();
              this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
              this.Leave();
            }
          }
          SetupParameterChanged(true);
          return;
      }
    }

    /// <summary>
    /// This method handles the BeforeChange parameter event for the tolerance values.
    /// </summary>
    /// <param name="sender">The parameter that raized the event.</param>
    /// <param name="eventArgs">The after change parameter event arguments.</param>
    private void ToleranceValueBeforeChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
    {
      // Get the parameter
      PRIROLOR.Platform.Utility.IParameter param = sender as PRIROLOR.Platform.Utility.IParameter;
      if (param == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        // Value
        case PRIROLOR.Platform.Utility.ParameterChange.Value:
          short toleranceWindowNumber = (short)((ToleranceWindowNumber)this.model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
          // The result is kept for ToleranceValueAfterChangeHandler, which resets the measurement
          // and resumes it when it is set.
          tw_rms_setupChanged = RMS_TWSetupChanged("ToleranceValue", toleranceWindowNumber, eventArgs);
          break;
      }
    }
    #endregion ToleranceFor After Change Handler
  }
}
