/*
 * Connects the FFT-specific events of the splitter to a set of data administrators, each bound to
 * one fixed output array that the public getters hand out. Initialize creates the administrators
 * and subscribes their Header, data, Footer and BufferOverrun methods to the splitter events,
 * guarded so the wiring happens once. Callers read values through the getters, which return the
 * arrays themselves, so the caller and the administrator built in Initialize hold the same array
 * object. Dispose releases the full-spectrum buffer, and the other arrays stay in place.
 */
namespace PRIROLOR.BasicEnv.Application {
  using System;

  using PRIROLOR.BasicEnv.Hardware;

  ///<summary>
  /// OutputsFFT collects FFT spectrum and level data and provides the
  /// information via public properties.
  ///</summary>
  public class OutputsFFT : FrontendOutputs {
    #region private variables
    /// <summary>
    /// The spectrum buffer below is sized from this constant as 6401 * 2 = 12802 shorts, so
    /// changing it changes the array handed to the FFT administrator.
    /// </summary>
    const int _MAXFFTLINES = 6401;

    short[] allFFTSpectrum = new short[_MAXFFTLINES * 2];

    /// <summary>
    /// One-element arrays rather than plain fields, because the array reference is passed to an
    /// administrator in Initialize and returned by a getter, so both sides share one object.
    /// </summary>
    short[] overloadPercentOutput = new short[1];
    bool[] overloadOutput = new bool[1];    
    bool[] overload100msOutput = new bool[1];    
    bool[] fftOverloadOutput = new bool[1];    
    /// <summary>
    /// All administrator fields stay null until Initialize runs; nothing else in this class assigns
    /// them.
    /// </summary>
    DataAdministrator OverloadPercentAdministrator = null;
    DataAdministratorOverload OverloadAdministrator = null;
    DataAdministrator Leq100msAdministrator = null;
    DataAdministratorBuffer CalibrationLeq100ms = null;

    double[] LrpmOutput = new double[1];
    short[] IrpmOutput = new short[1];
    DataAdministratorRPM LRpmDataAdministrator = null;
    DataAdministratorRPM IRpmDataAdministrator = null;
    bool[] InternalTriggerFlag = new bool[1];
    bool[] ExternalTriggerFlag = new bool[1];
    DataAdministratorTriggerFlags InternalTriggerDataAdministrator = null;
    DataAdministratorTriggerFlags ExternalTriggerDataAdministrator = null;

    /// <summary>
    /// Guards only the release of the spectrum buffer in Dispose.
    /// </summary>
    bool disposed = false;

    FFTDataAdministrator rawallFFTDataAdministrator = null;

    DataAdministrator LeqAdministrator = null;
    DataAdministrator LpkAdministrator = null;
    DataAdministrator LMaxAdministrator = null;
    DataAdministrator LMinAdministrator = null;
    DataAdministrator LImAdministrator = null;

    /// <summary>
    /// The lengths fixed here (4, 12, 40) are the lengths of the arrays the administrators receive
    /// in Initialize; a getter never reallocates them.
    /// </summary>
    short[] leqOutput = new short[4];
    int[] TriggerNoOutput = new int[1];
    long[] SpectrumNoOutput = new long[1];
    DataAdministratorTrigger TriggerNoDataAdministrator = null;
    DataAdministratorTrigger SpectrumNoDataAdministrator = null;

    short[] calibrationLeq100msOutput = new short[40];
    short[] lMaxOutput = new short[12];
    short[] lMinOutput = new short[12];
    short[] lpkOutput = new short[4];
    short[] limOutput = new short[4];
    short[] linstOutput = new short[12];
    short[] leq100msOutput = new short[4];

    DataAdministrator LInstAdministrator = null;

    /// <summary>
    /// Stays true until Initialize has finished all of its subscriptions.
    /// </summary>
    bool initialize = true;
    #endregion

    #region constructors
    ///<summary>
    /// Default constructor.
    ///</summary>
    public OutputsFFT() {
    } // OutputsFFT constructor
    #endregion

    #region public properties
    ///<summary>
    /// Get the AllFFTSpectrum output.
    ///</summary>
    public short[] AllFFTSpectrumOutput {
      // Returns the live buffer, not a copy; after Dispose(true) this returns null.
      get {
        return allFFTSpectrum;
      }
    } // AllFFTSpectrumOutput

