/*
 * Reacts to changes in measurement setup parameters and passes the new values on to the hardware
 * frontend, the data blocks, the display buffers and the stream reports. A typical weighting
 * handler ignores senders that are not IParameter. It writes the value to frontend.Settings and
 * reads it back, then passes the value it read to the slow display buffer and the recording
 * blocks. It then updates the slow and fast measurement outputs and finishes with
 * ActionsAfterChange and SetupParameterChanged. Frontend and block access happens only when
 * measurementsSupported is true. A broadband weighting change first rewrites the value lists of
 * dependent parameters, swapping A and B entries. Transducer-related changes rebuild the stored
 * resource info report, but only after m_IsSetupNotified has been set.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;

using NMTStreamer;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Tools;

using PRIROLOR.Platform.Utility;
#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  #region imports


  #endregion

  //This is the main class handling the NMT measure exceed & recording measurements
  internal partial class MeasurementMachineNMT : MeasurementMachineBase, IDatasourceNotification, IStreamerNotification, IConnectionInfo
  {
    private const int MinAvailableSpace = 512000; // The minimum space available on the disk, below which the streamer should stop the measurement

    /// <summary>
    /// Stays null when the machine is built without measurement support. Its MeasurementControl
    /// event is routed to UpdateState.
    /// </summary>
    protected NMTMeasurementStateMachine stateMachine;

    private SetupInfo setupInfo = new SetupInfo();
    private SetupInfo newSetupInfo = new SetupInfo();
    private object newSetupInfoLock = new object();

    protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
    protected TOnOff oldStopModeParameter;
    protected float oldSensitivityParameter;
    protected THpfFrequency oldHighPassFilter;
    protected AccelerometerType oldAcceleromterType;
    protected MicrophoneType oldMicrophoneType;
    protected SoundRecordingMode oldSoundRecordingMode;

    protected bool stopCalibrationInProgress = false;
    protected bool startCalibrationInProgress = false;

    private DateTime currentTime;  // current time received from startTime event or GPS

    /// <summary>
    /// The weighting handlers cast slowDisplayBuffer to NMTDisplayBuffer whenever
    /// measurementsSupported is true, so it must hold that type by then or the cast throws
    /// InvalidCastException.
    /// </summary>
    protected DisplayBufferBase fastDisplayBuffer;
    protected DisplayBufferBase slowDisplayBuffer;

    // my blocks
    protected WatchDogBlock watchdog;
    protected TimeSynchronization timeSynchronization;
    protected SetupData setupData;
    protected NMTLeqAverager nmtLeqAverager;
    protected NMTMax nmtMax;
    /// <summary>
    /// These blocks are dereferenced without null checks in the weighting handlers'
    /// measurementsSupported branches, so they must be assigned before such a parameter change
    /// arrives.
    /// </summary>
    protected OneMinuteData oneMinuteData;
    protected VariableMinuteData variableMinuteData;
    protected ContinuousSoundRecordingControl continuousSoundRecordingControl;
    protected OneHourData oneHourData;
    protected CicData cicData;
    protected EventData eventData;
    protected WeatherData weatherData;
    protected WeatherUpdate weatherUpdate;
    protected NMTSoundRecording nmtSoundRecordingBlock;

    private int samplesPerSecond = 2;

    // streaming
    private IStreamerManager m_StreamerManager;
    /// <summary>
    /// Created in the constructor whether or not measurements are supported, so
    /// PushEnmResourceInfoReport can always lock on its LastEnmResourceInfoReportLock.
    /// </summary>
    private StreamerInfo m_StreamerInfo;
    private bool newSetup = false;
    private bool newTimeSynchronization = false;
    private uint newTimeSynchronizationLatency = 0;

    private AutomaticCalibrationReminder automaticCalibrationReminder;
    private UtilityBoardHandler utilityBoardHandler;
    private AlarmData alarmData;
    private INoiseAcquisition m_NoiseAcquisition;

    private NMTStreamer.EnmResourceInfoReport.GPSType m_gpsType = EnmResourceInfoReport.GPSType.None;
    private NMTStreamer.EnmResourceInfoReport.WeatherStationType m_weatherStationType = EnmResourceInfoReport.WeatherStationType.None;

    /// <summary>
    /// Gates PushEnmResourceInfoReport. While it is false, parameter changes build no report. It is
    /// volatile so a write on one thread is seen by a handler reading it on another without cached
    /// values.
    /// </summary>
    private volatile bool m_IsSetupNotified;

    #region Construction/Destruction/Initialization
    /// <summary>
    /// Wires the state machine only when measurements are supported. It also prepares the streamer
    /// info with localized Yes, No and Paused strings taken from the model's localization.
    /// </summary>
    public MeasurementMachineNMT(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
      : base(model, templateModel, outputParameters, measurementsSupported)
    {
      if (measurementsSupported)
      {
        stateMachine = new NMTMeasurementStateMachine();
        stateMachine.MeasurementControl += UpdateState;
      }

      // Built unconditionally, unlike the state machine above.
      m_StreamerInfo = new StreamerInfo();
      m_StreamerInfo.GuiGeneralYes = model.Localization.GetString("GUI.General.Yes");
      m_StreamerInfo.GuiGeneralNo = model.Localization.GetString("GUI.General.No");
      m_StreamerInfo.GuiGeneralPaused = model.Localization.GetString("GUI.General.Paused");
    }
    #endregion

    #region Parameter Event Handlers
    /// <summary>
    /// This override does not call the base handler, so any base reaction to a UI language change
    /// is suppressed for this machine.
    /// </summary>
    protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
    {
      // no need to do anything
    }

    /// <summary>
    /// Maps the CPB bandwidth parameter to a DSP program on the frontend. On a value or defaulted
    /// change it runs ActionsAfterChange but, unlike the weighting handlers, does not call
    /// SetupParameterChanged.
    /// </summary>
    protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      // Events raised by anything other than an IParameter are ignored.
      IParameter parameter = sender as IParameter;
      if (parameter == null)
      {
        return;
      }

      // Parts other than Value, Defaulted and ValueDomain fall through the switch with no effect.
      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        // A defaulted value is treated the same as a plain value change.
        case ParameterChange.Defaulted:
          CpbBandwidth CpbBandwidth = (CpbBandwidth)parameter.Value;
          DSPCpbBandwidth cpbBandwidth;
          // Only the Octaves bandwidth selects that DSP program; every other value falls back
          // to third octaves.
          if (CpbBandwidth == CpbBandwidth.Octaves)
          {
            cpbBandwidth = DSPCpbBandwidth.Octaves;
          }
          else
          {
            cpbBandwidth = DSPCpbBandwidth.ThirdOctaves;
          }
          // Without measurement support the DSP program is not set, but ActionsAfterChange still
          // runs.
          if (measurementsSupported)
          {
            frontend.Settings.DSPProgram = cpbBandwidth;
          }
          ActionsAfterChange();
          break;

        // A change of value domain alone only marks the setup as changed; nothing is sent to hardware.
        case ParameterChange.ValueDomain:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Holds no state of its own: a value change only triggers ActionsAfterChange, and a domain
    /// change only marks the setup changed.
    /// </summary>
    protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          ActionsAfterChange();
          break;

        case ParameterChange.ValueDomain:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Both the base sensitivity handling and the report push are skipped entirely when
    /// measurements are unsupported.
    /// </summary>
    protected override void SensitivityAfterChangeHandlerDerived(float value, TChannels channel)
    {
      if(measurementsSupported)
      {
        base.SensitivityAfterChangeHandlerDerived(value, channel);
  
        PushEnmResourceInfoReport();
      }
    }

    protected override void TransducerFamily(TInputSignal inputSignal, TChannels channel, FamilyEnum family)
    {
      if (measurementsSupported)
      {
        base.TransducerFamily(inputSignal, channel, family);

        PushEnmResourceInfoReport();
      }
    }

    /// <summary>
    /// Builds a fresh resource info report, with Guid.Empty as its argument, outside the lock so
    /// the lock is held only for the hand-over. Inside the lock it replaces the last stored report
    /// and resets and restarts ResourceInfoReportChange. A reader that takes the same lock
    /// therefore sees the new report and the restarted change marker together.
    /// </summary>
    public void PushEnmResourceInfoReport()
    {
      // Before the setup has been notified, transducer changes are dropped rather than queued. No
      // report exists until then.
      if (m_IsSetupNotified)
      {
        EnmResourceInfoReport resourceInfoReport = CreateEnmResourceInfoReport(Guid.Empty);
        lock (m_StreamerInfo.LastEnmResourceInfoReportLock)
        {
          m_StreamerInfo.LastEnmResourceInfoReport = resourceInfoReport;
          m_StreamerInfo.ResourceInfoReportChange.Reset();
          m_StreamerInfo.ResourceInfoReportChange.Start();
        }
      }
    }

    /// <summary>
    /// Unlike the sensitivity, family and input handlers, this one has no measurementsSupported
    /// check. The only gate is m_IsSetupNotified inside the push.
    /// </summary>
    protected override void TransducerIdAfterChangeHandlerDerived(object sender, ParameterEventArgs eventArgs)
    {
      PushEnmResourceInfoReport();
    }

    protected override void WindScreenCorrectionAfterChangeHandlerDerived(object sender, ParameterEventArgs eventArgs)
    {
      PushEnmResourceInfoReport();
    }

    protected override void SoundFieldAfterChangeHandlerDerived(object sender, ParameterEventArgs eventArgs)
    {
      PushEnmResourceInfoReport();
    }

    protected override void InputAfterChangeHandlerDerived(TInputSignal inputSignal, TChannels channel)
    {
      if(measurementsSupported)
      {
        base.InputAfterChangeHandlerDerived(inputSignal, channel);
    
        PushEnmResourceInfoReport();
      }
    }

    /// <summary>
    /// Handles the broadband weighting: it rewrites dependent parameter lists, sets the frontend,
    /// and derives the main and second weighting for the data blocks and display outputs.
    /// </summary>
    protected virtual void BroadBandFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          BroadBandFreqWeight freqWeight = (BroadBandFreqWeight) parameter.Value;

          // Runs before the frontend update because it may change the AuxOutput and
          // HeadphoneOutput values. Those values are read from the parameters just below, so the
          // frontend receives the remapped ones.
          AdjustParametersToNewBBFreqWeight(freqWeight);

          if (measurementsSupported)
          {
            // The value used from here on is the one the frontend reports back after the write,
            // not the raw parameter value.
            frontend.Settings.BroadBandFreqWeight = freqWeight;
            freqWeight = frontend.Settings.BroadBandFreqWeight;

            frontend.Settings.AUXOutput = (AUXOutputType) setupParameters["AuxOutput"].Value;
            frontend.Settings.HeadphoneOutput = (HeadphoneOutputType) systemParameters["HeadphoneOutput"].Value;

            // Example: freqWeight BZ gives main B and second Z. Those values go to the slow
            // display buffer and oneMinuteData, and so on, through the switch below.
            FreqWeight fwFreqWeighting = FreqWeight.A;
            FreqWeight fwFreqWeighting2 = FreqWeight.C;

            // Main and second weighting per broadband choice: AC gives A and C, AZ gives A and Z,
            // BC gives B and C, BZ gives B and Z. An unmatched value keeps the defaults A
            // and C.
            switch (freqWeight)
            {
              case BroadBandFreqWeight.AC:
                fwFreqWeighting = FreqWeight.A;
                fwFreqWeighting2 = FreqWeight.C;
                break;

              case BroadBandFreqWeight.AZ:
                fwFreqWeighting = FreqWeight.A;
                fwFreqWeighting2 = FreqWeight.Z;
                break;

              case BroadBandFreqWeight.BC:
                fwFreqWeighting = FreqWeight.B;
                fwFreqWeighting2 = FreqWeight.C;
                break;

              case BroadBandFreqWeight.BZ:
                fwFreqWeighting = FreqWeight.B;
                fwFreqWeighting2 = FreqWeight.Z;
                break;
            }

            ((NMTDisplayBuffer) slowDisplayBuffer).FrequencyWeighting = fwFreqWeighting;
            // Variable-minute, one-hour and CIC data take only the main weighting. The second
            // weighting goes to the slow display buffer, oneMinuteData and eventData only.
            oneMinuteData.FrequencyWeighting = fwFreqWeighting;
            variableMinuteData.FrequencyWeighting = fwFreqWeighting;
            oneHourData.FrequencyWeighting = fwFreqWeighting;
            eventData.FrequencyWeighting = fwFreqWeighting;
            cicData.FrequencyWeighting = fwFreqWeighting;
            ((NMTDisplayBuffer) slowDisplayBuffer).FrequencyWeighting2 = fwFreqWeighting2;
            oneMinuteData.FrequencyWeighting2 = fwFreqWeighting2;
            eventData.FrequencyWeighting2 = fwFreqWeighting2;
          }

          // Runs even without measurement support. In that case the raw parameter value is used,
          // because no read-back from the frontend happened.
          DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, freqWeight);
          DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, freqWeight);

          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.ValueDomain:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Same pattern as the broadband handler for the peak weighting. Only the slow display buffer
    /// and oneMinuteData receive the weighting accepted by the frontend.
    /// </summary>
    protected virtual void PeakFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          FreqWeight freqWeight = (FreqWeight) parameter.Value;

          if (measurementsSupported)
          {
            // Write then read back, so later consumers get the frontend's accepted peak weighting.
            frontend.Settings.PeakFreqWeight = freqWeight;
            freqWeight = frontend.Settings.PeakFreqWeight;
            ((NMTDisplayBuffer) slowDisplayBuffer).PeakFrequencyWeighting = freqWeight;
            oneMinuteData.PeakFrequencyWeighting = freqWeight;
          }

          DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, freqWeight);
          DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, freqWeight);

          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.ValueDomain:
          SetupParameterChanged(true);
          break;
      }
    }

    /// <summary>
    /// Swaps A-weighted choices for B choices, or back, in every setting that depends on the
    /// broadband weighting, so no setting offers a weighting the measurement cannot deliver. Each
    /// setting gets a rewritten list, and its current value is remapped when it held a swapped
    /// entry. Lists keep their length and order except for headphone output. BroadBandFreqWeight
    /// values other than the four handled leave every list unchanged.
    /// </summary>
    protected void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
    {
      // These locals are reused for every dependent parameter in both branches. Each section
      // reassigns all of them before use.
      IParameter parameter;
      FreqWeight parameterValue;
      IValueDomainExplicitList element;
      object[] newList;
      int i;
      FreqWeight fw;

      // BC and BZ both use B as the main weighting (see BroadBandFreqWeightAfterChangeHandler),
      // so A-weighted entries are replaced.
      if (freqWeight == BroadBandFreqWeight.BC || freqWeight == BroadBandFreqWeight.BZ)
      {
        // reject A-weighting
        parameter = setupParameters["PeakFreqWeight"];
        parameterValue = (FreqWeight) parameter.Value;
        // Precondition: the first value-domain element must be an explicit list. Otherwise the
        // `as` gives null and the ListValues assignment below throws.
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        // Same length as the current list: each entry is swapped in place, so order is kept.
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          fw = (FreqWeight) parameter.List[i].Value;
          if (fw == FreqWeight.A)
          {
            newList[i] = FreqWeight.B;
          }
          else
          {
            newList[i] = fw;
          }
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        // Re-localizes after the list change so display texts follow the new entries.
        model.Localization.Localize(parameter, parameter.Name);

        // The value is moved to B after the new list is installed, so B is already a list entry
        // when it is assigned.
        if (parameterValue == FreqWeight.A)
        {
          parameter.Value = FreqWeight.B;
        }

        parameter = systemParameters["HeadphoneOutput"];
        HeadphoneOutputType parameterValue2 = (HeadphoneOutputType) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        // Resetting to the full five-entry list first makes the rebuild below start from the same
        // entries whichever branch ran before.
        var fullList2 = new object[] {
          HeadphoneOutputType.AnnotationsOnly,
          HeadphoneOutputType.InputAWeighted,
          HeadphoneOutputType.InputZWeighted,
          HeadphoneOutputType.InputCWeighted,
          HeadphoneOutputType.Input
        };
        ((IValueDomainExplicitList) element).ListValues = (fullList2);
        // Room for one entry fewer than the full five-entry list: Input is dropped and
        // InputAWeighted becomes InputBWeighted, so with a C/B weighting the headphone choices
        // are Off, InputBWeighted, InputZWeighted and InputCWeighted.
        newList = new object[parameter.List.Count - 1];
        // Write index into newList. It lags i whenever an entry is dropped, so newList fills from
        // the front.
        int count = 0;
        for (i = 0; i < parameter.List.Count; i++)
        {
          HeadphoneOutputType hp = (HeadphoneOutputType) parameter.List[i].Value;
          if (hp == HeadphoneOutputType.InputAWeighted)
          {
            newList[count++] = HeadphoneOutputType.InputBWeighted;
          }
          else if (hp != HeadphoneOutputType.Input)
          {
            newList[count++] = hp;
          }
        }

        // The value is moved off Input before the shortened list is installed, because
        // that entry no longer exists in the new list.
        if (parameterValue2 == HeadphoneOutputType.Input)
        {
          // Input has no counterpart in the shortened list, so the value falls back to
          // InputCWeighted.
          parameter.Value = HeadphoneOutputType.InputCWeighted;
        }

        ((IValueDomainExplicitList) element).ListValues = (newList);

        // The AB value is moved only after the new list is installed, since InputBWeighted exists
        // only in the new list.
        if (parameterValue2 == HeadphoneOutputType.InputAWeighted)
        {
          parameter.Value = HeadphoneOutputType.InputBWeighted;
        }
        model.Localization.Localize(parameter, parameter.Name);

        // Same in-place A to B swap and value remap as PeakFreqWeight, applied to the sound
        // recording weighting.
        parameter = setupParameters["SoundRecordingFrequencyWeighting"];
        parameterValue = (FreqWeight) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          fw = (FreqWeight) parameter.List[i].Value;
          if (fw == FreqWeight.A)
          {
            newList[i] = FreqWeight.B;
          }
          else
          {
            newList[i] = fw;
          }
        }

        ((IValueDomainExplicitList) element).ListValues = (newList);

        if (parameterValue == FreqWeight.A)
        {
          parameter.Value = FreqWeight.B;
        }

        model.Localization.Localize(parameter, parameter.Name);

        // Two swaps, list length kept: InputAWeighted becomes InputBWeighted and InputCWeighted
        // becomes Input. Example: a list [Off, InputAWeighted, InputCWeighted] becomes [Off,
        // InputBWeighted, Input].
        parameter = setupParameters["AuxOutput"];
        AUXOutputType parameterValue3 = (AUXOutputType) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          AUXOutputType aux = (AUXOutputType) parameter.List[i].Value;
          if (aux == AUXOutputType.InputAWeighted)
          {
            aux = AUXOutputType.InputBWeighted;
            newList[i] = aux;
          }
          else if (aux == AUXOutputType.InputCWeighted)
          {
            aux = AUXOutputType.Input;
            newList[i] = aux;
          }
          else
          {
            newList[i] = aux;
          }
        }

        ((IValueDomainExplicitList) element).ListValues = (newList);

        // The value follows the same two mappings as the list, applied after the new list is
        // installed.
        if (parameterValue3 == AUXOutputType.InputAWeighted)
        {
          parameter.Value = AUXOutputType.InputBWeighted;
        }
        else if (parameterValue3 == AUXOutputType.InputCWeighted)
        {
          parameter.Value = AUXOutputType.Input;
        }

        model.Localization.Localize(parameter, parameter.Name);

        // Statistics mapping: Leq to LBeq, LAF to LBF, LAS
        // to LBS. The reverse branch undoes exactly this mapping.
        parameter = setupParameters["StatisticsBase"];
        // The value is captured before the list changes so it can be mapped after the install, as
        // in the sections above.
        StatisticsBase parameterValue4 = (StatisticsBase) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          StatisticsBase stats = (StatisticsBase) parameter.List[i].Value;
          if (stats == StatisticsBase.Leq)
          {
            newList[i] = StatisticsBase.LBeq;
          }
          else if (stats == StatisticsBase.LAF)
          {
            newList[i] = StatisticsBase.LBF;
          }
          else if (stats == StatisticsBase.LAS)
          {
            newList[i] = StatisticsBase.LBS;
          }
          else
          {
            newList[i] = stats;
          }
        }

        ((IValueDomainExplicitList) element).ListValues = (newList);

        if (parameterValue4 == StatisticsBase.Leq)
        {
          parameter.Value = StatisticsBase.LBeq;
        }
        else if (parameterValue4 == StatisticsBase.LAF)
        {
          parameter.Value = StatisticsBase.LBF;
        }
        else if (parameterValue4 == StatisticsBase.LAS)
        {
          parameter.Value = StatisticsBase.LBS;
        }

        model.Localization.Localize(parameter, parameter.Name);

        // Unlike the other lookups, CpbFreqWeight may be absent; a null result skips this section.
        // Here the value is remapped after localizing, which does not matter for the outcome.
        parameter = setupParameters["CpbFreqWeight"];
        if (parameter != null)
        {
          parameterValue = (FreqWeight) parameter.Value;
          element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
          newList = new object[parameter.List.Count];
          for (i = 0; i < parameter.List.Count; i++)
          {
            fw = (FreqWeight) parameter.List[i].Value;
            if (fw == FreqWeight.A)
            {
              newList[i] = FreqWeight.B;
            }
            else
            {
              newList[i] = fw;
            }
          }
          ((IValueDomainExplicitList) element).ListValues = (newList);
          model.Localization.Localize(parameter, parameter.Name);

          if (parameterValue == FreqWeight.A)
          {
            parameter.Value = FreqWeight.B;
          }
        }
      }
      else if (freqWeight == BroadBandFreqWeight.AC || freqWeight == BroadBandFreqWeight.AZ)
      {
        // need to modify parameters
        parameter = setupParameters["PeakFreqWeight"];
        parameterValue = (FreqWeight) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        // In-place B to A swap; list length and order are kept.
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          fw = (FreqWeight) parameter.List[i].Value;
          if (fw == FreqWeight.B)
          {
            newList[i] = FreqWeight.A;
          }
          else
          {
            newList[i] = fw;
          }
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        // Assigned after the new list is installed so A is a valid entry.
        if (parameterValue == FreqWeight.B)
        {
          parameter.Value = FreqWeight.A;
        }
        model.Localization.Localize(parameter, parameter.Name);

        parameter = systemParameters["HeadphoneOutput"];
        HeadphoneOutputType parameterValue2 = (HeadphoneOutputType) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        // Same five-entry reset as in the C/B branch, so the filter below sees a known list.
        var fullList = new object[] {
          HeadphoneOutputType.AnnotationsOnly,
          HeadphoneOutputType.InputAWeighted,
          HeadphoneOutputType.InputZWeighted,
          HeadphoneOutputType.InputCWeighted,
          HeadphoneOutputType.Input
        };

        ((IValueDomainExplicitList) element).ListValues = (fullList);
        // Same five-entry rebuild as the C/B branch, but here InputBWeighted maps back to
        // InputAWeighted and Input is dropped, leaving Off, InputAWeighted, InputZWeighted and
        // InputCWeighted.
        newList = new object[parameter.List.Count - 1];
        // Write index that lags i when Input is skipped.
        int count = 0;
        for (i = 0; i < parameter.List.Count; i++)
        {
          HeadphoneOutputType hp = (HeadphoneOutputType) parameter.List[i].Value;
          if (hp == HeadphoneOutputType.InputBWeighted)
          {
            newList[count++] = HeadphoneOutputType.InputAWeighted;
          }
          else if (hp != HeadphoneOutputType.Input)
          {
            newList[count++] = hp;
          }
        }
        // The value must leave Input before the list without it is installed.
        if (parameterValue2 == HeadphoneOutputType.Input)
        {
          parameter.Value = HeadphoneOutputType.InputCWeighted;
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        // The value is mapped back only after the new list holds InputAWeighted.
        if (parameterValue2 == HeadphoneOutputType.InputBWeighted)
        {
          parameter.Value = HeadphoneOutputType.InputAWeighted;
        }
        model.Localization.Localize(parameter, parameter.Name);

        // Sound recording weighting: B entries and a B value return to A.
        parameter = setupParameters["SoundRecordingFrequencyWeighting"];
        parameterValue = (FreqWeight) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          fw = (FreqWeight) parameter.List[i].Value;
          if (fw == FreqWeight.B)
          {
            newList[i] = FreqWeight.A;
          }
          else
          {
            newList[i] = fw;
          }
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        if (parameterValue == FreqWeight.B)
        {
          parameter.Value = FreqWeight.A;
        }
        model.Localization.Localize(parameter, parameter.Name);

        // Reverses the C/B mapping: InputBWeighted becomes InputAWeighted and Input becomes
        // InputCWeighted, keeping the list length.
        parameter = setupParameters["AuxOutput"];
        AUXOutputType parameterValue3 = (AUXOutputType) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          AUXOutputType aux = (AUXOutputType) parameter.List[i].Value;
          if (aux == AUXOutputType.InputBWeighted)
          {
            aux = AUXOutputType.InputAWeighted;
            newList[i] = aux;
          }
          else if (aux == AUXOutputType.Input)
          {
            aux = AUXOutputType.InputCWeighted;
            newList[i] = aux;
          }
          else
          {
            newList[i] = aux;
          }
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        // The value mapping mirrors the list mapping above and runs after the install.
        if (parameterValue3 == AUXOutputType.InputBWeighted)
        {
          parameter.Value = AUXOutputType.InputAWeighted;
        }
        else if (parameterValue3 == AUXOutputType.Input)
        {
          parameter.Value = AUXOutputType.InputCWeighted;
        }
        model.Localization.Localize(parameter, parameter.Name);

        // Statistics base returns to the A forms: LBeq to Leq, LBF to LAF, LBS to LAS.
        parameter = setupParameters["StatisticsBase"];
        StatisticsBase parameterValue4 = (StatisticsBase) parameter.Value;
        element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
        newList = new object[parameter.List.Count];
        for (i = 0; i < parameter.List.Count; i++)
        {
          StatisticsBase stats = (StatisticsBase) parameter.List[i].Value;
          if (stats == StatisticsBase.LBeq)
          {
            newList[i] = StatisticsBase.Leq;
          }
          else if (stats == StatisticsBase.LBF)
          {
            newList[i] = StatisticsBase.LAF;
          }
          else if (stats == StatisticsBase.LBS)
          {
            newList[i] = StatisticsBase.LAS;
          }
          else
          {
            newList[i] = stats;
          }
        }
        ((IValueDomainExplicitList) element).ListValues = (newList);
        if (parameterValue4 == StatisticsBase.LBeq)
        {
          parameter.Value = StatisticsBase.Leq;
        }
        else if (parameterValue4 == StatisticsBase.LBF)
        {
          parameter.Value = StatisticsBase.LAF;
        }
        else if (parameterValue4 == StatisticsBase.LBS)
        {
          parameter.Value = StatisticsBase.LAS;
        }
        model.Localization.Localize(parameter, parameter.Name);

        // Optional parameter, as in the C/B branch; a null lookup skips this section.
        parameter = setupParameters["CpbFreqWeight"];
        if (parameter != null)
        {
          parameterValue = (FreqWeight) parameter.Value;
          element = parameter.ValueDomain.Elements[0] as IValueDomainExplicitList;
          newList = new object[parameter.List.Count];
          for (i = 0; i < parameter.List.Count; i++)
          {
            fw = (FreqWeight) parameter.List[i].Value;
            if (fw == FreqWeight.B)
            {
              newList[i] = FreqWeight.A;
            }
            else
            {
              newList[i] = fw;
            }
          }
          ((IValueDomainExplicitList) element).ListValues = (newList);
          if (parameterValue == FreqWeight.B)
          {
            parameter.Value = FreqWeight.A;
          }
          model.Localization.Localize(parameter, parameter.Name);
        }
      }
    }

    /// <summary>
    /// Handles the CPB weighting: writes it to the frontend, reads back the accepted value, and
    /// gives that value to the Leq averager and the max block, then to the display outputs.
    /// </summary>
    protected virtual void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null)
      {
        return;
      }

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          FreqWeight freqWeight = (FreqWeight) parameter.Value;
          if (measurementsSupported)
          {
            // Write then read back, so both blocks use the weighting the frontend actually holds.
            frontend.Settings.CpbFreqWeight = freqWeight;
            freqWeight = frontend.Settings.CpbFreqWeight;
            nmtLeqAverager.FrequencyWeighting = freqWeight;
            nmtMax.FrequencyWeighting = freqWeight;
          }

          // Runs with or without measurement support. Without it, the raw parameter value is used.
          DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, freqWeight);
          DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, freqWeight);

          ActionsAfterChange();
          SetupParameterChanged(true);
          break;

        case ParameterChange.ValueDomain:
          SetupParameterChanged(true);
          break;
      }
    }
    #endregion
  }
}
