namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.BasicEnv.Hardware;

    /// <summary>
    /// Averages the one-second broadband values of the frontend over the measurement: Leq and LIeq
    /// of each frequency weighting (energy mean), LE, the overload percentage and flags, the
    /// elapsed time, and the occupational health values of the first weighting (Lav, TWA, dose,
    /// projected dose, Lep,d, projected Lep,d and the exposure EA), and the noise indicators Lday,
    /// Levening, Lnight, Lden and Ldn of the first weighting. Levels are in hundredths of a dB;
    /// short.MinValue marks an undefined value. The last five seconds can be erased (back-erase).
    /// </summary>
    public class LeqAverager : IDisposable
    {
        private const int noOfFrequencyWeights = 4;
        private const int backEraseLength = 6;           // five seconds back, plus the current state
        private const double referencePressure = 20e-6;  // Pa

        protected bool disposed;

        private TChannels channel;
        private FrontendBase frontend;
        private LeqAveragerInOut outputs;

        private short[] leqInput;
        private short[] limInput;
        private short[] oLPctInput;
        private bool[] overloadInput;
        private int[] timeRemainingInput;
        private bool[] autoCicRunning;

        private bool running;
        private bool ignoreBackErase;

        private ExchangeRateType exchangeRate = ExchangeRateType.dB5;
        private TimeWeight timeWeightingUS = TimeWeight.Slow;
        private TimeSpan exposureTime = TimeSpan.FromHours(8);
        private TimeSpan referenceTime = TimeSpan.FromHours(8);
        private double thresholdLevel = 80.0;
        private double criterionLevel = 90.0;
        private DateTime dayStartHour;
        private DateTime eveningStartHour;
        private DateTime nightStartHour;
        private short eveningPenalty;
        private short nightPenalty;
        private DateTime startTime;     // local time of the start
        private long secondsFromStart;  // one-second frames since the start, paused ones too

        /// <summary>The accumulated state, one set for the measurement and one per back-erase step.</summary>
        private class State
        {
            public double[] leqEnergy = new double[noOfFrequencyWeights];
            public double[] limEnergy = new double[noOfFrequencyWeights];
            public int[] leqCount = new int[noOfFrequencyWeights];
            public int[] limCount = new int[noOfFrequencyWeights];
            public double lavSum;       // sum of 2^((L - 0) / q) over the seconds at or above the threshold
            public long seconds;
            public long overloadPercentSum;
            public bool latchedOverload;
            public double[] periodEnergy = new double[3];   // first weighting in the day, evening and night
            public int[] periodCount = new int[3];

            public void CopyTo(State other)
            {
                Array.Copy(leqEnergy, other.leqEnergy, leqEnergy.Length);
                Array.Copy(limEnergy, other.limEnergy, limEnergy.Length);
                Array.Copy(leqCount, other.leqCount, leqCount.Length);
                Array.Copy(limCount, other.limCount, limCount.Length);
                other.lavSum = lavSum;
                other.seconds = seconds;
                other.overloadPercentSum = overloadPercentSum;
                other.latchedOverload = latchedOverload;
                Array.Copy(periodEnergy, other.periodEnergy, periodEnergy.Length);
                Array.Copy(periodCount, other.periodCount, periodCount.Length);
            }

            public void Clear()
            {
                new State().CopyTo(this);
            }
        }

        private State state = new State();
        private State[] backEraseBuffer;
        private int backEraseWrite;
        private int backEraseRead;
        private bool backEraseBufferFull;

        public LeqAverager(TChannels channel, FrontendBase frontend)
        {
            this.channel = channel;
            this.frontend = frontend;
            this.outputs = new LeqAveragerInOut(noOfFrequencyWeights, 1, 2, 5);
            this.backEraseBuffer = new State[backEraseLength];
            for (int i = 0; i < backEraseLength; i++)
            {
                this.backEraseBuffer[i] = new State();
            }
            this.ResetOutputs();
            this.ResetBackErase();
        }

        #region Inputs

        public OutputsCPB FrontendInputs
        {
            set
            {
                this.leqInput = value.LeqOutput[(int)this.channel];
                this.limInput = value.LimOutput[(int)this.channel];
                this.oLPctInput = value.OverloadPercentOutput[(int)this.channel];
                this.overloadInput = value.OverloadOutput[(int)this.channel];
                this.timeRemainingInput = value.TimeRemainingOutput;
            }
        }

        public OutputsFFT FrontendInputsFFT
        {
            set
            {
                this.leqInput = value.LeqOutput;
                this.limInput = value.LimOutput;
                this.oLPctInput = value.OverloadPercentOutput;
                this.overloadInput = value.OverloadOutput;
                this.timeRemainingInput = value.TimeRemainingOutput;
            }
        }

        public FrontendBase FrontEnd { set { this.frontend = value; } }
        public short[] LeqInput { set { this.leqInput = value; } }
        public short[] LimInput { set { this.limInput = value; } }
        public short[] OLPctInput { set { this.oLPctInput = value; } }
        public bool[] OverloadInput { set { this.overloadInput = value; } }
        public int[] TimeRemainingInput { set { this.timeRemainingInput = value; } }
        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }

        #endregion

        #region Settings

        public ExchangeRateType ExchangeRate { set { this.exchangeRate = value; } }
        public TimeWeight TimeWeightingUS { set { this.timeWeightingUS = value; } }
        public TimeSpan ExposureTime { set { this.exposureTime = value; } }
        public TimeSpan ReferenceTime { set { this.referenceTime = value; } }
        public double ThresholdLevel { set { this.thresholdLevel = value; } }
        public double CriterionLevel { set { this.criterionLevel = value; } }
        public DateTime DayStartHour { set { this.dayStartHour = value; } }
        public DateTime EveningStartHour { set { this.eveningStartHour = value; } }
        public DateTime NightStartHour { set { this.nightStartHour = value; } }
        public short EveningPenalty { set { this.eveningPenalty = value; } }
        public short NightPenalty { set { this.nightPenalty = value; } }

        public bool IgnoreBackErase
        {
            set
            {
                this.ignoreBackErase = value;
                this.ResetBackErase();
            }
        }

        #endregion

        #region Outputs

        public LeqAveragerInOut Outputs { get { return this.outputs; } }
        public short[] LeqOutput { get { return this.outputs.leq; } }
        public short[] LimOutput { get { return this.outputs.lim; } }
        public short[] LAEOutput { get { return this.outputs.lE; } }
        public short[] OLPctOutput { get { return this.outputs.oLPct; } }
        public short[] LeqdenOutput { get { return this.outputs.leqden; } }
        public bool[] LatchedOverloadOutput { get { return this.outputs.latchedOverload; } }
        public bool[] OverloadOutput { get { return this.outputs.overload; } }
        public long[] ElapsedTimeOutput { get { return this.outputs.elapsedTime; } }
        public long[] MeasurementTimeOutput { get { return this.outputs.measurementTime; } }
        public int[] TimeRemainingOutput { get { return this.outputs.timeRemaining; } }

        /// <summary>True for the averager of the whole measurement in logging mode: its results stay over
        /// the logging intervals. Otherwise each logging interval (ResetLogging) starts it anew.</summary>
        public bool Total { set { this.total = value; } }
        private bool total;

        /// <summary>True when there is an older state to go back to.</summary>
        public bool BackEraseAllowed
        {
            get { return !this.ignoreBackErase && (this.backEraseBufferFull || this.backEraseWrite > 1); }
        }

        #endregion

        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    this.state.Clear();
                    this.running = true;
                    // The frames are placed in the day, evening or night by the local time of the start.
                    this.startTime = this.frontend.startDateTime.ToLocalTime();
                    this.secondsFromStart = 0;
                    this.ResetBackErase();
                    this.UpdateOutputs();
                    break;
                case CommandType.Continue:
                    this.running = true;
                    this.ResetBackErase();
                    break;
                case CommandType.Stop:
                    this.running = false;
                    break;
                case CommandType.Reset:
                    this.state.Clear();
                    this.running = false;
                    this.ResetBackErase();
                    this.ResetOutputs();
                    break;
                case CommandType.ResetLogging:
                    if (!this.total)
                    {
                        this.state.Clear();
                        this.ResetBackErase();
                    }
                    break;
                case CommandType.BufferOverrun:
                    this.running = false;
                    break;
                case CommandType.Compute:
                    // The one-second values come with the one-second timer.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        this.secondsFromStart++;
                        this.Compute();
                    }
                    break;
                case CommandType.BackErase:
                    if (this.BackEraseAllowed)
                    {
                        this.RecallBackErase();
                        this.UpdateOutputs();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the current one-second values when running and no automatic calibration runs, then
        /// updates the outputs. The time remaining and the momentary overload follow the frontend also
        /// while paused.
        /// </summary>
        public void Compute()
        {
            bool cicRunning = this.autoCicRunning != null && this.autoCicRunning[0];
            if (this.running && !cicRunning && this.leqInput != null)
            {
                for (int i = 0; i < noOfFrequencyWeights && i < this.leqInput.Length; i++)
                {
                    if (this.leqInput[i] != short.MinValue)
                    {
                        this.state.leqEnergy[i] += Energy(this.leqInput[i]);
                        this.state.leqCount[i]++;
                    }
                    if (this.limInput != null && i < this.limInput.Length && this.limInput[i] != short.MinValue)
                    {
                        this.state.limEnergy[i] += Energy(this.limInput[i]);
                        this.state.limCount[i]++;
                    }
                }
                if (this.leqInput[0] != short.MinValue)
                {
                    // The frame ending secondsFromStart after the start covers the second before.
                    int period = this.PeriodOf(this.startTime.AddSeconds(this.secondsFromStart - 1).TimeOfDay);
                    this.state.periodEnergy[period] += Energy(this.leqInput[0]);
                    this.state.periodCount[period]++;
                }
                if (this.leqInput[0] != short.MinValue && this.leqInput[0] / 100.0 >= this.thresholdLevel)
                {
                    this.state.lavSum += Math.Pow(2.0, (this.leqInput[0] / 100.0 - this.criterionLevel) / this.ExchangeRateDB);
                }
                if (this.oLPctInput != null && this.oLPctInput[0] != short.MinValue)
                {
                    this.state.overloadPercentSum += this.oLPctInput[0];
                }
                if (this.overloadInput != null && this.overloadInput[0])
                {
                    this.state.latchedOverload = true;
                }
                this.state.seconds++;
                this.SaveBackErase();
            }

            this.UpdateOutputs();
        }

        private double ExchangeRateDB
        {
            get
            {
                switch (this.exchangeRate)
                {
                    case ExchangeRateType.dB4:
                        return 4.0;
                    case ExchangeRateType.dB6:
                        return 6.0;
                    default:
                        return 5.0;
                }
            }
        }

        /// <summary>0 day, 1 evening, 2 night: the period, from its start hour up to the next one's, a time of day falls in.</summary>
        private int PeriodOf(TimeSpan timeOfDay)
        {
            if (InPeriod(timeOfDay, this.dayStartHour.TimeOfDay, this.eveningStartHour.TimeOfDay))
            {
                return 0;
            }
            return InPeriod(timeOfDay, this.eveningStartHour.TimeOfDay, this.nightStartHour.TimeOfDay) ? 1 : 2;
        }

        private static bool InPeriod(TimeSpan timeOfDay, TimeSpan from, TimeSpan to)
        {
            return from <= to ? timeOfDay >= from && timeOfDay < to : timeOfDay >= from || timeOfDay < to;
        }

        /// <summary>Hours from one start hour to the next, over midnight if need be.</summary>
        private static double Hours(DateTime from, DateTime to)
        {
            double hours = (to.TimeOfDay - from.TimeOfDay).TotalHours;
            return hours < 0 ? hours + 24.0 : hours;
        }

        /// <summary>10^(L/10) of a level in hundredths of a dB.</summary>
        private static double Energy(short dB100)
        {
            return Math.Pow(10.0, dB100 / 1000.0);
        }

        private static short ToDB100(double dB)
        {
            double value = Math.Round(dB * 100.0);
            if (double.IsNaN(value) || value <= short.MinValue)
            {
                return short.MinValue;
            }
            return value > short.MaxValue ? short.MaxValue : (short)value;
        }

        private void UpdateOutputs()
        {
            long seconds = this.state.seconds;
            for (int i = 0; i < noOfFrequencyWeights; i++)
            {
                this.outputs.leq[i] = this.state.leqCount[i] > 0 ? ToDB100(10.0 * Math.Log10(this.state.leqEnergy[i] / this.state.leqCount[i])) : short.MinValue;
                this.outputs.lim[i] = this.state.limCount[i] > 0 ? ToDB100(10.0 * Math.Log10(this.state.limEnergy[i] / this.state.limCount[i])) : short.MinValue;
                this.outputs.lE[i] = this.state.leqCount[i] > 0 ? ToDB100(10.0 * Math.Log10(this.state.leqEnergy[i])) : short.MinValue;
            }

            this.outputs.oLPct[0] = seconds > 0 ? (short)(this.state.overloadPercentSum / seconds) : short.MinValue;
            this.outputs.latchedOverload[0] = this.state.latchedOverload;
            this.outputs.overload[0] = this.overloadInput != null && this.overloadInput[0];
            this.outputs.elapsedTime[0] = seconds * 1000;       // milliseconds, as the display buffers read them
            this.outputs.measurementTime[0] = seconds * 1000;
            this.outputs.timeRemaining[0] = this.timeRemainingInput != null ? this.timeRemainingInput[0] : -1;

            // Noise indicators: Lday, Levening and Lnight are the energy means of the frames in each period;
            // Lden weighs them by the periods' hours, with the evening and night penalties, over 24 h, and
            // Ldn likewise with the day and evening as one day; they are set once each period that lasts has frames.
            double[] periodHours = new double[] { Hours(this.dayStartHour, this.eveningStartHour), Hours(this.eveningStartHour, this.nightStartHour), Hours(this.nightStartHour, this.dayStartHour) };
            double[] penalties = new double[] { 0.0, this.eveningPenalty / 100.0, this.nightPenalty / 100.0 };
            double[] terms = new double[3];     // each period's hours times its penalized energy
            double den = 0.0;
            bool denDefined = true;
            for (int i = 0; i < 3; i++)
            {
                double energy = this.state.periodCount[i] > 0 ? this.state.periodEnergy[i] / this.state.periodCount[i] : 0.0;
                this.outputs.leqden[i] = this.state.periodCount[i] > 0 ? ToDB100(10.0 * Math.Log10(energy)) : short.MinValue;
                denDefined &= this.state.periodCount[i] > 0 || periodHours[i] == 0.0;
                terms[i] = periodHours[i] * energy * Math.Pow(10.0, penalties[i] / 10.0);
                den += terms[i];
            }
            int dayCount = this.state.periodCount[0] + this.state.periodCount[1];
            double dn = terms[2] + (dayCount > 0 ? (periodHours[0] + periodHours[1]) * (this.state.periodEnergy[0] + this.state.periodEnergy[1]) / dayCount : 0.0);
            bool dnDefined = (dayCount > 0 || periodHours[0] + periodHours[1] == 0.0) && (this.state.periodCount[2] > 0 || periodHours[2] == 0.0);
            this.outputs.leqden[3] = denDefined && den > 0 ? ToDB100(10.0 * Math.Log10(den / 24.0)) : short.MinValue;
            this.outputs.leqden[4] = dnDefined && dn > 0 ? ToDB100(10.0 * Math.Log10(dn / 24.0)) : short.MinValue;

            // Occupational health values of the first weighting, with the reference time Tc and the
            // exposure time Te: Lep,d = Leq + 10 lg(T/Tc), projected with Te; EA = p0² 10^(Leq/10) T in
            // Pa²h; dose = 100 T/Tc 2^((Lav - LC)/q), with Lav the threshold-gated exchange-rate mean.
            double hours = seconds / 3600.0;
            double referenceHours = this.referenceTime.TotalHours;
            double exposureHours = this.exposureTime.TotalHours;
            if (this.state.leqCount[0] > 0 && referenceHours > 0)
            {
                double leq = this.outputs.leq[0] / 100.0;
                this.outputs.lepd[0] = ToDB100(leq + 10.0 * Math.Log10(hours / referenceHours));
                this.outputs.lepv[0] = ToDB100(leq + 10.0 * Math.Log10(exposureHours / referenceHours));
                this.outputs.eA[0] = referencePressure * referencePressure * Math.Pow(10.0, leq / 10.0) * hours;
            }
            else
            {
                this.outputs.lepd[0] = short.MinValue;
                this.outputs.lepv[0] = short.MinValue;
                this.outputs.eA[0] = double.NaN;
            }

            double q = this.ExchangeRateDB;
            if (seconds > 0 && referenceHours > 0)
            {
                double doseFraction = this.state.lavSum / (referenceHours * 3600.0);
                // Dose [0] (ISO/EU) is equal-energy on Leq; dose [1] (US) uses the exchange rate q.
                double isoFraction = this.state.leqCount[0] > 0 ? hours / referenceHours * Math.Pow(10.0, (this.outputs.leq[0] / 100.0 - this.criterionLevel) / 10.0) : 0.0;
                this.outputs.dosePercentage[0] = (int)Math.Round(100.0 * isoFraction);
                this.outputs.pROJPercentage[0] = (int)Math.Round(100.0 * isoFraction * exposureHours * 3600.0 / seconds);
                this.outputs.dosePercentage[1] = (int)Math.Round(100.0 * doseFraction);
                this.outputs.pROJPercentage[1] = (int)Math.Round(100.0 * doseFraction * exposureHours * 3600.0 / seconds);
                this.outputs.lav[0] = this.state.lavSum > 0 ? ToDB100(this.criterionLevel + q * Math.Log(this.state.lavSum / seconds, 2.0)) : short.MinValue;
                this.outputs.tWA[0] = doseFraction > 0 ? ToDB100(this.criterionLevel + q * Math.Log(doseFraction, 2.0)) : short.MinValue;
            }
            else
            {
                this.outputs.dosePercentage[0] = this.outputs.dosePercentage[1] = int.MinValue;
                this.outputs.pROJPercentage[0] = this.outputs.pROJPercentage[1] = int.MinValue;
                this.outputs.lav[0] = short.MinValue;
                this.outputs.tWA[0] = short.MinValue;
            }
        }

        private void ResetOutputs()
        {
            this.state.Clear();
            this.UpdateOutputs();
            this.outputs.latchedOverload[0] = false;
        }

        #region Back-erase

        private void ResetBackErase()
        {
            if (this.ignoreBackErase)
            {
                return;
            }
            this.backEraseWrite = 0;
            this.backEraseRead = 0;
            this.backEraseBufferFull = false;
            this.SaveBackErase();
        }

        private void SaveBackErase()
        {
            if (this.ignoreBackErase)
            {
                return;
            }
            this.state.CopyTo(this.backEraseBuffer[this.backEraseWrite]);
            this.backEraseWrite++;
            if (this.backEraseWrite == backEraseLength)
            {
                this.backEraseWrite = 0;
            }
            if (this.backEraseBufferFull)
            {
                this.backEraseRead++;
                if (this.backEraseRead == backEraseLength)
                {
                    this.backEraseRead = 0;
                }
            }
            else if (this.backEraseWrite == 0)
            {
                this.backEraseBufferFull = true;
            }
        }

        /// <summary>Goes back to the oldest state kept, at most five seconds ago.</summary>
        private void RecallBackErase()
        {
            this.backEraseBuffer[this.backEraseRead].CopyTo(this.state);
            this.ResetBackErase();
        }

        #endregion

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.disposed = true;
        }
    }
}
