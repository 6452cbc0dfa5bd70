/*
 * Buffers the latest FFT spectrum, broadband levels, weather values and measurement housekeeping,
 * and publishes them to output parameters at timer-driven rates. The frontend sends commands to
 * CommandHandler. There, Timer2, Timer3 and divided TimerFFT ticks set one flag each and call
 * Compute. Compute copies element 0 of the shared input arrays into fields. It feeds the
 * MeasurementOutput list that CreateMeasurementOutputs builds, choosing each output's input array
 * by its selector. UpdateParameters later writes the latched fields, the start and stop times and
 * the tolerance window results to parameters, and ends by setting updateDoneEvent. Compute resets
 * that event on entry, so a waiter can track each update cycle.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class FFTDisplayBuffer : DisplayBufferBase
    {
        /// <summary>
        /// Largest line count plus one (6401). Raw_ALLFFT is declared with room for 2 * 6401 =
        /// 12802 values, which matches Compute's (lines + 1) * 2 at 6400 lines.
        /// </summary>
        private const int _MAXFFTLINES = 6400 + 1;

        /// <summary>
        /// Input arrays from here on are stored by reference through the properties below and
        /// filled elsewhere. Compute reads only element 0 of the scalar-style arrays.
        /// </summary>
        private long[] elapsedTimeInput;
        private bool[] latchedOverloadInput;
        private bool[] overloadInput;
        private short[] calibrationStateInput;
        private long[] measurementTimeInput;
        private int[] timeRemainingInput;
        private bool[] soundRecordingActive;
        private short[] fftSpectrumInput;
        private WeatherAveragerInOut weatherAveragerInputs;

        /// <summary>
        /// Snapshot values that Compute copies from the inputs and UpdateParameters later
        /// publishes. This lets publication happen separately from input capture.
        /// </summary>
        private long elapsedTime;
        private bool momentaryOverload;
        private double lrpm;
        private bool internalFlagValue;
        private bool externalFlagValue;

        private int triggerNo;
        private long spectrumNo;

        /// <summary>
        /// Shared buffers whose element 0 Compute latches. CurrentSpectrum is also written to 0 by
        /// the Reset command.
        /// </summary>
        private int[] triggerBuffer;
        private long[] spectrumBuffer;
        private double[] latchedRPM;
        private bool[] internalFlag;
        private bool[] externalFlag;

        /// <summary>
        /// Latched overload state from the Leq averager inputs, published whether or not a
        /// measurement is running.
        /// </summary>
        private bool persistentOverload;

        /// <summary>
        /// One-shot flag set by Start. The next Compute consumes it to capture the frontend start
        /// time.
        /// </summary>
        private bool executeStart;

        /// <summary>
        /// Latched from CalibrationStateInput element 0 and published under the elapsed-time
        /// critical section.
        /// </summary>
        private CalibrationState calibrationState;
        private DateTimeZone[] soundBufferStartInput;

        private FrontendBase frontend;

        /// <summary>
        /// Guards elapsedTime and the stop time while Compute writes them and while ElapsedTime and
        /// UpdateParameters read them.
        /// </summary>
        private CriticalSection criticalSectionElapsedTime;

        //Output Parameters
        private IParameter elapsedTimeParameter;
        /// <summary>
        /// Looked up only when a Reset command arrives, not in the constructor.
        /// </summary>
        private IParameter currentAveragingTimeParameter;
        private IParameter momentaryOverloadParameter;
        private IParameter persistentOverloadParameter;
        private IParameter startDateTimeParameter;
        private IParameter stopDateTimeParameter;
        private IParameter calibrationStateParameter;
        private IParameter soundBufferStartTimeParameter;
        private IParameter LrpmParameter;
        private IParameter internalFlagParameter;
        private IParameter externalFlagParameter;

        /// <summary>
        /// Output parameters for the current trigger and spectrum numbers.
        /// </summary>
        private IParameter paramTriggerNo;
        private IParameter paramSpectrumNo;

        /// <summary>
        /// Each value is a SignalGroup that CreateMeasurementOutputs assigns and Compute switches
        /// on. Groups with no case in Compute's switch, such as MaxSpectrum, leave their outputs
        /// untouched.
        /// </summary>
        public enum MeasurementInputSelector
        {
            CalibrationState,
            ElapsedTime,
            Overload,
            MeasurementTime,
            FFTSpectrum,
            MaxSpectrum,
            Linst,
            Leq,
            Lpeak,
            Lmax,
            Lmin,
            LIeq,
            LTeq,
            OLPct,
            AllFFTSpectrum,
            Weather,

            /// <summary>
            /// Count of the selectors above, since enum values start at 0.
            /// </summary>
            noOfMeasurementInputSelectors
        }

        private short[] linstInput;
        /// <summary>
        /// Starts true so the first TimerFFT tick that reaches Compute pushes a spectrum.
        /// </summary>
        private bool fftSpectrumUpdate = true;
        private short[] lIeqInput, oLPctInput;
        private short[] lTeqInput;
        /// <summary>
        /// DateTime.MinValue here means no stop time. UpdateParameters then marks the stop
        /// parameter undefined.
        /// </summary>
        private DateTimeZone stopDateTimeZone = new DateTimeZone();

        private IParameter paramMeasurementMode;
        /// <summary>
        /// Set from the frontend on the first Compute after Start, and cleared to DateTime.MinValue
        /// by ResetParameters.
        /// </summary>
        private DateTimeZone startDateTimeZone = new DateTimeZone();

        private bool calibrationActive;

        /// <summary>
        /// True between Start or Continue and Stop, BufferOverrun, None or Reset. It gates the
        /// LRPM, spectrum number and tolerance window publication.
        /// </summary>
        private bool running;

        private short[] leqInput;
        private short[] lpeak1sInput;
        private short[] lpeakInput;
        private short[] lmaxInput;
        private short[] lminInput;

        /// <summary>
        /// The tolerance window arrays are indexed t - 1 for windows 1 to 10. Each needs at least
        /// ten entries once a Linear-averaging window with Sum is enabled.
        /// </summary>
        private double[] totalRMSValues;

        private double[] maxRMSValues;
        private short[] rpmAtMaxValues;

        private short[] lafAtMaxValues;

        private ToleranceResult[] latchedToleranceresult;

        /// <summary>
        /// One spectrum per tolerance window. Each row needs at least lines + 1 values, counting
        /// lines from the Lines setup parameter.
        /// </summary>
        private short[][] tolWinSpectrum;

        //Refresh rate parameters 
        private int intervalCounter = 0;
        /// <summary>
        /// Number of TimerFFT ticks per spectrum refresh, set by Lines. At 0, before Lines is
        /// assigned, the test intervalCounter &lt; maxCount - 1 is never true, so every TimerFFT tick
        /// refreshes.
        /// </summary>
        private int maxCount = 0;
        /// <summary>
        /// Set through Lines. Compute uses it to size the Raw_ALLFFT copy. UpdateParameters reads
        /// its own local line count from the setup parameters.
        /// </summary>
        private int lines;
        /// <summary>
        /// One flag per timer, set only for the call in progress, so Compute can tell which timer
        /// drove it. forceUpdateSpectrum lets one UpdateParameters pass publish tolerance windows
        /// while stopped.
        /// </summary>
        private bool timerFFT = false, timer2 = false, timer3 = false, forceUpdateSpectrum = false;

        /// <summary>
        /// Binds output parameters by name and marks most of them undefined until data arrives.
        /// With a null model it returns at once, leaving every parameter field null.
        /// </summary>
        public FFTDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model,
            FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
            : base(measurementMachine, model, "FFTDisplayBuffer")
        {
            if (model == null)
                return;

            this.frontend = frontend;

            IParameterArray arr;

            // Each group parameter is an IParameterArray, and this buffer publishes only element 0
            // of it.
            arr = outputParameters["ElapsedTime-Group"] as IParameterArray;
            elapsedTimeParameter = arr[0];
            elapsedTimeParameter.Undefined = true;

            arr = outputParameters["StartDateTime-Group"] as IParameterArray;
            startDateTimeParameter = arr[0];
            startDateTimeParameter.Undefined = true;

            arr = outputParameters["StopDateTime-Group"] as IParameterArray;
            stopDateTimeParameter = arr[0];
            stopDateTimeParameter.Undefined = true;

            arr = outputParameters["PersistentOverload-Group"] as IParameterArray;
            persistentOverloadParameter = arr[0];
            persistentOverloadParameter.Undefined = true;
            // UndefinedValue false gives the overload flags a false value while they are
            // undefined.
            persistentOverloadParameter.UndefinedValue = false;

            momentaryOverloadParameter = outputParameters["MomentaryOverload"];
            momentaryOverloadParameter.Undefined = true;
            momentaryOverloadParameter.UndefinedValue = false;

            // The LRPM, trigger flag and counter parameters are not marked undefined here. They
            // hold whatever value they already have until UpdateParameters writes them.
            LrpmParameter = outputParameters["Raw_LRPM"];

            internalFlagParameter = outputParameters["InternalTriggerFlag"];

            externalFlagParameter = outputParameters["ExternalTriggerFlag"];

            paramTriggerNo = outputParameters["CurrentTrigger"];

            paramSpectrumNo = outputParameters["CurrentSpectrum"];

            // Compute reads MeasurementMode to decide whether a running manual measurement
            // bypasses the refresh divisor.
            paramMeasurementMode = model.SetupParameters["MeasurementMode"];

            calibrationStateParameter = model.SystemParameters["CalibrationState"];
            // The calibration state is always defined, starting at Stopped, unlike the other outputs.
            calibrationStateParameter.SetValue(CalibrationState.Stopped);
            calibrationStateParameter.Undefined = false;

            soundBufferStartTimeParameter = outputParameters["SoundBufferStartTime"];
            soundBufferStartTimeParameter.Undefined = true;

            // Created after all parameters are bound. ElapsedTime and Compute need it before the
            // first command.
            criticalSectionElapsedTime = new CriticalSection();

            IParameterArray updateFinishedArr;
            updateFinishedArr = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;
            // The Reset command sets this element-0 parameter to true after it clears the outputs.
            updateFinished = updateFinishedArr[0];
        }

        /// <summary>
        /// Stores the spectrum line count and resets the TimerFFT divisor. For example, setting 400
        /// gives maxCount 2, so every second TimerFFT tick refreshes a spectrum of (400 + 1) * 2 =
        /// 802 values.
        /// </summary>
        public int Lines
        {
            get { return lines; }
            set
            {
                // Restart the refresh count so the new rate applies from the next TimerFFT tick.
                intervalCounter = 0;
                lines = value;
                // Maps the line count to the TimerFFT refresh divisor. Finer spectra of 800 and 1600
                // lines refresh every 5th tick, and 100 to 400 lines every 2nd tick. 3200 and 6400
                // lines refresh on every tick. Any other value keeps the previous maxCount.
                switch (value)
                {
                    case 100:
                    case 200:
                    case 400:
                        maxCount = 2;
                        break;
                    case 800:
                    case 1600:
                        maxCount = 5;
                        break;
                    case 3200:
                    case 6400:
                        maxCount = 1;
                        break;
                }
            }
        }

		/// <summary>
		/// The tolerance window inputs are read in UpdateParameters at index t - 1. TOTAL_RMS is
		/// published on each pass. The max, RPM, LAF and spectrum values are published only when a
		/// new maximum appears.
		/// </summary>
		public double[] TotalRMSValuesInput 
		{
			set { totalRMSValues = value; }
			get { return totalRMSValues; }
		}  

        public double[] MaxRMSValuesInput
        {
            set { maxRMSValues = value; }
            get { return maxRMSValues; }
        }

        public short[] RpmAtMaxValuesInput
        {
            set { rpmAtMaxValues = value; }
            get { return rpmAtMaxValues; }
        }

        public short[] LafAtMaxValuesInput
        {
            set { lafAtMaxValues = value; }
            get { return lafAtMaxValues; }
        }

        public ToleranceResult[] LatchedToleranceResultInput
        {
            set { latchedToleranceresult = value; }
            get { return latchedToleranceresult; }
        }

        public short[][] TolWinSpectrumInput
        {
            set { tolWinSpectrum = value; }
            get { return tolWinSpectrum; }
        }
        
        public int[] TimeRemainingInput
        {
            set { timeRemainingInput = value; }
            get {return timeRemainingInput; }
        }

        /// <summary>
        /// Reads elapsedTime inside the same critical section that Compute and UpdateParameters
        /// use, so callers on other threads never see a value mid-write.
        /// </summary>
        public override long ElapsedTime
        {
            get
            {
                criticalSectionElapsedTime.Enter();
                long elapsed = elapsedTime;
                criticalSectionElapsedTime.Leave();

                return elapsed;
            }
        }

        /// <summary>
        /// Element 0 is latched into lrpm on every Compute not driven by Timer2. UpdateParameters
        /// publishes it only while running.
        /// </summary>
        public double[] LRPMInput
        {
            set { latchedRPM = value; }
            get { return latchedRPM; }
        }

        /// <summary>
        /// The trigger flags are the only inputs read on Timer2 computes. Both are published on
        /// every update.
        /// </summary>
        public bool[] InternalTriggerFlag
        {
            set { internalFlag = value; }
            get { return internalFlag; }
        }

        public bool[] ExternalTriggerFlag
        {
            set { externalFlag = value; }
            get { return externalFlag; }
        }

        /// <summary>
        /// Element 0 is latched as the trigger number on every Compute not driven by Timer2.
        /// </summary>
        public int[] CurrentTrigger
        {
            set { triggerBuffer = value; }
            get { return triggerBuffer; }
        }

        /// <summary>
        /// Element 0 is latched as the spectrum number. Reset writes 0 into element 0, so this
        /// array must be assigned before a Reset that is not suspended.
        /// </summary>
        public long[] CurrentSpectrum
        {
            set { spectrumBuffer = value; }
            get { return spectrumBuffer; }
        }

        public short[] CalibrationStateInput
        {
            set { calibrationStateInput = value; }
            get { return calibrationStateInput; }
        }

        public bool[] SoundRecordingActiveInput
        {
            set { soundRecordingActive = value; }
            get { return soundRecordingActive; }
        }

        /// <summary>
        /// Element 0 is published as the sound buffer start time. DateTime.MinValue there makes the
        /// parameter undefined, and ResetParameters writes that value back.
        /// </summary>
        public DateTimeZone[] SoundBufferStartInput
        {
            set { soundBufferStartInput = value; }
            get { return soundBufferStartInput; }
        }

        /// <summary>
        /// Must hold at least (Lines + 1) * 2 values, because Compute copies that many on each
        /// TimerFFT refresh.
        /// </summary>
        public short[] FFTSpectrumInput
        {
            set { fftSpectrumInput = value; }
            get { return fftSpectrumInput; }
        }

        /// <summary>
        /// Indexed by each Linst output's Signal, which is 0, 1, 3 or 4. Compute reads it without a
        /// null check on every non-Timer2 compute, so it must be assigned first.
        /// </summary>
        public short[] LinstInput
        {
            set { linstInput = value; }
            get { return linstInput; }
        }

        /// <summary>
        /// Guarded by a lock on this instance rather than by the critical sections.
        /// UpdateParameters reads it to stop the spectrum number advancing during calibration.
        /// </summary>
        public bool CalibrationActive
        {
            get
            {
                lock (this)
                {
                    return calibrationActive;
                }
            }
            set
            {
                lock (this)
                {
                    calibrationActive = value;
                }
            }
        }

        /// <summary>
        /// Unpacks the averager's result arrays into separate fields by reference, so later changes
        /// to those arrays show up in Compute. There is no getter.
        /// </summary>
        public LeqAveragerInOut LeqAveragerInputs
        {
            set
            {
                leqInput = value.leq;
                lIeqInput = value.lim;
                oLPctInput = value.oLPct;

                latchedOverloadInput = value.latchedOverload;
                overloadInput = value.overload;
                elapsedTimeInput = value.elapsedTime;
                measurementTimeInput = value.measurementTime;
            }
        }

        public short[] LpeakInput
        {
            set { lpeakInput = value; }
            get { return lpeakInput; }
        }

        public short[] Lpeak1sInput
        {
            set { lpeak1sInput = value; }
            get { return lpeak1sInput; }
        }

        public short[] LmaxInput
        {
            set { lmaxInput = value; }
            get { return lmaxInput; }
        }

        public short[] LminInput
        {
            set { lminInput = value; }
            get { return lminInput; }
        }

        public short[] LTeqInput
        {
            set { lTeqInput = value; }
            get { return lTeqInput; }
        }

        /// <summary>
        /// Read only on Timer3 computes. Its fields are chosen by the Weather outputs' Signal
        /// values 0 to 9.
        /// </summary>
        public WeatherAveragerInOut WeatherAveragerInputs
        {
            set { weatherAveragerInputs = value; }
        }

        /// <summary>
        /// Builds the outputs this buffer drives. Each entry ties a parameter name to a selector
        /// group (SignalGroup), which picks the input array in Compute, and to a Signal index into
        /// that array. measurementsSupported is passed through to every entry.
        /// </summary>
        public static MeasurementOutput[] CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            System.Collections.ArrayList measurementOutputs = new System.Collections.ArrayList();
            // The full spectrum output, sized for up to 2 * _MAXFFTLINES values. Compute fills it
            // only on TimerFFT refreshes.
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "Raw_ALLFFT", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.AllFFTSpectrum, 0, 2 * _MAXFFTLINES, AnalysisType.Unknown,
                DetectorType.None,
                EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, "Raw_ALLFFT", null, null, 1, measurementsSupported, TChannels.Ch1));
            // Both LCZF entries read Linst signal 3. They differ only in display type, slow here
            // and fast for the 100 ms entry.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZF", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 3, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandSlow, "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));

            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACF(100ms)", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACS(100ms)", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 1, 0, AnalysisType.BroadBand, DetectorType.Slow, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LACS", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZF(100ms)", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 3, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZS(100ms)", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 4, 0, AnalysisType.BroadBand, DetectorType.Slow, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LCZS", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACF", null,
                OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.Linst, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandSlow, "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Leq signals 0 and 1 map to the A/C and C/Z equivalent levels. Compute updates them
            // only on Timer3.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACeq-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Leq, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
                EParameterGroup.Leq, EDisplayType.BroadBandSlow, "LACeq", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZeq-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Leq, 1, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
                EParameterGroup.Leq, EDisplayType.BroadBandSlow, "LCZeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Peak, min and max levels use signal 0 for the A/C values and signal 3 for the C/Z
            // values, matching the Linst signal numbering.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACZpeak-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Lpeak, 0, 0, AnalysisType.BroadBand, DetectorType.Peak, EParameterType.pkmax,
                EParameterGroup.Lpeak, EDisplayType.BroadBandSlow, "LACZpeak", null, null, 1, measurementsSupported, TChannels.Ch1));

            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACFmin-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Lmin, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.minmin,
                EParameterGroup.Lmin, EDisplayType.BroadBandSlow, "LACFmin", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZFmin-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Lmin, 3, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.minmin,
                EParameterGroup.Lmin, EDisplayType.BroadBandSlow, "LCZFmin", null, null, 1, measurementsSupported, TChannels.Ch1));

            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACFmax-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Lmax, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.maxmax,
                EParameterGroup.Lmax, EDisplayType.BroadBandSlow, "LACFmax", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZFmax-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Lmax, 3, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.maxmax,
                EParameterGroup.Lmax, EDisplayType.BroadBandSlow, "LCZFmax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The LIeq outputs read the averager's lim array through lIeqInput.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LACIeq-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.LIeq, 0, 0, AnalysisType.BroadBand, DetectorType.ILeq, EParameterType.Im,
                EParameterGroup.Special, EDisplayType.BroadBandSlow, "LACIeq", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LCZIeq-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.LIeq, 1, 0, AnalysisType.BroadBand, DetectorType.ILeq, EParameterType.Im,
                EParameterGroup.Special, EDisplayType.BroadBandSlow, "LCZIeq", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "LAFTeq-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.LTeq, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Tm5,
                EParameterGroup.Special, EDisplayType.BroadBandSlow, "LAFTeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Overload percentage, read from the averager's oLPct array on Timer3.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "OLpct-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.OLPct, 0, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.Other, EParameterGroup.HouseKeeping, EDisplayType.BroadBandSlow, "OLpct", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Weather signals 0 to 9 must stay in step with the case numbers in Compute. Signals 0
            // to 2 are written as Int16 and 3 to 9 as double.
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindDirectionAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 0, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindDirectionAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindDirectionMin-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 1, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindDirectionMin", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindDirectionMax-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 2, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindDirectionMax", null, null, 1, measurementsSupported, TChannels.Ch1));

            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindSpeedAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 3, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindSpeedAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindSpeedMin-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 4, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindSpeedMin", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "WindSpeedMax-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 5, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "WindSpeedMax", measurementsSupported, TChannels.Ch1));

            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "TemperatureAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 6, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "TemperatureAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "HumidityAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 7, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "HumidityAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "PressureAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 8, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "PressureAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters,
                "RainGaugeAverage-Group", null,
                OutputParameterGroupIndex.Total,
                (int)MeasurementInputSelector.Weather, 9, 0, AnalysisType.BroadBand,
                DetectorType.None, EParameterType.None,
                EParameterGroup.Weather, EDisplayType.Weather, "RainGaugeAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            // ToArray with a type argument returns a typed array that can be cast to
            // MeasurementOutput[].
            return (MeasurementOutput[])measurementOutputs.ToArray(typeof(MeasurementOutput));
        }

        /// <summary>
        /// Handles every command inside CriticalSectionUpdateParameters, so state changes and the
        /// Compute calls they trigger do not interleave with UpdateParameters. Unknown commands
        /// throw, and the finally block still leaves the section.
        /// </summary>
        public override void CommandHandler(CommandType command, object data)
        {
            this.CriticalSectionUpdateParameters.Enter();
            try
            {
            switch (command)
            {
                // Start zeroes the local spectrum count and arms the start-time capture. Continue
                // resumes without either.
                case CommandType.Start:
                    executeStart = true;

                    spectrumNo = 0;
                    running = true;
                    intervalCounter = 0;	// Reset upon Start
                    break;
                case CommandType.Continue:
                    running = true;
                    intervalCounter = 0;	// Reset upon Continue
                    break;
                // A buffer overrun stops live publication the same way as Stop.
                case CommandType.Stop:
                case CommandType.BufferOverrun:
                    running = false;
                    intervalCounter = 0;	// Reset upon Stop
                    break;

                case CommandType.None:
                    forceUpdateSpectrum = true;		// ensure spectrum update  is forced
                    // forceUpdateSpectrum lets the next UpdateParameters publish the tolerance
                    // window results once, even though running is now false.
                    running = false;
                    intervalCounter = 0;	// Reset upon None
                    // A None command refreshes the spectrum and the non-timer2 outputs immediately.
                    // Leq-type values are excluded, because they need timer3.
                    timer2 = false;
                    timer3 = false;
                    timerFFT = true;
                    // Runs inside the command's critical section, like the timer-driven computes
                    // below.
                    Compute();
                    
                    break;

                case CommandType.Reset:
                    // The elapsed time is taken from the averager even when updates are suspended.
                    if (elapsedTimeInput != null) elapsedTime = elapsedTimeInput[0];
                    if (!SuspendUpdate)
                    {
                        ResetParameters();
                        updateFinished.Value = true;
                        paramSpectrumNo.SetValue(0);
                        // Zeroes the shared spectrum buffer as well as the parameter, so the next
                        // Compute does not latch the old count.
                        CurrentSpectrum[0] = 0;
                    }
                    // Re-fetched on each Reset, then given a zero TimeSpan as its undefined value
                    // and marked undefined.
                    currentAveragingTimeParameter = model.OutputParameters["CurrentAverageTime"];
                    currentAveragingTimeParameter.UndefinedValue = TimeSpan.Zero;
                    currentAveragingTimeParameter.Undefined = true;


                    running = false;
                    intervalCounter = 0;	// Reset upon Reset
                    break;

                case CommandType.Compute:
                    
                    // Clears all three flags so that only the timer in this call is marked for
                    // Compute.
                    timerFFT = false; 
                    timer2 = false;
                    timer3 = false;
                    // data must be a boxed FrontendBase.Timers for every Compute command, because
                    // each branch unboxes it.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.TimerFFT)
                    {
                        // Counts TimerFFT ticks until the refresh divisor is reached. With maxCount
                        // 5, ticks at counts 0 to 3 increment, and the fifth tick refreshes and
                        // resets to 0.
                        if (intervalCounter < maxCount - 1)
                        {
                            // A manual FFT measurement that is running refreshes on every TimerFFT
                            // tick, whatever the divisor.
                            if (MeasMode.Manual == (MeasMode)paramMeasurementMode.Value
                                && States.Running == (States)model.OutputParameters["MeasState"].Value)
                            {
                                // Resetting the counter here makes the divisor start afresh if the
                                // mode or state changes.
                                fftSpectrumUpdate = true;
                                intervalCounter = 0;
                                timerFFT = true;
                            }
                            else
                            {
                                fftSpectrumUpdate = false;
                                intervalCounter++;
                                timerFFT = false;
                            }
                        }
                        else
                        {
                            fftSpectrumUpdate = true;
                            intervalCounter = 0;
                            timerFFT = true;
                        }
                    }
                    else
                        if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
                        {
                            timer2 = true;
                        }
                        else
                            if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                            {
                                timer3 = true;
                            }

                    // Timer2 and Timer3 always compute. TimerFFT computes only on refresh ticks, and
                    // other timers never do.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2 || (FrontendBase.Timers)data == FrontendBase.Timers.Timer3
                           || ((FrontendBase.Timers)data == FrontendBase.Timers.TimerFFT && fftSpectrumUpdate))
                    {
                        Compute();
                    }
                    break;
                // These commands are accepted with no effect, so they do not reach the default
                // throw.
                case CommandType.BackErase:
                case CommandType.AxisDescriptor:
                case CommandType.ResetLogging:
                case CommandType.ResetPeriodReport:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown command:" + command);
            }
            }
            finally
            {
                this.CriticalSectionUpdateParameters.Leave();
            }
        }

        /// <summary>
        /// Latches inputs and feeds the outputs for whichever timer flag is set, then raises
        /// OnNewData. A Timer2 compute only picks up the trigger flags. Any other compute also
        /// refreshes overload, RPM, counters, Linst, times and calibration state, and the spectrum
        /// or Timer3 outputs when those flags are set.
        /// </summary>
        public void Compute()
        {
            updateDoneEvent.Reset();// Ensure update done event is reseted, to make it possible for execute device queue to wait for updateDone.
            // Captures the start time once per Start. The stop time begins equal to it until
            // measurement time arrives.
            if (executeStart)
            {
                startDateTimeZone = new DateTimeZone(frontend.startDateTime);
                stopDateTimeZone = new DateTimeZone(startDateTimeZone);
                executeStart = false;
            }

            // Timer2 handles only the trigger flags, so that fast path skips the output loop and
            // the time updates.
            if (timer2)
            {
                if (internalFlag != null) internalFlagValue = internalFlag[0];
                if (externalFlag != null) externalFlagValue = externalFlag[0];

            }
            else
            {
                // Each scalar input is latched only when its array has been assigned. Otherwise
                // the previous value is kept.
                if (latchedOverloadInput != null) persistentOverload = latchedOverloadInput[0];
                if (overloadInput != null) momentaryOverload = overloadInput[0];
                if (latchedRPM != null) lrpm = latchedRPM[0];
                if (triggerBuffer != null) triggerNo = triggerBuffer[0];
                if (spectrumBuffer != null) spectrumNo = spectrumBuffer[0];
                // measurementOutputs is the list this buffer drives. Each entry's SignalGroup
                // picks the input array and its Signal picks the element.
                for (int i = 0; i < measurementOutputs.Length; i++)
                {
                    MeasurementOutput measurementOutput = measurementOutputs[i];
                    switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
                    {

                        case MeasurementInputSelector.AllFFTSpectrum:
                            {
                                if (timerFFT)
                                {
                                    // Copies (lines + 1) * 2 values. For example, 800 lines copy
                                    // 1602 values from fftSpectrumInput.
                                    measurementOutput.SetDB100(fftSpectrumInput, (lines + 1) * 2);
                                }
                            }
                            break;

                        case MeasurementInputSelector.Linst:
                            {
                                // Updated on every non-Timer2 compute, including TimerFFT
                                // refreshes and the None command, not just on Timer3.
                                measurementOutput.SetDB100(linstInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.Leq:
                            {
                                // The averaged levels below change only on Timer3, so TimerFFT
                                // refreshes leave them as they were.
                                if (timer3)
                                    measurementOutput.SetDB100(leqInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.Lpeak:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(lpeakInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.Lmax:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(lmaxInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.Lmin:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(lminInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.LTeq:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(lTeqInput[measurementOutput.Signal]);
                            }
                            break;
                        case MeasurementInputSelector.LIeq:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(lIeqInput[measurementOutput.Signal]);
                            }
                            break;

                        case MeasurementInputSelector.OLPct:
                            {
                                if (timer3)
                                    measurementOutput.SetDB100(oLPctInput[measurementOutput.Signal]);
                            }
                            break;

                        case MeasurementInputSelector.Weather:
                            {
                                if (timer3)
                                    switch (measurementOutput.Signal)
                                    {
                                        case 0:
                                            measurementOutput.SetInt16(weatherAveragerInputs.windDirectionAverage);
                                            break;
                                        case 1:
                                            measurementOutput.SetInt16(weatherAveragerInputs.windDirectionMin);
                                            break;
                                        case 2:
                                            measurementOutput.SetInt16(weatherAveragerInputs.windDirectionMax);
                                            break;
                                        case 3:
                                            measurementOutput.SetDouble(weatherAveragerInputs.windSpeedAverage);
                                            break;
                                        case 4:
                                            measurementOutput.SetDouble(weatherAveragerInputs.windSpeedMin);
                                            break;
                                        case 5:
                                            measurementOutput.SetDouble(weatherAveragerInputs.windSpeedMax);
                                            break;
                                        case 6:
                                            measurementOutput.SetDouble(weatherAveragerInputs.temperatureAverage);
                                            break;
                                        case 7:
                                            measurementOutput.SetDouble(weatherAveragerInputs.humidityAverage);
                                            break;
                                        case 8:
                                            measurementOutput.SetDouble(weatherAveragerInputs.pressureAverage);
                                            break;
                                        case 9:
                                            measurementOutput.SetDouble(weatherAveragerInputs.rainGaugeAverage);
                                            break;
                                    }
                            }
                            break;
                    }
                }

                // The stop time and elapsed time are written together under one lock, so
                // ElapsedTime and UpdateParameters see a consistent pair.
                this.criticalSectionElapsedTime.Enter();

                if (measurementTimeInput != null)
                {
                    // Rebuilds the stop time from the start time on each call rather than adding
                    // to the previous value. For example, start 10:00:00 plus 90000 ms gives
                    // 10:01:30.
                    stopDateTimeZone.DateTime = startDateTimeZone.DateTime;
                    stopDateTimeZone.DateTime =
                        stopDateTimeZone.DateTime.AddMilliseconds(measurementTimeInput[0]);
                }
                if (elapsedTimeInput != null) elapsedTime = elapsedTimeInput[0];
                this.criticalSectionElapsedTime.Leave();

                // The short input is cast straight to CalibrationState. It is published in
                // UpdateParameters, under the elapsed-time lock.
                if (calibrationStateInput != null) calibrationState = (CalibrationState)calibrationStateInput[0];
            }

            // Raised after every Compute, including Timer2-only ones.
            OnNewData();
        }

        /// <summary>
        /// Does nothing while updates are suspended. Otherwise it marks the buffer's own outputs
        /// undefined and sets the start, stop and sound buffer times to DateTime.MinValue, which
        /// UpdateParameters treats as undefined.
        /// </summary>
        protected internal override void ResetParameters()
        {
            if (SuspendUpdate)
                return;

            base.ResetParameters();
            momentaryOverloadParameter.Undefined = true;
            persistentOverloadParameter.Undefined = true;
            stopDateTimeParameter.Undefined = true;
            stopDateTimeZone.DateTime = DateTime.MinValue;
            startDateTimeParameter.Undefined = true;
            startDateTimeZone.DateTime = DateTime.MinValue;
            soundBufferStartTimeParameter.Undefined = true;
            // Clears the DateTime of element 0 of the shared input array, not just the parameter,
            // so the next UpdateParameters keeps the sound buffer time undefined.
            if (soundBufferStartInput != null) soundBufferStartInput[0].DateTime = DateTime.MinValue;
            elapsedTimeParameter.UndefinedValue = TimeSpan.Zero;
            elapsedTimeParameter.Undefined = true;
            LrpmParameter.Undefined = true;
        }

        /// <summary>
        /// Writes the latched fields to the output parameters under
        /// criticalSectionupdateParameters. The finally block leaves the section and sets
        /// updateDoneEvent, even if a write throws.
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                this.criticalSectionupdateParameters.Enter();
                base.UpdateParameters();
                // Overload flags and trigger flags are published on every update, whether or not a
                // measurement is running.
                momentaryOverloadParameter.SetValue(momentaryOverload);
                persistentOverloadParameter.SetValue(persistentOverload);

                if (running)
                {
                    LrpmParameter.SetValue(lrpm);
                }

                internalFlagParameter.SetValue(internalFlagValue);
                externalFlagParameter.SetValue(externalFlagValue);

                // The spectrum number is held while stopped or during calibration, so the
                // displayed count does not move then.
                if (running && (!CalibrationActive))
                {
                    paramSpectrumNo.SetValue((double)spectrumNo);
                }

                DateTime stopDateTime;
                stopDateTime = this.stopDateTimeZone.DateTime;
                // DateTime.MinValue is the marker for no time. Any other value is published with
                // its time zone index and daylight saving flag.
                if (stopDateTime.Equals(DateTime.MinValue))
                {
                    stopDateTimeParameter.Undefined = true;
                }
                else
                {
                    stopDateTimeParameter.ValueDateTime = stopDateTimeZone.DateTime;
                    stopDateTimeParameter.ValueInt32 = stopDateTimeZone.TimeZone.Index;
                    stopDateTimeParameter.ValueBoolean =
                        stopDateTimeZone.UseDaylightSaving;
                }

                if (startDateTimeZone.DateTime.Equals(DateTime.MinValue))
                {
                    startDateTimeParameter.Undefined = true;
                }
                else
                {
                    startDateTimeParameter.ValueDateTime = startDateTimeZone.DateTime;
                    startDateTimeParameter.ValueInt32 = startDateTimeZone.TimeZone.Index;
                    startDateTimeParameter.ValueBoolean =
                        startDateTimeZone.UseDaylightSaving;
                }

                // With no sound buffer input assigned, the parameter keeps its previous state.
                if (soundBufferStartInput != null)
                {
                    if (soundBufferStartInput[0].DateTime == DateTime.MinValue)
                    {
                        soundBufferStartTimeParameter.Undefined = true;
                    }
                    else
                    {
                        soundBufferStartTimeParameter.ValueDateTime = soundBufferStartInput[0].DateTime;
                        soundBufferStartTimeParameter.ValueInt32 =
                            soundBufferStartInput[0].TimeZone.Index;
                        soundBufferStartTimeParameter.ValueBoolean =
                            soundBufferStartInput[0].UseDaylightSaving;
                    }
                }

                criticalSectionElapsedTime.Enter();
                // Converts milliseconds to ticks. For example, 1500 ms becomes 1500 * 10000 =
                // 15,000,000 ticks, or 1.5 s.
                TimeSpan time = new TimeSpan(elapsedTime * TimeSpan.TicksPerMillisecond);
                elapsedTimeParameter.ValueTimeSpan = time;
                calibrationStateParameter.SetValue(calibrationState);
                criticalSectionElapsedTime.Leave();

                // Read from the setup parameters rather than from the lines field, so the
                // tolerance spectrum size follows the current setup.
                int lines = (int)model.SetupParameters["Lines"].Value;
                // Tolerance window results are published only for Linear averaging, and only while
                // running or on the one forced pass after a None command.
                if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Linear)
                {
                    if (running || forceUpdateSpectrum)
                    {
                        // Windows are numbered 1 to 10 in the parameter names and stored at index
                        // t - 1 in the input arrays.
                        for (short t = 1; t <= 10; t++)
                        {
                            ToleranceCheck check = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + t].Value;
                            ToleranceValue toleranceValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + t].Value;
                            // Only enabled windows whose tolerance value is Sum are published.
                            if (check == ToleranceCheck.On && ToleranceValue.Sum == toleranceValue)
                            {
                                // Publishes a new maximum only when the input exceeds the current
                                // MAX_RMS. For example, 0.8 published and 0.9 in replaces it,
                                // while 0.7 in leaves it, along with its spectrum, RPM and LAF.
                                if (model.OutputParameters["MAX_RMS" + t].ValueDouble < maxRMSValues[t - 1])
                                {
                                    model.OutputParameters["MAX_RMS" + t].SetValue(maxRMSValues[t - 1]);

                                    short[] currentSpectrum = null;
                                    currentSpectrum = (short[])model.OutputParameters["Raw_TW" + t].Value;

                                    // Reuses the parameter's existing array when its length
                                    // already matches. Otherwise it allocates one of lines + 1
                                    // values before copying.
                                    if (currentSpectrum.Length != lines + 1)
                                    {
                                        currentSpectrum = new short[lines + 1];
                                    }
                                    for (int q = 0; q <= lines; q++)
                                    {
                                        currentSpectrum[q] = tolWinSpectrum[t - 1][q];
                                    }
                                    model.OutputParameters["Raw_TW" + t].SetValue((object)currentSpectrum);
                                    // Requires the measurement machine to be a
                                    // MeasurementMachineFFTBase, because the cast throws
                                    // otherwise. The RPM at the maximum is passed through its
                                    // ProcessIRPM.
                                    model.OutputParameters["TW_RPM" + t].SetValue(((MeasurementMachineFFTBase)this.measurementMachine).ProcessIRPM(rpmAtMaxValues[t - 1]));
                                    model.OutputParameters["TW_LAF" + t].SetValue(lafAtMaxValues[t - 1]);
                                }
                                // TOTAL_RMS is published on every eligible pass, whether or not
                                // the maximum changed.
                                model.OutputParameters["TOTAL_RMS" + t].SetValue(totalRMSValues[t - 1]);
                            }
                        }
                        // The forced pass is used once here, so later updates while stopped skip
                        // the tolerance windows.
                        if (forceUpdateSpectrum)
                            forceUpdateSpectrum = false;
                    }

                }
            }
            finally
            {
                this.criticalSectionupdateParameters.Leave();
                // Signals the update done event that Compute reset, releasing any waiter for this
                // cycle.
                updateDoneEvent.Set();
            }
        }
    }
}
