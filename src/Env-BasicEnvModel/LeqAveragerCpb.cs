namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.BasicEnv.Calculations;

    /// <summary>
    /// Averages the one-second CPB band levels of the frontend (one row of up to 36 bands, lowest
    /// band first, hundredths of a dB, short.MinValue where a band is not measured) over the
    /// measurement as an energy mean. From the averaged bands it gives the speech interference
    /// levels (arithmetic mean of the octave levels: SIL 500 Hz-4 kHz, PSIL 500 Hz-2 kHz, SIL3
    /// 1-4 kHz) and the band-limited level of the bands LowerFrequencyIndex..HigherFrequencyIndex
    /// (TaiSIL), a status per band (data present, overloaded) and the elapsed time in ms. The last
    /// five seconds can be erased (back-erase).
    /// </summary>
    public class LeqAveragerCpb : IDisposable
    {
        private const int noOfSpectralLines = 36;
        private const int backEraseLength = 6;           // five seconds back, plus the current state

        protected bool disposed;

        private short[,] leqCpbInput;
        private bool[] overloadInput;
        private bool[] autoCicRunning;

        private FreqWeight freqWeightCPB = FreqWeight.Z;
        private DSPCpbBandwidth dspBandwidth = DSPCpbBandwidth.ThirdOctaves;
        private CpbBandwidth bandwidth = CpbBandwidth.ThirdOctaves;
        private int rangeLower = 0;
        private int rangeHigher = noOfSpectralLines - 1;
        private int lowerFrequencyIndex = 0;
        private int higherFrequencyIndex = noOfSpectralLines - 1;
        private int singleFrequencyBandToCopy = -1;

        private bool running;
        private bool ignoreBackErase;

        /// <summary>The accumulated state, one set for the measurement and one per back-erase step.</summary>
        private class State
        {
            public double[] energy = new double[noOfSpectralLines];
            public int[] count = new int[noOfSpectralLines];
            public bool[] overloaded = new bool[noOfSpectralLines];
            public long seconds;

            public void CopyTo(State other)
            {
                Array.Copy(energy, other.energy, noOfSpectralLines);
                Array.Copy(count, other.count, noOfSpectralLines);
                Array.Copy(overloaded, other.overloaded, noOfSpectralLines);
                other.seconds = seconds;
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

        private short[,] leqCpbOutput = new short[1, noOfSpectralLines];
        private int[] leqCpbStatusOutput = new int[noOfSpectralLines];
        private short[] leqSILOutput = new short[1];
        private short[] leqPSILOutput = new short[1];
        private short[] leqSIL3Output = new short[1];
        private short[] leqTaiSILOutput = new short[1];
        private short[] leqTaiSIL1sOutput = new short[1];
        private long[] elapsedTimeOutput = new long[1];

        public LeqAveragerCpb()
        {
            this.backEraseBuffer = new State[backEraseLength];
            for (int i = 0; i < backEraseLength; i++)
            {
                this.backEraseBuffer[i] = new State();
            }
            for (int i = 0; i < noOfSpectralLines; i++)
            {
                this.leqCpbOutput[0, i] = short.MinValue;
            }
            this.leqTaiSIL1sOutput[0] = short.MinValue;
            this.UpdateOutputs();
            this.ResetBackErase();
        }

        #region Inputs

        public short[,] LeqCpbInput { set { this.leqCpbInput = value; } }
        public bool[] OverloadInput { set { this.overloadInput = value; } }
        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }

        #endregion

        #region Settings

        /// <summary>The CPB frequency weighting of the bands (applied by the frontend).</summary>
        public FreqWeight FreqWeightCPB { set { this.freqWeightCPB = value; } }

        /// <summary>The DSP program, which gives the band list of the columns.</summary>
        public DSPCpbBandwidth DSPBandwidth
        {
            set
            {
                this.dspBandwidth = value;
                this.bandwidth = (value == DSPCpbBandwidth.Octaves || value == DSPCpbBandwidth.ExtendedLowOctaves) ?
                    CpbBandwidth.Octaves : CpbBandwidth.ThirdOctaves;
            }
        }

        /// <summary>First band of the band-limited level (TaiSIL).</summary>
        public int LowerFrequencyIndex
        {
            get { return this.lowerFrequencyIndex; }
            set { this.lowerFrequencyIndex = value; this.UpdateOutputs(); }
        }

        /// <summary>Last band of the band-limited level (TaiSIL).</summary>
        public int HigherFrequencyIndex
        {
            get { return this.higherFrequencyIndex; }
            set { this.higherFrequencyIndex = value; this.UpdateOutputs(); }
        }

        /// <summary>Only the bands lowerIndex..higherIndex are averaged, which the input then holds from its first line (CPBRangeAdjust); the others are not measured.</summary>
        public void FrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
        {
            this.bandwidth = bandwidth;
            this.rangeLower = 0;
            this.rangeHigher = Math.Min(higherIndex - lowerIndex, noOfSpectralLines - 1);
            this.UpdateOutputs();
        }

        /// <summary>
        /// With a band index (0 or more) only that band of the outputs is updated, so the other bands
        /// keep the results of earlier measurements; -1 updates all bands.
        /// </summary>
        public int SingleFrequencyBandToCopy
        {
            get { return this.singleFrequencyBandToCopy; }
            set { this.singleFrequencyBandToCopy = value; }
        }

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

        public short[,] LeqCpbOutput { get { return this.leqCpbOutput; } }
        public int[] LeqCpbStatusOutput { get { return this.leqCpbStatusOutput; } }
        public short[] LeqSILOutput { get { return this.leqSILOutput; } }
        public short[] LeqPSILOutput { get { return this.leqPSILOutput; } }
        public short[] LeqSIL3Output { get { return this.leqSIL3Output; } }
        public short[] LeqTaiSILOutput { get { return this.leqTaiSILOutput; } }
        /// <summary>The band-limited level of the last one-second input.</summary>
        public short[] LeqTaiSIL1sOutput { get { return this.leqTaiSIL1sOutput; } }
        public long[] ElapsedTimeOutput { get { return this.elapsedTimeOutput; } }

        /// <summary>True for the averager of the whole measurement in logging mode: its results stay over
        /// the logging intervals. Otherwise each logging interval (ResetLogging) starts it anew.</summary>
        public bool Total { set { this.total = value; } }
        private bool total;

        #endregion

        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    this.state.Clear();
                    this.running = true;
                    this.ResetBackErase();
                    this.UpdateOutputs();
                    break;
                case CommandType.Continue:
                    this.running = true;
                    this.ResetBackErase();
                    break;
                case CommandType.Stop:
                case CommandType.BufferOverrun:
                    this.running = false;
                    break;
                case CommandType.Reset:
                    this.state.Clear();
                    this.running = false;
                    this.ResetBackErase();
                    this.UpdateOutputs();
                    break;
                case CommandType.ResetLogging:
                    if (!this.total)
                    {
                        this.state.Clear();
                        this.ResetBackErase();
                    }
                    break;
                case CommandType.Compute:
                    // The one-second band values come with the one-second timer.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        this.Compute();
                    }
                    break;
                case CommandType.BackErase:
                    if (!this.ignoreBackErase && (this.backEraseBufferFull || this.backEraseWrite > 1))
                    {
                        this.backEraseBuffer[this.backEraseRead].CopyTo(this.state);
                        this.ResetBackErase();
                        this.UpdateOutputs();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the current one-second band values when running and no automatic calibration runs,
        /// then updates the outputs.
        /// </summary>
        public void Compute()
        {
            bool cicRunning = this.autoCicRunning != null && this.autoCicRunning[0];
            if (this.leqCpbInput != null)
            {
                this.leqTaiSIL1sOutput[0] = BandSum(this.leqCpbInput, this.lowerFrequencyIndex, this.higherFrequencyIndex);
            }
            if (this.running && !cicRunning && this.leqCpbInput != null)
            {
                bool overload = this.overloadInput != null && this.overloadInput[0];
                int n = Math.Min(this.rangeHigher, this.leqCpbInput.GetLength(1) - 1);
                for (int i = this.rangeLower; i <= n; i++)
                {
                    short level = this.leqCpbInput[0, i];
                    if (level != short.MinValue)
                    {
                        this.state.energy[i] += Energy(level);
                        this.state.count[i]++;
                        this.state.overloaded[i] |= overload;
                    }
                }
                this.state.seconds++;
                this.SaveBackErase();
            }
            this.UpdateOutputs();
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

        /// <summary>The energy sum of the bands first..last of row 0; short.MinValue if none is measured.</summary>
        private static short BandSum(short[,] bands, int first, int last)
        {
            double sum = 0.0;
            bool any = false;
            last = Math.Min(last, bands.GetLength(1) - 1);
            for (int i = Math.Max(first, 0); i <= last; i++)
            {
                if (bands[0, i] != short.MinValue)
                {
                    sum += Energy(bands[0, i]);
                    any = true;
                }
            }
            return any ? ToDB100(10.0 * Math.Log10(sum)) : short.MinValue;
        }

        /// <summary>
        /// The octave level (hundredths of a dB) of the octave with the given index in the octave list
        /// 16 Hz..16 kHz (500 Hz is 5): the band itself in octave mode, the energy sum of its three
        /// one-third-octave bands otherwise. The extended programs have 1 (octave) or 3 (1/3 octave)
        /// lower bands in front.
        /// </summary>
        private short OctaveLevel(int octave)
        {
            bool extended = this.dspBandwidth == DSPCpbBandwidth.ExtendedLowOctaves ||
                            this.dspBandwidth == DSPCpbBandwidth.ExtendedLowThirdOctaves;
            if (this.bandwidth == CpbBandwidth.Octaves)
            {
                int index = octave + (extended ? 1 : 0);
                return BandSum(this.leqCpbOutput, index, index);
            }
            int centre = 1 + 3 * octave + (extended ? 3 : 0);   // 16 Hz is the second 1/3 octave (12.5 Hz first)
            for (int i = centre - 1; i <= centre + 1; i++)
            {
                if (this.leqCpbOutput[0, i] == short.MinValue)
                {
                    return short.MinValue;
                }
            }
            return BandSum(this.leqCpbOutput, centre - 1, centre + 1);
        }

        /// <summary>The arithmetic mean of the octave levels first..last; short.MinValue if one is missing.</summary>
        private short SpeechInterferenceLevel(int firstOctave, int lastOctave)
        {
            int sum = 0;
            for (int octave = firstOctave; octave <= lastOctave; octave++)
            {
                short level = this.OctaveLevel(octave);
                if (level == short.MinValue)
                {
                    return short.MinValue;
                }
                sum += level;
            }
            return (short)Math.Round((double)sum / (lastOctave - firstOctave + 1));
        }

        private void UpdateOutputs()
        {
            for (int i = 0; i < noOfSpectralLines; i++)
            {
                if (this.singleFrequencyBandToCopy >= 0 && i != this.singleFrequencyBandToCopy)
                {
                    continue;
                }
                bool present = this.state.count[i] > 0;
                this.leqCpbOutput[0, i] = present ? ToDB100(10.0 * Math.Log10(this.state.energy[i] / this.state.count[i])) : short.MinValue;
                int status = 0;
                if (present)
                {
                    status |= CalculationSupport.DATAPRESENT;
                }
                if (this.state.overloaded[i])
                {
                    status |= CalculationSupport.OVERLOADED;
                }
                this.leqCpbStatusOutput[i] = status;
            }

            this.leqSILOutput[0] = this.SpeechInterferenceLevel(5, 8);     // 500 Hz, 1, 2 and 4 kHz
            this.leqPSILOutput[0] = this.SpeechInterferenceLevel(5, 7);    // 500 Hz, 1 and 2 kHz
            this.leqSIL3Output[0] = this.SpeechInterferenceLevel(6, 8);    // 1, 2 and 4 kHz
            this.leqTaiSILOutput[0] = BandSum(this.leqCpbOutput, this.lowerFrequencyIndex, this.higherFrequencyIndex);
            this.elapsedTimeOutput[0] = this.state.seconds * 1000L;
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
