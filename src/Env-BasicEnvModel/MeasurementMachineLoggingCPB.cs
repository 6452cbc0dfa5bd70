/*
 * Extends the SLM logging measurement machine with CPB band analysis. It builds a display chain
 * and a separate logging chain of CPB max/min, Leq averaging and statistics blocks, feeds both
 * from the same frontend outputs, links each to its own display buffer, and passes frontend
 * commands on to them. Setup parameters for CPB bandwidth, weighting, statistics base, logging
 * selection and the TaiSIL and generator frequency limits each have a BeforeChange handler, which
 * asks ConfirmChange and may veto, and an AfterChange handler, which applies the value. When one
 * limit or the bandwidth changes, the lower limit's list is rebuilt to end at the higher value and
 * the higher limit's list to start at the lower value.
 */
using System;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
  /// <summary>
  /// Handlers are attached in InitializeExtraSetupParameterEvents and removed in
  /// DisconnectSetupParameterEventHandlers, and the two must list the same parameters. Function
  /// blocks and display buffers are created and connected through the base's overridable Create and
  /// Connect steps.
  /// </summary>
  class MeasurementMachineLoggingCPB : MeasurementMachineLoggingSLM {
    #region Members
    
    // members used for the logging of cpb data
    protected StatisticsCpb statisticsLoggingCpb = null;

    // members used for the display of cpb data
    protected StatisticsCpb statisticsCpb = null;
    /// <summary>
    /// Each CPB block exists twice. The instance with Logging in its name feeds the logging display
    /// buffer, and the other feeds the slow display buffer. Both instances read the same frontend
    /// outputs. All of them stay null until CreateFunctionBlocks runs, and Dispose sets them back
    /// to null.
    /// </summary>
    protected MaxMinCpb maxMinCpbLogging = null;
    protected MaxMinCpb maxMinCpb = null;
    protected LeqAveragerCpb leqAveragerCpbLogging = null;
    protected LeqAveragerCpb leqAveragerCpb = null;

    /// <summary>
    /// Tells the adjusting methods which side of a lower/higher limit pair changed. SetLower
    /// rebuilds the higher limit's list, SetHigher rebuilds the lower limit's list, and
    /// SetBandwidth rebuilds both. SetOctave and SetThirdOctave match no case in either adjusting
    /// method here, so passing them changes no list.
    /// </summary>
    protected internal enum AdjustFreqType { SetLower = 0, 
                                  SetHigher, SetBandwidth, SetOctave, SetThirdOctave };

    #endregion Members

    #region Constructor/Destructor
    
    /// <summary>
    /// The measurementsSupported flag passed to the base decides, throughout this class, whether
    /// frontend settings and function block properties are read or written. Without measurements,
    /// setup parameter values or fixed defaults are used instead.
    /// </summary>
    public MeasurementMachineLoggingCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel,
  				                              IParameterCollection outputParameters, bool measurementsSupported)
										                           : base(model, templateModel, outputParameters, measurementsSupported) {  
		  // everything done by calling base, since we need to expect that derived class does 
      // some additional things after that call, we only do basic initialization here      
    }

    /// <summary>
    /// Disposes the three logging blocks first and then the three display blocks, setting each
    /// field to null. base.Dispose runs inside the same !disposed guard and after the blocks. With
    /// disposing false, only base.Dispose is reached.
    /// </summary>
    protected override void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
          // release non-managed resources
          if (statisticsLoggingCpb != null) {
            statisticsLoggingCpb.Dispose();
            statisticsLoggingCpb = null;
          }
          if (leqAveragerCpbLogging != null) {
            leqAveragerCpbLogging.Dispose();
            leqAveragerCpbLogging = null;
          }
          if (maxMinCpbLogging != null) {
            maxMinCpbLogging.Dispose();
            maxMinCpbLogging = null;
          }
          if (statisticsCpb != null) {
            statisticsCpb.Dispose();
            statisticsCpb = null;
          }
          if (leqAveragerCpb != null) {
            leqAveragerCpb.Dispose();
            leqAveragerCpb = null;
          }
          if (maxMinCpb != null) {
            maxMinCpb.Dispose();
            maxMinCpb = null;
          }          
				}
        base.Dispose(disposing);
			}
		}

    #endregion Constructor/Destructor
    
   #region Methods

     /// <summary>
     /// Removes exactly the handlers that InternalInitializeExtraSetupParameterEvents adds,
     /// including the base's own handlers through base.DisconnectSetupParameterEventHandlers.
     /// Passing a new delegate to -= works because C# removes a delegate that matches on target and
     /// method. The StatisticsCpbLoggingSelector pair is left to the public override.
     /// </summary>
     protected void InternalDisconnectSetupParameterEventHandlers() {
      setupParameters["CpbFreqWeight"].AfterChange -= new ParameterEventHandler(CpbFreqWeightAfterChangeHandler);      
      setupParameters["CpbFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbFreqWeightBeforeChangeHandler);
      setupParameters["CPBBandwidth"].AfterChange -= new ParameterEventHandler(CpbBandwidthAfterChangeHandler);
      setupParameters["CPBBandwidth"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbBandwidthBeforeChangeHandler);
      setupParameters["StatisticsBaseCpb"].AfterChange -= new ParameterEventHandler(StatisticsBaseCpbAfterChangeHandler);
      setupParameters["StatisticsBaseCpb"].BeforeChange -= new ParameterBeforeChangeEventHandler(StatisticsBaseCpbBeforeChangeHandler);
       
			// call base (MeasurementMachineLoggingSLM) to do its part
      base.DisconnectSetupParameterEventHandlers();

      // logging parameters
      setupParameters["CpbLoggingSelector"].AfterChange -= new ParameterEventHandler(CpbLoggingSelectorAfterChangeHandler);
      setupParameters["CpbLoggingSelector"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbLoggingSelectorBeforeChangeHandler);
      setupParameters["CpbLoggingParameter1"].AfterChange -= new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter1"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);
      setupParameters["CpbLoggingParameter2"].AfterChange -= new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter2"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);
      setupParameters["CpbLoggingParameter3"].AfterChange -= new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter3"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);

      // The TaiSIL limits use LACZeq parameter names. Their handlers are wired in the same pairs
      // here as in the attach method.
      setupParameters["LACZeqLowerFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(TaiSILLowerFrequencyBeforeChangeHandler);
      setupParameters["LACZeqHigherFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(TaiSILHigherFrequencyBeforeChangeHandler);
      setupParameters["LACZeqLowerFrequency"].AfterChange -= new ParameterEventHandler(TaiSILLowerFrequencyAfterChangeHandler);
      setupParameters["LACZeqHigherFrequency"].AfterChange -= new ParameterEventHandler(TaiSILHigherFrequencyAfterChangeHandler);       
      // DecimalPoint belongs to systemParameters, not setupParameters, so it is detached from that
      // collection. It is attached to the same collection in
      // InternalInitializeExtraSetupParameterEvents.
      systemParameters["DecimalPoint"].AfterChange -= new ParameterEventHandler(this.DecimalPointAfterChangeHandler);           

    }   
   
    /// <summary>
    /// Detaches everything that InitializeExtraSetupParameterEvents attaches: the shared set
    /// through the internal method, plus the StatisticsCpbLoggingSelector pair that only these two
    /// public methods handle. When a parameter is added to one public method, it must be added to
    /// the other as well.
    /// </summary>
    public override void DisconnectSetupParameterEventHandlers() {
      InternalDisconnectSetupParameterEventHandlers();
      // logging parameter
      setupParameters["StatisticsCpbLoggingSelector"].AfterChange -= new ParameterEventHandler(StatisticsCpbLoggingSelectorAfterChangeHandler);             
      setupParameters["StatisticsCpbLoggingSelector"].BeforeChange -= new ParameterBeforeChangeEventHandler(StatisticsCpbLoggingSelectorBeforeChangeHandler);
    }

		/// <summary>
		/// Acts only when the bitwise test shows that the value part changed. It reapplies the
		/// broadband, peak and CPB weightings to the slow and fast outputs, recomputes the CPB and
		/// broadband percentiles, and rebuilds the LAeqdT and TaiSIL names. The weightings are read
		/// from frontend settings when measurements are supported, otherwise from the setup
		/// parameters.
		/// </summary>
		protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs) {
			// eventArgs.Part indicates the part of the parameter that was changed
			// 0x00020000 (value)

			if (((eventArgs.Part & ParameterChange.Value) != 0)) {        

        // CPB Third-octave (WhiteBand) settings
        BroadBandFreqWeight broadBandFreqWeight = measurementsSupported ? frontend.Settings.BroadBandFreqWeight : (BroadBandFreqWeight)setupParameters["BroadBandFreqWeight"].Value;
        FreqWeight peakFreqWeight = measurementsSupported ? frontend.Settings.PeakFreqWeight : (FreqWeight)model.SetupParameters["PeakFreqWeight"].Value;
        DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
        DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
        DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

        // cpb percentiles
        FreqWeight cpbFreqWeight = measurementsSupported ? frontend.Settings.CpbFreqWeight : (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;
        DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
        DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
        PostProcessingCpb.GetSetPercentiles(model);
        PostProcessing.GetSetPercentiles(model);

        // TaiSILSetFrequencyNames builds its names from localized strings, so it must run again
        // whenever the UI language changes.
        LAeqdTName();
        TaiSILSetFrequencyNames();
      }      
    }
    
    /// <summary>
    /// Overrides the base handler so that one percentile parameter updates both the broadband and
    /// the CPB percentile entry of the same name. Value and Defaulted recompute the entry, and
    /// Validating only flags the change. Both report through SetupParameterNotCriticalChanged
    /// instead of SetupParameterChanged. A sender that is not an IParameter is ignored.
    /// </summary>
    protected override void StatisticsPercentileNParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        return;
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          PostProcessing.GetSetPercentile(model, param.Name);
          PostProcessingCpb.GetSetPercentile(model, param.Name);
          SetupParameterNotCriticalChanged(true);
          break;                        
 
        case ParameterChange.Validating:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }

    /// <summary>
    /// Runs before the CPB logging selector takes a new value. If ConfirmChange for a setup change
    /// returns false, Fail is set, which vetoes the change, and ActionsBeforeChange is skipped.
    /// Only the Value part is checked, and other parts pass through. Each BeforeChange handler
    /// below follows the same pattern.
    /// </summary>
    protected virtual void CpbLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }
      
      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }          
          break;          
      }
    }

    /// <summary>
    /// Shared by CpbLoggingParameter1, 2 and 3, so one confirmation rule covers all three custom
    /// logging slots.
    /// </summary>
    protected virtual void CpbLoggingParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Guards the CPB statistics logging switch. Its AfterChange counterpart changes the saved
    /// record size, which is why the change has to be confirmed first.
    /// </summary>
    protected virtual void StatisticsCpbLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }          
          break;
      }
    }

    /// <summary>
    /// Guards the CPB statistics base. The AfterChange counterpart pushes the new base into both
    /// statistics blocks.
    /// </summary>
    protected virtual void StatisticsBaseCpbBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Guards the CPB frequency weighting. A confirmed change is followed by
    /// CpbFreqWeightAfterChangeHandler, which writes the weighting to the frontend and the
    /// averagers.
    /// </summary>
    protected virtual void CpbFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Guards the CPB bandwidth. Once confirmed, the AfterChange counterpart changes the DSP
    /// program and rebuilds both the generator and the TaiSIL frequency lists.
    /// </summary>
    protected virtual void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Guards the lower TaiSIL limit. A confirmed change leads to
    /// TaiSILLowerFrequencyAfterChangeHandler, which narrows the higher limit's list.
    /// </summary>
    protected virtual void TaiSILLowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
      #pragma warning restore
      }

      switch (eventArgs.Part) {
        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Guards the higher TaiSIL limit. Its AfterChange counterpart narrows the lower limit's list.
    /// </summary>
    protected virtual void TaiSILHigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value: {
            if (!ConfirmChange(ConfirmedChange.Setup)) {
              eventArgs.Fail = true;
              return;
            }
            ActionsBeforeChange();
          }
          break;
      }
    }

    /// <summary>
    /// Applies a new CPB logging selector value to the logging outputs. None clears the Save flag
    /// on every CPB logging output, All sets it on every one, and Selected clears them all and then
    /// enables the three custom slots. In each case loggingRecordingSize is recomputed. Validating
    /// only marks the setup as changed.
    /// </summary>
    protected virtual void CpbLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }      

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:          
          // Init is saved and forced to true while the slot parameters and Save flags are changed.
          // It is then restored to whatever value it had before, so the caller sees it unchanged.
          bool init = Init;
          Init = true;
          switch ((ParametersToLog)param.Value) {
            case ParametersToLog.None:
              SetParameterEnabled("CpbLoggingParameter1", false);
              SetParameterEnabled("CpbLoggingParameter2", false);
              SetParameterEnabled("CpbLoggingParameter3", false);
              // SaveAllCpbParameters rewrites the Save flags on the shared logging output array
              // and returns the new record size. The call is wrapped in the logging buffer's
              // CriticalSectionUpdateParameters when that buffer exists, and every Enter must be
              // matched by a Leave.
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
              loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();              
              break;
            case ParametersToLog.All:
              // All logs every CPB output regardless of the slots, so the three slot parameters
              // are disabled just as they are for None.
              SetParameterEnabled("CpbLoggingParameter1", false);
              SetParameterEnabled("CpbLoggingParameter2", false);
              SetParameterEnabled("CpbLoggingParameter3", false);
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
              loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, true);
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
              break;
            // Clears every CPB Save flag first, and the three SetParameterSaveEnabled calls
            // follow. Swapping the order would make the clear the last step of this pass.
            case ParametersToLog.Selected: // custom
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
              loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
              if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
              SetParameterEnabled("CpbLoggingParameter1", true);
              SetParameterEnabled("CpbLoggingParameter2", true);
              SetParameterEnabled("CpbLoggingParameter3", true);
              SetParameterSaveEnabled("CpbLoggingParameter1", true);
              SetParameterSaveEnabled("CpbLoggingParameter2", true);
              SetParameterSaveEnabled("CpbLoggingParameter3", true);
              break;
          }
          Init = init;
          // Pairs with the ActionsBeforeChange call in the BeforeChange handler.
          // SetupParameterChanged(true) then records a setup change.
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Reapplies the custom selection only while the selector is Selected. With None or All, the
    /// new slot value is stored but the Save flags stay as the selector set them. It uses the same
    /// clear-then-enable order and critical section as the selector handler.
    /// </summary>
    protected virtual void CpbLoggingParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }      

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:          
          IParameter loggingSelector = setupParameters["CpbLoggingSelector"];
          if ((ParametersToLog)loggingSelector.Value == ParametersToLog.Selected) {
            if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
            if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            SetParameterSaveEnabled("CpbLoggingParameter1", true);
            SetParameterSaveEnabled("CpbLoggingParameter2", true);
            SetParameterSaveEnabled("CpbLoggingParameter3", true);
          }
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Turns saving of the LANCPB-Profile logging output on or off from the parameter's boolean
    /// value. loggingRecordingSize is replaced by the size that SaveParameter returns, inside the
    /// logging buffer's critical section.
    /// </summary>
    protected virtual void StatisticsCpbLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }      

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:                    
            if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, "LANCPB-Profile", param.ValueBoolean);
            if (loggingDisplayBuffer != null) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
          ActionsAfterChange();
          SetupParameterChanged(true);        
          break;
        
        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Handles a new CPB bandwidth. It first rebuilds the generator and TaiSIL limit lists, which
    /// read CPBBandwidth again and so see the new value. It then works out the DSP bandwidth and
    /// hands it to tone processing, the frontend and SetDspCpbBandwidth. Switching to octaves also
    /// sets the NumberOfTones output to zero.
    /// </summary>
    protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }      

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:          
          // Recalculate the generator range based on new bandwidth
          AdjustGeneratorFrequencyRange(AdjustFreqType.SetBandwidth);

          // Recalculate TaiSIL lower and higher range based on new cpb bandwidth
          TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);

          // With ExtendedLowFrequency on, Octaves maps to ExtendedLowOctaves and any other
          // bandwidth to ExtendedLowThirdOctaves. When the flag is off, or the
          // ExtendedLowFrequency parameter is absent, the result is Octaves or ThirdOctaves.
          DSPCpbBandwidth dsp;
          IParameter extendedLowFrequency = setupParameters["ExtendedLowFrequency"];
          if (extendedLowFrequency != null) {
            if (extendedLowFrequency.ValueBoolean) {
              if ((CpbBandwidth)param.Value == CpbBandwidth.Octaves) {
                dsp = DSPCpbBandwidth.ExtendedLowOctaves;
              } else {
                dsp = DSPCpbBandwidth.ExtendedLowThirdOctaves;
              }
            } else {
              if ((CpbBandwidth)param.Value == CpbBandwidth.Octaves) {
                dsp = DSPCpbBandwidth.Octaves;
              } else {
                dsp = DSPCpbBandwidth.ThirdOctaves;
              }
            }
          } else {
            if ((CpbBandwidth)param.Value == CpbBandwidth.Octaves) {
              dsp = DSPCpbBandwidth.Octaves;
            } else {
              dsp = DSPCpbBandwidth.ThirdOctaves;
            }
          }

          // The DSP bandwidth goes to tone processing when that exists, to the frontend's
          // DSPProgram only when measurements are supported, and always to SetDspCpbBandwidth. The
          // override of SetDspCpbBandwidth also updates both statistics blocks.
          if (toneProc != null) {
            toneProc.DspCPBBandwidthForTA = dsp;
          }

          if(measurementsSupported) {
            frontend.Settings.DSPProgram = dsp;
          }
          SetDspCpbBandwidth(dsp);

          // if current parameter is octave band then set number of tones to zero
          if ((CpbBandwidth)param.Value == CpbBandwidth.Octaves) {
            // NumberOfTones is optional in OutputParameters, and the reset to zero is skipped when
            // it is absent.
            if (model.OutputParameters["NumberOfTones"] != null) {
              model.OutputParameters["NumberOfTones"].SetValue(0);
            }
          }

          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
        
        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// After a new lower TaiSIL limit is set, the output names are rebuilt with the new range, and
    /// the higher limit's list is narrowed so it starts at the new lower value. Unlike most
    /// AfterChange handlers here, this one has no Validating case.
    /// </summary>
    protected virtual void TaiSILLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }      

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // Let us change the higher frequency limit
          TaiSILSetFrequencyNames();
          // SetLower can also change the higher limit's value, snapping it when it falls outside
          // the narrowed list. The names were built before that step.
          TaiSILAdjustFrequencyRange(AdjustFreqType.SetLower);
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Mirror of the lower-limit handler. It rebuilds the names and then trims the lower limit's
    /// list so it ends at the new higher value, snapping the lower value if it falls off the list.
    /// </summary>
    protected virtual void TaiSILHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }     

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // Let us change the lower frequency limit
          TaiSILSetFrequencyNames();
          TaiSILAdjustFrequencyRange(AdjustFreqType.SetHigher);
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Names both TaiSIL outputs from the localized Leq name for the current CPB weighting plus the
    /// limit range. The decimal point in each limit is replaced by the system decimal point. A
    /// weighting other than A, B, C or Z falls back to the A name.
    /// </summary>
    protected internal virtual void TaiSILSetFrequencyNames() {
      string lowerFrequency = setupParameters["LACZeqLowerFrequency"].ValueString;
      string higherFrequency = setupParameters["LACZeqHigherFrequency"].ValueString;
      string decimalPoint = systemParameters["DecimalPoint"].ValueString;
      // Example: limits "31.5 Hz" and "8 kHz" with the decimal point "," give " (31,5 Hz-8 kHz)",
      // which is then appended to the weighting's local name.
      string freqLimits = string.Format(" ({0}-{1})", lowerFrequency.Replace(".", decimalPoint), higherFrequency.Replace(".", decimalPoint));
      FreqWeight cpbFreqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;
      string freqWeight = "";       
      switch (cpbFreqWeight) {
        case FreqWeight.A:
          freqWeight = model.Localization.GetString("LAeq.LocalName");
          break;
        case FreqWeight.B:
          freqWeight = model.Localization.GetString("LBeq.LocalName");
          break;
        case FreqWeight.C:
          freqWeight = model.Localization.GetString("LCeq.LocalName");
          break;
        case FreqWeight.Z:
          freqWeight = model.Localization.GetString("LZeq.LocalName");
          break;
        default:
          freqWeight = model.Localization.GetString("LAeq.LocalName");
          break;
      }      
      // The Profile and Result outputs always get the same name. Both must exist in
      // OutputParameters, since the indexer result is used directly.
      IParameter taiSILParam = model.OutputParameters["CPBTaiSIL-Profile"];
      taiSILParam.LocalName = freqWeight + freqLimits;
      taiSILParam = model.OutputParameters["CPBTaiSIL-Result"];
      taiSILParam.LocalName = freqWeight + freqLimits;
    }

    /// <summary>
    /// Rebuilds the allowed value list of one TaiSIL limit from the other's current value. When
    /// measurements are supported, it also stores the band index of the limit it looked up in the
    /// display averager. The frequency list comes from TaiSILSetFrequencyList, so it follows the
    /// current bandwidth and extended-low setting. If either limit parameter is missing, nothing is
    /// rebuilt.
    /// </summary>
    protected virtual void TaiSILAdjustFrequencyRange(AdjustFreqType adjust) {
      IParameter loweParam = setupParameters["LACZeqLowerFrequency"];
      IParameter higherParam = setupParameters["LACZeqHigherFrequency"];
      if ((loweParam != null) && (higherParam != null)) {
        switch (adjust) {

          case AdjustFreqType.SetLower: {
              string curVal = higherParam.ValueString;
              // Element 0 of the higher limit's value domain must be an explicit list, or the cast
              // throws. Assigning its ListValues sets which values the higher limit can take.
              IValueDomainExplicitList valueSet = (IValueDomainExplicitList)higherParam.ValueDomain.Elements[0];
              string[] freqList = TaiSILSetFrequencyList();
              // A lower value that is not found leaves indexlow at 0, so the higher list becomes
              // the whole list. Example: with the list [A,B,C,D,E] and lower = C, indexlow is 2,
              // length is 3, and the higher list is [C,D,E].
              int indexlow = 0;
              for (int index = 0; index < freqList.Length; index++) {
                if (loweParam.ValueString == freqList[index]) {
                  indexlow = index;
                  // The display averager's LowerFrequencyIndex is written only when measurements
                  // are supported, because leqAveragerCpb is used only on that path.
                  if(measurementsSupported){
                    leqAveragerCpb.LowerFrequencyIndex = index;
                    }
                  break;
                }
              }
              int length = freqList.Length - indexlow;
              string[] operFreqList = new string[length];
              for (int index = 0; index < length; index++)
              {
                operFreqList[index] = freqList[index + indexlow];
              }

              valueSet.ListValues = operFreqList;
              // Replacing ListValues can change the higher value when the old one is no longer
              // listed. In that case it is set to the listed frequency nearest the old value,
              // using GetNewFrequencyFromOld.
              if (curVal != higherParam.ValueString)
              {
                higherParam.Value = GetNewFrequencyFromOld(curVal, operFreqList);
              }

              break;
            }

          case AdjustFreqType.SetHigher: {
              string curVal = loweParam.ValueString;
              IValueDomainExplicitList valueSet = (IValueDomainExplicitList)loweParam.ValueDomain.Elements[0];
              string[] freqList = TaiSILSetFrequencyList();
              // A higher value that is not found leaves index_high at 0, so only the first
              // frequency remains for the lower limit. Example: with [A,B,C,D,E] and higher = D,
              // index_high is 3 and the lower list is [A,B,C,D].
              int index_high = 0;
              for (int index = 0; index < freqList.Length; index++) {
                if (higherParam.ValueString == freqList[index])
                {
                  index_high = index;
                  if(measurementsSupported){
                    leqAveragerCpb.HigherFrequencyIndex = index;
                    }
                  break;
                }
              }
              string[] operFreqList = new string[index_high + 1];
              for (int index = 0; index <= index_high; index++)
              {
                operFreqList[index] = freqList[index];
              }

              valueSet.ListValues = operFreqList;
              if (curVal != loweParam.ValueString)
              {
                loweParam.Value = GetNewFrequencyFromOld(curVal, operFreqList);
              }
              break;
              }
            
          // Runs SetLower and then SetHigher. The higher list is built from the lower value first,
          // and the lower list is then rebuilt from the higher value, which may already have been
          // snapped.
          case AdjustFreqType.SetBandwidth:
              TaiSILAdjustFrequencyRange(AdjustFreqType.SetLower);
              TaiSILAdjustFrequencyRange(AdjustFreqType.SetHigher);
              break;
        }
      }
      // Runs after every adjust type, even when a limit parameter is missing. It copies the
      // display averager's band indices to the logging averager so both hold the same range. Both
      // averagers must exist when measurements are supported.
      if (measurementsSupported) {
        leqAveragerCpbLogging.LowerFrequencyIndex = leqAveragerCpb.LowerFrequencyIndex;
        leqAveragerCpbLogging.HigherFrequencyIndex = leqAveragerCpb.HigherFrequencyIndex;
      }
    }

    /// <summary>
    /// Chooses one of four CPBParameterGroup lists from the extended-low flag and the bandwidth.
    /// Any bandwidth other than ThirdOctaves selects an octave list.
    /// </summary>
    protected virtual string[] TaiSILSetFrequencyList() {
      CpbBandwidth cpbBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;

      IParameter extendedLowFrequency = setupParameters["ExtendedLowFrequency"];

      string[] frequencies;

      if (extendedLowFrequency.ValueBoolean)
        frequencies = cpbBandwidth == CpbBandwidth.ThirdOctaves ? CPBParameterGroup.ExtendedThirdFrequencyList : CPBParameterGroup.ExtendedFrequencyList;
      else
        frequencies = cpbBandwidth == CpbBandwidth.ThirdOctaves ? CPBParameterGroup.ThirdFrequencyList : CPBParameterGroup.FrequencyList;

      return frequencies;
    }

    /// <summary>
    /// A new system decimal point changes the display strings, so the TaiSIL names are rebuilt.
    /// Both limit lists are then rebuilt as after a bandwidth change.
    /// </summary>
    protected virtual void DecimalPointAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }     

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          TaiSILSetFrequencyNames();
          TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);
          break;
      }
    }

    /// <summary>
    /// Sets Save to the given value on every output whose AnalysisType is CPB and leaves all other
    /// outputs untouched. It then returns RecordSize computed over the whole array after the
    /// change.
    /// </summary>
    private int SaveAllCpbParameters(MeasurementOutput[] measurementOutputs, bool save) {
      int len = measurementOutputs.Length;
      for (int i = 0; i < len; i++) {
          if (measurementOutputs[i].AnalysisType == AnalysisType.CPB) {
            measurementOutputs[i].Save = save;
          }
      }
      return RecordSize(measurementOutputs);
    }

    /// <summary>
    /// Generator counterpart of TaiSILAdjustFrequencyRange. It uses the
    /// GeneratorSetupParameterGroup lists: FrequencyList for third octaves and FrequencyListO
    /// otherwise. The narrowing and snapping rules are the same. After the switch, both limits are
    /// converted to indices and sent to the frontend when measurements are supported.
    /// </summary>
    private void AdjustGeneratorFrequencyRange(AdjustFreqType adjust) {
      CpbBandwidth cpbBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
      IParameter loweParam = setupParameters["GeneratorLowerFrequency"];
      IParameter higherParam = setupParameters["GeneratorHigherFrequency"];
      if ((loweParam != null) && (higherParam != null)) {
        switch (adjust) {

          case AdjustFreqType.SetLower: {
              string curVal = higherParam.ValueString;
              IValueDomainExplicitList valueSet = (IValueDomainExplicitList)higherParam.ValueDomain.Elements[0];
              string[] freqList = cpbBandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
              int indexlow = 0;
              for (int index = 0; index < freqList.Length; index++) {
                if (loweParam.ValueString == freqList[index]) {
                  indexlow = index;
                  break;
                }
              }
              int length = freqList.Length - indexlow;
              string[] operFreqList = new string[length];
              for (int index = 0; index < length; index++) {
                operFreqList[index] = freqList[index + indexlow];
              }

              valueSet.ListValues = operFreqList;
              if (curVal != higherParam.ValueString) {
                higherParam.Value = GetNewFrequencyFromOld(curVal, operFreqList);
              }

              break;
            }

          case AdjustFreqType.SetHigher: {
              string curVal = loweParam.ValueString;
              IValueDomainExplicitList valueSet = (IValueDomainExplicitList)loweParam.ValueDomain.Elements[0];
              string[] freqList = cpbBandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
              int index_high = 0;
              for (int index = 0; index < freqList.Length; index++) {
                if (higherParam.ValueString == freqList[index]) {
                  index_high = index;
                  break;
                }
              }
              string[] operFreqList = new string[index_high + 1];
              for (int index = 0; index <= index_high; index++) {
                operFreqList[index] = freqList[index];
              }

              valueSet.ListValues = operFreqList;
              if (curVal != loweParam.ValueString) {
                loweParam.Value = GetNewFrequencyFromOld(curVal, operFreqList);
              }

              break;
            }

          // Gives the lower limit the full list for the new bandwidth and snaps its value if the
          // old one is gone. SetLower then builds the higher list from it, and SetHigher rebuilds
          // the lower list from the higher value.
          case AdjustFreqType.SetBandwidth: {
              string curVal = loweParam.ValueString;
              IValueDomainExplicitList valueSet = (IValueDomainExplicitList)loweParam.ValueDomain.Elements[0];
              string[] frequencyList = cpbBandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
              valueSet.ListValues = frequencyList;
              if (curVal != loweParam.ValueString) {
                loweParam.Value = GetNewFrequencyFromOld(curVal, frequencyList);
              }

              AdjustGeneratorFrequencyRange(AdjustFreqType.SetLower);

              curVal = higherParam.ValueString;
              if (curVal != higherParam.ValueString) {
                higherParam.Value = GetNewFrequencyFromOld(curVal, frequencyList);
              }

              AdjustGeneratorFrequencyRange(AdjustFreqType.SetHigher);
              break;
            }
        }
        // Converts the list positions into frontend band numbers. Example with third octaves: a
        // lower position of 2 gives 2 + 17 = 19. A higher position of 5 in the higher list, which
        // starts at the lower value, gives 5 + 19 = 24. Octaves use 6 instead of 17.
        short additional = (short)(cpbBandwidth == CpbBandwidth.ThirdOctaves ? 17 : 6);
        short lower = (short) (ModelParameterGroup.ValueDomainIndexString(loweParam) + additional);
        short higher = (short) (ModelParameterGroup.ValueDomainIndexString(higherParam) + lower);
        if (measurementsSupported) {
          frontend.Settings.SetNoiseGeneratorFrequencyRange(cpbBandwidth, lower, higher);
        }
      }
    }

    /// <summary>
    /// Raises x to the power y by repeated multiplication in float. A y of 0 or below returns 1.
    /// For example, Power(10, 2) is 100. GetFrequencyFromString uses it to scale the fractional
    /// digits.
    /// </summary>
    public float Power(int x, int y) {
      float result = 1.0f;
      for (int i = 0; i < y; i++) {
        result *= x;
      }
      return result;
    }

    /// <summary>
    /// Parses a frequency label in which a space follows the number. "500 Hz" gives 500. "1.25 kHz"
    /// gives 1 + 25 / Power(10, 2) = 1.25, and the 'k' turns that into 1250. A comma is accepted in
    /// place of the dot.
    /// </summary>
    public float GetFrequencyFromString(string text) {
      float freq = 0;
      try {
        int decimalPoint = text.IndexOf(".");
        if (decimalPoint == -1) {
          decimalPoint = text.IndexOf(",");
        }

        if (decimalPoint > -1) {
          // The fractional digit count is measured up to the first space. For "31.5 Hz", the
          // decimal point is at 2 and the space at 4, so one digit is read: 31 + 5/10 = 31.5.
          int decimalLength = text.IndexOf(' ') - decimalPoint - 1;
          freq = int.Parse(text.Substring(0, decimalPoint));
          freq += int.Parse(text.Substring(decimalPoint + 1, decimalLength)) / Power(10, decimalLength);
        } else {
          // If parsing throws, the catch keeps freq at whatever was assigned before the throw,
          // which is 0 if nothing was assigned.
          freq = float.Parse(text.Substring(0, text.IndexOf(' ')));
        }
      } catch {
      }

      // Any 'k' in the text multiplies the result by 1000. This runs after the catch, so it also
      // applies to a partly parsed value.
      if (text.IndexOf('k') > -1) {
        freq *= 1000;
      }
      return freq;
    }

    /// <summary>
    /// Returns the list entry numerically nearest to oldFreq, parsing both with
    /// GetFrequencyFromString. The test uses strict less-than, so on a tie the earlier entry wins.
    /// Example: "250 Hz" against ["200 Hz","315 Hz"] gives differences of 50 and 65 and returns
    /// "200 Hz". frequencies must not be empty.
    /// </summary>
    private string GetNewFrequencyFromOld(string oldFreq, string[] frequencies) {
      int index = 0;
      float oldFreqNumber = GetFrequencyFromString(oldFreq);
      float nearestDiff = float.MaxValue;
      for (int i = 0; i < frequencies.Length; i++) {
        string freq = frequencies[i];
        float freqNumber = GetFrequencyFromString(freq);
        float difference;
        if (freqNumber > oldFreqNumber) {
          difference = freqNumber - oldFreqNumber;
        } else {
          difference = oldFreqNumber - freqNumber;
        }

        if (difference < nearestDiff) {
          nearestDiff = difference;
          index = i;
        }
      }
      return frequencies[index];
    }

    /// <summary>
    /// Applies a new CPB weighting. When measurements are supported, it writes the weighting to the
    /// frontend and uses the value read back for both averagers. It then sets the weighting on the
    /// logging, slow and fast outputs, recomputes the CPB percentiles and renames the TaiSIL
    /// outputs.
    /// </summary>
    protected virtual void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }    

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted: {
          // Without measurements, the parameter's own value is used unchanged for the outputs and
          // names.
          FreqWeight cpbFreqWeight = (FreqWeight)param.Value;
            if (measurementsSupported) {
                frontend.Settings.CpbFreqWeight = cpbFreqWeight;

                // Read it back for not enabled weightings
                cpbFreqWeight = frontend.Settings.CpbFreqWeight;                
                leqAveragerCpb.FreqWeightCPB = cpbFreqWeight;
                leqAveragerCpbLogging.FreqWeightCPB = cpbFreqWeight;       
            }
            DisplayBufferBase.SetCPBFreqWeight(model, loggingMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
            PostProcessingCpb.GetSetPercentiles(model);
            TaiSILSetFrequencyNames();
        
            ActionsAfterChange();
            SetupParameterChanged(true);
          }
          break;

        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Pushes a new statistics base into the display statistics block and, through the virtual
    /// hook, into the logging block. Both steps happen only while statisticsCpb exists. The CPB
    /// percentiles are recomputed in every case.
    /// </summary>
    protected virtual void StatisticsBaseCpbAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {

        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          if (statisticsCpb != null) {
            statisticsCpb.StatisticsBase = (StatisticsBaseCpb)param.Value;
            StatisticsBaseCpbAfterChangeHandlerDerived(statisticsCpb.StatisticsBase);
          }
          PostProcessingCpb.GetSetPercentiles(model);
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// The base updates its own full-scale levels first. The CPB statistics blocks follow, but only
    /// when measurements are supported and the model accepts the channel.
    /// </summary>
    public override void UpdateFullScale(TChannels channel) {
      base.UpdateFullScale(channel);

      if(measurementsSupported) {
        if (!model.ValidChannelUsed(channel)) {
          return;
        }

        if (statisticsCpb != null) {
          statisticsCpb.FullScaleLevel = frontend.Settings.GetFullScaleLevel(channel);
        }

        if (statisticsLoggingCpb != null) {
          statisticsLoggingCpb.FullScaleLevel = frontend.Settings.GetFullScaleLevel(channel);
        }
      }
    }
    #endregion Methods

    #region Properties

    /// <summary>
    /// The &amp;&amp; stops evaluation early, so the licence is queried only when measurements are
    /// supported. Initialize creates tone processing only when this property is true.
    /// </summary>
    public virtual bool ToneLicense {
      get {
        return (measurementsSupported && lC.IsToneAssessmentLicenseAvailable());
      }
    }

    /// <summary>
    /// Public entry point that passes on to the setup-change flag used by every AfterChange
    /// handler.
    /// </summary>
    public void ToneParametersChanged(bool changed) {
      SetupParameterChanged(changed);
    }

    /// <summary>
    /// Comes from the slow display buffer, which must already exist.
    /// </summary>
    public long ElapsedTime {
      get {
        return slowDisplayBuffer.ElapsedTime;
      }
    }

    /// <summary>
    /// ToneEnter and ToneLeave give public access to the base's Enter and Leave, and calls to them
    /// must be made in pairs.
    /// </summary>
    public void ToneEnter() {
      Enter();
    }

    public void ToneLeave() {
      Leave();
    }

    #endregion Properties

    /// <summary>
    /// Builds the four measurement output arrays from outputParameters with each buffer type's
    /// static factory. Each array is handed to its buffer only if that buffer already exists, so
    /// this can run before or after the buffers are created. It then sets the initial weightings on
    /// the arrays.
    /// </summary>
    public override void CreateSetMeasurementOutputs(bool measurementsSupported) {
      slowMeasurementOutputs = (MeasurementOutput[]) LoggingCPBSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, true).ToArray(typeof(MeasurementOutput));
      if (slowDisplayBuffer != null) {
        slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
      }      
      fastMeasurementOutputs = (MeasurementOutput[]) CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
      if (fastDisplayBuffer != null) {
        fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
      }
      loggingMeasurementOutputs = (MeasurementOutput[]) LoggingCPBDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
      if (loggingDisplayBuffer != null) {
        loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;
      }      
      fastLoggingMeasurementOutputs = (MeasurementOutput[]) FastLoggingDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
      if (fastLoggingDisplayBuffer != null) {
        fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;
      }

      // CPB Third-octave (WhiteBand) settings
      FreqWeight cpbFreqWeight;
      BroadBandFreqWeight broadBandFreqWeight;
      FreqWeight peakFreqWeight;
      // When measurements are supported, the weightings come from frontend settings. Otherwise the
      // defaults are ZZ broadband, A peak and A CPB.
      if (measurementsSupported) {
        broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
        peakFreqWeight = frontend.Settings.PeakFreqWeight;
        cpbFreqWeight = frontend.Settings.CpbFreqWeight;
      } else {
        broadBandFreqWeight = BroadBandFreqWeight.ZZ;
        peakFreqWeight = FreqWeight.A;
        cpbFreqWeight = FreqWeight.A;
      }
      
      DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
      DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
      DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
      DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
      DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
      DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
      DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
      DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
      DisplayBufferBase.SetCPBFreqWeight(model, loggingMeasurementOutputs, cpbFreqWeight);
      // The fast logging outputs receive only the broadband weighting, with no peak or CPB
      // weighting.
      DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
    }

    /// <summary>
    /// Virtual step called after the display statistics block has its new base, and it copies that
    /// base to the logging block. statisticsLoggingCpb must exist when it runs.
    /// </summary>
    protected virtual void StatisticsBaseCpbAfterChangeHandlerDerived(StatisticsBaseCpb statisticsBase) {
      statisticsLoggingCpb.StatisticsBase = statisticsBase;
    }

    /// <summary>
    /// Handles the extended low frequency switch. It works out the DSP bandwidth from the current
    /// CPB bandwidth, passes it to tone processing, the frontend and SetDspCpbBandwidth, and then
    /// rebuilds both TaiSIL limit lists. The generator limits are not rebuilt here.
    /// </summary>
    protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
      IParameter param = sender as IParameter;
      if (param == null) {
        #pragma warning disable 162
        return;
        #pragma warning restore
      }

      switch (eventArgs.Part) {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          DSPCpbBandwidth dspCpbBandwidth;
          IParameter cpbBandwidth = setupParameters["CPBBandwidth"];
          if (cpbBandwidth != null) {
            // An unknown bandwidth maps to Octaves. A missing CPBBandwidth parameter maps to
            // ThirdOctaves whatever the switch says.
            switch ((CpbBandwidth)cpbBandwidth.Value) {
              case CpbBandwidth.Octaves:
                dspCpbBandwidth = param.ValueBoolean ? DSPCpbBandwidth.ExtendedLowOctaves : DSPCpbBandwidth.Octaves;
                break;
              case CpbBandwidth.ThirdOctaves:
                dspCpbBandwidth = param.ValueBoolean ? DSPCpbBandwidth.ExtendedLowThirdOctaves : DSPCpbBandwidth.ThirdOctaves;
                break;
              default:
                dspCpbBandwidth = DSPCpbBandwidth.Octaves;
                break;
            }
          } else {
            dspCpbBandwidth = DSPCpbBandwidth.ThirdOctaves;
          }

          // Tone processing gets both the DSP bandwidth and the raw switch value. The switch value
          // is cast with (bool), so the parameter value must be a boolean.
          if (toneProc != null) {
            toneProc.DspCPBBandwidthForTA = dspCpbBandwidth;
            toneProc.ExtendedLowFrequency = (bool)param.Value;
          }

          if (measurementsSupported) {
            frontend.Settings.DSPProgram = dspCpbBandwidth;
          }

          // normal handling part
          SetDspCpbBandwidth(dspCpbBandwidth);

          // Let us change the lower frequency limit
          TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);

          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.Validating:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Calls the base and then passes the same DSP bandwidth to whichever statistics blocks exist.
    /// This keeps the band layout of the display and logging statistics in step with the frontend
    /// program.
    /// </summary>
    protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth) {
      base.SetDspCpbBandwidth(dSPCpbBandwidth);
      if (statisticsCpb != null) statisticsCpb.DSPBandwidth = dSPCpbBandwidth;
      if (statisticsLoggingCpb != null) statisticsLoggingCpb.DSPBandwidth = dSPCpbBandwidth;
    }

    /// <summary>
    /// Sets the defaults through the internal method and sets CPBBandwidth last. When measurements
    /// are supported it comes from the frontend's DSP program, otherwise it is ThirdOctaves.
    /// </summary>
    public override void InitializeExtraSetupParameters() {
      InternalInitializeExtraSetupParameters();
      setupParameters["CPBBandwidth"].Value = measurementsSupported ?
        frontend.Settings.DSPProgram : DSPCpbBandwidth.ThirdOctaves;
    }

    /// <summary>
    /// Base defaults come first. Then the CPB weighting is taken from the frontend or defaults to
    /// Z, and the statistics base becomes Fast.
    /// </summary>
    protected void InternalInitializeExtraSetupParameters() {
      base.InitializeExtraSetupParameters();
      setupParameters["CpbFreqWeight"].Value = measurementsSupported ? frontend.Settings.CpbFreqWeight : FreqWeight.Z;
      setupParameters["StatisticsBaseCpb"].Value = StatisticsBaseCpb.Fast;
        
      // Logging parameters
      IParameter cpbLoggingSelector = setupParameters["CpbLoggingSelector"];
      // The default logging choice is a custom selection. Slot 1 logs CPBLACZeq-Profile, and slots
      // 2 and 3 are set to None.
      cpbLoggingSelector.Value = ParametersToLog.Selected;
      IParameter cpbLoggingParameter1 = setupParameters["CpbLoggingParameter1"];
      cpbLoggingParameter1.ValueString = "CPBLACZeq-Profile";
      cpbLoggingParameter1.Enabled = true;
      IParameter cpbLoggingParameter2 = setupParameters["CpbLoggingParameter2"];
      cpbLoggingParameter2.ValueString = "None";
      cpbLoggingParameter2.Enabled = true;
      IParameter cpbLoggingParameter3 = setupParameters["CpbLoggingParameter3"];
      cpbLoggingParameter3.ValueString = "None";
      cpbLoggingParameter3.Enabled = true;

      // CPB statistics logging starts switched off.
      IParameter cpbStatisticsLoggingSelector = setupParameters["StatisticsCpbLoggingSelector"];
      cpbStatisticsLoggingSelector.ValueBoolean = false;
      cpbStatisticsLoggingSelector.Enabled = true;
    }    

    /// <summary>
    /// Attaches base handlers first and then this class's handlers. It is the exact mirror of
    /// InternalDisconnectSetupParameterEventHandlers.
    /// </summary>
    protected void InternalInitializeExtraSetupParameterEvents() {
      base.InitializeExtraSetupParameterEvents();
      setupParameters["CpbLoggingSelector"].AfterChange += new ParameterEventHandler(CpbLoggingSelectorAfterChangeHandler);
      setupParameters["CpbLoggingSelector"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbLoggingSelectorBeforeChangeHandler);
      setupParameters["CpbLoggingParameter1"].AfterChange += new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter1"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);
      setupParameters["CpbLoggingParameter2"].AfterChange += new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter2"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);
      setupParameters["CpbLoggingParameter3"].AfterChange += new ParameterEventHandler(CpbLoggingParametersAfterChangeHandler);
      setupParameters["CpbLoggingParameter3"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbLoggingParametersBeforeChangeHandler);

      setupParameters["CpbFreqWeight"].AfterChange += new ParameterEventHandler(CpbFreqWeightAfterChangeHandler);
      setupParameters["CpbFreqWeight"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbFreqWeightBeforeChangeHandler);
      setupParameters["CPBBandwidth"].AfterChange += new ParameterEventHandler(CpbBandwidthAfterChangeHandler);
      setupParameters["CPBBandwidth"].BeforeChange += new ParameterBeforeChangeEventHandler(CpbBandwidthBeforeChangeHandler);
      setupParameters["StatisticsBaseCpb"].AfterChange += new ParameterEventHandler(StatisticsBaseCpbAfterChangeHandler);
      setupParameters["StatisticsBaseCpb"].BeforeChange += new ParameterBeforeChangeEventHandler(StatisticsBaseCpbBeforeChangeHandler);

      setupParameters["LACZeqLowerFrequency"].BeforeChange += new ParameterBeforeChangeEventHandler(TaiSILLowerFrequencyBeforeChangeHandler);
      setupParameters["LACZeqHigherFrequency"].BeforeChange += new ParameterBeforeChangeEventHandler(TaiSILHigherFrequencyBeforeChangeHandler);
      setupParameters["LACZeqLowerFrequency"].AfterChange += new ParameterEventHandler(TaiSILLowerFrequencyAfterChangeHandler);
      setupParameters["LACZeqHigherFrequency"].AfterChange += new ParameterEventHandler(TaiSILHigherFrequencyAfterChangeHandler);                    
      // DecimalPoint is attached on systemParameters, so a system-wide setting also drives the
      // TaiSIL names and lists.
      systemParameters["DecimalPoint"].AfterChange += new ParameterEventHandler(this.DecimalPointAfterChangeHandler);      
    }    

    /// <summary>
    /// Adds the StatisticsCpbLoggingSelector pair on top of the shared set. This matches the extra
    /// removals in DisconnectSetupParameterEventHandlers.
    /// </summary>
    public override void InitializeExtraSetupParameterEvents() {
      InternalInitializeExtraSetupParameterEvents();
      // logging parameters
      setupParameters["StatisticsCpbLoggingSelector"].AfterChange += new ParameterEventHandler(StatisticsCpbLoggingSelectorAfterChangeHandler);
      setupParameters["StatisticsCpbLoggingSelector"].BeforeChange += new ParameterBeforeChangeEventHandler(StatisticsCpbLoggingSelectorBeforeChangeHandler);
    }

    /// <summary>
    /// Runs base initialization, passing false whatever argument arrives. Tone processing is
    /// created only when ToneLicense is true and gets the current extended-low setting. The CPB
    /// percentiles are computed last. ModelPerformance Start and End wrap the whole sequence.
    /// </summary>
    public override void Initialize(bool createFunctionBlocks) {

      ModelPerformance.Start(ModelPerformanceType.MeasurementMachineLoggingInitialize);
      // everything done by calling base, since we need to expect that derived class does 
      // some additional things after that call, we only do basic initialization here
      base.Initialize(false);
      if (ToneLicense) {
        toneProc = new ToneProcessing(model, templateModel, this, stateMachine, true, measurementsSupported);
        isToneAssessmentTemplate = true;
        toneProc.ExtendedLowFrequency = setupParameters["ExtendedLowFrequency"].ValueBoolean;
      }
      PostProcessingCpb.GetSetPercentiles(model);
      ModelPerformance.End(ModelPerformanceType.MeasurementMachineLoggingInitialize);
    }

    #region Display buffers, Function blocks & Connections between them

    /// <summary>
    /// Replaces the base buffers with the CPB logging set of four buffers. The casts in the connect
    /// methods depend on these concrete types.
    /// </summary>
    protected override void CreateDisplayBuffers() {
      CreateCPBLoggingDisplayBuffers();
    }

    protected void CreateCPBLoggingDisplayBuffers() {
      slowDisplayBuffer = new LoggingCPBSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
      fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
      loggingDisplayBuffer = new LoggingCPBDisplayBuffer(this, model, frontend, outputParameters);
      fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this, model, frontend, outputParameters);
    }

    /// <summary>
    /// Creates the display blocks, then the logging blocks. CreateLoggingCPBFunctionBlocks sets the
    /// weighting on leqAveragerCpb as well, so it must run after CreateCPBFunctionBlocks.
    /// </summary>
    protected override void CreateFunctionBlocks() {
      // for display
      CreateSLMFunctionBlocks();      
      
      SetupSLMFunctionBlocks();
      CreateCPBFunctionBlocks();
      
      // for logging
      CreateLoggingSLMFunctionBlocks();
      
      CreateLoggingInternalTriggerLevel();
      CreateLoggingCPBFunctionBlocks();
    }

    /// <summary>
    /// The display averager is the only CPB block with Total set. All three display blocks ignore
    /// back-erase.
    /// </summary>
    protected void CreateCPBFunctionBlocks() {
      // for display
      maxMinCpb = new MaxMinCpb();
      leqAveragerCpb = new LeqAveragerCpb();
      statisticsCpb = new StatisticsCpb();

      maxMinCpb.IgnoreBackErase = true;
      leqAveragerCpb.IgnoreBackErase = true;
      leqAveragerCpb.Total = true;
      statisticsCpb.IgnoreBackErase = true;
    }

    /// <summary>
    /// Creates the logging blocks and sets the weighting on both averagers from frontend settings.
    /// This method reads frontend.Settings without testing measurementsSupported.
    /// </summary>
    protected void CreateLoggingCPBFunctionBlocks() {
      // for logging
      maxMinCpbLogging = new MaxMinCpb();
      leqAveragerCpbLogging = new LeqAveragerCpb();
      statisticsLoggingCpb = new StatisticsCpb();

      maxMinCpbLogging.IgnoreBackErase = true;
      leqAveragerCpbLogging.IgnoreBackErase = true;
      statisticsLoggingCpb.IgnoreBackErase = true;

      leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
      leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
    }

    protected override void ConnectDisplayBuffersToFrontend() {
      ConnectCPBLoggingDisplayBuffersToFrontend();      
    }

    /// <summary>
    /// Every frontend output is taken at index 1, the same index the CPB function block connections
    /// use. The casts assume the buffers created in CreateCPBLoggingDisplayBuffers.
    /// </summary>
    protected void ConnectCPBLoggingDisplayBuffersToFrontend() {
      OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

      CPBFastDisplayBuffer cpbFastDisplayBuffer = (CPBFastDisplayBuffer) fastDisplayBuffer;
      cpbFastDisplayBuffer.LinstInput = outputs.LInstOutput[1];
      cpbFastDisplayBuffer.LCPBinstInput = outputs.CpbLInstOutput[1];

      fastLoggingDisplayBuffer.Linst100msInput = outputs.LInstOutput[1];
      fastLoggingDisplayBuffer.Leq100msInput = outputs.Leq100msOutput[1];      
      fastLoggingDisplayBuffer.OverloadInput = outputs.Overload100msOutput[1];

      LoggingCPBSlowDisplayBuffer loggingCPBSlowDisplayBuffer = (LoggingCPBSlowDisplayBuffer) slowDisplayBuffer;        
      loggingCPBSlowDisplayBuffer.Lpeak1sInput = outputs.LpkOutput[1];
      loggingCPBSlowDisplayBuffer.LinstInput = outputs.LInstOutput[1];        
      loggingCPBSlowDisplayBuffer.LsplInput = outputs.LMaxOutput[1];      

      loggingDisplayBuffer.LinstInput = outputs.LInstOutput[1];
      loggingDisplayBuffer.LsplInput = outputs.LMaxOutput[1];
    }

    /// <summary>
    /// Connects the display SLM blocks with their CIC and trigger setup, then the display CPB
    /// blocks, then the logging SLM blocks, the logging trigger and the logging CPB blocks.
    /// </summary>
    protected override void ConnectFunctionBlocksToFrontend() {
      ConnectSLMFunctionBlocksToFrontend();      
      SetupCICSLMFunctionBlocks();
      SetupCICInternalTriggerLevel();
      ConnectCPBFunctionBlocksToFrontend();

      ConnectSLMLoggingFunctionBlocksToFrontend();      
      ConnectLoggingInternalTriggerLevelToFrontend();
      ConnectCPBLoggingFunctionBlocksToFrontend();
    }

    /// <summary>
    /// Feeds the display CPB blocks from index 1 of the CPB max, min, Leq and instantaneous
    /// outputs, and sets the averager weighting again from the frontend.
    /// </summary>
    protected void ConnectCPBFunctionBlocksToFrontend() {
      OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

      maxMinCpb.CpbMaxInput = outputs.CpbMaxOutput[1];
      maxMinCpb.CpbMinInput = outputs.CpbMinOutput[1];

      leqAveragerCpb.LeqCpbInput = outputs.CpbLeqOutput[1];
      leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
      statisticsCpb.CpbInput = outputs.CpbLInstOutput[1];

      // Only the display CPB blocks receive the calibration's AutomaticCICRunning. The logging
      // blocks are not given it.
      maxMinCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
      leqAveragerCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
      statisticsCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
    }

    /// <summary>
    /// Uses the same frontend outputs as the display chain, so both chains process identical input
    /// and differ only in command routing and their buffers.
    /// </summary>
    protected void ConnectCPBLoggingFunctionBlocksToFrontend() {
      OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

      maxMinCpbLogging.CpbMaxInput = outputs.CpbMaxOutput[1];
      maxMinCpbLogging.CpbMinInput = outputs.CpbMinOutput[1];

      statisticsLoggingCpb.CpbInput = outputs.CpbLInstOutput[1];

      leqAveragerCpbLogging.LeqCpbInput = outputs.CpbLeqOutput[1];
      leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
    }

    /// <summary>
    /// Connects SLM before CPB and display before logging.
    /// </summary>
    protected override void ConnectDisplayBuffersToFunctionBlocks() {
      ConnectSLMDisplayBuffersToFunctionBlocks();
      ConnectCPBDisplayBuffersToFunctionBlocks();
      ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
      ConnectCPBLoggingDisplayBuffersToFunctionBlocks();
    }

    /// <summary>
    /// The slow buffer receives min/max, the Leq, SIL, PSIL, SIL3 and TaiSIL averages, and the full
    /// statistics from the display blocks.
    /// </summary>
    protected void ConnectCPBDisplayBuffersToFunctionBlocks() {
      LoggingCPBSlowDisplayBuffer loggingCPBSlowDisplayBuffer = (LoggingCPBSlowDisplayBuffer) slowDisplayBuffer;      
      loggingCPBSlowDisplayBuffer.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
      loggingCPBSlowDisplayBuffer.LminCpbInput = maxMinCpb.CpbMinOutput;

      loggingCPBSlowDisplayBuffer.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
      loggingCPBSlowDisplayBuffer.LeqSILInput = leqAveragerCpb.LeqSILOutput;
      loggingCPBSlowDisplayBuffer.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
      loggingCPBSlowDisplayBuffer.LeqSIL3Input = leqAveragerCpb.LeqSIL3Output;
      loggingCPBSlowDisplayBuffer.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;

      loggingCPBSlowDisplayBuffer.StatisticsInputCpb = statisticsCpb.FullStatisticsOutput;      
    }

    /// <summary>
    /// Mirror of the display wiring, but it connects the logging blocks to the logging buffer.
    /// </summary>
    protected void ConnectCPBLoggingDisplayBuffersToFunctionBlocks() {
      LoggingCPBDisplayBuffer loggingCPBDisplayBuffer = (LoggingCPBDisplayBuffer) loggingDisplayBuffer;
      loggingCPBDisplayBuffer.LmaxCpbInput = maxMinCpbLogging.CpbMaxOutput;
      loggingCPBDisplayBuffer.LminCpbInput = maxMinCpbLogging.CpbMinOutput;

      loggingCPBDisplayBuffer.LeqCpbInput = leqAveragerCpbLogging.LeqCpbOutput;
      loggingCPBDisplayBuffer.LeqSILInput = leqAveragerCpbLogging.LeqSILOutput;
      loggingCPBDisplayBuffer.LeqPSILInput = leqAveragerCpbLogging.LeqPSILOutput;
      loggingCPBDisplayBuffer.LeqSIL3Input = leqAveragerCpbLogging.LeqSIL3Output;
      loggingCPBDisplayBuffer.LeqTaiSILInput = leqAveragerCpbLogging.LeqTaiSILOutput;
      
      loggingCPBDisplayBuffer.StatisticsInputCpb = statisticsLoggingCpb.FullStatisticsOutput;
    }

    /// <summary>
    /// Reassigns each parameter's current value with AlwaysUpdate set, so the change path runs even
    /// though the value is the same. Bandwidth goes before weighting, and both flags are cleared
    /// afterwards.
    /// </summary>
    protected override void ChannelUsedAfterChangeHandlerDerived(ChannelUsed channelUsed) {
      // cause updating of especially Cpb and Leq averager
      // because the frequency weettings are not getting updated
      model.SetupParameters["CPBBandwidth"].AlwaysUpdate = true;
      model.SetupParameters["CPBBandwidth"].Value = model.SetupParameters["CPBBandwidth"].Value;

      model.SetupParameters["CpbFreqWeight"].AlwaysUpdate = true;
      model.SetupParameters["CpbFreqWeight"].Value = model.SetupParameters["CpbFreqWeight"].Value;

      model.SetupParameters["CPBBandwidth"].AlwaysUpdate = false;
      model.SetupParameters["CpbFreqWeight"].AlwaysUpdate = false;      
    }

    /// <summary>
    /// Routes a frontend command. Logging blocks get every command except None. Display blocks also
    /// skip ResetTotalPeriodEarlyWarning. The watchdog and all four buffers get every command, None
    /// included. Reset widens the load time windows, and Start resets the CIC and LAeqdT results.
    /// </summary>
    protected override void frontend_ExecuteCommand(CommandType commandType, object data) {
      if (commandType != CommandType.None) {
        // The following function blocks are updated with commands:
        // OverallExecute, AutomaticCIC, LinstExecute, Overload, LeqExecute, MeterHold,
        // InternalLevelTriggerExecute, MinMaxExecute, MinMaxStart
        // Care must be taken that they are executed after commands are mapped 
        calibration.CommandHandler(commandType, data);
        // These logging blocks all receive the command after calibration has handled it.
        taktMaxLogging.CommandHandler(commandType, data);
        maxMinPeakLogging.CommandHandler(commandType, data);
        leqAveragerLogging.CommandHandler(commandType, data);
        weatherAveragerLogging.CommandHandler(commandType, data);
        statisticsLogging.CommandHandler(commandType, data);
        statisticsLoggingCpb.CommandHandler(commandType, data);
        maxMinCpbLogging.CommandHandler(commandType, data);
        leqAveragerCpbLogging.CommandHandler(commandType, data);
        leqDifferencesLogging.CommandHandler(commandType, data);
      }
      // The watchdog is optional, and it sees every command, including None.
      if (watchdog != null) watchdog.CommandHandler(commandType, data);
      // ResetTotalPeriodEarlyWarning reaches the logging blocks above but none of the display
      // blocks in this switch.
      switch (commandType) {
        case CommandType.ResetTotalPeriodEarlyWarning:
          break;
        case CommandType.None:
          break;
        default:
          taktMax.CommandHandler(commandType, data);
          maxMinPeak.CommandHandler(commandType, data);
          leqAverager.CommandHandler(commandType, data);
          movingLAeq.CommandHandler(commandType, data);
          weatherAverager.CommandHandler(commandType, data);
          gpsData.CommandHandler(commandType, data);
          statistics.CommandHandler(commandType, data);
          statisticsCpb.CommandHandler(commandType, data);
          maxMinCpb.CommandHandler(commandType, data);
          leqAveragerCpb.CommandHandler(commandType, data);          
          leqDifferences.CommandHandler(commandType, data);
          internalLevelTrigger.CommandHandler(commandType, data);
          soundRecordingBlock.CommandHandler(commandType, data);
          loggingOverview.CommandHandler(commandType, data);
          break;
      }

      // The display buffers are updated after every function block has handled the command.
      loggingDisplayBuffer.CommandHandler(commandType, data);
      fastLoggingDisplayBuffer.CommandHandler(commandType, data);      
      fastDisplayBuffer.CommandHandler(commandType, data);
      slowDisplayBuffer.CommandHandler(commandType, data);

      // Reset Time Window            
      if (commandType == CommandType.Reset) {        
        // Reset opens both load time windows to the full DateTime range, marks the fast logging
        // time as dirty and clears the freeze time.
        loadLoggingTimeBegin = DateTime.MinValue;
        loadLoggingTimeEnd = DateTime.MaxValue;
        loadFastLoggingTimeBegin = DateTime.MinValue;
        loadFastLoggingTimeEnd = DateTime.MaxValue;
        currentFastLoggingTimeDirty = true;
        freezeTime = DateTime.MinValue;
      }

      // On Start, the two CIC parameter sets are reset only while the slow buffer is not
      // suspending updates. The LAeqdT result is reset every time.
      if (commandType == CommandType.Start) {
        if (!slowDisplayBuffer.SuspendUpdate) {
          ResetCICParameters("First");
          ResetCICParameters("Second");
        }
        ResetLAeqdTResult();
      }
    }
			
    #endregion
  }
}