    ///<summary>
    /// Get the FFT overload output.
    ///</summary>
    public bool[] FFTOverloadOutput {
      get {
        return fftOverloadOutput;
      }
    } // FFTOverloadOutput

    ///<summary>
    /// Get the instantaneous overload output.
    ///</summary>
    public bool[] Overload100msOutput {
      get {
        return overload100msOutput;
      }
    } // Overload100msOutput

    ///<summary>
    /// Get the overload output.
    ///</summary>
    public bool[] OverloadOutput {
      get {
        return overloadOutput;
      }
    } // OverloadOutput

    ///<summary>
    /// Get the overload percentage output.
    ///</summary>
    public short[] OverloadPercentOutput {
      get {
        return overloadPercentOutput;
      }
    } // OverloadPercentOutput

    ///<summary>
    /// LRpm getter
    ///</summary>
    public double[] LRPMOutput {
      get {
        return LrpmOutput;
      }
    } // LRPMOUtput

    ///<summary>
    /// IRpm getter
    ///</summary>
    public short[] IRPMOutput {
      get {
        return IrpmOutput;
      }
    } // IRPMOUtput

    ///<summary>
    /// Internal trigger flag output getter
    ///</summary>
    public bool[] InternalFlag {
      get {
        return InternalTriggerFlag;
      }
    } // InternalFlag

    ///<summary>
    /// External trigger flag output getter
    ///</summary>
    public bool[] ExternalFlag {
      get {
        return ExternalTriggerFlag;
      }
    } // ExternalFlag

    ///<summary>
    /// Spectrum number getter.
    ///</summary>
    public long[] SpectrumNumberOutput {
      get {
        return SpectrumNoOutput;
      }
    } // SpectrumNumberOutput

    ///<summary>
    /// Trigger number getter.
    ///</summary>
    public int[] TriggerNumberOutput {
      get {
        return TriggerNoOutput;
      }
    } // TriggerNumberOutput

    ///<summary>
    /// Leq getter.
    ///</summary>
    public short[] LeqOutput {
      get {
        return leqOutput;
      }
    } // LeqOutput

    ///<summary>
    /// LInst getter.
    ///</summary>
    public short[] LInstOutput {
      get {
        return linstOutput;
      }
    } // LInstOutput

    ///<summary>
    /// LMax getter.
    ///</summary>
    public short[] LMaxOutput {
      get {
        return lMaxOutput;
      }
    } // LMaxOutput

    ///<summary>
    /// LMin getter.
    ///</summary>
    public short[] LMinOutput {
      get {
        return lMinOutput;
      }
    } // LMinOutput

    ///<summary>
    /// Lpk getter.
    ///</summary>
    public short[] LpkOutput {
      get {
        return lpkOutput;
      }
    } // LpkOutput

    ///<summary>
    /// LIm getter.
    ///</summary>
    public short[] LimOutput {
      get {
        return limOutput;
      }
    } // LimOutput

    ///<summary>
    /// Leq100ms getter.
    ///</summary>
    public short[] Leq100msOutput {
      get {
        return leq100msOutput;
      }
    } // Leq100msOutput

    ///<summary>
    /// CalibrationLeq getter.
    ///</summary>
    public short[] CalibrationLeq100msOutput {
      get {
        return calibrationLeq100msOutput;
      }
    } // CalibrationLeq100msOutput
    #endregion

