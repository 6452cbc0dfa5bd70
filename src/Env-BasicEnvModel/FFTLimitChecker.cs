/*
 * Checks a raw FFT spectrum against up to ten frequency-band tolerance windows of Sum type. For
 * each window it computes a total, latches one combined pass/fail result, and keeps the maximum
 * total with the spectrum, RPM and level reading captured at that maximum. A plug-in writes the
 * input arrays through the properties and reads the output arrays, while CommandHandler serializes
 * all work under a critical section. Start or Reset clears every output to MinValue markers; while
 * running, each TimerFFT compute command and a final Stop trigger one pass. A pass refreshes line
 * count and span from setup, converts only the union of window line ranges found by WindowsLimits,
 * then evaluates each window in turn.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class FFTLimitChecker : IDisposable
    {
        /// <summary>
        /// Sizes every spectrum buffer; the copy loops touch indices 0 through the configured line
        /// count inclusive, so the Lines setup value must stay at or below 6400 and each input
        /// spectrum must hold Lines + 1 entries.
        /// </summary>
        private const int MAX_FFT_LINES = 6401;
        protected Boolean disposed = false;
        private IModel model;
        private CriticalSection criticalSection;

        double[] absTempBuff = new double[MAX_FFT_LINES];
        /// <summary>
        /// Working copy of the input spectrum as doubles; UnitConversionAndScaling converts it in
        /// place, but only between the limits from WindowsLimits, so entries outside that union
        /// keep their raw values.
        /// </summary>
        double[] scaledFFTDataBuffer = new double[MAX_FFT_LINES];

        /// <summary>
        /// Taken from the model in the constructor and kept for the object's life; it supplies
        /// spectrum conversion, noise bandwidth, averaging time and the dB conversion used by
        /// CalculateTotal.
        /// </summary>
        VibrationUnitConversionScaled vibrationUnitConversionScaled;

        /// <summary>
        /// Input from plug-in.
        /// </summary>
        short[] fftSpectrumInput;
        /// <summary>
        /// Only element 0 is read, as the RPM stored when a window reaches a new maximum.
        /// </summary>
        short[] irpmInput;
        /// <summary>
        /// Element 0 or element 9 is read, depending on the broadband frequency weighting, when a
        /// window reaches a new maximum.
        /// </summary>
        short[] linstInput;

        /// <summary>
        /// Output to plug-in.
        /// </summary>
        double[] totalRMSValues = new double[] 
            { 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue,
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue
            };

        /// <summary>
        /// Highest total seen per window since the last clear, indexed by window number minus one;
        /// starting at double.MinValue means the first computed total always replaces it.
        /// </summary>
        double[] maxRMSValues = new double[] 
            { 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue,
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue, 
                double.MinValue
            };

        /// <summary>
        /// RPM reading captured whenever the matching entry of maxRMSValues is replaced;
        /// short.MinValue means no maximum yet.
        /// </summary>
        short[] rpmAtMaxValues = new short[] 
            { 
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue,
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue
            };

        /// <summary>
        /// Level reading captured at each new maximum; for weightings other than AC, CZ, BZ and BC
        /// it is never written and keeps short.MinValue.
        /// </summary>
        short[] lafAtMaxValues = new short[] 
            { 
                short.MinValue, 
                short.MinValue, 
                short.MinValue,
                short.MinValue, 
                short.MinValue,
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue, 
                short.MinValue
            };

        

        /// <summary>
        /// One raw input spectrum per window, copied unconverted from fftSpectrumInput at that
        /// window's maximum; rows are reset to Int16.MinValue, which the GUI shows as no data.
        /// </summary>
        short[][] tolWinSpectrum = new short[][] 
            { 
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES],
                new short[MAX_FFT_LINES]
            };

        /// <summary>
        /// A one-element array whose element 0 is overwritten in place, so a reader holding this
        /// array sees each new latched result until the setter swaps in another array.
        /// </summary>
        ToleranceResult[] latchedToleranceresult = new ToleranceResult[]
        {
            ToleranceResult.None
        };

        private Single frequencyResolution;
        /// <summary>
        /// Refreshed from the Lines setup value at the start of every pass; WindowsLimits reads it,
        /// so it must be set before that call.
        /// </summary>
        private int noOfLines;
        /// <summary>
        /// Refreshed from the Span setup value in each pass and read by CalculateTotal to locate
        /// the first displayed frequency.
        /// </summary>
        private int span;
        private TotalRMSCalculations totalRMSCalculations;
        /// <summary>
        /// Set only by InitializeOutputParameters, which runs in the constructor and on Start and
        /// Reset; Compute does nothing while it is false.
        /// </summary>
        private Boolean calculateTotalRMS;
        private IMeasurementMachine measurementMachine;
        /// <summary>
        /// True between Start or Continue and Stop or Reset; TimerFFT compute commands are ignored
        /// while false.
        /// </summary>
        private Boolean bIsRunning;

        /// <summary>
        /// Order matters: the conversion object is fetched before any pass can run, then outputs
        /// are cleared and the Sum check is evaluated from current setup, then the
        /// TotalRMSCalculations settings are applied.
        /// </summary>
        public FFTLimitChecker(Model model, IMeasurementMachine measurementMachine)
        {
            this.model = model;
            this.measurementMachine = measurementMachine;

            criticalSection = new CriticalSection();
            vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue(
                "VUCS_PRIMARY_KEY");
            totalRMSCalculations = new TotalRMSCalculations();

            InitializeOutputParameters();

            // These settings are static, so every instance shares them and they reflect whichever
            // instance was constructed last; this class applies them only here, so later setup
            // changes reach them only through a new instance.
            InitializeTotalRMSCalculation();
        }

        /// <summary>
        /// Must be assigned before the first pass; a value of Int16.MinValue at index 1 is treated
        /// as no data and skips unit conversion.
        /// </summary>
        public Int16[] FFTSpectrumInput
        {
            get { return fftSpectrumInput; }
            set { fftSpectrumInput = value; }
        }

        public Int16[] IRPMInput
        {
            get { return irpmInput; }
            set { irpmInput = value; }
        }

        public Int16[] LinstInput
        {
            get { return linstInput; }
            set { linstInput = value; }
        }

        /// <summary>
        /// Replacing an output array through its setter needs at least ten entries, because
        /// InitializeOutputParameters writes indices 0 through 9 of whatever array is current.
        /// </summary>
        public Double[] TotalRMSValuesOutput
        {
            get { return totalRMSValues; }
            set { totalRMSValues = value; }
        }

        public Double[] MaxRMSValuesOutput
        {
            get { return maxRMSValues; }
            set { maxRMSValues = value; }
        }

        public Int16[] RpmAtMaxValuesOutput
        {
            get { return rpmAtMaxValues; }
            set { rpmAtMaxValues = value; }
        }

        public Int16[] LafAtMaxValuesOutput
        {
            get { return lafAtMaxValues; }
            set { lafAtMaxValues = value; }
        }

        public ToleranceResult[] LatchedToleranceResultOutput
        {
            get { return latchedToleranceresult; }
            set { latchedToleranceresult = value; }
        }

        /// <summary>
        /// A replacement must have ten rows of at least MAX_FFT_LINES entries, since each clear
        /// fills every row completely.
        /// </summary>
        public Int16[][] TolWinSpectrumOutput
        {
            get { return tolWinSpectrum; }
            set { tolWinSpectrum = value; }
        }

        /// <summary>
        /// Every command runs inside the critical section, so a pass cannot overlap a clear issued
        /// through this method from another thread. Continue resumes without clearing, so maxima
        /// and the latched result carry over; commands not listed are ignored.
        /// </summary>
        public void CommandHandler(CommandType command, Object data)
        {
            try
            {
                criticalSection.Enter();
                switch (command)
                {
                    case CommandType.Start:
                        // Clearing before setting the flag means a new run starts with fresh
                        // maxima and a re-evaluated Sum check.
                        InitializeOutputParameters();
                        bIsRunning = true;
                        break;

                    case CommandType.Continue:
                        bIsRunning = true;
                        break;

                    case CommandType.Stop:
                        // A final pass on the most recent input is taken only if a run was active,
                        // so a second Stop does nothing extra.
                        if (true == bIsRunning)
                        {
                            Compute();
                        }
                        bIsRunning = false;
                        break;

                    case CommandType.Reset:
                        InitializeOutputParameters();
                        bIsRunning = false;
                        break;

                    case CommandType.Compute:
				        // The && short-circuits, so data is unboxed to a timer value only while
				        // running; other timers fall through without work.
				        if ( (true == bIsRunning ) &&
					        ( ((FrontendBase.Timers)data) == FrontendBase.Timers.TimerFFT ) )
				        {
					        Compute();
				        }
				        break;
                }
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        private void Compute()
        {
            // The flag reflects setup as of the last clear, so enabling a Sum window mid-run has
            // no effect until Start or Reset.
            if (true == calculateTotalRMS)
            {
                CheckDataOnToleranceWindow();
            }
        }

        /// <summary>
        /// This function will reset all internal variables of this class.
        /// </summary>
        private void InitializeOutputParameters()
        {
            //Resetting output to default.
            calculateTotalRMS = false;
            // Totals are computed only under linear averaging; with any other averaging type the
            // flag stays false and every pass is skipped.
            if (AveragingType.Linear ==
                (AveragingType)model.SetupParameters["AveragingType"].Value)
            {
                // Setup keys are numbered 1 to 10 while the output arrays are indexed 0 to 9; the
                // loop stops at the first window that is on and of Sum type.
                for (int i = 1; i <= 10; i++)
                {
                    if ((ToleranceValue.Sum == (ToleranceValue)model.SetupParameters["ToleranceValue" + i.ToString()].Value)
                        && (ToleranceCheck.On == (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i.ToString()].Value))
                    {
                        calculateTotalRMS = true;
                        break;
                    }
                }
            }

            // Besides the four per-window arrays, each of the ten spectrum rows is filled across
            // all 6401 entries, so a clear writes 64,010 spectrum values.
            for (Int16 i = 0; i < 10; i++)
            {
                this.totalRMSValues[i] = Double.MinValue;
                this.maxRMSValues[i] = Double.MinValue;
                this.rpmAtMaxValues[i] = Int16.MinValue;
                this.lafAtMaxValues[i] = Int16.MinValue;

                //Intialize spectrum(of certain tolerance) buffers with Int16.MinValue for GUI to know there is no information and to display "-"
                for (Int16 j = 0; j < FFTLimitChecker.MAX_FFT_LINES; j++)
                {
                    this.tolWinSpectrum[i][j] = Int16.MinValue;
                }
            }

            // Back at None, the latch takes the next window result as it is.
            latchedToleranceresult[0] = ToleranceResult.None;
        }

        /// <summary>
        /// Calculate lower lower and upper limit required for 
        /// Total RMS calculations from tolerances.
        /// Will also calculate frequency range.
        /// </summary>
        /// <param name="lowerLimit"></param>
        /// <param name="upperLimit"></param>
        private void WindowsLimits(out int lowerLimit, out int upperLimit)
        {
            // The lower limit starts at noOfLines and the upper at 0, so the first in-range window
            // sets both; if no Sum window is on and in range, the method returns noOfLines and 0
            // unchanged, an inverted range.
            lowerLimit = this.noOfLines;
            upperLimit = 0;
            int tempLowerLimit = 0;
            int tempUpperLimit = noOfLines - 1;
            Single deltaWindow1LowerLimit = 0;
            Single deltaWindow1UpperLimit = 0;
            Single lowerFreq = 0;
            Single upperFreq = 0;

            span = (int)model.SetupParameters["Span"].Value;
            // span / 2 is integer division before the conversion to Single: a span of 1001 gives
            // 500, so the bounds are centre minus 500 and centre plus 500.
            lowerFreq = (Single)model.SetupParameters["CentreFrequency"].Value - (span / 2);
            upperFreq = (Single)model.SetupParameters["CentreFrequency"].Value + (span / 2);
            ToleranceCheck toleranceOnOff = ToleranceCheck.On;
            ToleranceValue tolValue = ToleranceValue.Peak;

            for (Int16 j = 1; j <= 10; j++)
            {
                toleranceOnOff = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + j.ToString()].Value;
                tolValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + j.ToString()].Value;
                if ((ToleranceCheck.On == toleranceOnOff)
                    && (ToleranceValue.Sum == tolValue))
                {
                    tempLowerLimit = 0;
                    tempUpperLimit = noOfLines - 1;

                    deltaWindow1UpperLimit = (Single)model.SetupParameters["ToleranceFreqRangeUpperLimit" + j.ToString()].Value;
                    deltaWindow1LowerLimit = (Single)model.SetupParameters["ToleranceFreqRangeLowerLimit" + j.ToString()].Value;
                    // Hertz per line: with span 1000 and 400 lines each line covers 2.5 Hz.
                    frequencyResolution = (Single)span / (Single)noOfLines;

                    //Check whether frequency range is inside displayed part of spectrum
                    //If it isnt, it can be ignored
                    if ((deltaWindow1UpperLimit < lowerFreq) || (deltaWindow1LowerLimit > upperFreq))
                    {
                        totalRMSValues[j - 1] = Double.MinValue;
                    }
                    else
                    {
                        //Narrow frequency range down to displayed part of spectrum
                        if (deltaWindow1LowerLimit < lowerFreq)
                        {
                            // Clamping keeps the line indices within 0 to noOfLines: with a
                            // displayed band of 0 to 1000 Hz, a window of 150 to 1200 Hz becomes
                            // 150 to 1000 Hz.
                            deltaWindow1LowerLimit = lowerFreq;
                        }
                        if (deltaWindow1UpperLimit > upperFreq)
                        {
                            deltaWindow1UpperLimit = upperFreq;
                        }

                        tempLowerLimit = (int)((deltaWindow1LowerLimit - lowerFreq) / frequencyResolution);
                        tempUpperLimit = (Int32)((deltaWindow1UpperLimit - lowerFreq) / frequencyResolution);

                        if (tempLowerLimit < lowerLimit)
                        {
                            lowerLimit = tempLowerLimit;
                        }
                        if (tempUpperLimit > upperLimit)
                        {
                            upperLimit = tempUpperLimit;
                        }
                    }
                }//end if-else
            }//end for
        }

        /// <summary>
        /// Each window's own line range is recomputed here with the same clamping and truncation as
        /// in WindowsLimits, so it falls inside the range converted earlier in the pass.
        /// </summary>
        private void CheckDataOnToleranceWindow()
        {
            int tempLowerLimit = 0;
            int tempUpperLimit = noOfLines - 1;
            Single deltaWindowLowerLimit = 0;
            Single deltaWindowUpperLimit = 0;
            ToleranceResult toleranceResult;
            // Lines and Span are read fresh on every pass, before WindowsLimits, which depends on
            // noOfLines.
            noOfLines = (int)model.SetupParameters["Lines"].Value;
            span = (int)model.SetupParameters["Span"].Value;

            //Copy data into double array
            for (int i = 0; i <= noOfLines; i++)
            {
                // Copies noOfLines + 1 values, indices 0 to noOfLines inclusive: 401 values for
                // 400 lines.
                scaledFFTDataBuffer[i] = (double)fftSpectrumInput[i];
            }

            //Perform unit conversion and scaling only on necessary part of spectrum
            int upperLimit;
            int lowerLimit;
            // Converting only lines lowerLimit to upperLimit limits the work to bands some window
            // needs.
            WindowsLimits(out lowerLimit, out upperLimit);
            UnitConversionAndScaling(scaledFFTDataBuffer,
                                     lowerLimit,
                                     upperLimit);

            //Will be needed for correct total RMS calculation.
            Single lowerFreq = (Single)model.SetupParameters["CentreFrequency"].Value - (span / 2);
            Single upperFreq = (Single)model.SetupParameters["CentreFrequency"].Value + (span / 2);

            ToleranceCheck toleranceOnOff = ToleranceCheck.On;
            ToleranceValue tolValue = ToleranceValue.Peak;
            for (Int16 j = 1; j <= 10; j++)
            {
                toleranceOnOff = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + j.ToString()].Value;
                tolValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + j.ToString()].Value;
                if ((ToleranceCheck.On == toleranceOnOff)
                    && (ToleranceValue.Sum == tolValue))
                {
                    tempLowerLimit = 0;
                    tempUpperLimit = noOfLines - 1;

                    deltaWindowUpperLimit = (Single)model.SetupParameters["ToleranceFreqRangeUpperLimit" + j.ToString()].Value;
                    deltaWindowLowerLimit = (Single)model.SetupParameters["ToleranceFreqRangeLowerLimit" + j.ToString()].Value;
                    frequencyResolution = (Single)span / (Single)noOfLines;

                    //Check whether frequency range is inside displayed part of spectrum
                    //If it isnt, it can be ignored
                    if ((deltaWindowUpperLimit < lowerFreq) || (deltaWindowLowerLimit > upperFreq))
                    {
                        // An out-of-band window yields no total, no tolerance result and no
                        // maximum update in this pass.
                        totalRMSValues[j - 1] = double.MinValue;
                    }
                    else
                    {
                        //Narrow frequency range down to displayed part of spectrum
                        if (deltaWindowLowerLimit < lowerFreq)
                        {
                            deltaWindowLowerLimit = lowerFreq;
                        }
                        if (deltaWindowUpperLimit > upperFreq)
                        {
                            deltaWindowUpperLimit = upperFreq;
                        }

                        tempLowerLimit = (int)((deltaWindowLowerLimit - lowerFreq) / frequencyResolution);
                        tempUpperLimit = (int)((deltaWindowUpperLimit - lowerFreq) / frequencyResolution);

                        double totRMS = 0;

                        //Calculate total RMS
                        totRMS = CalculateTotal(scaledFFTDataBuffer,
                                                tempLowerLimit, tempUpperLimit,
                                                (YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value);

                        // The stored total is already in dB form divided by 100 when the y-axis is
                        // Engineering and scaling is one of the four listed in CalculateTotal;
                        // otherwise it is the value from TotalRMSCalculations.
                        totalRMSValues[j - 1] = totRMS;

                        //Check spectrum against tolerance windows to determine a PASS/FAIL result.
                        toleranceResult = ((MeasurementMachineFFTBase)measurementMachine).postProcessing.CalculateToleranceResultForDeltaWindow(j, totRMS);

                        // The latch combines results across windows and across passes until the
                        // next clear: None or Passed take the current window's result as it is, a
                        // one-sided failure escalates to BeyondLimits when the opposite or a
                        // both-sided failure follows, and BeyondLimits stays. Example: window 1
                        // BelowLimit then window 3 AboveLimit gives BeyondLimits; BelowLimit
                        // followed by Passed stays BelowLimit.
                        switch (latchedToleranceresult[0])
                        {
                            case ToleranceResult.Passed:
                            case ToleranceResult.None:
                                {//Latch the first available tolerance result.
                                    latchedToleranceresult[0] = toleranceResult;
                                    break;
                                }
                            case ToleranceResult.BelowLimit:
                                {//Latch a Fail result
                                    if ((toleranceResult == ToleranceResult.AboveLimit)
                                        || (toleranceResult == ToleranceResult.BeyondLimits))
                                    {
                                        latchedToleranceresult[0] = ToleranceResult.BeyondLimits;
                                    }
                                    break;
                                }
                            case ToleranceResult.AboveLimit:
                                {//Latch a Fail result
                                    if ((toleranceResult == ToleranceResult.BelowLimit)
                                        || (toleranceResult == ToleranceResult.BeyondLimits))
                                    {
                                        latchedToleranceresult[0] = ToleranceResult.BeyondLimits;
                                    }
                                    break;
                                }
                            case ToleranceResult.BeyondLimits:
                                {//No change.
                                    latchedToleranceresult[0] = ToleranceResult.BeyondLimits;
                                    break;
                                }
                        }//switch ends

                        // Using <= means an equal total also counts as a new maximum, so ties
                        // refresh the captured spectrum, RPM and level to the latest pass.
                        if (maxRMSValues[j - 1] <= totRMS)
                        {
                            maxRMSValues[j - 1] = totRMS;

                            //Copy fft spectrum into maxSpectrum
                            for (int i = 0; i <= noOfLines; i++)
                            {
                                // The snapshot is the raw input, not the converted buffer, so it
                                // matches what was received from the plug-in.
                                tolWinSpectrum[j - 1][i] = fftSpectrumInput[i];
                            }

                            rpmAtMaxValues[j - 1] = irpmInput[0];

                            //Use only max value
                            if ((BroadBandFreqWeight.AC == (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) ||
                                (BroadBandFreqWeight.CZ == (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value))
                            {
                                // The weighting picks which element of linstInput is kept: AC or
                                // CZ uses element 0, BZ or BC element 9.
                                lafAtMaxValues[j - 1] = linstInput[0];
                            }
                            else if ((BroadBandFreqWeight.BZ == (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) ||
                                     (BroadBandFreqWeight.BC == (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value))
                            {
                                lafAtMaxValues[j - 1] = linstInput[9];
                            }
                        }//Calculations on latched max and RPMatMax and LAIatMax ends.
                    }
                }
                else
                {
                    // Windows that are off or not of Sum type get the no-data marker on every
                    // pass, even if an earlier pass stored a total for them.
                    totalRMSValues[j - 1] = double.MinValue;
                }
            }//end for each delta window
        }

        /// <summary>
        /// The display and scaling names are stored as enum name strings, and all three settings go
        /// on the TotalRMSCalculations type itself, not on the instance field.
        /// </summary>
        private void InitializeTotalRMSCalculation()
        {
            //Initializing Calculations externally for faster calculations
            TotalRMSCalculations.YAxisDisplay = ((YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value).ToString();
            TotalRMSCalculations.Scaling = ((Scaling)model.SetupParameters["Scaling"].Value).ToString();

            // Window types other than Hanning and Rectangular leave the factor at whatever value
            // it already had.
            switch ((WindowType)model.SetupParameters["WindowType"].Value)
            {
                case WindowType.Hanning:
                    {//Cos wndow factor
                        TotalRMSCalculations.WindowTypeFactor = 1.5;
                        break;
                    }
                case WindowType.Rectangular:
                    {//Expo window factor
                        TotalRMSCalculations.WindowTypeFactor = 1.0;
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads the span field, so it relies on the current pass having refreshed it before the
        /// call.
        /// </summary>
        private double CalculateTotal(double[] tempBuff, Int32 leftIndex, Int32 rightIndex, YaxisDisplay yAxisType)
        {
            double totalRMS = 0;

            Single lowerFreq = (Single)model.SetupParameters["CentreFrequency"].Value - (span / 2);

            if ((0 == lowerFreq) && (0 == leftIndex))//first FFT line
            {
                leftIndex = 1;//Starting after DC value
            }

            totalRMS = totalRMSCalculations.CalculateTotal(tempBuff,
                                                          leftIndex, rightIndex,
                                                          vibrationUnitConversionScaled.NoiseBandwidth,
                                                          vibrationUnitConversionScaled.AvgTime);

            // Only these four scalings are converted to dB, and only for an Engineering y-axis;
            // any other combination returns the total unchanged.
            switch ((Scaling)model.SetupParameters["Scaling"].Value)
            {
                case Scaling.Pwr:
                case Scaling.RMS:
                case Scaling.Peak:
                case Scaling.PeakPeak:
                    {
                        if (YaxisDisplay.Engineering == yAxisType)
                        {
                            totalRMS = (vibrationUnitConversionScaled.ConvertAbsTodBValue(totalRMS)) / 100.0;
                        }
                        break;
                    }
            }

            return totalRMS;
        }

        private void UnitConversionAndScaling(double[] dataBuffer, int lowerLimit,
                                              int upperLimit)
        {
            // Element 1, not 0, is the no-data test; when it holds Int16.MinValue the buffer keeps
            // raw values and the totals are computed from them.
            if (dataBuffer[1] != Int16.MinValue)
            {//Data present; convert.
                //Find spectrum with selected units
                vibrationUnitConversionScaled.CalculateSpectrum(dataBuffer,
                                                                    lowerLimit, upperLimit);
                //From dBpxIP into ScaledVlaue
                vibrationUnitConversionScaled.CovertToAbsValues(dataBuffer,
                                                                    lowerLimit, upperLimit);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose method of this object
        /// </summary>
        ~FFTLimitChecker()
        {
            // From the finalizer only the flag is set; managed references are left alone because
            // the objects they point to may already be finalized.
            Dispose(false);
        }

        /// <summary>
        /// Dispose method of this object
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed first, so the finalizer never runs Dispose(false) after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
            Dispose(true);
        }
        /// <summary>
        /// Dispose method of this object
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                // The flag makes repeated calls do nothing after the first.
                if (false == disposed)
                {
                    if (disposing)
                    {
                        fftSpectrumInput = null;
                        irpmInput = null;
                        linstInput = null;
                        totalRMSCalculations = null;
                        // With model null, any later command that reaches a setup read throws
                        // NullReferenceException.
                        model = null;
                        measurementMachine = null;
                    }
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
