/*
 * Collects one channel's front-end levels into one-minute result buffers, one sample per Timer3
 * compute command while running. count is the sample index within the minute: Reset aligns it to
 * the wall clock, and Compute stores the sample at count. Compute also accumulates linear doses,
 * dB sums, extremes and the level histogram unless a calibration is flagged, and reads weather and
 * utility board values. When count reaches maxCount the next compute resets for the following
 * minute, and endOfData is raised only if the minute was covered from its first sample.
 * FrontendInputs and CicInputs must be set before Compute runs with sampling enabled.
 */
using System;
using System.Linq;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Summary description for OneMinuteData.
    /// Provides one-minute data that can be saved to hard disk or USB.
    /// The OneMinuteData aggregates the OutputsCPB and CicDataInOut classes, calls Reset, and accepts settings commands.
    /// </summary>
    public class OneMinuteData : IDisposable
    {

        #region Class constants
        /// <summary>Class width [0.01dB].</summary>
        private const short classWidth = 100;
        private const int noClasses = 110;
        #endregion
        //--------------------------------------
        #region Private variables
        /// <summary>Use to check for multiple calls</summary>
        protected bool disposed = false;
        /// <summary>
        /// Selects this channel's row from every front-end output passed to FrontendInputs.
        /// </summary>
        private TChannels channel;
        private IMeasurementMachine measurementMachine;
        private FrontendBase frontEnd;
        private WeatherHandler weatherHandler;
        private PNLT_EPNL pnltEpnl;
        /// <summary>
        /// Set by Start and cleared by SamplesPerSecond; while it is false, Compute only checks the
        /// weather station type.
        /// </summary>
        private bool running;
        /// <summary>
        /// True when the minute's sampling began at or before its first sample, which is the
        /// condition for raising endOfData.
        /// </summary>
        private bool fullData;
        private FreqWeight frequencyWeighting;
        private FreqWeight frequencyWeighting2;
        private FreqWeight peakFrequencyWeighting;
        private TimeWeight timeWeighting;
        private bool  indicateCalibration;
        private int splWeightingIndex;
        private int splWeightingIndex2;
        /// <summary>
        /// Row of lInst10msInput used for the histogram: 0 for Fast time weighting and 1 for any
        /// other.
        /// </summary>
        private int statisticsTimeWeighting;
        /// <summary>
        /// Sample index within the current minute. Negative values wait for the next minute
        /// boundary, and values at or above maxCount trigger a reset.
        /// </summary>
        private int count;
        private int samplesPerSecond;
        private int maxCount;
        /// <summary>
        /// Stays true from the first sample that sees the CIC running until count passes half the
        /// minute.
        /// </summary>
        private bool cicRunningThisMinute;
        private bool fullOctave;
        /// <summary>
        /// Number of CPB bands copied and passed to the PNLT calculation; an AxisDescriptor command
        /// replaces it with the axis count.
        /// </summary>
        private int maxNoFrequencies = 33;
        /// <summary>
        /// Lower and upper histogram edges in 0.01 dB. Samples below the first are counted as
        /// under-range, and samples at or above the second as over-range.
        /// </summary>
        private short underRangeLimit;
        private short overRangeLimit;
        private UtilityBoardHandler utilityBoardHandler;
        // Inputs from CPB front-end
        private short[,] lInst10msInput;
        /// <summary>
        /// References to this channel's front-end output rows, replaced on each FrontendInputs set
        /// and cleared on Dispose.
        /// </summary>
        private short[] leqInput;
        private short[] lieqInput;
        private short[] lmaxInput;
        private short[] lpkInput;
        private short[,] cpbLeqInput;
        private bool[] overloadInput;
        private CicDataInOut cicInputs;
        private OneMinuteDataInOut outputs;

        #endregion
        //--------------------------------------
        #region Properties
        /// <summary>Set the Front end.
        /// </summary>
        public OutputsCPB FrontendInputs
        {
            // Each front-end output array is indexed by channel, so only the rows for this channel
            // are kept; this must be set before Compute.
            set {
                lInst10msInput = value.LInst10msOutput[(int)this.channel];
                leqInput = value.LeqOutput[(int)this.channel];
                lieqInput = value.LimOutput[(int)this.channel];
                lmaxInput = value.LMaxOutput[(int)this.channel];
                cpbLeqInput = value.CpbLeqOutput[(int)this.channel];
                overloadInput = value.OverloadOutput[(int)this.channel];
                lpkInput = value.LpkOutput[(int)this.channel];   
            }
        }

        /// <summary>
        /// CIC data interface.
        /// </summary>
        /// <value>The CPB inputs.</value>
        public CicDataInOut CicInputs
        {
            set { cicInputs = value; }
        }

        /// <summary>
        /// Outputs interface
        /// </summary>
        /// <value>The outputs.</value>
        public OneMinuteDataInOut Outputs
        {
            get { return outputs; }
        }
        /// <summary>Set the full-scale level [0.01dB]. The over-range limit is the full-scale level and the under-range limit lies 110 dB below it.
        /// </summary>
        public short FullScaleLevel
        {
            set {
                overRangeLimit = value;
                // Example: a full-scale level of 14000 gives an under-range limit of 3000 and a
                // start level of 30.0 dB, spanning the 110 classes of 1 dB.
                underRangeLimit = (short)(overRangeLimit - 110 * classWidth);
                outputs.distributionStartLevelOutput = (float)((double)underRangeLimit / 100.0);
            }
        }
        /// <summary>Set the front-end.
        /// </summary>
        public FrontendBase FrontEnd
        {
            set { frontEnd = value; }
        }
        /// <summary>Set the frequency weighting 
        /// </summary>
        public FreqWeight FrequencyWeighting
        {
            set { 
                frequencyWeighting = value;
                WeightingIndex();
            }
        }
        /// <summary>Set the second frequency weighting. -1 means undefined and selects
        /// A-weighting.
        /// </summary>
        public FreqWeight FrequencyWeighting2
        {
            set 
            { 
                // NoFreqWeight falls back to A, so leqInput and lmaxInput are never indexed with
                // it.
                if (value != FreqWeight.NoFreqWeight)
                {
                    frequencyWeighting2 = value;
                }
                else
                {
                    frequencyWeighting2 = FreqWeight.A;
                }
                WeightingIndex();
            }
        }
        /// <summary>Set the frequency weighting peak.
        /// </summary>
        public FreqWeight PeakFrequencyWeighting
        {
            set { peakFrequencyWeighting = value; }
        }
        /// <summary>Indicate a calibration task running.
        /// </summary>
        public bool IndicateCalibration
        {
            set { indicateCalibration = value; }
        }
        /// <summary>Set the time weighting
        /// </summary>
        public TimeWeight TimeWeighting
        {
            set { timeWeighting = value; 
                  WeightingIndex(); 
            }
        }
        /// <summary>Number of samples per second.
        /// </summary>
        public int SamplesPerSecond
        {
            set 
            { 
                // Changing the rate stops sampling until the next Start command and resizes the
                // output buffers. For example, 2 samples per second gives a maxCount of 120.
                running = false;
                samplesPerSecond = value;
                maxCount = 60 * samplesPerSecond;
                outputs.Initialize( maxCount, maxNoFrequencies );
            }
        }
        /// <summary>Query interface to OneMinuteData.
        /// </summary>
        public bool SetupAllowed
        {
            // True only after the first sample and before 55 seconds into the minute, which at 2
            // samples per second is count 1 to 109.
            get { return (count > 0 && count < (55 * samplesPerSecond)); }
        }

        #endregion

        #region Constructor/Destructor
        /// <summary>Constructor for the OneMinuteData class
        /// </summary>
        /// <param name="channel">Used channel, one of
        /// TChannels.LeftCannel, TChannels.RightChannel.</param>
        public OneMinuteData(PRIROLOR.BasicEnv.Hardware.TChannels channel, IMeasurementMachine measurementMachine)
        {
            this.channel = channel;
            this.measurementMachine = measurementMachine;
            // The machine must be a MeasurementMachineNMT, and the weather and utility board
            // handlers are taken from it once, here.
            this.weatherHandler = ((MeasurementMachineNMT)measurementMachine).WeatherHandler;
            this.utilityBoardHandler = ((MeasurementMachineNMT)measurementMachine).UtilityBoardHandler;
            this.pnltEpnl = new PNLT_EPNL();
            running = false;
            frequencyWeighting = FreqWeight.A;
            timeWeighting = TimeWeight.Fast;
            WeightingIndex();

            // The defaults are 2 samples per second and a full-scale level of 14000, giving 120
            // samples per minute and a start level of 30.0 dB.
            samplesPerSecond = 2;
            maxCount = 60 * samplesPerSecond;

            overRangeLimit = 14000;
            underRangeLimit = (short)(overRangeLimit - noClasses * classWidth);

            // Outputs are created before Reset, which writes into them and compares against their
            // start time.
            outputs = new OneMinuteDataInOut( maxCount, maxNoFrequencies, noClasses );
            outputs.distributionStartLevelOutput = (float)((double)underRangeLimit / 100.0);

            Reset(2);
        }
        /// <summary>Audit interface for OneMinuteData.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch(command)
            {
                case CommandType.Start:
                    // Start enables sampling and realigns count to the current time.
                    running = true;
                    Reset(3);
                    break;
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;
                case CommandType.AxisDescriptor:
                    AxisDescriptor axis = (AxisDescriptor) data;
                    // A Delta of 1 marks full-octave resolution, for which PNL and PNLT are not
                    // computed.
                    this.fullOctave = axis.Delta == 1;
                    // maxNoFrequency depends on resolution of the PNLT evaluation axis
                    this.maxNoFrequencies = axis.Count;
                    this.outputs.Initialize( maxCount, maxNoFrequencies );
                    break;
            }
        }

        /// <summary>Fills max length buffers with -32768, 0x8000 .
        /// </summary>
        public void Reset( int caller)
        {
            // count indicates position in the 2 times 120 long arrays
            System.DateTime currentTime = ((MeasurementMachineNMT)measurementMachine).CurrentTime;
            // Truncates the current UTC time to the whole minute.
            long min = currentTime.Ticks / 
                            TimeSpan.TicksPerMinute;
            min = min * TimeSpan.TicksPerMinute;
            // If the current minute equals the stored start time, that minute has already been
            // sampled, so count goes negative and the buffers collect the next minute. Example at
            // 2 samples per second, 12:00:59.500 with startTime 12:00: count = 118 + 1 - 120 = -1,
            // startTime becomes 12:01 and fullData is true.
            if (min==outputs.startTime.Ticks)
            {
                outputs.startTime = new DateTime( min + TimeSpan.TicksPerMinute );
                // Exactly 500 ms adds one, which counts the second sample of a second at 2 samples
                // per second.
                int temp = currentTime.Second * samplesPerSecond +
                           (currentTime.Millisecond == 500 ? 1 : 0) -
                           maxCount;
                count = temp;
            }
            else
            {
                // Otherwise sampling joins the current minute partway through. At 12:00:20.500,
                // count is 41, the first 41 slots stay at -32768 and fullData is false.
                outputs.startTime = new DateTime( min );
                int temp =(currentTime.Second * samplesPerSecond + 
                          (currentTime.Millisecond == 500 ? 1 : 0));
                count = temp;
            }

            fullData = count<= 0;

            // -32768 marks a slot with no sample in every level buffer.
            for (int i = 0; i < maxCount; i++)
            {
                outputs.leqSamples[0][i] = -32768;
                outputs.leqSamples[1][i] = -32768;
                outputs.lieqSamples[0][i] = -32768;
                outputs.lieqSamples[1][i] = -32768;
                outputs.lmaxSamples[0][i] = -32768;
                outputs.lmaxSamples[1][i] = -32768;
                outputs.lpeakSamples[i] = -32768;
                for (int j = 0; j < maxNoFrequencies; j++)
                {
                    outputs.cpbLeqSamples[i,j] = -32768;
                }
                outputs.pnlSamples[i] = -32768f;
                outputs.pnltSamples[i] = -32768f;
                outputs.cicSamples[i] = false;
            }

            // --------------------------------------------
            for (int i = 0; i < outputs.windDirection.Length; i++)
            {
                // The wind buffers are cleared over their own length because they hold one value
                // per second.
                outputs.windDirection[i] = -32768;
                outputs.windSpeed[i] = -32768;
            }

            // Accumulators restart at zero, and extremes start at the opposite end of the short
            // range so that the first sample replaces them.
            outputs.overload = false;
            outputs.leqSum = 0.0;
            outputs.leqSumSquare = 0.0;
            outputs.leqDose = 0.0;
            outputs.leq2Dose = 0.0;
            outputs.lieqDose = 0.0;
            outputs.leqDoseCount = 0;
            outputs.lmaxLeq = -32768;
            outputs.lminLeq = 32767;
            outputs.lmax = -32768;
            outputs.lmin = 32767;
            // statistics holds the 110 class counts, followed by the total, under-range and
            // over-range counts at indices 110, 111 and 112.
            for (int i = 0; i < outputs.statistics.Length; i++)
            {
                outputs.statistics[i] = 0;
            }

            outputs.weatherCountR1 = 0;
            outputs.weatherCountR2 = 0;
            outputs.weatherCountR3 = 0;
            outputs.weatherCountR5 = 0;

            outputs.windSpeedAverage = 0.0f;
            // Weather minimums start at int.MaxValue and maximums at int.MinValue, so the first
            // reading sets both.
            outputs.windSpeedMin     = int.MaxValue;
            outputs.windSpeedMax     = int.MinValue;
            outputs.windDirectionSum[0]= 0.0f;
            outputs.windDirectionSum[1] = 0.0f;
            outputs.windDirectionMin = int.MaxValue;
            outputs.windDirectionMax = int.MinValue;
            outputs.temperatureAverage = 0.0f;
            outputs.temperatureMin     = int.MaxValue;
            outputs.temperatureMax     = int.MinValue;
            outputs.humidityAverage = 0.0f;
            outputs.humidityMin     = int.MaxValue;
            outputs.humidityMax     = int.MinValue;
            outputs.pressureAverage = 0.0f;
            outputs.pressureMin     = int.MaxValue;
            outputs.pressureMax     = int.MinValue;
            outputs.rainGaugeAverage = 0.0f;
            outputs.rainGaugeMin     = int.MaxValue;
            outputs.rainGaugeMax     = int.MinValue;
            outputs.internalTemperatureAverage = 0.0f;
            outputs.internalTemperatureMin     = int.MaxValue;
            outputs.internalTemperatureMax     = int.MinValue;
            outputs.externalPowerAverage = 0.0f;
            outputs.externalPowerMin     = int.MaxValue;
            outputs.externalPowerMax     = int.MinValue;
            outputs.endOfData = false;
        }
        #endregion
        #region Private methodes

        /// <summary>Compute called by the FrontendBase controller.
        /// </summary>
        private void Compute()
        {
            if (this.running)
            {
                // Weather data is delivered once per second: 
                // at 2 samples per second parse it at even samples only
                if (samplesPerSecond == 2)
                {
                    // Weather is parsed once per second: at 2 samples per second only on even
                    // counts, and at any other rate on every call.
                    if (count % 2 == 0)
                    {
                        weatherHandler.ParseWeatherDataR1();
                        weatherHandler.ParseWeatherDataR2();
                        weatherHandler.ParseWeatherDataR3();
                        weatherHandler.ParseWeatherDataR5();
                    }
                }
                else
                {
                    weatherHandler.ParseWeatherDataR1();
                    weatherHandler.ParseWeatherDataR2();
                    weatherHandler.ParseWeatherDataR3();
                    weatherHandler.ParseWeatherDataR5();
                }
                
                // Reaching the end of the minute starts the next one before the current sample is
                // stored.
                if (count >= maxCount)
                {
                    Reset(4); // completing
                }

                // Samples with a negative count, still waiting for the minute boundary, are
                // neither stored nor accumulated.
                if ( count >= 0 && count < maxCount)
                {
                    // Equivalent levels are indexed by frequency weighting alone, while the Lmax
                    // input uses the combined signal number from WeightingIndex.
                    outputs.leqSamples[0][count] = leqInput[(int)frequencyWeighting];
                    outputs.leqSamples[1][count] = leqInput[(int)frequencyWeighting2];
                    outputs.lieqSamples[0][count] = lieqInput[(int)frequencyWeighting];
                    outputs.lieqSamples[1][count] = lieqInput[(int)frequencyWeighting2];
                    outputs.lmaxSamples[0][count] = lmaxInput[splWeightingIndex];
                    outputs.lmaxSamples[1][count] = lmaxInput[splWeightingIndex2];
                    outputs.lpeakSamples[count] = lpkInput[(int)peakFrequencyWeighting];
                    int i;
                    for (i = 0; i < maxNoFrequencies; i++)
                    {
                        // Only row 0 of the CPB input is copied for each band.
                        outputs.cpbLeqSamples[count,i] = cpbLeqInput[0,i];
                    }
                    // Each band is divided by ten and rounded before PNLT; for example, 6543
                    // becomes 654.
                    short[] input = new Int16[maxNoFrequencies];
                    for (int j = 0; j < maxNoFrequencies; j++)
                    {
                        input[j] = (Int16)Math.Round((cpbLeqInput[0,j] / 10.0));
                    }
                    // PNL and PNLT are computed only for fractional-octave axes; for full octave
                    // they stay -32768.
                    if(!fullOctave)
                    {
                        pnltEpnl.GetPNLT(ref input);
                        outputs.pnlSamples[count] = pnltEpnl.PNL;
                        outputs.pnltSamples[count] = pnltEpnl.PNLT;
                    }
                    // Update the calibration status indicator flags
                    if (cicInputs.running)
                    {
                        // A CIC found running at any sample marks the minute as calibrating.
                        cicRunningThisMinute = true;
                    }
                    // While calibrating, samples in the first half of the minute are only flagged
                    // with indicateCalibration and are left out of doses, extremes and the
                    // histogram. From the half-way point the flag is cleared.
                    if (cicRunningThisMinute && (count < maxCount / 2))
                    {
                            outputs.cicSamples[count] = indicateCalibration;
                    }
                    else
                    {
                        // End calibration flags: All the channels from CIC has finished.
                        cicRunningThisMinute = false;
                        outputs.cicSamples[count] = false;
                        // Accumulate doses, sums and extremes of the first and second
                        // frequency weighting and of LIeq
                        short x = (short)(this.leqInput[(int)this.frequencyWeighting]);
                        short y = (short)(this.leqInput[(int)this.frequencyWeighting2]);
                        short z = (short)(this.lieqInput[(int)this.frequencyWeighting]);
                        // Doses are summed in the linear domain via FromdB100, while leqSum and
                        // leqSumSquare keep the 0.01 dB values for the mean and standard
                        // deviation.
                        double xDose = DB100.FromdB100(x);
                        double yDose = DB100.FromdB100(y);
                        double zDose = DB100.FromdB100(z);
                        this.outputs.leqDose += xDose;
                        this.outputs.leq2Dose += yDose;
                        this.outputs.lieqDose += zDose;
                        this.outputs.leqSum += x;
                        // x * x is computed as int, and the square of any short stays below
                        // int.MaxValue.
                        this.outputs.leqSumSquare += x * x;
                        this.outputs.leqDoseCount +=  1;
                        this.outputs.lmaxLeq = (short)Math.Max((double)x, (double)this.outputs.lmaxLeq);
                        this.outputs.lminLeq = (short)Math.Min((double)x, (double)this.outputs.lminLeq);
                        this.outputs.lmax = (short)Math.Max((double)lmaxInput[splWeightingIndex], (double)this.outputs.lmax);
                        this.outputs.lmin = (short)Math.Min((double)lmaxInput[splWeightingIndex], (double)this.outputs.lmin);
                        // Only element 0 of the overload input is checked.
                        if (overloadInput[0])
                        {
                            this.outputs.overload = true;
                        }
                        // Histogram counts are updated only for samples that passed the
                        // calibration check.
                        IncrementCounter();
		            }

                    // Weather and utility board readings are taken for every stored sample,
                    // whether or not it is calibrating.
                    GetWeatherData();
                    GetTemperatureData();
                    GetVoltageData();                   
                }

                // count also advances while negative, so sampling reaches the minute boundary.
                count = count +1;

                // endOfData is raised only for a minute that started at or before its first
                // sample.
                if (count >= maxCount && fullData)
                {
                    outputs.endOfData = true;
                }
            }
            // Runs on every compute call, whether sampling is running or not.
            DetectWeatherStationTypeNumber();
        }

        /// <summary>Update the underrange overrange and under/over  range counter
        /// </summary>
        private void IncrementCounter()
        {
            // Each column of the chosen row is one instantaneous level and adds one to the total.
            int count = lInst10msInput.GetLength(1);
            for (int i = 0; i < count; i++)
            {
                // all input count
                outputs.statistics[noClasses] += (1);
                if (lInst10msInput[statisticsTimeWeighting,i] < this.underRangeLimit)
                {
                    // underrange < start level
                    outputs.statistics[noClasses+1] += 1;
                }
                else if (lInst10msInput[statisticsTimeWeighting,i ] >= this.overRangeLimit)
                {
                    // overrange >= start + 110 dB
                    outputs.statistics[noClasses+2] += 1;
                }
                else
                {
                    // inside start and start + 110 dB
                    outputs.statistics[Index(this.lInst10msInput[statisticsTimeWeighting,i])] += 1;
                }
            }
        }
        /// <summary>returns the CBin index in the hystogram of the input value dB100, CBin 1.0 dB wide, ranging from
        /// underrange to 110 dB
        /// </summary>
        /// <param name="dBValue">Level [0.01dB].</param>
        int Index(short dBValue)
        {
            // Example: with an under-range limit of 3000, a level of 4567 lands in class 15, and
            // values just below the over-range limit land in class 109.
            return (dBValue - this.underRangeLimit) / 100;
        }

        /// <summary>Calculate weighting index for arrays.
        /// </summary>
        private void WeightingIndex()
        {
            // The Lmax signal indices for both frequency weightings share the same time weighting.
            splWeightingIndex = FrontendOutputs.Signalnumber(frequencyWeighting, timeWeighting);
            splWeightingIndex2 = FrontendOutputs.Signalnumber(frequencyWeighting2, timeWeighting);
            statisticsTimeWeighting = 1;
            if (timeWeighting == TimeWeight.Fast)
            {
                statisticsTimeWeighting = 0;
            }
        }

        /// <summary>
        /// Get weather data.
        /// </summary>
        private void GetWeatherData()
        {
            float wind_direction = weatherHandler.WindDirection;
            float wind_speed = weatherHandler.WindSpeed;
            // Wind
            {
              // Each section increments its own counter alongside its sums; the *Average fields
              // hold running sums here, not averages.
              outputs.weatherCountR1++;
              // Vector sum of wind directions
              double radPhi = 0.017453292519943295 * wind_direction;
              // Directions are summed as cosine and sine components, so readings of 359 and 1 add
              // up to a direction near 0 rather than 180.
              outputs.windDirectionSum[0] += (float)Math.Cos(radPhi);
              outputs.windDirectionSum[1] += (float)Math.Sin(radPhi);
              outputs.windSpeedAverage += wind_speed;
              outputs.windDirectionMin = Math.Min(outputs.windDirectionMin, wind_direction);
              outputs.windSpeedMin = Math.Min(outputs.windSpeedMin, wind_speed);
              outputs.windDirectionMax = Math.Max(outputs.windDirectionMax, wind_direction);
              outputs.windSpeedMax = Math.Max(outputs.windSpeedMax, wind_speed);

              // Wind values are stored rounded to tenths, one per second. At 2 samples per second
              // only even counts are stored: count 38 goes to index 19, and count 37 is skipped.
              short windDirectionS1 = (short)Math.Round(wind_direction * 10.0);
              short windSpeedS1 = (short)Math.Round(wind_speed * 10.0);
              if (samplesPerSecond == 2)
              {
                  if (count % 2 == 0)
                  {
                      outputs.windDirection[count/2] = windDirectionS1;
                      outputs.windSpeed[count/2]     = windSpeedS1;
                  }
              }
              else
              {
                  outputs.windDirection[count] = windDirectionS1;
                  outputs.windSpeed[count]     = windSpeedS1;
              }
            }

            // Temperature, humidity, pressure, 
            {
              float temperature = weatherHandler.Temperature;
              float humidity    = weatherHandler.Humidity;
              float pressure    = weatherHandler.Pressure;      
              outputs.weatherCountR2++;
              outputs.temperatureAverage  += temperature;
              outputs.humidityAverage     += humidity;
              outputs.pressureAverage     += pressure;
              outputs.temperatureMin = Math.Min(outputs.temperatureMin, temperature);
              outputs.humidityMin    = Math.Min(outputs.humidityMin, humidity);
              outputs.pressureMin    = Math.Min(outputs.pressureMin, pressure);
              outputs.temperatureMax = Math.Max(outputs.temperatureMax, temperature);
              outputs.humidityMax    = Math.Max(outputs.humidityMax,    humidity);
              outputs.pressureMax    = Math.Max(outputs.pressureMax,    pressure);
            }

            // Rain gauge and snow
            {
              float rainGauge = weatherHandler.RainGauge;
              outputs.weatherCountR3++;
              outputs.rainGaugeAverage += rainGauge;
              outputs.rainGaugeMin = Math.Min(outputs.rainGaugeMin,rainGauge);
              outputs.rainGaugeMax = Math.Max(outputs.rainGaugeMax, rainGauge);
            }

            // Internal weather station values
            {
              float internalTemperature = weatherHandler.InternalTemperature;
              float externalPower       = weatherHandler.ExternalPower;
              outputs.weatherCountR5++;
              outputs.internalTemperatureAverage += internalTemperature;
              outputs.externalPowerAverage += externalPower;
              outputs.internalTemperatureMin = Math.Min(outputs.internalTemperatureMin, internalTemperature);
              outputs.externalPowerMin       = Math.Min(outputs.externalPowerMin,       externalPower);
              outputs.internalTemperatureMax = Math.Max(outputs.internalTemperatureMax, internalTemperature);
              outputs.externalPowerMax       = Math.Max(outputs.externalPowerMax,       externalPower);
            }
        }

        void DetectWeatherStationTypeNumber()
        {
            // The type is updated only when the handler reports a parsed type message, and any
            // unrecognised string becomes Unknown.
            if( weatherHandler.ParseWeatherDataXU() )
            {
                string weatherStationTypeNumber = weatherHandler.TypeNumber;
                NMTStreamer.EnmResourceInfoReport.WeatherStationType weatherStationType;

                switch ( weatherStationTypeNumber )
                {
                   case "WMT50" :
                       weatherStationType = NMTStreamer.EnmResourceInfoReport.WeatherStationType.WMT50;
                       break;
                   case "WXT510" :
                       weatherStationType = NMTStreamer.EnmResourceInfoReport.WeatherStationType.WXT510;
                       break;
                   case "WXT520" :
                       weatherStationType = NMTStreamer.EnmResourceInfoReport.WeatherStationType.WMT520;
                       break;
                   default : 
                       weatherStationType = NMTStreamer.EnmResourceInfoReport.WeatherStationType.Unknown;
                       break;
               }
               ((MeasurementMachineNMT)this.measurementMachine).WeatherStationType = weatherStationType;
            }
        }

        /// <summary>Read temperature data from the utility board interface to the Cpb.
        /// </summary>
        private void GetTemperatureData()
        {
            float utilityIntTemperature;
            utilityBoardHandler.Temperature(out utilityIntTemperature);
            // Scaled by 100 and rounded into a short. It is overwritten on each sample, so the
            // field holds the latest reading.
            outputs.ubTemperature = (short)Math.Round(utilityIntTemperature * 100.0f);
        }

        private void GetVoltageData()
        {
            // Uses the same scaling by 100 as the temperature, and each value overwrites the
            // previous sample's.
            float mainsVoltage;
            utilityBoardHandler.MainsVoltage(out mainsVoltage);
            outputs.ubMainsVoltage = (short)Math.Round(mainsVoltage * 100.0f);
            
            float dcVoltage;
            utilityBoardHandler.DCVoltage(out dcVoltage);
            outputs.ubDcVoltage = (short)Math.Round(dcVoltage * 100.0f);

            float batteryVoltage;
            utilityBoardHandler.BatteryVoltage(out batteryVoltage);
            outputs.ubBatteryVoltage = (short)Math.Round(batteryVoltage * 100.0f);
        }
        #endregion
        #region Destructor/Constructor
        /// <summary>Destructor for OneMinuteData class.
        /// </summary>
	    ~OneMinuteData()
		{
            // The finalizer passes false, leaving references in place; only an explicit Dispose
            // clears them.
            Dispose(false);
		}

        /// <summary>Public Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>Dispose
        /// </summary>
        /// <param name="disposing">true if explicitly called via Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            // The lock and the disposed flag make any later Dispose call do nothing.
            lock (this)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        // We are in an user initiated call, dispose managed resources
                        lInst10msInput = null;
                        leqInput = null;
                        lieqInput = null;
                        lmaxInput = null;
                        lpkInput = null;
                        cpbLeqInput = null;
                        overloadInput = null;
                        frontEnd = null;
                        measurementMachine = null;
                    }
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