    #region public methods
    ///<summary>
    /// Initialize the OutputsData.
    ///</summary>
    internal override void Initialize() {
      // The base class is initialized on every call, before the guard, so repeated calls still
      // reach it even though the wiring below runs once.
      base.Initialize();
      // Without this guard a second call would add every handler again, and each splitter event
      // would then reach its administrator twice.
      if (!initialize) return;

      // Splitter is cast to SplitterFFT for the FFT-only events; any other splitter type makes
      // this cast throw InvalidCastException. The full spectrum is framed by the FFT timer header
      // and footer.
      rawallFFTDataAdministrator = new FFTDataAdministrator(Frontend, OutputSelector.AllFFTSpectrum,
                                                            AllFFTSpectrumOutput, TChannels.Ch1);
      ((SplitterFFT)Splitter).OnTimerFFTHeader += new HeaderHandler(rawallFFTDataAdministrator.Header);
      ((SplitterFFT)Splitter).OnAllFFTSpectrumData += new AllFFTData(rawallFFTDataAdministrator.AllFFTData);
      ((SplitterFFT)Splitter).OnTimerFFTFooter += new FooterHandler(rawallFFTDataAdministrator.Footer);

      // Level outputs follow one pattern: an administrator over its output array, subscribed to
      // the Timer3 header, its own data event and buffer overrun.
      LeqAdministrator = new DataAdministrator(Frontend, OutputSelector.Leq, LeqOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(LeqAdministrator.Header);
      ((SplitterFFT)Splitter).OnLeqData += new DataFreqHandler(LeqAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LeqAdministrator.BufferOverrun);

      LpkAdministrator = new DataAdministrator(Frontend, OutputSelector.Lpk, LpkOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(LpkAdministrator.Header);
      ((SplitterFFT)Splitter).OnLpkData += new DataFreqHandler(LpkAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LpkAdministrator.BufferOverrun);

      LMaxAdministrator = new DataAdministrator(Frontend, OutputSelector.LMax, LMaxOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(LMaxAdministrator.Header);
      ((SplitterFFT)Splitter).OnLMaxData += new DataFreqTimeHandler(LMaxAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LMaxAdministrator.BufferOverrun);

      LMinAdministrator = new DataAdministrator(Frontend, OutputSelector.LMin, LMinOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(LMinAdministrator.Header);
      ((SplitterFFT)Splitter).OnLMinData += new DataFreqTimeHandler(LMinAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LMinAdministrator.BufferOverrun);

      LImAdministrator = new DataAdministrator(Frontend, OutputSelector.LIm, LimOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(LImAdministrator.Header);
      ((SplitterFFT)Splitter).OnLImData += new DataFreqHandler(LImAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LImAdministrator.BufferOverrun);

      // Percentage overload is fed through the administrator's OverloadData method rather than
      // Data.
      OverloadPercentAdministrator = new DataAdministrator(Frontend, OutputSelector.OverloadPercentage, OverloadPercentOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(OverloadPercentAdministrator.Header);
      ((SplitterFFT)Splitter).OnOverloadData += new DataHandler(OverloadPercentAdministrator.OverloadData);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadPercentAdministrator.BufferOverrun);

      // The overload flag uses its own administrator type, driven by the Timer3 overload event as
      // a bool.
      OverloadAdministrator = new DataAdministratorOverload(Frontend, OutputSelector.Overload, OverloadOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(OverloadAdministrator.Header);
      ((SplitterFFT)Splitter).OnTimer3Overload += new BoolHandler(OverloadAdministrator.Overload);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadAdministrator.BufferOverrun);

      // LRpm is framed by the FFT timer header, while IRpm below uses the Timer3 header; both are
      // created with OutputSelector.RPM.
      LRpmDataAdministrator = new DataAdministratorRPM(Frontend, OutputSelector.RPM, LRPMOutput, TChannels.Ch1);
      Splitter.OnTimerFFTHeader += new HeaderHandler(LRpmDataAdministrator.Header);
      ((SplitterFFT)Splitter).OnLRpmData += new LRpmHandler(LRpmDataAdministrator.RPM);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LRpmDataAdministrator.BufferOverrun);

      IRpmDataAdministrator = new DataAdministratorRPM(Frontend, OutputSelector.RPM, IRPMOutput, TChannels.Ch1);
      Splitter.OnTimer3Header += new HeaderHandler(IRpmDataAdministrator.Header);
      ((SplitterFFT)Splitter).OnIRpmData += new IRpmHandler(IRpmDataAdministrator.RPM);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(IRpmDataAdministrator.BufferOverrun);

      // Trigger flag administrators subscribe only to their data event, with no header or buffer
      // overrun handler.
      InternalTriggerDataAdministrator = new DataAdministratorTriggerFlags(Frontend, OutputSelector.TriggerFlag, InternalTriggerFlag, TChannels.Ch1);
      ((SplitterFFT)Splitter).OnInternalTriggerFlagData += new TriggerFlagHandler(InternalTriggerDataAdministrator.Data);

      ExternalTriggerDataAdministrator = new DataAdministratorTriggerFlags(Frontend, OutputSelector.TriggerFlag, ExternalTriggerFlag, TChannels.Ch1);
      ((SplitterFFT)Splitter).OnExternalTriggerFlagData += new TriggerFlagHandler(ExternalTriggerDataAdministrator.Data);

      // Spectrum and trigger numbers are framed by the FFT timer header and, unlike the level
      // outputs, are not subscribed to buffer overrun.
      SpectrumNoDataAdministrator = new DataAdministratorTrigger(Frontend, OutputSelector.SpectrumNo, SpectrumNoOutput, TChannels.Ch1);
      Splitter.OnTimerFFTHeader += new HeaderHandler(SpectrumNoDataAdministrator.Header);
      ((SplitterFFT)Splitter).OnspectrumNoData += new SpectrumNoHandler(SpectrumNoDataAdministrator.Data);


      TriggerNoDataAdministrator = new DataAdministratorTrigger(Frontend, OutputSelector.TriggerNo, TriggerNoOutput, TChannels.Ch1);
      Splitter.OnTimerFFTHeader += new HeaderHandler(TriggerNoDataAdministrator.Header);
      ((SplitterFFT)Splitter).OnTriggerNoData += new TriggerNoHandler(TriggerNoDataAdministrator.Data);

      // LInst and Leq100ms are framed by the Timer2 header instead of Timer3.
      LInstAdministrator = new DataAdministrator(Frontend, OutputSelector.LInst, LInstOutput, TChannels.Ch1);
      Splitter.OnTimer2Header += new HeaderHandler(LInstAdministrator.Header);
      ((SplitterFFT)Splitter).OnLInstData += new DataFreqTimeHandler(LInstAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(LInstAdministrator.BufferOverrun);

      Leq100msAdministrator = new DataAdministrator(Frontend, OutputSelector.Leq100ms, Leq100msOutput, TChannels.Ch1);
      Splitter.OnTimer2Header += new HeaderHandler(Leq100msAdministrator.Header);
      ((SplitterFFT)Splitter).OnLeq100msData += new DataFreqHandler(Leq100msAdministrator.Data);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(Leq100msAdministrator.BufferOverrun);

      // This administrator listens to the same Leq100ms data event as the one above, so each event
      // feeds both. It is created with OutputSelector.Leq, writes into the 40-element array, and
      // is the only Timer2 subscriber that also handles the Timer2 footer.
      CalibrationLeq100ms = new DataAdministratorBuffer(Frontend, OutputSelector.Leq, CalibrationLeq100msOutput, TChannels.Ch1);
      Splitter.OnTimer2Header += new HeaderHandler(CalibrationLeq100ms.Header);
      ((SplitterFFT)Splitter).OnLeq100msData += new DataFreqHandler(CalibrationLeq100ms.Data);
      Splitter.OnTimer2Footer += new FooterHandler(CalibrationLeq100ms.Footer);
      Splitter.OnBufferOverrun += new BufferOverrunHandler(CalibrationLeq100ms.BufferOverrun);

      // Cleared only after all wiring succeeds; if a constructor or cast above throws, the flag
      // stays true and a later call subscribes the already-wired administrators again.
      initialize = false;
    } // Initialize
    #endregion

    #region destructor
    /// <summary>
    /// The finalizer passes false, so only base cleanup runs and the spectrum buffer is left alone.
    /// </summary>
    ~OutputsFFT() {
      Dispose(false);
    } // destructor
    #endregion

    #region overrides
    ///<summary>
    /// Cleanup all associated objects.
    ///</summary>
    public override void Dispose() {
      // Finalization is suppressed before cleanup, so the finalizer will not run Dispose(false)
      // afterwards.
      GC.SuppressFinalize(this);
      Dispose(true);
    } // Dispose

    ///<summary>
    /// Cleanup all associated objects.
    ///</summary>
    ///<param name="disposing">true if disposing.</param>
    protected override void Dispose(bool disposing) {
      // The base cleanup runs on every call, even when this instance is already disposed.
      base.Dispose(disposing);
      if (disposing) {
        if (!disposed) {
          // Drops this object's reference to the spectrum buffer; a caller that fetched
          // AllFFTSpectrumOutput earlier still holds the array.
          allFFTSpectrum = null;
        }
        // Set only on the disposing path; a finalizer call leaves it false.
        disposed = true;
      }
      
    } // Dispose
    #endregion
  } // class OutputsFFT
} // namespace PRIROLOR.BasicEnv.Application
