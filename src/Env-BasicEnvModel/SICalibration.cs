/*
 * Runs the calibration procedures of a two-channel pressure/intensity frontend: a level-based
 * sensitivity calibration, an acoustic phase-correction sequence, a pressure-residual intensity
 * index measurement and a two-pass field check. A SICalibrationStateMachine holds the procedure
 * state, and its SICalibrationControl event calls UpdateCalibrationState, which dispatches each
 * state output to the worker methods here. The timing comes from CommandHandler: each Compute
 * command for Timer3 calls Compute, which fires the Update and Calculate transitions; their
 * outputs consume the input arrays that callers set beforehand. Public start, stop and GUI methods
 * fire the other transitions, and every handled output ends by publishing the current state to the
 * model's CalibrationState parameter.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  using System;
  using System.Threading;
  using PRIROLOR.BasicEnv.Calculations;
  using PRIROLOR.BasicEnv.Hardware;
  using PRIROLOR.Platform.Data;
  using CommandType = PRIROLOR.BasicEnv.Application.CommandType;
  using PRIROLOR.Platform.Utility;
  using PRIROLOR.Platform.Utility.Win32;



  /// <summary>
  /// Inputs arrive through write-only properties and must be set before each Compute tick. Results
  /// leave through Outputs, the model's output and setup parameters, the frontend SettingsSI values
  /// and the getters below.
  /// </summary>
  public class SICalibration
  {
    #region Public properties
    /// <summary>
    /// Sizes every spectral buffer: 27 third-octave bands; arrays holding values plus status use 2
    /// * 27 = 54 entries; octave arrays use 27 / 3 = 9; octave value-plus-status arrays use 2 * 27
    /// / 3, evaluated left to right as 54 / 3 = 18.
    /// </summary>
    private const int maxNoSpectralLines = 27;

    /// <summary>
    /// Only element 0 is read. While waitSyncInfo is set, the update methods poll it, and a true
    /// value ends the wait.
    /// </summary>
    public bool[] SyncInfoInput
    {
      set { syncInfoInput = value; }
    }

    /// <summary>
    /// Only row 0 is read, indexed by band; values are in dB100 and are converted with
    /// DB100.FromdB100 before summing.
    /// </summary>
    public Int16[,] PressureCpbInput
    {
      set { pressureCpbInput = value; }
    }

    public Int16[,] IntensityCpbInput
    {
      set { intensityCpbInput = value; }
    }

    /// <summary>
    /// A true entry flips the sign of that band's linear intensity before it is added to a dose.
    /// </summary>
    public bool[,] DirectionCpbInput
    {
      set { directionCpbInput = value; }
    }

    /// <summary>
    /// Indexed [channel][i * 4 + (int)FrequencyWeight], so each 100 ms sample occupies a group of
    /// four entries and the weighting picks one of them. With 10 samples and weighting index 2,
    /// entries 2, 6, ..., 38 are read; values are dB100 and are divided by 100 to get dB.
    /// </summary>
    public Int16[][] Leq100msInput
    {
      set { leq100msInput = value; }
    }

    /// <summary>
    /// Only intensityCpbZ is read, at the field-check outputs: the first noBands entries hold
    /// levels and the next noBands hold status words.
    /// </summary>
    public SIAveragerInOut SIAveragerInputs
    {
      set { siAveragerInputs = value; }
    }

    /// <summary>
    /// Allocated once in the constructor; the spectrum methods write into it and partly replace its
    /// arrays with the results of the 6 mm corrections.
    /// </summary>
    public SICalibrationInOut Outputs
    {
      get { return outputs; }
    }

    /// <summary>
    /// Sets both the number of samples read per Compute tick and the settling threshold count &gt;=
    /// samples * 5 * timingFactor, which is 10 * 5 * 1 = 50 samples with the defaults.
    /// </summary>
    public int NoOfInputSamplesPerSec
    {
      set { noOfInputSamplesPerSec = value; }
    }

    /// <summary>
    /// Multiplies the sample count that must be reached before a sensitivity result is evaluated; 2
    /// doubles it to 100 at 10 samples per second.
    /// </summary>
    public int TimingFactor
    {
      set { timingFactor = value; }
    }

    public CpbBandwidth Bandwidth
    {
      get { return bandwidth; }
      set { bandwidth = value; }
    }

    /// <summary>
    /// When null, no band is excluded. A true entry removes that band from the first-pass maximum
    /// search and from CalculateDifference.
    /// </summary>
    public bool[] ExcludedBands
    {
      set { excludedBands = value; }
    }
    #endregion

    #region Instance Variables

    private const int valueIndex = 0;
    private const int statusIndex = 0;
    /// <summary>
    /// Number of accumulation steps in phase-correction run 1 (the next constant is for run 2).
    /// CalculateAcousticPhaseCorrection closes a run only when measNo equals this value exactly.
    /// </summary>
    private const int maxMeasNo1 = 30;
    private const int maxMeasNo2 = 30;

    /// <summary>
    /// Set once by Dispose(bool) so that the event unsubscription runs a single time.
    /// </summary>
    protected bool disposed = false;

    // Dependencies
    private bool fullOctave;
    /// <summary>
    /// Band count taken from AxisDescriptor.Count, defaulting to 27. All spectrum loops use it, and
    /// value-plus-status arrays store values at [0, noBands) and status at [noBands, 2 * noBands).
    /// </summary>
    private int noBands;
    private Int16[] aWeighting;
    /// <summary>
    /// Array offsets of the reference bands used by the phase-correction formulas; the
    /// AxisDescriptor command recomputes them from the axis first value.
    /// </summary>
    private int index50Hz;
    private int index315Hz;
    private int index4Khz;

    //Phase Correction parameters
    private Int16[] pressureCpb;
    private Int16[] intensityCpb;
    /// <summary>
    /// Counts non-waiting UpdatePI steps in the current phase-correction run; it keeps increasing
    /// after the 30 accumulations and is reset to 0 only when a run starts.
    /// </summary>
    private int measNo;
    /// <summary>
    /// Per-run correction steps computed at the 30th accumulation and added to the LF total and HF
    /// correction when the run closes.
    /// </summary>
    private double deltaKLF;
    private double deltaKHF;
    /// <summary>
    /// Phase-correction stage: -1 before any start, 0 after StartPhaseCorrectionMeas, 1 and 2 for
    /// the two measurement runs, 3 once finished. Only runs 1 and 2 accumulate doses.
    /// </summary>
    private int runNo = -1;
    private double totalPhaseCorrectionLF;
    private double acousticPhaseCorrectionLF;
    private double acousticPhaseCorrectionHF;
    /// <summary>
    /// Chosen by StartPhaseCalibration: true fires PhaseCalib, false fires PhaseVerify.
    /// </summary>
    private bool completePhaseCalibration;
    /// <summary>
    /// Per-band linear pressure sums, signed intensity sums and their ratios for the
    /// phase-correction runs; only the first noBands entries are used.
    /// </summary>
    private double[] pDose = new double[maxNoSpectralLines];
    private double[] iDose = new double[maxNoSpectralLines];
    private double[] iPDose = new double[maxNoSpectralLines];
    //
    private Int16[] pressureResidualIntensityIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
    /// <summary>
    /// Stored index spectra that GetLatestAndMinPressureResidualIntensityIndexSpectras converts
    /// into the "last" spectra; callers replace them through the setters.
    /// </summary>
    private Int16[] pressureResidualIntensityIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];
    /// <summary>
    /// Written by SaveSpectras, which replaces the arrays with the return value of CorrectionTo6mm,
    /// so the getters return whatever array the latest save produced.
    /// </summary>
    private Int16[] newPressureResidualIntensityIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
    private Int16[] newPressureResidualIntensityIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];
    /// <summary>
    /// Number of PResI updates since the last Reset. It is the divisor of the dose averages and is
    /// incremented before each use, so it is at least 1 when dividing.
    /// </summary>
    private int elapsedTime;
    private CpbBandwidth bandwidth;
    /// <summary>
    /// Running linear dose sums; third-octave bands also add into octave bin i / 3.
    /// </summary>
    private double[] pressureDoseCpbThirdOctaves = new double[maxNoSpectralLines];
    private double[] intensityDoseCpbThirdOctaves = new double[maxNoSpectralLines];
    private double[] pressureDoseCpbOctaves = new double[maxNoSpectralLines / 3];
    private double[] intensityDoseCpbOctaves = new double[maxNoSpectralLines / 3];
    /// <summary>
    /// Minimum-requirement spectrum for the active resolution, replaced by the two
    /// Set...MinimumRequirementSpectrum methods.
    /// </summary>
    private Int16[] minPResIIndexSpectrum = new Int16[2 * maxNoSpectralLines];
    /// <summary>
    /// Previous spectra shown to the user before a measurement: values shifted back by the
    /// intensity correction and converted from the 6 mm reference for the current spacer.
    /// </summary>
    private Int16[] lastPResIIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
    private Int16[] lastPResIIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];
    /// <summary>
    /// Per-band flags: 0x4000 where the last spectrum lies below the minimum requirement, 0
    /// otherwise.
    /// </summary>
    private Int16[] lastIEC61043ComplianceSpectrumThirdOctaves = new Int16[maxNoSpectralLines];
    private Int16[] lastIEC61043ComplianceSpectrumOctaves = new Int16[maxNoSpectralLines / 3];
    private double[] pressureResidualIntensityHFDoses = new double[maxNoSpectralLines];

    /// <summary>
    /// Selects the start transitions and the sensitivity formula; defaults to Type4231.
    /// </summary>
    private PersistentDataCalibratorType calibratorType = PersistentDataCalibratorType.Type4231;
    /// <summary>
    /// Its integer value selects the entry within each group of four in Leq100msInput; defaults to
    /// Z.
    /// </summary>
    private FreqWeight frequencyWeight = FreqWeight.Z;

    // Data inputs
    private Int16[,] pressureCpbInput;
    private Int16[,] intensityCpbInput;
    private bool[,] directionCpbInput;
    private bool[] syncInfoInput;
    private SIAveragerInOut siAveragerInputs;

    // Data outputs
    private SICalibrationInOut outputs;

    /// <summary>
    /// Together with running, gates all work in Compute; both must be true.
    /// </summary>
    private bool calibrationActive;
    /// <summary>
    /// Records which level window the last stability check accepted: true for calibratorLevel ±4
    /// dB, false for +16 to +24 dB. A change of window costs one LevelUnstable transition before
    /// LevelStable can follow.
    /// </summary>
    private bool useLowerLevelForTest;

    /// <summary>
    /// When false, every stability check reports LevelStable and the +20 dB upper-window
    /// compensation is never added.
    /// </summary>
    private bool automaticCalibration;
    /// <summary>
    /// Set by Start and Continue; cleared by Stop, Reset and BufferOverrun.
    /// </summary>
    private bool running;

    private FrontendBase frontend;

    private Int16[][] leq100msInput;
    /// <summary>
    /// Last raw 100 ms sample per channel in dB100; CheckForStableInputSignal shadows it with a
    /// local array and writes it through this.
    /// </summary>
    private Int16[] Leq;
    private int noOfInputSamplesPerSec = 10;
    /// <summary>
    /// Per-channel running statistics (count, sum, running average, squared deviations, standard
    /// deviation) for the sensitivity calibration, indexed 0 for channel 1 and 1 for channel 2.
    /// </summary>
    private int[] count;
    private int timingFactor = 1;
    private double[] leqSum, leqAverage, squaredSum, stdDeviation;
    /// <summary>
    /// Nominal calibrator level in dB, compared with the Leq samples after they are divided by 100.
    /// </summary>
    private double calibratorLevel;
    /// <summary>
    /// currentSensitivity is the value in use; calculatedSensitivity receives the result of a
    /// successful calibration.
    /// </summary>
    private double[] currentSensitivity, calculatedSensitivity;
    private double ambientTemperature;
    private int ambientPressure;
    /// <summary>
    /// Subtracted from the frontend's CalibrationIntensitydBCorrection wherever intensity values
    /// are shifted in dB100.
    /// </summary>
    private Int16 ambientCompensation;
    /// <summary>
    /// Passed to the 6 mm correction helpers for every spectrum and minimum-requirement curve.
    /// </summary>
    private double spacerSize;

    /// <summary>
    /// Set after phase-correction settings are pushed. While true, both update methods only poll
    /// syncInfoInput[0] and take no data.
    /// </summary>
    private bool waitSyncInfo;

    /// <summary>
    /// A private clone of the last AxisDescriptor command; it is also attached to the field-check
    /// limit parameter.
    /// </summary>
    private AxisDescriptor axisDescriptor;

    //Used for field check
    private Int16[] firstPassFieldCheckCpb;
    /// <summary>
    /// Holds the siAveragerInputs.intensityCpbZ array itself rather than a copy, so
    /// CalculateDifference sees later updates to that array.
    /// </summary>
    private Int16[] secondPassFieldCheckCpb;
    private bool[] excludedBands;
    /// <summary>
    /// Band with the highest first-pass level among the non-excluded bands; it is the only band
    /// that can be flagged.
    /// </summary>
    private int maxIndex;
    /// <summary>
    /// Written by CalculateDifference and read by StopHandler to choose between WrongDirection and
    /// LimitsExceeded.
    /// </summary>
    private bool fieldCheckWrongDirection;

    protected SICalibrationStateMachine calibrationStateMachine;
    /// <summary>
    /// Remembered so that a Stop output from the state machine can re-fire the start transition of
    /// the current mode.
    /// </summary>
    protected SICalibrationStateMachine.StateTransitions startTransition;
    /// <summary>
    /// Per-channel transducer family; Unknown turns a stable result outside the level-stable state
    /// into CalibOutOfRange.
    /// </summary>
    private FamilyEnum[] transducerFamily;
    protected ITemplateModelSupport model;
    private bool calibrationSuccess;
    #endregion

    #region Constructors / Destructors
    /// <summary>
    /// Arrays declared with initializers are allocated again here. The statistics arrays must exist
    /// before ResetCalibrationCountersAndSums is called, and Outputs is created last.
    /// </summary>
    public SICalibration(ITemplateModelSupport model, FrontendBase frontend)
    {
      this.model = model;
      this.frontend = frontend;

      // Initialize state-machine
      calibrationStateMachine = new SICalibrationStateMachine();
      // The only path from state-machine outputs to the work in this class; Dispose removes it
      // again.
      calibrationStateMachine.SICalibrationControl += this.UpdateCalibrationState;
      //Dependencies
      fullOctave = false;
      noBands = maxNoSpectralLines;
      aWeighting = SICalculation.aWeightingThirdOctave;

      // Resulting outputs
      Leq = new Int16[2];

      count = new int[2];
      leqSum = new double[2];
      leqAverage = new double[2];
       squaredSum = new double[2];
      stdDeviation = new double[2];
      currentSensitivity = new double[2];
      calculatedSensitivity = new double[2];

      // Phase Correction
      pressureCpb = new Int16[maxNoSpectralLines];
      intensityCpb = new Int16[maxNoSpectralLines * 2];
      pressureResidualIntensityIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
      pressureResidualIntensityIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];
      newPressureResidualIntensityIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
      newPressureResidualIntensityIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];

      pressureDoseCpbThirdOctaves = new double[maxNoSpectralLines];
      intensityDoseCpbThirdOctaves = new double[maxNoSpectralLines];

      // Nine octave bins: CalculateDoses writes bin i / 3, which reaches 8 for band 26.
      pressureDoseCpbOctaves = new double[9];
      intensityDoseCpbOctaves = new double[9];

      minPResIIndexSpectrum = new Int16[2 * maxNoSpectralLines];
      lastPResIIndexSpectrumThirdOctaves = new Int16[2 * maxNoSpectralLines];
      lastPResIIndexSpectrumOctaves = new Int16[2 * maxNoSpectralLines / 3];
      lastIEC61043ComplianceSpectrumThirdOctaves = new Int16[maxNoSpectralLines];
      lastIEC61043ComplianceSpectrumOctaves = new Int16[maxNoSpectralLines / 3];
      pressureResidualIntensityHFDoses = new double[maxNoSpectralLines];

      ResetCalibrationCountersAndSums();
      calibrationActive = false;
      running = false;

      useLowerLevelForTest = true;
      automaticCalibration = true;
      calibrationSuccess = false;

      noOfInputSamplesPerSec = 10;
      timingFactor = 1;

      // Default offset used until an AxisDescriptor command sets the real band indices.
      index50Hz = 1;

      transducerFamily = new FamilyEnum[2];
      transducerFamily[0] = transducerFamily[1] = FamilyEnum.Unknown;

      waitSyncInfo = false;

      firstPassFieldCheckCpb = new Int16[2 * noBands];

      outputs = new SICalibrationInOut(maxNoSpectralLines);
    }

    /// <summary>
    /// Finalization.
    /// </summary>
    ~SICalibration()
    {
      // Runs the same single unsubscription as Dispose.
      this.Dispose(false);
    }
    #endregion

    /// <summary>
    /// Dispatches frontend commands. Start and Continue enable work; Stop, Reset and BufferOverrun
    /// disable it; the listed no-op commands are ignored; any other command throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void CommandHandler(CommandType command, object data)
    {
      switch (command)
      {
        case CommandType.AxisDescriptor:
          axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
          // A Delta of 1 selects octave resolution; any other value is treated as third-octave.
          fullOctave = axisDescriptor.Delta == 1;
          if (fullOctave)
          {
            // Band numbers become array offsets by subtracting the axis first value; an octave
            // axis starting at 3 gives offsets 3, 5 and 9, and a third-octave axis starting at 14
            // gives 3, 11 and 22.
            index50Hz  = 6 - axisDescriptor.FirstValue;
            index315Hz = 8 - axisDescriptor.FirstValue;
            index4Khz = 12 - axisDescriptor.FirstValue;
            // The minimum curve is recomputed with the current spacerSize and is computed again at
            // each phase start, so a later SpacerSize change takes effect there.
            SetOctavesMinimumRequirementSpectrum();
          }
          else
          {
            index50Hz  = 17 - axisDescriptor.FirstValue;
            index315Hz = 25 - axisDescriptor.FirstValue;
            index4Khz  = 36 - axisDescriptor.FirstValue;
            SetThirdOctavesMinimumRequirementSpectrum();
          }
          noBands = axisDescriptor.Count;

          aWeighting = fullOctave ? SICalculation.aWeightingOctave : SICalculation.aWeightingThirdOctave;
          break;
        case CommandType.Continue:
          running = true;
          break;
        case CommandType.Start:
          running = true;
          break;
        case CommandType.Stop:  // called when settings are changing
          running = false;
          break;
        case CommandType.Reset:
          running = false;
          break;
        case CommandType.BufferOverrun:
          running = false;
          break;
        case CommandType.Compute:
          // data must be a boxed FrontendBase.Timers value; ticks from other timers are ignored.
          if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
          {
            Compute();
          }
          break;
        case CommandType.BackErase:
        case CommandType.None:
        case CommandType.ResetLogging:
        case CommandType.ResetPeriodReport:
        case CommandType.ResetTotalPeriod:
          break;
        default:
          throw new System.ArgumentOutOfRangeException("Calibration: Unknown command:" + command);
      }
    }

    #region Public methods
    /// <summary>
    /// Start calibration.
    /// </summary>
    public bool CalibrationActive
    {
      set
      {
        // All public accessors lock on this instance, as do StopHandler and Dispose; Compute and
        // the state-machine handler take no lock of their own.
        lock (this)
        {
          calibrationActive = value;
        }
      }
      get
      {
        lock (this)
        {
          return calibrationActive;
        }
      }
    }

    /// <summary>
    /// Write-only: true fires Run and false fires Stop, both while holding the lock on this
    /// instance.
    /// </summary>
    public bool AcousticCalibrationRunning
    {
      set
      {
        lock (this)
        {
          if (value)
          {
            calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Run);
          }
          else
          {
            calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Stop);
          }
        }
      }
    }

    public void ContinueCalibration()
    {
      lock (this)
      {
        // Fires the Continue transition under the instance lock.
        calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Continue);
      }
    }

    public void StopPhaseVerify()
    {
      lock (this)
      {
        // Ends a phase verification by firing CalibDone.
        calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.CalibDone);
      }
    }

    /// <summary>
    /// A nonzero argument selects the full phase calibration and zero selects verification only;
    /// the flag is stored before the transition fires.
    /// </summary>
    public void StartPhaseCalibration(int phaseCalib)
    {
      lock (this)
      {
        if (phaseCalib != 0)
        {
          completePhaseCalibration = true;
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PhaseCalib);
        }
        else
        {
          completePhaseCalibration = false;
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PhaseVerify);
        }
      }
    }

    /// <summary>
    /// Set/get mode for calibration.
    /// </summary>
    public bool AutomaticCalibration
    {
      set
      {
        lock (this)
        {
          automaticCalibration = value;
        }
      }
      get
      {
        lock (this)
        {
          return automaticCalibration;
        }
      }
    }

    public double CurrentSensitivityCh1
    {
      get
      {
        lock (this)
        {
          return currentSensitivity[0];
        }
      }
      set
      {
        lock (this)
        {
          currentSensitivity[0] = value;
        }
      }
    }

    public double CurrentSensitivityCh2
    {
      get
      {
        lock (this)
        {
          return currentSensitivity[1];
        }
      }
      set
      {
        lock (this)
        {
          currentSensitivity[1] = value;
        }
      }
    }

    public double CalibratorLevel
    {
      get
      {
        lock (this)
        {
          return calibratorLevel;
        }
      }
      set
      {
        lock (this)
        {
          calibratorLevel = value;
        }
      }
    }

    public double CalculatedSensitivityCh1
    {
      get
      {
        lock (this)
        {
          return calculatedSensitivity[0];
        }
      }
      set
      {
        lock (this)
        {
          calculatedSensitivity[0] = value;
        }
      }
    }

    public double CalculatedSensitivityCh2
    {
      get
      {
        lock (this)
        {
          return calculatedSensitivity[1];
        }
      }
      set
      {
        lock (this)
        {
          calculatedSensitivity[1] = value;
        }
      }
    }

    /// <summary>
    /// Maps GUI result strings to transitions. An empty string returns without publishing anything,
    /// and an unknown non-empty string fires nothing but still publishes the current state. Unlike
    /// most other public members, it takes no lock.
    /// </summary>
    public void SetCalibrationStateFromGUI(string transition)
    {
      if (transition == "")
      {
        return;
      }

      switch (transition)
      {
        case "UserReject":
        case "UserRejectPhase":
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.RejectedByUser);
          break;
        case "Failed":
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LimitsExceeded);
          break;
        case "Success":
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.WithinLimits);
          break;
        case "SuccessPhaseVerify":
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PhaseVerifyOk);
          break;
        case "SuccessPhaseCalib":
          calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PhaseCalibOk);
          break;
      }

      // Publishes the resulting state through SetValue, while UpdateCalibrationState writes the
      // same parameter through its Value setter.
      IParameter parameter = model.SystemParameters["CalibrationState"];

      parameter.SetValue(calibrationStateMachine.CurrentState);
    }

    public CalibrationState CurrentCalibrationState
    {
      get
      {
        lock (this)
        {
          return calibrationStateMachine.CurrentState;
        }
      }
    }

    public bool CalibrationSuccess
    {
      get
      {
        lock (this)
        {
          return calibrationSuccess;
        }
      }
      set
      {
        lock (this)
        {
          calibrationSuccess = value;
        }
      }
    }

    public FamilyEnum TransducerFamilyCh1
    {
      get
      {
        lock (this)
        {
          return transducerFamily[0];
        }
      }
      set
      {
        lock (this)
        {
          transducerFamily[0] = value;
        }
      }
    }

    public FamilyEnum TransducerFamilyCh2
    {
      get
      {
        lock (this)
        {
          return transducerFamily[1];
        }
      }
      set
      {
        lock (this)
        {
          transducerFamily[1] = value;
        }
      }
    }

    public FreqWeight FrequencyWeight
    {
      get
      {
        lock (this)
        {
          return frequencyWeight;
        }
      }
      set
      {
        lock (this)
        {
          frequencyWeight = value;
        }
      }
    }

    public PersistentDataCalibratorType CalibratorType
    {
      get
      {
        lock (this)
        {
          return calibratorType;
        }
      }
      set
      {
        lock (this)
        {
          calibratorType = value;
        }
      }
    }

    public double AmbientTemperature
    {
      get
      {
        lock (this)
        {
          return ambientTemperature;
        }
      }
      set
      {
        lock (this)
        {
          ambientTemperature = value;
        }
      }
    }

    public int AmbientPressure
    {
      get
      {
        lock (this)
        {
          return ambientPressure;
        }
      }
      set
      {
        lock (this)
        {
          ambientPressure = value;
        }
      }
    }

    public Int16 AmbientCompensation
    {
      get
      {
        lock (this)
        {
          return ambientCompensation;
        }
      }
      set
      {
        lock (this)
        {
          ambientCompensation = value;
        }
      }
    }

    public double SpacerSize
    {
      get
      {
        lock (this)
        {
          return spacerSize;
        }
      }
      set
      {
        lock (this)
        {
          spacerSize = value;
        }
      }
    }

    /// <summary>
    /// Read-only; reflects the last StartPhaseCalibration call.
    /// </summary>
    public bool CompletePhaseCalibration
    {
      get
      {
        lock (this)
        {
          return completePhaseCalibration;
        }
      }
    }

    /// <summary>
    /// The LF value as last read back from SettingsSI after a phase-correction stage.
    /// </summary>
    public double AcousticPhaseCorrectionLF
    {
      get
      {
        lock (this)
        {
          return acousticPhaseCorrectionLF;
        }
      }
    }

    public double AcousticPhaseCorrectionHF
    {
      get
      {
        lock (this)
        {
          return acousticPhaseCorrectionHF;
        }
      }
    }

    public Int16[] PressureResidualIntensityIndexSpectrumThirdOctaves
    {
      get
      {
        lock (this)
        {
          return pressureResidualIntensityIndexSpectrumThirdOctaves;
        }
      }
      // Replaces the array reference; GetLatestAndMinPressureResidualIntensityIndexSpectras reads
      // from it at the next phase start.
      set
      {
        lock (this)
        {
          pressureResidualIntensityIndexSpectrumThirdOctaves = value;
        }
      }
    }

    public Int16[] PressureResidualIntensityIndexSpectrumOctaves
    {
      get
      {
        lock (this)
        {
          return pressureResidualIntensityIndexSpectrumOctaves;
        }
      }
      set
      {
        lock (this)
        {
          pressureResidualIntensityIndexSpectrumOctaves = value;
        }
      }
    }

    public Int16[] NewPressureResidualIntensityIndexSpectrumThirdOctaves
    {
      get
      {
        lock (this)
        {
          return newPressureResidualIntensityIndexSpectrumThirdOctaves;
        }
      }
    }

    public Int16[] NewPressureResidualIntensityIndexSpectrumOctaves
    {
      get
      {
        lock (this)
        {
          return newPressureResidualIntensityIndexSpectrumOctaves;
        }
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Clears both channels' statistics and the success flag so that each new calibration stage
    /// starts from zero samples; the current and calculated sensitivities are left as they are.
    /// </summary>
    private void ResetCalibrationCountersAndSums()
    {
      count[0] = 0;
      count[1] = 0;
      leqSum[0] = 0.0;
      leqSum[1] = 0.0;
      leqAverage[0] = 0.0;
      leqAverage[1] = 0.0;
      squaredSum[0] = 0.0;
      squaredSum[1] = 0.0;
      stdDeviation[0] = 0.0;
      stdDeviation[1] = 0.0;
      calibrationSuccess = false;
    }

    //Phase Correction
    private void UpdatePhaseCorrectionPressureResidualIntensityIndex()
    {
      // While waiting for synchronization, no data is taken; the call that sees syncInfoInput[0]
      // true only clears the wait and the frontend flag.
      if (waitSyncInfo)
      {
        if (syncInfoInput[0])
        {
          waitSyncInfo = false;
          frontend.Settings.SyncInfo = false;
        }
      }
      else
      {
        // Stages 0 and 3 (and -1) return here without touching measNo.
        if (runNo != 1 && runNo != 2) return;
        // Reset the doses at start of a measurement run
        if (measNo == 0)
        {
          // At measNo 0 the per-band sums restart, so each run averages only its own 30 samples.
          for (int i = 0; i < noBands; ++i)
          {
            pDose[i] = 0.0;
            iDose[i] = 0.0;
          }
        }

        // Sum pressure and intensity over all bands to next pDose, iDose
        if ((runNo == 1 && measNo < maxMeasNo1) || (runNo == 2 && measNo < maxMeasNo2))
        {
          // Accumulates while measNo is 0 to 29, which is 30 samples per run.
          for (int i = 0; i < noBands; ++i)
          {
            double directionMultiplier = (directionCpbInput[0, i] ? -1.0 : 1.0);
            pDose[i] += DB100.FromdB100(pressureCpbInput[0, i]);
            // The intensity is shifted in dB100 by (CalibrationIntensitydBCorrection -
            // AmbientCompensation) before conversion; raw 6000 with 150 and 50 becomes 5900. The
            // Int16 cast wraps if the result leaves the 16-bit range.
            iDose[i] += DB100.FromdB100((Int16)(intensityCpbInput[0, i] - (((FrontendSI)frontend).CalibrationIntensitydBCorrection - AmbientCompensation))) * directionMultiplier;
          }
        }

        // Calculate phase corrctions
        if ((runNo == 1 && measNo == (maxMeasNo1 - 1)) || (runNo == 2 && measNo == (maxMeasNo2 - 1)))
        {
          // Runs on the 30th accumulation step. A band with zero pressure sum produces an infinite
          // or NaN ratio.
          for (int i = 0; i < noBands; ++i)
          {
            iPDose[i] = iDose[i] / pDose[i];
          }

          // The LF step is the 50 Hz band's intensity-to-pressure ratio scaled by a fixed factor.
          deltaKLF = 150.7995341801 * iPDose[0 + index50Hz];

          double maxPhase = iPDose[0 + index315Hz];
          double minPhase = maxPhase;

          // Scans from the band after index315Hz up to, but not including, index4Khz; for a
          // third-octave axis starting at 14 that is offsets 12 to 21, with offset 11 taken as the
          // starting minimum and maximum.
          for (int i = 0 + index315Hz + 1; i < 0 + index4Khz; ++i)
          {
            if (iPDose[i] < minPhase)
            {
              minPhase = iPDose[i];
            }

            if (iPDose[i] > maxPhase)
            {
              maxPhase = iPDose[i];
            }
          }

          // The HF step is the negated, rounded, scaled sum of the extreme ratios, so a symmetric
          // spread around zero gives a step of 0.
          deltaKHF = -Math.Round(734703.408211667 * (maxPhase + minPhase));
        }

        // After the run measNo reaches 30, the value CalculateAcousticPhaseCorrection waits for,
        // and then keeps counting.
        ++measNo;
      }
    }

    /// <summary>
    /// Advances the phase-correction sequence by runNo. Stage 0 zeroes the acoustic LF and HF
    /// corrections; stages 1 and 2 each add deltaKLF and deltaKHF once measNo equals 30. Every
    /// stage writes to SettingsSI, blocks for 2000 ms, then raises SyncInfo and sets waitSyncInfo;
    /// stage 2 fires CalibDone and sets runNo to 3, after which no case matches.
    /// </summary>
    private void CalculateAcousticPhaseCorrection()
    {
      switch (runNo)
      {
        case 0:
          {
            // The LF total starts as the electric correction alone.
            totalPhaseCorrectionLF = ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;

            acousticPhaseCorrectionLF = 0.0;
            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");

            ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF = acousticPhaseCorrectionLF;
            // Reading the value back makes later arithmetic use whatever the settings object
            // stored.
            acousticPhaseCorrectionLF = ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF;
            // Rebuilds the total from the stored acoustic part plus the electric part.
            totalPhaseCorrectionLF = acousticPhaseCorrectionLF + ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;

            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");

            acousticPhaseCorrectionHF = 0.0;

            ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionHF = acousticPhaseCorrectionHF;

            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionHF " + acousticPhaseCorrectionHF + "\r\n");

            // Synkronisera instr med CalibrationParameters
            System.Threading.Thread.Sleep(2000);
            // From here until syncInfoInput[0] turns true, the update methods only wait.
            frontend.Settings.SyncInfo = true;
            waitSyncInfo = true;

            // Run 1 starts from measNo 0, and Reset clears the spectra and elapsedTime.
            runNo = 1;
            measNo = 0;
            Reset();
            break;
          }
        case 1:
          {
            // Acts only on a call made while measNo is exactly 30.
            if (measNo == maxMeasNo1)
            {
              // Example: a total of 2.0, deltaKLF 0.5 and electric 1.2 give a total of 2.5 and an
              // acoustic LF of 1.3.
              totalPhaseCorrectionLF += deltaKLF;
              acousticPhaseCorrectionLF = totalPhaseCorrectionLF - ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");

              // Update Settings before next run.
              ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF = acousticPhaseCorrectionLF;
              acousticPhaseCorrectionLF = ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF;
              totalPhaseCorrectionLF = acousticPhaseCorrectionLF + ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;

              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");


              // The HF correction accumulates directly, without an electric part.
              acousticPhaseCorrectionHF += deltaKHF;

              ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionHF = acousticPhaseCorrectionHF;
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionHF " + acousticPhaseCorrectionHF + "\r\n");


              // Synchronize instrument and GUI
              System.Threading.Thread.Sleep(2000);
              frontend.Settings.SyncInfo = true;
              waitSyncInfo = true;

              // Start next level of verification.
              runNo = 2;
              measNo = 0;
              Reset();
            }
            break;
          }
        case 2:
          {
            // Same closing steps as run 1, after which the sequence ends.
            if (measNo == maxMeasNo2)
            {
              totalPhaseCorrectionLF += deltaKLF;
              acousticPhaseCorrectionLF = totalPhaseCorrectionLF - ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");

              // Update Settings.
              ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF = acousticPhaseCorrectionLF;
              acousticPhaseCorrectionLF = ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF;
              totalPhaseCorrectionLF = acousticPhaseCorrectionLF + ((SettingsSI)frontend.Settings).ElectricPhaseCorrection;

              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "totalPhaseCorrectionLF " + totalPhaseCorrectionLF + "\r\n");
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionLF " + acousticPhaseCorrectionLF + "\r\n");

              acousticPhaseCorrectionHF += deltaKHF;

              ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionHF = acousticPhaseCorrectionHF;
              PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss.ff") + " " + "acousticPhaseCorrectionHF " + acousticPhaseCorrectionHF + "\r\n");

              // Synkronisera instr med CalibrationParameters
              System.Threading.Thread.Sleep(2000);
              frontend.Settings.SyncInfo = true;
              waitSyncInfo = true;

              // End of whole run.
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.CalibDone);

              // Stage 3 makes both this method and the accumulation method inactive until
              // StartPhaseCorrectionMeas sets runNo to 0.
              runNo = 3;
            }
            break;
          }
      }
    }

    // Current Phase Compensation & Pressure Residual Intensity Index
    public void Reset()
    {
      // Value halves are set to Int16.MinValue and status halves to 0 until the next average is
      // computed.
      for (int i = 0; i < noBands; ++i)
      {
        outputs.PResIIndexSpectrumThirdOctaves[i] = -32768;//Int16.MinValue;
        outputs.PResIIndexSpectrumThirdOctaves[i + noBands] = 0;
        pressureDoseCpbThirdOctaves[i] = 0.0;
        intensityDoseCpbThirdOctaves[i] = 0.0;
        pressureResidualIntensityHFDoses[i] = 0.0;
      }

      // Octave range uses integer division: 27 bands give 9 octave bins.
      for (int i = 0; i < noBands / 3; ++i)
      {
        outputs.PResIIndexSpectrumOctaves[i] = -32768;//Int16.MinValue;
        outputs.PResIIndexSpectrumOctaves[i + noBands / 3] = 0;
        pressureDoseCpbOctaves[i] = 0.0;
        intensityDoseCpbOctaves[i] = 0.0;
      }

      // Restarts the averaging divisor.
      elapsedTime = 0;
    }

    /// <summary>
    /// Builds the "last" spectrum for the active resolution from the stored index spectrum: values
    /// shifted by (correction - compensation), status copied, then converted from the 6 mm
    /// reference for spacerSize. It publishes LastPResIIndexCPB, refreshes and publishes
    /// MinPResIIndexCPB, and flags each band lying below the minimum with 0x4000 in
    /// LastIECComplianceStatusCPB.
    /// </summary>
    private void GetLatestAndMinPressureResidualIntensityIndexSpectras()
    {
      // Delta and limits in last phase compensation spectra
      
      // Set to max/min
      if (fullOctave)
      {
        // Pre-fill of value, status and compliance entries; the copy loop below overwrites the
        // first two for every band.
        for (int i = 0; i < noBands; ++i)
        {
          lastPResIIndexSpectrumOctaves[i           ] = -32768;//Int16.MinValue;
          lastPResIIndexSpectrumOctaves[i + noBands ] = 0;
          lastIEC61043ComplianceSpectrumOctaves[i   ] = 0;
        }
      }
      else
      {
        for (int i = 0; i < noBands; ++i)
        {
          lastPResIIndexSpectrumThirdOctaves[i        ] = -32768;//Int16.MinValue;
          lastPResIIndexSpectrumThirdOctaves[i + noBands] = 0;
          lastIEC61043ComplianceSpectrumThirdOctaves[i] = 0;
        }
      }

      // Copy value 
      for (int i = 0; i < noBands; ++i)
      {
        if (fullOctave)
        {
          // Adds back the offset that SaveSpectras subtracts, so a saved spectrum round-trips: a
          // stored 800 with correction 150 and compensation 50 gives 900.
          lastPResIIndexSpectrumOctaves[i          ] = (Int16)(pressureResidualIntensityIndexSpectrumOctaves[i] + (((FrontendSI)frontend).CalibrationIntensitydBCorrection - AmbientCompensation));
          lastPResIIndexSpectrumOctaves[i + noBands] = pressureResidualIntensityIndexSpectrumOctaves[i + noBands];
        }
        else
        {
          lastPResIIndexSpectrumThirdOctaves[i          ] = (Int16)(pressureResidualIntensityIndexSpectrumThirdOctaves[i] + (((FrontendSI)frontend).CalibrationIntensitydBCorrection - AmbientCompensation));
          lastPResIIndexSpectrumThirdOctaves[i + noBands] = pressureResidualIntensityIndexSpectrumThirdOctaves[i + noBands];
        }
      }

      if (fullOctave)
      {
        // The correction returns an array that replaces the field.
        lastPResIIndexSpectrumOctaves = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
          (Int16[])lastPResIIndexSpectrumOctaves,
          spacerSize);

        model.OutputParameters["LastPResIIndexCPB"].Value = (Int16[])lastPResIIndexSpectrumOctaves;
      }
      else
      {
        lastPResIIndexSpectrumThirdOctaves = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
          (Int16[])lastPResIIndexSpectrumThirdOctaves,
          spacerSize);

        model.OutputParameters["LastPResIIndexCPB"].Value = (Int16[])lastPResIIndexSpectrumThirdOctaves;
      }

      // Set min
      if (fullOctave)
      {
        // Refreshes the minimum curve so that the comparison below uses the current spacerSize.
        SetOctavesMinimumRequirementSpectrum();
      }
      else
      {
        SetThirdOctavesMinimumRequirementSpectrum();
      }

      model.OutputParameters["MinPResIIndexCPB"].Value = (Int16[])minPResIIndexSpectrum;

      if (fullOctave)
      {
        for (int i = 0; i < noBands; ++i)
        {
          if (lastPResIIndexSpectrumOctaves[i] < minPResIIndexSpectrum[i])
          {
            // Band below the minimum requirement.
            lastIEC61043ComplianceSpectrumOctaves[i] = 0x4000;
          }
          else
          {
            lastIEC61043ComplianceSpectrumOctaves[i] = 0;
          }
        }

        model.OutputParameters["LastIECComplianceStatusCPB"].Value = (Int16[])lastIEC61043ComplianceSpectrumOctaves;
      }
      else
      {
        for (int i = 0; i < noBands; ++i)
        {
          if (lastPResIIndexSpectrumThirdOctaves[i] < minPResIIndexSpectrum[i])
          {
            lastIEC61043ComplianceSpectrumThirdOctaves[i] = 0x4000;
          }
          else
          {
            lastIEC61043ComplianceSpectrumThirdOctaves[i] = 0;
          }
        }

        model.OutputParameters["LastIECComplianceStatusCPB"].Value = (Int16[])lastIEC61043ComplianceSpectrumThirdOctaves;
      }
    }

    /// <summary>
    /// Starts the phase-correction sequence: clears the averages, refreshes the last and minimum
    /// spectra, sets runNo to 0 so that the next CalculatePhaseCorrection output runs stage 0,
    /// selects the graphs and marks PResIIndexCPB undefined. measNo is reset later, in stage 0.
    /// </summary>
    private void StartPhaseCorrectionMeas()
    {
      Reset();
      GetLatestAndMinPressureResidualIntensityIndexSpectras();
      runNo = 0;
      model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "PResIIndexCPB";
      model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "MinPResIIndexCPB";
      model.OutputParameters["PResIIndexCPB"].Undefined = true; // Set graph flag to "undefined"
    }

    /// <summary>
    /// Same preparation as StartPhaseCorrectionMeas but leaves runNo unchanged, so no
    /// phase-correction stage is started from here.
    /// </summary>
    private void StartCompensationSpectrumMeas()
    {
      Reset();
      // Delta and limits in last phase compensation spectra
      GetLatestAndMinPressureResidualIntensityIndexSpectras();

      // Graph update flag for SI Calibration Graph
      model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "PResIIndexCPB";
      model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "MinPResIIndexCPB";
      model.OutputParameters["PResIIndexCPB"].Undefined = true; // Set graph flag to "undefined"
    }

    /// <summary>
    /// Adds one linear sample per band. Intensity is signed by direction, and octave bins collect
    /// third-octave bands three at a time (bands 0–2 go to bin 0, 3–5 to bin 1). No correction
    /// offset is applied here.
    /// </summary>
    private void CalculateDoses()
    {
      for (int i = 0; i < noBands; ++i)
      {
        double dblPCpb = DB100.FromdB100(pressureCpbInput[0, i]);
        double dblICpb = (directionCpbInput[0, i] ? -1 : 1) * DB100.FromdB100(intensityCpbInput[0, i]);
        pressureDoseCpbThirdOctaves[i] += dblPCpb;
        pressureDoseCpbOctaves[i / 3] += dblPCpb;
        intensityDoseCpbThirdOctaves[i] += dblICpb;
        intensityDoseCpbOctaves[i / 3] += dblICpb;
      }
    }

    /// <summary>
    /// Converts the averaged doses to dB100 and subtracts: pressure-residual index = pressure
    /// average minus the magnitude of the intensity average, e.g. 9000 − 8200 = 800. Status gets
    /// 0x1000 when the net intensity dose is negative. Both resolutions are computed, but only the
    /// active one is checked against the minimum.
    /// </summary>
    private void CalculatePressureResidualIntensitySpectras()
    {
      // The last two bands are not computed from doses.
      for (int i = 0; i < noBands - 2; ++i)
      {
        Int16 pDoseCpbThirdOctavesAvg = DB100.TodB100(pressureDoseCpbThirdOctaves[i] / elapsedTime);
        Int16 iDoseCpbThirdOctavesAvg = DB100.TodB100(Math.Abs(intensityDoseCpbThirdOctaves[i]) / elapsedTime);

        outputs.PResIIndexSpectrumThirdOctaves[i] = (Int16)(pDoseCpbThirdOctavesAvg - iDoseCpbThirdOctavesAvg);
        outputs.PResIIndexSpectrumThirdOctaves[i + noBands] = (Int16)(intensityDoseCpbThirdOctaves[i] >= 0 ? 0x00 : 0x1000);
      }
      // With 27 bands, bands 25 and 26 copy the value and status of band 24.
      outputs.PResIIndexSpectrumThirdOctaves[noBands - 2                ] = outputs.PResIIndexSpectrumThirdOctaves[noBands - 3];
      outputs.PResIIndexSpectrumThirdOctaves[noBands - 1                ] = outputs.PResIIndexSpectrumThirdOctaves[noBands - 3];
      outputs.PResIIndexSpectrumThirdOctaves[2 * noBands - 2] = outputs.PResIIndexSpectrumThirdOctaves[2 * noBands - 3];
      outputs.PResIIndexSpectrumThirdOctaves[2 * noBands - 1] = outputs.PResIIndexSpectrumThirdOctaves[2 * noBands - 3];

      // The spectrum is converted from the 6 mm reference for the current spacer before the
      // compliance check.
      outputs.PResIIndexSpectrumThirdOctaves = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
        (Int16[])outputs.PResIIndexSpectrumThirdOctaves,
        spacerSize);

      for (int i = 0; i < noBands / 3; ++i)
      {
        Int16 pDoseCpbOctavesAvg = DB100.TodB100(pressureDoseCpbOctaves[i] / elapsedTime);
        Int16 iDoseCpbOctavesAvg = DB100.TodB100(Math.Abs(intensityDoseCpbOctaves[i]) / elapsedTime);
        outputs.PResIIndexSpectrumOctaves[i] = (Int16)(pDoseCpbOctavesAvg - iDoseCpbOctavesAvg);
        outputs.PResIIndexSpectrumOctaves[i + noBands / 3] = (Int16)(intensityDoseCpbOctaves[i] >= 0 ? 0x00 : 0x1000);
      }

      outputs.PResIIndexSpectrumOctaves = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
        (Int16[])outputs.PResIIndexSpectrumOctaves,
        spacerSize);

      // Compliance uses the active resolution only: 0x4000 marks a band below the minimum
      // requirement.
      if (fullOctave)
      {
        for (int i = 0; i < noBands / 3; ++i)
        {
          if (outputs.PResIIndexSpectrumOctaves[i] < minPResIIndexSpectrum[i])
          {
            outputs.IECComplianceStatus[i] = 0x4000;
          }
          else
          {
            outputs.IECComplianceStatus[i] = 0;
          }
        }
      }
      else
      {
        for (int i = 0; i < noBands; ++i)
        {
          if (outputs.PResIIndexSpectrumThirdOctaves[i] < minPResIIndexSpectrum[i])
          {
            outputs.IECComplianceStatus[i] = 0x4000;
          }
          else
          {
            outputs.IECComplianceStatus[i] = 0;
          }
        }
      }
    }

    /// <summary>
    /// Outside the synchronization wait, each call adds one sample: elapsedTime first, then the
    /// doses, then the recomputed spectra.
    /// </summary>
    private void UpdatePressureResidualIntensityIndex()
    {
      if (waitSyncInfo)
      {
        if (syncInfoInput[0])
        {
          waitSyncInfo = false;
          frontend.Settings.SyncInfo = false;
        }
      }
      else
      {
        ++elapsedTime;
        CalculateDoses();
        CalculatePressureResidualIntensitySpectras();
      }
    }

    /// <summary>
    /// Converts the current output spectra into the New* spectra for both resolutions: subtracts
    /// the (correction - compensation) offset, keeps status, then converts to the 6 mm reference.
    /// This is the inverse of the conversion in
    /// GetLatestAndMinPressureResidualIntensityIndexSpectras.
    /// </summary>
    private void SaveSpectras()
    {
      for (int i = 0; i < noBands; ++i)
      {
        newPressureResidualIntensityIndexSpectrumThirdOctaves[i         ] = (Int16)(outputs.PResIIndexSpectrumThirdOctaves[i                ] - (((FrontendSI)frontend).CalibrationIntensitydBCorrection - AmbientCompensation));
        newPressureResidualIntensityIndexSpectrumThirdOctaves[i + noBands] = outputs.PResIIndexSpectrumThirdOctaves[i + noBands];
      }
      newPressureResidualIntensityIndexSpectrumThirdOctaves = PersistentDataMicrophonePartTransducer.CorrectionTo6mm(
        (Int16[])newPressureResidualIntensityIndexSpectrumThirdOctaves,
        spacerSize);

      for (int i = 0; i < noBands / 3; ++i)
      {
        newPressureResidualIntensityIndexSpectrumOctaves[i              ] = (Int16)(outputs.PResIIndexSpectrumOctaves[i                  ] - (((FrontendSI)frontend).CalibrationIntensitydBCorrection - AmbientCompensation));
        newPressureResidualIntensityIndexSpectrumOctaves[i + noBands / 3] = outputs.PResIIndexSpectrumOctaves[i + noBands / 3];
      }
      newPressureResidualIntensityIndexSpectrumOctaves = PersistentDataMicrophonePartTransducer.CorrectionTo6mm(
        (Int16[])newPressureResidualIntensityIndexSpectrumOctaves,
        spacerSize);
    }

    /// <summary>
    /// Minimum curve from the fixed 6 mm octave table adjusted for spacerSize; the field gets a new
    /// array each call.
    /// </summary>
    public void SetOctavesMinimumRequirementSpectrum()
    {
      minPResIIndexSpectrum = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
        PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexOctaves6mm,
        spacerSize);
    }

    /// <summary>
    /// Third-octave counterpart of the method above.
    /// </summary>
    public void SetThirdOctavesMinimumRequirementSpectrum()
    {
      minPResIIndexSpectrum = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm(
        PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexThirdOctave6mm,
        spacerSize);
    }

    /// <summary>
    /// Averages the tick's samples per channel in dB, then, in automatic mode, accepts a level in
    /// the lower window (calibratorLevel ±4 dB) or the upper window (+16 to +24 dB). With 94 dB
    /// these are 90–98 and 110–118; both channels together use windows shifted by +3 dB (93–101 and
    /// 113–121). Levels between windows are unstable, and switching windows yields one
    /// LevelUnstable first.
    /// </summary>
    private void CheckForStableInputSignal(ChannelUsed channel)
    {
      // This local array holds the averages, while this.Leq keeps the last raw sample.
      double[] Leq = new double[2];

      Leq[0] = Leq[1] = 0.0;

      int i;

      for (i = 0; i < noOfInputSamplesPerSec; ++i)
      {
        this.Leq[0] = leq100msInput[0][i * 4 + (int)FrequencyWeight];
        this.Leq[1] = leq100msInput[1][i * 4 + (int)FrequencyWeight];

        Leq[0] += this.Leq[0] / 100.0;
        Leq[1] += this.Leq[1] / 100.0;
      }

      // With zero samples per second the averages become NaN, every window test fails, and the
      // result is LevelUnstable.
      Leq[0] /= noOfInputSamplesPerSec;
      Leq[1] /= noOfInputSamplesPerSec;

      if (automaticCalibration)
      {
        switch (channel)
        {

          case ChannelUsed.Channel1:
            if (Leq[0] >= calibratorLevel - 4.0 && Leq[0] <= calibratorLevel + 4.0)
            {
              if (useLowerLevelForTest)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = true;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else if (Leq[0] >= calibratorLevel + 16.0 && Leq[0] <= calibratorLevel + 24.0)
            {
              if (useLowerLevelForTest == false)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = false;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else
            {
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
            }
            break;

          case ChannelUsed.Channel2:
            if (Leq[1] >= calibratorLevel - 4.0 && Leq[1] <= calibratorLevel + 4.0)
            {
              if (useLowerLevelForTest == true)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = true;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else if (Leq[1] >= calibratorLevel + 16.0 && Leq[1] <= calibratorLevel + 24.0)
            {
              if (useLowerLevelForTest == false)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = false;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else
            {
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
            }
            break;

          case ChannelUsed.BothChannels:
            if (Leq[0] >= calibratorLevel + 3.0 - 4.0 && Leq[0] <= calibratorLevel + 3.0 + 4.0 &&
                Leq[1] >= calibratorLevel + 3.0 - 4.0 && Leq[1] <= calibratorLevel + 3.0 + 4.0)
            {
              if (useLowerLevelForTest == true)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = true;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else if (Leq[0] >= calibratorLevel + 3.0 + 16.0 && Leq[0] <= calibratorLevel + 3.0 + 24.0 &&
                     Leq[1] >= calibratorLevel + 3.0 + 16.0 && Leq[1] <= calibratorLevel + 3.0 + 24.0)
            {
              if (useLowerLevelForTest == false)
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
              }
              else
              {
                useLowerLevelForTest = false;
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
              }
            }
            else
            {
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelUnstable);
            }
            break;
        }
      }
      else
      {
        // Manual mode accepts any level.
        calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LevelStable);
      }
    }
    /// <summary>
    /// Evaluates one channel once at least samples * 5 * timingFactor values (50 by default) have
    /// been gathered. The standard deviation is sqrt(squaredSum / (count - 1)) and must be below
    /// 0.1 dB. In the level-stable state the sensitivity becomes current + (calibrator - average);
    /// for Type4231 in automatic mode after the upper window, 20 dB is added, so current −26 with
    /// average 113.6 at 94 dB gives −26 − 19.6 + 20 = −25.6.
    /// </summary>
    private SICalibrationStateMachine.StateTransitions EvaluateCalibrationChannelResult(TChannels channel)
    {
      SICalibrationStateMachine.StateTransitions stateMachineTransition = SICalibrationStateMachine.StateTransitions.NoTransition;
      if (count[(int)channel] >= noOfInputSamplesPerSec * 5 * timingFactor)
      {
        stdDeviation[(int)channel] = System.Math.Sqrt(squaredSum[(int)channel] / (count[(int)channel] - 1));
        if (stdDeviation[(int)channel] < 0.1)
        {
          if (calibrationStateMachine.IsInLevelStableState)
          {
            switch (calibratorType)
            {
              case PersistentDataCalibratorType.Type4231:
                calculatedSensitivity[(int)channel] = currentSensitivity[(int)channel] + (calibratorLevel - leqAverage[(int)channel]);
                // When the upper window (calibrator +16 to +24 dB) was used, 20 dB is added.
                if (automaticCalibration == true && useLowerLevelForTest == false)
                {
                  calculatedSensitivity[(int)channel] += 20.0;
                }
                break;
              // Custom adds no upper-window compensation.
              case PersistentDataCalibratorType.Custom:
                calculatedSensitivity[(int)channel] = currentSensitivity[(int)channel] + (calibratorLevel - leqAverage[(int)channel]);
                break;
            }
            // Success is set for any calibrator type once the level-stable state is reached.
            calibrationSuccess = true;

            stateMachineTransition = SICalibrationStateMachine.StateTransitions.CalibDone;
          }
          else
          {
            // A stable reading outside the level-stable state ends in CalibOutOfRange when the
            // family is Unknown, otherwise in LevelUnstable.
            if (transducerFamily[(int)channel] == FamilyEnum.Unknown)
            {
              stateMachineTransition = SICalibrationStateMachine.StateTransitions.CalibOutOfRange;
            }
            else
            {
              stateMachineTransition = SICalibrationStateMachine.StateTransitions.LevelUnstable;
            }
          }
        }
        else
        {
          stateMachineTransition = SICalibrationStateMachine.StateTransitions.LevelUnstable;
        }
      }
      return stateMachineTransition;
    }


    /// <summary>
    /// Two-channel version: both counts must reach the threshold and both deviations must be below
    /// 0.1 dB. Type3541 and Type4297 compute each channel independently, while Type4231 ties the
    /// channels together; a calibrator type without a case keeps the previous calculated values but
    /// still reports success.
    /// </summary>
    private SICalibrationStateMachine.StateTransitions EvaluateCalibrationChannelsResult()
    {
      SICalibrationStateMachine.StateTransitions stateMachineTransition = SICalibrationStateMachine.StateTransitions.NoTransition;
      if (count[0] >= noOfInputSamplesPerSec * 5 * timingFactor &&
          count[1] >= noOfInputSamplesPerSec * 5 * timingFactor)
      {
        stdDeviation[0] = System.Math.Sqrt(squaredSum[0] / (count[0] - 1));
        stdDeviation[1] = System.Math.Sqrt(squaredSum[1] / (count[1] - 1));

        if (stdDeviation[0] < 0.1 &&
            stdDeviation[1] < 0.1)
        {
          if (calibrationStateMachine.IsInLevelStableState)
          {
            switch (calibratorType)
            {
              case PersistentDataCalibratorType.Type3541:
                calculatedSensitivity[0] = currentSensitivity[0] + (calibratorLevel - leqAverage[0]);
                calculatedSensitivity[1] = currentSensitivity[1] + (calibratorLevel - leqAverage[1]);
                break;
              case PersistentDataCalibratorType.Type4231:
                // If drop in sensitivity then differences in level are +ve
                // For a deduction in channel 2 sensitivity (+ve diff) 
                //   - add the difference, then subtract
                double o = calculatedSensitivity[1];
                //Calculated value is still circulating in the other parts. Toggling can take place in the meanwhile.
                calculatedSensitivity[1] = currentSensitivity[1] + (calibratorLevel - leqAverage[1]);
                // diff is the shift of channel 2 against its previous calculated value. Adding it
                // to channel 1 and then to channel 2 leaves channel 2 equal to that previous
                // value; e.g. previous −26.0 and new −28.5 give diff 2.5, so channel 1's −28.8
                // becomes −26.3.
                double diff = o - calculatedSensitivity[1];

                // To find ch1 sensitivity add it to the channel 2 sensitivity.
                // If this is a deduction its level will drop as we are now operating
                // with less than the correct input and we need to incr the sensitivity.
                calculatedSensitivity[0] = currentSensitivity[0] + (calibratorLevel - leqAverage[0]) + diff;
                calculatedSensitivity[1] += diff;

                // Same +20 dB upper-window compensation as the single-channel case, applied to
                // both channels.
                if (automaticCalibration == true && useLowerLevelForTest == false)
                {
                  calculatedSensitivity[0] += 20.0;
                  calculatedSensitivity[1] += 20.0;
                }
                break;
              case PersistentDataCalibratorType.Type4297:
                calculatedSensitivity[0] = currentSensitivity[0] + (calibratorLevel - leqAverage[0]);
                calculatedSensitivity[1] = currentSensitivity[1] + (calibratorLevel - leqAverage[1]);
                break;
            }
            calibrationSuccess = true;

            stateMachineTransition = SICalibrationStateMachine.StateTransitions.CalibDone;
          }
          else
          {
            if ((transducerFamily[0] == FamilyEnum.Unknown) || (transducerFamily[1] == FamilyEnum.Unknown))
            {
              stateMachineTransition = SICalibrationStateMachine.StateTransitions.CalibOutOfRange;
            }
            else
            {
              stateMachineTransition = SICalibrationStateMachine.StateTransitions.LevelUnstable;
            }
          }
        }
        else
        {
          stateMachineTransition = SICalibrationStateMachine.StateTransitions.LevelUnstable;
        }
      }
      return stateMachineTransition;
    }

    /// <summary>
    /// Adds each sample of the tick to the selected channels' statistics, then evaluates and fires
    /// the result transition, NoTransition included. squaredSum adds the squared distance to the
    /// running average at that moment: samples 94.0 and 94.2 give averages 94.0 and 94.1 and
    /// squaredSum 0 + 0.01.
    /// </summary>
    private void CalculateResultingLeqAndDeviation(ChannelUsed channel)
    {
      for (int i = 0; i < noOfInputSamplesPerSec; ++i)
      {
        // Sum only individual channel data depending on the option
        if (channel == ChannelUsed.Channel1 || channel == ChannelUsed.BothChannels)
        {
          this.Leq[0] = leq100msInput[0][i * 4 + (int)FrequencyWeight];
          double leq0 = this.Leq[0] / 100.0;
          ++count[0];
          leqSum[0] += leq0;
          leqAverage[0] = leqSum[0] / (double)count[0];
          squaredSum[0] = squaredSum[0] + (leq0 - leqAverage[0]) * (leq0 - leqAverage[0]);
        }

        if (channel == ChannelUsed.Channel2 || channel == ChannelUsed.BothChannels)
        {
          this.Leq[1] = leq100msInput[1][i * 4 + (int)FrequencyWeight];
          double leq1 = this.Leq[1] / 100.0;
          ++count[1];
          leqSum[1] += leq1;
          leqAverage[1] = leqSum[1] / (double)count[1];
          squaredSum[1] = squaredSum[1] + (leq1 - leqAverage[1]) * (leq1 - leqAverage[1]);
        }
      }

      SICalibrationStateMachine.StateTransitions stateMachineTransition = SICalibrationStateMachine.StateTransitions.NoTransition;
      switch (channel)
      {
        case ChannelUsed.Channel1:

          stateMachineTransition = EvaluateCalibrationChannelResult(TChannels.Ch1);
          calibrationStateMachine.DoTransition((int)stateMachineTransition);
          break;

        case ChannelUsed.Channel2:

          stateMachineTransition = EvaluateCalibrationChannelResult(TChannels.Ch2);
          calibrationStateMachine.DoTransition((int)stateMachineTransition);
          break;
        case ChannelUsed.BothChannels:
          stateMachineTransition = EvaluateCalibrationChannelsResult();
          calibrationStateMachine.DoTransition((int)stateMachineTransition);
          break;
      }
    }

    /// <summary>
    /// Per-tick driver: Update runs the stability or update work and Calculate runs the statistics
    /// work, through whichever outputs the current state produces. In SecondPassFieldCheck the
    /// difference spectrum is recomputed on every tick.
    /// </summary>
    private void Compute()
    {
      if (calibrationActive && running)
      {
        this.calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Update);
        this.calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Calculate);


        if (this.calibrationStateMachine.CurrentState==CalibrationState.SecondPassFieldCheck)// Recalculate difference
        {
          CalculateDifference();
        }
      }
    }
    #endregion

    #region event handlers
    /// <summary>
    /// Dispatches state outputs to the work methods and always publishes the resulting state
    /// afterwards.
    /// </summary>
    protected void UpdateCalibrationState(object o, SICalibrationStateMachine.TransitionArgs args)
    {
      switch (args.stateOutputs)
      {
        case SICalibrationStateMachine.StateOutputs.Stop:
          // A Stop output re-fires the remembered start transition, returning to the start of the
          // current mode.
          calibrationStateMachine.DoTransition(this.startTransition);
          break;

        case SICalibrationStateMachine.StateOutputs.StartWith4231Calibrator:
        case SICalibrationStateMachine.StateOutputs.StartWith3541Calibrator:
        case SICalibrationStateMachine.StateOutputs.StartWith4297Calibrator:
        case SICalibrationStateMachine.StateOutputs.StartWithCustomCalibrator:
        case SICalibrationStateMachine.StateOutputs.StableLevel:
        case SICalibrationStateMachine.StateOutputs.UnstableLevel:
        case SICalibrationStateMachine.StateOutputs.CalibDone:
        case SICalibrationStateMachine.StateOutputs.CalibOutOfRange:
        case SICalibrationStateMachine.StateOutputs.Continue4231:
        case SICalibrationStateMachine.StateOutputs.ContinueCustom:
          // Each of these outputs starts the statistics from zero.
          ResetCalibrationCountersAndSums();
          break;

        case SICalibrationStateMachine.StateOutputs.UpdateCh1:
          CheckForStableInputSignal(ChannelUsed.Channel1);
          break;

        case SICalibrationStateMachine.StateOutputs.UpdateCh2:
          CheckForStableInputSignal(ChannelUsed.Channel2);
          break;

        case SICalibrationStateMachine.StateOutputs.UpdateCh1Ch2:
          CheckForStableInputSignal(ChannelUsed.BothChannels);
          break;

        case SICalibrationStateMachine.StateOutputs.CalculateCh1:
          CalculateResultingLeqAndDeviation(ChannelUsed.Channel1);
          break;

        case SICalibrationStateMachine.StateOutputs.CalculateCh2:
          CalculateResultingLeqAndDeviation(ChannelUsed.Channel2);
          break;

        case SICalibrationStateMachine.StateOutputs.CalculateCh1Ch2:
          CalculateResultingLeqAndDeviation(ChannelUsed.BothChannels);
          break;

        case SICalibrationStateMachine.StateOutputs.InitPhaseCalib:
          InitPhaseCalib();
          break;

        case SICalibrationStateMachine.StateOutputs.StartPhaseCalib:
          StartPhaseCorrectionMeas();
          break;
        case SICalibrationStateMachine.StateOutputs.StartFieldCheck:
          // Same graph and parameter setup as SetFieldCheckStartState.
          model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "None";
          model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "IntensityCPBZInst100ms";
          model.OutputParameters["FieldCheckDifferenceCPB"].Undefined = true; // Set graph flag to "undefined"
          model.OutputParameters["IntensityCPBLZeq"].Undefined = true;
          break;
        case SICalibrationStateMachine.StateOutputs.StartPhaseVerify:
        case SICalibrationStateMachine.StateOutputs.StartFirstPResI:
          StartCompensationSpectrumMeas();
          break;

        case SICalibrationStateMachine.StateOutputs.UpdatePI:
          // The phase-correction step runs first and may end the synchronization wait, in which
          // case the PResI update proceeds in the same call.
          UpdatePhaseCorrectionPressureResidualIntensityIndex();
          UpdatePressureResidualIntensityIndex();
          break;
        
        case SICalibrationStateMachine.StateOutputs.FirstPassFieldCheck:
          model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "IntensityCPBLZeq";
          model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "None";
          break;



        case SICalibrationStateMachine.StateOutputs.CalculatePhaseCorrection:
          CalculateAcousticPhaseCorrection();
          break;

        case SICalibrationStateMachine.StateOutputs.UpdatePResI:
          UpdatePressureResidualIntensityIndex();
          break;

        case SICalibrationStateMachine.StateOutputs.SaveSpectrum:
          SaveSpectras();
          break;

        case SICalibrationStateMachine.StateOutputs.FirstPassFieldCheckEnd:
          {
            for (int i = 0; i < noBands; i++)
            {
              // Copies the first-pass levels and status words.
              firstPassFieldCheckCpb[i] = siAveragerInputs.intensityCpbZ[i];
              firstPassFieldCheckCpb[i + noBands] = siAveragerInputs.intensityCpbZ[i + noBands];
            }
            maxIndex = 0;
            // The search starts from Int16.MinValue and uses >=, so among equal levels the last
            // band wins; if every band is excluded, maxIndex stays 0.
            Int16 maxValue = -32768;
            // Save the highest measured value
            for (int i = 0; i < noBands; i++)
            {
              if (excludedBands == null || !excludedBands[i])
              {
                if (firstPassFieldCheckCpb[i] >= maxValue)
                {
                  maxValue = firstPassFieldCheckCpb[i];
                  maxIndex = i;
                }
              }
            }
            break;
          }
        case SICalibrationStateMachine.StateOutputs.SecondPassFieldCheck:
          {
            // Keeps a reference to the averager's array.
            secondPassFieldCheckCpb = siAveragerInputs.intensityCpbZ;
            SIStandard standard = (SIStandard)model.SetupParameters["Standard"].Value;
            IParameter checkLimitParameter = model.OutputParameters["FieldCheckDifferenceLimitCPB"];
            // Replaces any descriptor found under key 13L with the current axis descriptor, so
            // that the limit curve follows the active axis.
            IDescriptor oldDescr = checkLimitParameter.Descriptors[13L];
            IDescriptor newDescr = axisDescriptor;
            if (oldDescr != null)
            {
              checkLimitParameter.Descriptors.Remove(oldDescr);
            }
            checkLimitParameter.Descriptors.Add(newDescr);

            // The limit curve depends on the resolution and the selected standard.
            checkLimitParameter.Value = SICalculation.FieldCheckLimitCPB(fullOctave, standard);
            model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "FieldCheckDifferenceCPB";
            model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "FieldCheckDifferenceLimitCPB";
           
            break;
          }

        case SICalibrationStateMachine.StateOutputs.NoFunction:
          break;
      }

      // Runs after every output, including NoFunction and unlisted ones.
      model.SystemParameters["CalibrationState"].Value = calibrationStateMachine.CurrentState;
    }

    /// <summary>
    /// Chooses the start transition from calibratorType, stores it for later Stop outputs and fires
    /// it. An unmatched type keeps the previously stored transition.
    /// </summary>
    public void SetCalibStartState()
    {
      switch (calibratorType)
      {
        case PersistentDataCalibratorType.Type4231:
          startTransition = SICalibrationStateMachine.StateTransitions.Start4231;
          break;
        case PersistentDataCalibratorType.Type3541:
          startTransition = SICalibrationStateMachine.StateTransitions.Start3541;
          break;
        case PersistentDataCalibratorType.Type4297:
          startTransition = SICalibrationStateMachine.StateTransitions.Start4297;
          break;
        case PersistentDataCalibratorType.Custom:
          startTransition = SICalibrationStateMachine.StateTransitions.StartCustom;
          break;
      }
      calibrationStateMachine.DoTransition(startTransition);
    }

    public void SetCalibDetailsStartState()
    {
      // Detail mode has a single start transition regardless of calibrator type.
      startTransition = SICalibrationStateMachine.StateTransitions.StartCalibDetails;
      calibrationStateMachine.DoTransition(startTransition);
    }

    /// <summary>
    /// Phase-calibration counterpart of SetCalibStartState.
    /// </summary>
    public void SetPhaseCalibStartState()
    {
      switch (calibratorType)
      {
        case PersistentDataCalibratorType.Type4231:
          startTransition = SICalibrationStateMachine.StateTransitions.StartPhase4231;
          break;
        case PersistentDataCalibratorType.Type3541:
          startTransition = SICalibrationStateMachine.StateTransitions.StartPhase3541;
          break;
        case PersistentDataCalibratorType.Type4297:
          startTransition = SICalibrationStateMachine.StateTransitions.StartPhase4297;
          break;
        case PersistentDataCalibratorType.Custom:
          startTransition = SICalibrationStateMachine.StateTransitions.StartPhaseCustom;
          break;
      }

      calibrationStateMachine.DoTransition(startTransition);
    }

    /// <summary>
    /// Shows the last stored spectrum against the minimum requirement before a phase calibration
    /// starts.
    /// </summary>
    private void InitPhaseCalib()
    {


      GetLatestAndMinPressureResidualIntensityIndexSpectras();

      model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "LastPResIIndexCPB";
      model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "MinPResIIndexCPB";
      model.OutputParameters["PResIIndexCPB"].Undefined = true; // Set graph flag to "undefined"
    }

    /// <summary>
    /// Fires the field-check start, then sets the same graph selections as the StartFieldCheck
    /// output.
    /// </summary>
    public void SetFieldCheckStartState()
    {
      startTransition = SICalibrationStateMachine.StateTransitions.StartFieldCheck;
      calibrationStateMachine.DoTransition(startTransition);
      model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "None";
      model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "IntensityCPBZInst100ms";
      model.OutputParameters["FieldCheckDifferenceCPB"].Undefined = true; // Set graph flag to "undefined"
      model.OutputParameters["IntensityCPBLZeq"].Undefined = true;
    }

    public void Terminate()
    {
      // Stop may re-fire startTransition through the Stop output before Terminate is applied.
      calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Stop);
      calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.Terminate);
    }

    /// <summary>
    /// Under the instance lock, pauses a running field check. In the second pass it then decides
    /// the result from the 0x40 bit that CalculateDifference sets at maxIndex: clear gives
    /// WithinLimits; set gives WrongDirection or LimitsExceeded depending on
    /// fieldCheckWrongDirection. Other states are left untouched.
    /// </summary>
    public void StopHandler()
    {
      lock (this)
      {
        switch (calibrationStateMachine.CurrentState)
        {
          case CalibrationState.FirstPassFieldCheck:
            {
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PauseFieldCheck);
              break;
            }
          case CalibrationState.SecondPassFieldCheck:
            {
              calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.PauseFieldCheck);
              if ((outputs.fieldCheckSpectrumStatus[maxIndex] & 0x0040) == 0) //Use the overload info, if the maximum is not exceeded the line will not be there, thus it is correct
              {
                calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.WithinLimits);
              }
              else
              {
                if (fieldCheckWrongDirection)
                {
                  calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.WrongDirection);
                }
                else
                {
                  calibrationStateMachine.DoTransition(SICalibrationStateMachine.StateTransitions.LimitsExceeded);
                }

              }
              break;
            }
        }
      }
    }

    /// <summary>
    /// For each non-excluded band, stores the absolute level difference between the two passes;
    /// e.g. 7000 and 6850 give 150. Only the maximum band can be flagged with 0x40, which happens
    /// when its difference exceeds the standard's limit or fieldCheckWrongDirection is set.
    /// Excluded bands get Int16.MinValue and status 0.
    /// </summary>
    private void CalculateDifference()
    {
      SIStandard standard = (SIStandard)model.SetupParameters["Standard"].Value;
      Int16[] checkLimit = SICalculation.FieldCheckLimitCPB(fullOctave, standard);

      for (int i = 0; i < noBands; i++)
      {
        if (excludedBands == null || !excludedBands[i])
        {
          outputs.fieldCheckSpectrum[i] = (Int16)Math.Abs(firstPassFieldCheckCpb[i] - secondPassFieldCheckCpb[i]);
          // Zero when both passes have the same 0x1000 bit in their status words, 0x1000 when they
          // differ.
          Int16 wrongDirection = (Int16)((firstPassFieldCheckCpb[i + noBands] ^ secondPassFieldCheckCpb[i + noBands]) & 0x1000);
          if (i == maxIndex)
          {
            // True when the two passes agree in the 0x1000 bit.
            fieldCheckWrongDirection = wrongDirection == 0;
            if (outputs.fieldCheckSpectrum[maxIndex] > checkLimit[maxIndex] || fieldCheckWrongDirection) //Hard coded 64 because it is used in the instr for the overload flags.
            {
              outputs.fieldCheckSpectrumStatus[maxIndex] = 0x40;
            }
            else
            {
              outputs.fieldCheckSpectrumStatus[i] = 0;
            }
          }
          else
          {
            outputs.fieldCheckSpectrumStatus[i] = 0;
          }
        }
        else
        {
          outputs.fieldCheckSpectrum[i] = -32768;
          outputs.fieldCheckSpectrumStatus[i] = 0;
        }
      }
    }
    #endregion
    #region IDisposable

    /// <summary>
    /// Releases the state machine event subscription.
    /// </summary>
    public void Dispose()
    {
      // Suppresses finalization before the shared cleanup runs.
      GC.SuppressFinalize(this);
      this.Dispose(true);
    }


    /// <summary>
    /// This gets called whatever happens.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      // Only the event unsubscription is done, once, under the instance lock, whether called from
      // Dispose or from the finalizer.
      lock (this)
      {
        //Code that get's called only once.
        if (!this.disposed)
        {
          if (this.calibrationStateMachine != null)
          {
            this.calibrationStateMachine.SICalibrationControl -= this.UpdateCalibrationState;
          }

          // Mark this instance as disposed.
          this.disposed = true;
        }
      }
    }
    #endregion
  }
}
