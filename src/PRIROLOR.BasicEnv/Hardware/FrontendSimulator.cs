/*
 * Simulates a two-channel measurement front end by replaying a recorded data stream from a file in
 * place of real hardware. Setting Load reads the whole recording into memory and picks band
 * constants from the program name. A reader then calls WaitForNewData to mark out the next frame,
 * and ReadDspResult to copy it out. Mode changes made through SetDspPar are stamped into every
 * header and footer, and they take effect only at frame boundaries. Channel, power, tacho, sound
 * and Matron settings are mostly just stored and returned, and the sound file calls write silence
 * of the requested length. Buffer, position and state fields are read and written under
 * lock(this).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Hardware
{
    public class SetupException : Exception
    {
        public SetupException(string Message)
            : base(Message)
        {
        }
    }

    /// <summary>
    /// Every stream field below (dataBuffer, index, endIndex, dspState, newdspState, the timers) is
    /// shared between the thread that changes settings and the thread that waits for and reads
    /// data. Each member that touches them does so inside lock(this).
    /// </summary>
    sealed class FrontendSimulator : IFrontendWrapper
    {
        /// <summary>
        /// NoOfChannels here means the two channels are not stacked. Stack stores the chosen
        /// channel, and UnStack puts this value back.
        /// </summary>
        TChannels stackChannel = TChannels.NoOfChannels;
        string dSPProgram = "calib.bin";
        string dspFileName = "calib.sim";

        TOnOff dACPower = TOnOff.EOff;
        TOnOff ulanPower = TOnOff.EOff;
        TOnOff tachoEnable = TOnOff.EOff;
        TOnOff tachoPullUp = TOnOff.EOff;
        TOnOff tachoLED = TOnOff.EOff;

        TInputSignal[] input = { TInputSignal.Microphone, TInputSignal.Microphone };
        TOnOff cic = TOnOff.EOff;
        THpfFrequency[] hpf = { THpfFrequency.Hz01, THpfFrequency.Hz01 };
        TOnOff[] chCross = { TOnOff.EOff, TOnOff.EOff };
        TGain[] gain = { TGain.Gain0dB, TGain.Gain0dB };
        TOnOff polVolt = TOnOff.EOff;
        TuLanSelector ulanSelect;
        TOnOff auxOut = TOnOff.EOff;

        float tachoTrigLevel;
        float tachoHysteresis;

        /// <summary>
        /// The array is never filled, so GetWindScreen returns the enum's default value for both
        /// channels.
        /// </summary>
        TWindScreen[] windScreen = new TWindScreen[2];

        /// <summary>
        /// These are per-channel base values for GetFullScale, GetFSReadOut and GetdBCorrection,
        /// which add the correction fields below to them.
        /// </summary>
        int[] calibrationRelTodBV = { 12000, 12000 };
        int fsdCorrection = 214;
        int readOutCorrection = -130;
        int dbValueCorrection = 301;

        /// <summary>
        /// These three values are the band constants returned by GetDspCon. The Load setter chooses
        /// them from the program name.
        /// </summary>
        int firstBandIndex = 4;
        int noOfBands = 11;
        int bandwidth = 1;

        int dspMode = 1;
        enum DSPState { Running, Paused, Stopped };
        /// <summary>
        /// dspState is the state stamped into the data now being replayed. newdspState is the
        /// requested state, which is applied only at a frame boundary.
        /// </summary>
        DSPState dspState = DSPState.Stopped;
        DSPState newdspState = DSPState.Stopped;
        /// <summary>
        /// Each Par_TiPre timer starts at 1000. The smallest of the four sets the replay pace
        /// through noOfFastTimer and sleepTime.
        /// </summary>
        int timer0 = 1000;
        int timer1 = 1000;
        int timer2 = 1000;
        int timer3 = 1000;
        int fastTimer = 1000;

        /// <summary>
        /// dataBuffer holds the recording as pairs of shorts: an opcode word, then a data word.
        /// Headers take two extra shorts. The current frame is the half-open range [index,
        /// endIndex).
        /// </summary>
        short[] dataBuffer;
        int index = 0;
        int endIndex = 0;
        /// <summary>
        /// sendStop is set when a stop is requested while data is flowing. WaitForNewData then
        /// delivers the last record of the recording once.
        /// </summary>
        bool sendStop;
        /// <summary>
        /// Holds the timer bits of the footer or header that ended the last frame. ReadDspResult
        /// tests mCrosB in it before applying a pending state change.
        /// </summary>
        int footerTimer = 0;
        int totalLength;
        /// <summary>
        /// Once StopWaitForNewData sets this flag, nothing in this class clears it. Every later
        /// WaitForNewData reports failure.
        /// </summary>
        bool failed = false;

        TOnOff[] chPower = { TOnOff.EOff, TOnOff.EOff };
        TOnOff aDCPower = TOnOff.EOff;

        TSound soundMode;
        TSoundSampleFrequency soundSampleFrequency;
        TSoundBitsPerSample soundBitsPerSample;

        WavFile wavFile;

        /// <summary>
        /// WaitForNewData sleeps once every noOfFastTimer calls, each time for sleepTime ms.
        /// SetDspParArray derives both values from the fastest timer.
        /// </summary>
        int noOfFastTimer = 1;
        int sleepTime = 100;
        const int defaultSleepTime = 100;

        /// <summary>
        /// This is an auto-reset event, so each Set releases one WaitForMatronSwitch. If nobody is
        /// waiting, the event stays signalled and the next wait returns at once.
        /// </summary>
        AutoResetEvent matronSwitchEvent = new AutoResetEvent(false);
        TOnOff matronSwitch = TOnOff.EOff;
        TOnOff matronEnable = TOnOff.EOff;

        int fastTimerCount = 0;
        /// <summary>
        /// recording is an untouched copy of the loaded data. The timer-bit swap in WaitForNewData
        /// reads its bits from here, so repeated swaps on dataBuffer do not build on each other.
        /// </summary>
        short[] recording;
        bool gpSync = false;
        int par_GaiSOR = 0;
        const int octaveBase = 2;
        const int dspStop = 1;
        const int dspPause = 2;
        const int rmsReset = 16;
        const int gpSyncBit = 4;
        const int mCrosB = 128;

        float phaseCorrection = 0;

        /// <summary>
        /// In catch-up mode this holds the target time in DateTime ticks (10,000 per ms) for the
        /// next paced frame. A value of 0 means no target has been set yet.
        /// </summary>
        long m_utcNowTicksCount;
        bool m_catchUp;

        [DllImport("CoreDll.dll", EntryPoint = "NKDbgPrintfW")]
        private static extern void NKDbgPrintfW(string s);

        [DllImport("CoreDll.dll", EntryPoint = "IsBadReadPtr")]
        private static extern bool IsBadReadPtr(IntPtr lp, uint ucb);

        [DllImport("CoreDll.dll", EntryPoint = "IsBadWritePtr")]
        private static extern bool IsBadWritePtr(IntPtr lp, uint ucb);

        /// <summary>
        /// The option is compared case-insensitively, so "Catch Up" also turns on catch-up pacing.
        /// Any other value, including null, keeps plain sleep pacing.
        /// </summary>
        public FrontendSimulator(string simulatorOption)
        {
            if (!string.IsNullOrEmpty(simulatorOption) && simulatorOption.ToLower() == "catch up")
            {
                m_catchUp = true;
                m_utcNowTicksCount = 0;
                Trace.WriteLine("FrontendSimulator option:" + simulatorOption);
            }
        }

        #region IFrontend Members

        public bool Simulator()
        {
            return true;
        }

        public void InitSetup(string DSPName)
        {
            dSPProgram = DSPName;
        }

        /// <summary>
        /// Releases any thread blocked in WaitForMatronSwitch.
        /// </summary>
        public void KillSetup()
        {
            matronSwitchEvent.Set();
        }

        public string Load
        {
            set
            {
                // The lock keeps readers from seeing dataBuffer, totalLength or the band constants
                // while they are half replaced.
                lock (this)
                {
                    dSPProgram = value;
                    // The replacement is case-sensitive. A name such as "calib.bin" contains no
                    // "BIN", so the same file name is opened.
                    dspFileName = dSPProgram.Replace("BIN", "SIM");

                    BinaryReader binaryReader = new BinaryReader(File.Open(dspFileName, FileMode.Open, FileAccess.Read, FileShare.None));
                    // The length is converted from bytes to 16-bit samples. An odd trailing byte
                    // is left unread by the integer division.
                    totalLength = (int)binaryReader.BaseStream.Length;
                    totalLength /= sizeof(Int16);

                    dataBuffer = new short[totalLength];
                    long count = totalLength;
                    int c = 0;
                    while (count > 0)
                    {
                        dataBuffer[c++] = binaryReader.ReadInt16();
                        count--;
                    }
                    // The clone is taken before any header or footer is rewritten, so it keeps the
                    // recorded state and timer bits.
                    recording = (short[])dataBuffer.Clone();
                    // The names are tested in order and the first substring found wins. A name
                    // matching none of them gets the defaults in the final else branch.
                    if (dSPProgram.IndexOf("BZ22703") != -1)
                    {
                        firstBandIndex = 11;
                        bandwidth = 3;
                        noOfBands = 33;
                    }
                    else if (dSPProgram.IndexOf("BZ22701") != -1)
                    {
                        firstBandIndex = 4;
                        noOfBands = 11;
                        bandwidth = 1;
                    }
                    else if (dSPProgram.IndexOf("BZ72221") != -1)
                    {
                        firstBandIndex = 4;
                        noOfBands = 11;
                        bandwidth = 1;
                    }
                    else if (dSPProgram.IndexOf("BZ72222") != -1)
                    {
                        firstBandIndex = 3;
                        bandwidth = 1;
                        noOfBands = 12;
                    }
                    else if (dSPProgram.IndexOf("BZ72223") != -1)
                    {
                        firstBandIndex = 11;
                        bandwidth = 3;
                        noOfBands = 33;
                    }
                    else if (dSPProgram.IndexOf("BZ72224") != -1)
                    {
                        firstBandIndex = 8;
                        bandwidth = 3;
                        noOfBands = 36;
                    }
                    else if (dSPProgram.IndexOf("BZ72226") != -1)
                    {
                        firstBandIndex = 17;
                        bandwidth = 3;
                        noOfBands = 27;
                    }
                    else if (dSPProgram.IndexOf("BZ72225") != -1)
                    {
                        firstBandIndex = 6;
                        bandwidth = 1;
                        noOfBands = 9;
                    }
                    else if (dSPProgram.IndexOf("BZ22705") != -1)
                    {
                        firstBandIndex = 6;
                        bandwidth = 1;
                        noOfBands = 9;
                    }
                    else if (dSPProgram.IndexOf("BZ22706") != -1)
                    {
                        firstBandIndex = 17;
                        bandwidth = 3;
                        noOfBands = 27;
                    }
                    else if (dSPProgram.IndexOf("BZ72333") != -1)
                    {
                        // Sound intensity: 25 Hz to 10 kHz in third octaves, 31.5 Hz to 8 kHz in octaves.
                        firstBandIndex = 14;
                        bandwidth = 3;
                        noOfBands = 27;
                    }
                    else if (dSPProgram.IndexOf("BZ72331") != -1)
                    {
                        firstBandIndex = 5;
                        noOfBands = 9;
                        bandwidth = 1;
                    }
                    else
                    {
                        firstBandIndex = 4;
                        noOfBands = 11;
                        bandwidth = 1;
                    }
                    binaryReader.Close();
                    // Passing false both stamps the current state into every header and footer and
                    // rewinds the replay to the start of the buffer.
                    UpdateStateInBuffer(false);
                }
            }
            get
            {
                string Load;
                lock (this)
                {
                    Load = dSPProgram;
                }
                return Load;
            }
        }

        public void StoreSettings()
        {
        }

        public void ClearDSPVariable()
        {
        }

        public void RecallSettings()
        {
        }

        public void DoInternalCalibration()
        {
        }

        public void SetCalibrationRelTodBV(TChannels Ch, int Value)
        {
            calibrationRelTodBV[(int)Ch] = Value;
        }

        public void GetCalibrationRelTodBV(TChannels Ch, out int Value)
        {
            Value = calibrationRelTodBV[(int)Ch];
        }

        /// <summary>
        /// The full-scale value is the channel calibration plus fsdCorrection plus a gain offset.
        /// For example, at Gain0dB it is 12000 + 214 + 2000 = 14214. While stacked, the 2000 offset
        /// is used whatever the gain, and an unlisted gain adds 0.
        /// </summary>
        public void GetFullScale(TChannels Ch, out int Value)
        {
            int gainValue = 0;
            if (stackChannel != TChannels.NoOfChannels)
            {
                gainValue = 2000;
            }
            else
            {
                switch (gain[(int)Ch])
                {
                    case TGain.Gain0dB:
                        gainValue = 2000;
                        break;
                    case TGain.Gain10dB:
                        gainValue = 1000;
                        break;
                    case TGain.Gain20dB:
                        gainValue = 0000;
                        break;
                    case TGain.Gain30dB:
                        gainValue = -1000;
                        break;
                    default:
                        break;
                }
            }
            Value = calibrationRelTodBV[(int)Ch] + fsdCorrection + gainValue;
        }

        /// <summary>
        /// Same sum as GetFullScale plus readOutCorrection. With the default values at Gain0dB:
        /// 12000 + 214 - 130 + 2000 = 14084.
        /// </summary>
        public void GetFSReadOut(TChannels Ch, out int Value)
        {
            int gainValue = 0;
            if (stackChannel != TChannels.NoOfChannels)
            {
                gainValue = 2000;
            }
            else
            {
                switch (gain[(int)Ch])
                {
                    case TGain.Gain0dB:
                        gainValue = 2000;
                        break;
                    case TGain.Gain10dB:
                        gainValue = 1000;
                        break;
                    case TGain.Gain20dB:
                        gainValue = 0000;
                        break;
                    case TGain.Gain30dB:
                        gainValue = -1000;
                        break;
                    default:
                        break;
                }
            }
            Value = calibrationRelTodBV[(int)Ch] + fsdCorrection + readOutCorrection + gainValue;
        }

        /// <summary>
        /// Same sum as GetFullScale plus dbValueCorrection. With the default values at Gain0dB:
        /// 12000 + 214 + 2000 + 301 = 14515.
        /// </summary>
        public void GetdBCorrection(TChannels Ch, out int Value)
        {
            int gainValue = 0;
            if (stackChannel != TChannels.NoOfChannels)
            {
                gainValue = 2000;
            }
            else
            {
                switch (gain[(int)Ch])
                {
                    case TGain.Gain0dB:
                        gainValue = 2000;
                        break;
                    case TGain.Gain10dB:
                        gainValue = 1000;
                        break;
                    case TGain.Gain20dB:
                        gainValue = 0000;
                        break;
                    case TGain.Gain30dB:
                        gainValue = -1000;
                        break;
                    default:
                        break;
                }
            }
            Value = calibrationRelTodBV[(int)Ch] + fsdCorrection + gainValue + dbValueCorrection;
        }

        /// <summary>
        /// The other channel is set to cross, ground input and 30 dB, while the given channel is
        /// left uncrossed at 0 dB. Both channels are powered on. Setting stackChannel afterwards
        /// makes the three calibration getters use the fixed 2000 gain offset.
        /// </summary>
        public void Stack(TChannels Ch)
        {
            if (Ch == TChannels.Ch1)
            {
                SetChCross(TChannels.Ch1, TOnOff.EOff);
                SetChCross(TChannels.Ch2, TOnOff.EOn);
                SetInput(TChannels.Ch2, TInputSignal.GND);
                SetChPower(TChannels.Ch2, TOnOff.EOn);
                SetChPower(TChannels.Ch1, TOnOff.EOn);
                SetGain(TChannels.Ch1, TGain.Gain0dB);
                SetGain(TChannels.Ch2, TGain.Gain30dB);
            }
            else
            {
                SetChCross(TChannels.Ch1, TOnOff.EOn);
                SetChCross(TChannels.Ch2, TOnOff.EOff);
                SetInput(TChannels.Ch1, TInputSignal.GND);
                SetChPower(TChannels.Ch2, TOnOff.EOn);
                SetChPower(TChannels.Ch1, TOnOff.EOn);
                SetGain(TChannels.Ch1, TGain.Gain0dB);
                SetGain(TChannels.Ch2, TGain.Gain30dB);
            }
            stackChannel = Ch;
        }

        /// <summary>
        /// Turns crossing off on both channels and puts both at 10 dB with power on. Clearing
        /// stackChannel lets the calibration getters go back to using each channel's gain.
        /// </summary>
        public void UnStack()
        {
            SetChPower(TChannels.Ch1, TOnOff.EOn);
            SetChPower(TChannels.Ch2, TOnOff.EOn);
            SetChCross(TChannels.Ch1, TOnOff.EOff);
            SetChCross(TChannels.Ch2, TOnOff.EOff);
            SetGain(TChannels.Ch1, TGain.Gain10dB);
            SetGain(TChannels.Ch2, TGain.Gain10dB);
            stackChannel = TChannels.NoOfChannels;
        }

        /// <summary>
        /// An unknown constant name returns 0. The mode bit values returned here are the same ones
        /// that SetDspPar tests in Par_Mode.
        /// </summary>
        public void GetDspCon(string ConstName, out int Value)
        {
            lock (this)
            {
                Value = 0;
                switch (ConstName)
                {
                    case "ConOktFirstIdx":
                        Value = firstBandIndex;
                        break;
                    case "ConOktNIdx":
                        Value = noOfBands;
                        break;
                    case "ConOktBW":
                        Value = bandwidth;
                        break;
                    case "ConOktBase":
                        Value = octaveBase;
                        break;
                    case "ConMStop":
                        Value = dspStop;
                        break;
                    case "ConMPause":
                        Value = dspPause;
                        break;
                    case "ConMRMSReset":
                        Value = rmsReset;
                        break;
                    case "ConGaiOL1NZ":
                        Value = 8;
                        break;
                    case "ConMGPSync":
                        Value = gpSyncBit;
                        break;
                    case "ConHeFoGPSync":
                        Value = 0x400;
                        break;
                    case "ConMCrosB":
                        Value = mCrosB;
                        break;

                }
            }
        }

        public void SetDspPar(string ParameterName, int Value)
        {
            lock (this)
            {
                // Only Par_Mode and Par_GaiSOR are stored. Any other parameter name is ignored.
                if (ParameterName == "Par_Mode")
                {
                    // Writing the same mode again does nothing. Otherwise the bits are decoded as
                    // follows: the pause bit selects Paused, else Running; the stop bit then
                    // overrides both. For example, a value of 3 gives Stopped.
                    if (dspMode != Value)
                    {
                        if ((Value & dspPause) == dspPause)
                        {
                            newdspState = DSPState.Paused;
                        }
                        else
                        {
                            newdspState = DSPState.Running;
                        }
                        if ((Value & dspStop) == dspStop)
                        {
                            if (dspState != DSPState.Stopped)
                            {
                                // A stop while data is flowing sets sendStop, so that
                                // WaitForNewData delivers one last record.
                                sendStop = true;
                            }
                            newdspState = DSPState.Stopped;
                        }
                        if ((Value & gpSyncBit) == gpSyncBit)
                        {
                            gpSync = true;
                        }
                        else
                        {
                            gpSync = false;
                        }
                        dspMode = Value;
                        // If the requested state equals the current one, only the gpSync bit may
                        // have changed. It is stamped in at once, with true, so the replay
                        // position is kept. A real state change waits for ReadDspResult or
                        // WaitForNewData to apply it.
                        if (newdspState == dspState)
                        {
                            UpdateStateInBuffer(true);
                        }
                    }
                }
                else if (ParameterName == "Par_GaiSOR")
                {
                    par_GaiSOR = Value;
                }
            }
        }

        public void GetDspPar(string ParameterName, out int Value)
        {
            lock (this)
            {
                if (ParameterName == "Par_Mode")
                {
                    Value = dspMode;
                }
                else if (ParameterName == "Par_GaiSOR")
                {
                    Value = par_GaiSOR;
                }
                else
                {
                    Value = 0;
                }
            }
        }
        public void SetDspParReal(string ParameterName, float Value)
        {
        
        }
        public void GetDspParReal(string ParameterName, out float Value)
        {
            Value = 0;
        }

        /// <summary>
        /// Only Par_TiPre indices 0 to 3 are stored. The fastest timer then sets the pacing. For
        /// example, a fastest timer of 25 gives 100 / 25 = 4 frames per 100 ms sleep. A fastest
        /// timer of 250 gives 0, which becomes one frame per 250 ms sleep.
        /// </summary>
        public void SetDspParArray(string ParameterName, int Index, int Value)
        {
            lock (this)
            {
                if (ParameterName == "Par_TiPre")
                {
                    if (Index == 0)
                    {
                        timer0 = Value;
                    }
                    if (Index == 1)
                    {
                        timer1 = Value;
                    }
                    if (Index == 2)
                    {
                        timer2 = Value;
                    }
                    if (Index == 3)
                    {
                        timer3 = Value;
                    }
                    if (timer0 < timer1) fastTimer = timer0;
                    else fastTimer = timer1;
                    if (timer2 < fastTimer) fastTimer = timer2;
                    if (timer3 < fastTimer) fastTimer = timer3;
                    noOfFastTimer = defaultSleepTime / fastTimer;
                    if (noOfFastTimer == 0)
                    {
                        noOfFastTimer = 1;
                        sleepTime = fastTimer;
                    }
                    else
                    {
                        sleepTime = defaultSleepTime;
                    }
                }
            }
        }

        public void GetDspParArray(string ParameterName, int Index, out int Value)
        {
            Value = 0;
        }

        public void SetDspSwi(string SwitchName, string Value)
        {
        }

        public void GetDspSwi(string SwitchName, out string Value)
        {
            Value = "";
        }

        public void DspCvr(string CommandVectorName)
        {
        }

        public void DspCvr(string CommandVectorName, int data)
        {
        }

        public void ReadDspResult(Byte[] Buffer, ref int Length)
        {
            throw new NotImplementedException("ReadDspResult byte buffer");
        }

        /// <summary>
        /// Copies up to Length shorts of the current frame into Buffer and writes back how many
        /// were copied. If Buffer is too small, the rest of the frame stays for the next call
        /// because index only moves past what was copied.
        /// </summary>
        public void ReadDspResult(Int16[] Buffer, ref int Length)
        {
            lock (this)
            {
                int tempLength = endIndex - index;
                int i;
                if (tempLength > 0)
                {
                    if (Length >= tempLength)
                    {
                        Length = tempLength;
                        for (i = 0; i < tempLength; i++)
                        {
                            Buffer[i] = dataBuffer[index + i];
                        }
                        index = endIndex;
                    }
                    else
                    {
                        tempLength = Length;
                        for (i = 0; i < tempLength; i++)
                        {
                            Buffer[i] = dataBuffer[index + i];
                        }
                        index += tempLength;
                    }
                }
                else
                {
                    Length = 0;
                }
                // A pending state change is applied only after the whole block has been read and
                // the block ended on a footer carrying mCrosB. This keeps the new state out of a
                // half-delivered block. The replay goes on from there, so its timers keep their
                // phase; only a load or a start from Stopped replays from the beginning.
                if (newdspState != dspState)
                {
                    if (index == endIndex)
                    {
                        if ((footerTimer & mCrosB) == mCrosB)
                        {
                            dspState = newdspState;
                            UpdateStateInBuffer(true);

                        }
                    }
                }
                // When fewer than two shorts remain after the read position, the replay wraps to
                // the start of the recording.
                if ((index + 2) >= totalLength)
                {
                    index = 0;
                    endIndex = 0;
                }
            }
        }

        /// <summary>
        /// Each header and footer keeps the high byte of its data word, which holds the timer bits.
        /// Its low byte is set to the state value, with gpSyncBit added if needed. For example,
        /// Paused (1) with gpSync gives 1 | 4 = 5. With false the replay is also rewound.
        /// </summary>
        void UpdateStateInBuffer(bool updateGpSync)
        {
            ushort dspStateAndGpSync = (ushort)dspState;
            if (gpSync)
            {
                dspStateAndGpSync |= (ushort)gpSyncBit;
            }
            // The step is two shorts, one opcode/data pair. For a header, the extra two shorts are
            // skipped so that they are not read as an opcode.
            for (int t = 0; t < (totalLength - sizeof(Int16)); t += sizeof(Int16))
            {
                MeasIds id = (MeasIds)(dataBuffer[t] & 0x7f);
                if ((id == MeasIds.Header) || (id == MeasIds.Footer))
                {
                    dataBuffer[t + 1] = (short)(((ushort)(dataBuffer[t + 1] & 0xFF00)) | dspStateAndGpSync);
                    if (id == MeasIds.Header)
                    {
                        t += sizeof(Int16);
                    }
                }
            }
            if (!updateGpSync)
            {
                index = 0;
                endIndex = 0;
            }
        }

        /// <summary>
        /// Only the low seven bits of an opcode word are compared with these values.
        /// </summary>
        enum MeasIds { Header = 0x7c, Footer = 0x7d };

        public void TransparentData(String SendBuf, out String RecvBuf)
        {
            RecvBuf = "";
        }

        public void I2CWrite(Byte[] Buffer, int Length)
        {
        }

        public void I2CRead(int ReadAddress, Byte[] Buffer, int Length)
        {
        }

        public void SetSetttlingTime(int Value)
        {
        }

        public void GetSetttlingTime(out int Value)
        {
            Value = 0;
        }

        public void SettlingReady(out bool Value)
        {
            Value = true;
        }

        public void SetChPower(TChannels Ch, TOnOff Value)
        {
            chPower[(int)Ch] = Value;
        }

        public void GetChPower(TChannels Ch, out TOnOff Value)
        {
            Value = chPower[(int)Ch];
        }

        public TOnOff ADCPower
        {
            set
            {
                aDCPower = value;
            }
            get
            {
                return aDCPower;
            }
        }

        public TOnOff DACPower
        {
            get
            {
                return dACPower;
            }
            set
            {
                dACPower = value;
            }
        }

        public TOnOff uLanPower
        {
            set
            {
                ulanPower = value;
            }
            get
            {
                return ulanPower;
            }
        }

        public TOnOff TachoEnable
        {
            set
            {
                tachoEnable = value;
            }
            get
            {
                return tachoEnable;
            }
        }

        public void SetInput(TChannels Ch, TInputSignal Value)
        {
            input[(int)Ch] = Value;
        }

        public void GetInput(TChannels Ch, out TInputSignal Value)
        {
            Value = input[(int)Ch];
        }

        /// <summary>
        /// One CIC setting is shared by both channels, and the channel argument is ignored.
        /// </summary>
        public void SetCIC(TChannels Ch, TOnOff Value)
        {
            cic = Value;
        }

        public void GetCIC(TChannels Ch, out TOnOff Value)
        {
            Value = cic;
        }

        public void SetHpf(TChannels Ch, THpfFrequency Value)
        {
            hpf[(int)Ch] = Value;
        }

        public void GetHpf(TChannels Ch, out THpfFrequency Value)
        {
            Value = hpf[(int)Ch];
        }

        public void SetChCross(TChannels Ch, TOnOff Value)
        {
            chCross[(int)Ch] = Value;
        }

        public void GetChCross(TChannels Ch, out TOnOff Value)
        {
            Value = chCross[(int)Ch];
        }

        public void SetGain(TChannels Ch, TGain Value)
        {
            gain[(int)Ch] = Value;
        }

        public void GetGain(TChannels Ch, out TGain Value)
        {
            Value = gain[(int)Ch];
        }

        public TOnOff PolVolt
        {
            set
            {
                polVolt = value;
            }
            get
            {
                return polVolt;
            }
        }

        public TuLanSelector uLanSelect
        {
            set
            {
                ulanSelect = value;
            }
            get
            {
                return ulanSelect;
            }
        }

        public void GetCCLError(out bool Value)
        {
            Value = false;
        }

        public TOnOff AuxOut
        {
            set
            {
                auxOut = value;
            }
            get
            {
                return auxOut;
            }
        }

        public float TachoTrigLevel
        {
            set
            {
                if (tachoEnable == TOnOff.EOff)
                {
                    tachoTrigLevel = value;
                }
                else
                {
                    throw new Exception("Cannot set tacho trig level. Enable tacho first");
                }
            }
            get
            {
                return tachoTrigLevel;
            }
        }

        public float TachoHysteresis
        {
            set
            {
                if (tachoEnable == TOnOff.EOff)
                {
                    tachoHysteresis = value;
                }
                else
                {
                    throw new Exception("Cannot set tacho trig level. Enable tacho first");
                }
            }
            get
            {
                return tachoHysteresis;
            }
        }

        /// <summary>
        /// The integer form is in thousandths. For example, 2500 stores 2.5f, and reading it back
        /// truncates toward zero.
        /// </summary>
        public int TachoTrigLevelInt
        {
            set
            {
                if (tachoEnable == TOnOff.EOff)
                {
                    tachoTrigLevel = value / 1000f;
                }
                else
                {
                    throw new Exception("Cannot set tacho trig level. Enable tacho first");
                }
            }
            get
            {
                return (int)(tachoTrigLevel * 1000f);
            }
        }

        public int TachoHysteresisInt
        {
            set
            {
                if (tachoEnable == TOnOff.EOff)
                {
                    tachoHysteresis = value / 1000f;
                }
                else
                {
                    throw new Exception("Cannot set tacho trig level. Enable tacho first");
                }
            }
            get
            {
                return (int)(tachoHysteresis * 1000f);
            }
        }

        public bool TachoResult
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// First it paces the caller, sleeping only every noOfFastTimer-th call. Then, under the
        /// lock, it either handles the stopped cases or marks out the next frame as [index,
        /// endIndex) and reports its length in shorts.
        /// </summary>
        public void WaitForNewData(out int Length, out bool Failed)
        {
            byte opc, id = 0x7c, tc = 0;
            int i;

            DateTime utcNow;
            // Catch-up mode paces against an absolute tick target instead of a plain sleep. If the
            // caller falls behind, the target is already in the past, so frames come back without
            // sleeping until the replay has caught up.
            if (m_catchUp)
            {
                if (m_utcNowTicksCount == 0)
                {
                    utcNow = DateTime.UtcNow;
                    m_utcNowTicksCount = utcNow.Ticks;
                }

                fastTimerCount++;
                if (fastTimerCount >= noOfFastTimer)
                {
                    // sleepTime is in ms and DateTime ticks are 100 ns, so the target advances by
                    // 10000 ticks per ms.
                    m_utcNowTicksCount += 10000 * sleepTime;
                    while (true)
                    {
                        DateTime utcNow2 = DateTime.UtcNow;
                        if (utcNow2.Ticks >= m_utcNowTicksCount)
                            break;

                        Thread.Sleep(sleepTime / 4);

                        DateTime utcNow1 = DateTime.UtcNow;
                        // If the target is more than 10 s ahead of the current time, the target is
                        // reset to now so that the wait cannot run on.
                        if (utcNow1.Ticks - m_utcNowTicksCount < -10000L * 10000) // limit in catch up mode: 10000 milliseconds
                        {
                            utcNow = DateTime.UtcNow;
                            m_utcNowTicksCount = utcNow.Ticks;
                            Trace.WriteLine("FrontendSimulator new time");
                        }
                    }
                    fastTimerCount = 0;
                }
            }
            else
            {
                fastTimerCount++;
                if (fastTimerCount >= noOfFastTimer)
                {
                    Thread.Sleep(sleepTime);
                    fastTimerCount = 0;
                }
            }

            lock (this)
            {
                Failed = failed;
                if (Failed)
                {
                    Length = -1;
                }
                else
                {
                    if (dspState == DSPState.Stopped)
                    {
                        if (newdspState == DSPState.Stopped)
                        {
                            Length = 0;
                            if (sendStop)
                            {
                                // The frame is set to the last two shorts of the recording, so the
                                // reader receives that final record once. Then sendStop is
                                // cleared.
                                index = totalLength - sizeof(Int16);
                                endIndex = totalLength;
                                Length = 2;
                                sendStop = false;
                            }
                        }
                        else
                        {
                            // Leaving Stopped applies the new state at once and rewinds, so a
                            // start replays from the beginning. The zero-length window makes the
                            // next call begin the scan at index 0.
                            dspState = newdspState;
                            UpdateStateInBuffer(false);
                            Length = 0;
                            endIndex = 0;

                        }
                    }
                    else
                    {

                        opc = (byte)dataBuffer[index];
                        // The high nibble of the first record's data word holds the timer bits
                        // that the frame must close. Each footer clears its own bits, and the
                        // frame ends at the footer that brings them to zero. For example, 0x30
                        // followed by footers 0x10 and 0x20 ends after the second footer.
                        tc = (byte)((dataBuffer[index + 1] >> 8) & 0x00f0);
                        id = tc;
                        i = index;
                        while (i < totalLength)
                        {

                            opc = (byte)dataBuffer[i++];
                            tc = (byte)((dataBuffer[i++] >> 8) & 0x00f0);

                            if (((opc & 0x7f) == (byte)MeasIds.Header))
                            {
                                i += 2;
                            }
                            if (((opc & 0x7f) == (byte)MeasIds.Footer))
                            {
                                id &= (byte)~tc;
                                if (id == 0)
                                {
                                    footerTimer = tc;
                                    endIndex = i;
                                    break;
                                }
                            }

                        }
                        Length = endIndex - index;
                        // The recordings are made with timer1 the fast timer and timer3 the one-second
                        // timer. A program whose fast timer is timer3 (Par_TiPre, RT) replays them with
                        // the two timers traded in each frame's header and footer.
                        if (timer3 < timer1 && (dataBuffer[index] & 0x7f) == (byte)MeasIds.Header)
                        {
                            // Within the recorded nibble, bits 0x10 and 0x40 are kept, while bits
                            // 0x20 and 0x80 trade places. For example, 0x20 becomes 0x80, and 0x50
                            // stays 0x50.
                            int recorded = (recording[index + 1] >> 8) & 0xf0;
                            tc = (byte)((recorded & 0x50) | ((recorded & 0x20) << 2) | ((recorded & 0x80) >> 2));
                            // Every header and footer in the frame gets the traded nibble, and the
                            // lower 12 bits of its data word are left as they are. footerTimer
                            // then takes the same value, so the mCrosB test in ReadDspResult sees
                            // the traded bits.
                            for (i = index; i < endIndex; i += 2)
                            {
                                MeasIds record = (MeasIds)(dataBuffer[i] & 0x7f);
                                if (record == MeasIds.Header || record == MeasIds.Footer)
                                    dataBuffer[i + 1] = (short)((dataBuffer[i + 1] & 0x0fff) | (tc << 8));
                                if (record == MeasIds.Header)
                                    i += 2;
                            }
                            footerTimer = tc;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After this call, the next WaitForNewData reports Failed with Length -1. It does not
        /// interrupt a sleep already in progress.
        /// </summary>
        public void StopWaitForNewData()
        {
            lock (this)
            {
                failed = true;
            }
        }

        private static void GetDSPStringLength(out int Length)
        {
            Length = 200;
        }

        #endregion

        public TSound Sound
        {
            set
            {
                soundMode = value;
            }
            get
            {
                return soundMode;
            }
        }

        public TSoundSampleFrequency SoundSampleFrequency
        {
            set
            {
                soundSampleFrequency = value;
            }
            get
            {
                return soundSampleFrequency;
            }
        }

        public TWindScreen GetWindScreen(TChannels Ch)
        {
            return windScreen[(int)Ch];
        }

        public void WriteDspSound(IntPtr Buffer, ref int Length)
        {
            Length = 0;
        }

        public bool MatronSupported
        {
            get
            {
                return true;
            }
        }

        #region IFrontend Members


        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        #endregion

        #region IFrontend Members

        public TOnOff MatronEnable
        {
            set
            {
                matronEnable = value;
            }
            get
            {
                return matronEnable;
            }
        }

        public TOnOff MatronLed
        {
            set
            {
            }
        }

        

        public TOnOff MatronSwitch
        {
            set
            {
                // Signalling the event after storing the value lets a WaitForMatronSwitch caller
                // read the new value once it wakes.
                matronSwitch = value;
                matronSwitchEvent.Set();
            }
            get
            {
                return matronSwitch;
            }
        }

        public void WaitForMatronSwitch()
        {
            matronSwitchEvent.WaitOne();
        }

        public void StopWaitForMatronSwitch()
        {
            matronSwitchEvent.Set();
        }

        public TReadDataMode ReadDataMode
        {
            set
            {
            }
            get
            {
                return TReadDataMode.Mode8Bites;
            }
        }
        #endregion

        #region IFrontend Members

        /// <summary>
        /// The rate is 8000 Hz times 2, 3 or 6 for the 16, 24 and 48 kHz settings. Any exception
        /// while creating or opening the file is swallowed, and 0 is returned in every case.
        /// </summary>
        public int OpenSoundFile(string PathAndFileName)
        {
            try
            {
                wavFile = new WavFile();
                int samplingFrequency = 8000;
                switch (soundSampleFrequency)
                {
                    case TSoundSampleFrequency.SF16kHz:
                        samplingFrequency *= 2;
                        break;
                    case TSoundSampleFrequency.SF24kHz:
                        samplingFrequency *= 3;
                        break;
                    case TSoundSampleFrequency.SF48kHz:
                        samplingFrequency *= 6;
                        break;
                    case TSoundSampleFrequency.SF8kHz:
                    default:
                        break;
                }
                wavFile.SamplingFrequency = samplingFrequency;
                wavFile.FileName = PathAndFileName;
                wavFile.Channels = PRIROLOR.Platform.Hardware.SoundCardMode.Mono;
                wavFile.Open();
            }
            catch
            {
                // ignore
            }
            return 0;
        }

        /// <summary>
        /// Writes zero-valued samples, so the file gets silence of the requested length. The
        /// difference between the two indices is divided by 1000 and multiplied by 8000 and the
        /// rate factor. For example, 0 to 2500 at 8 kHz gives 2.5 × 8000 = 20000 samples.
        /// </summary>
        public int WriteToSoundFile(ref long startIndex, ref long stopIndex)
        {
            int samplingFrequency = 8000; 
            double ms = ((double)(stopIndex) - (double)(startIndex)) / 1000.0;
            double samples = (double)samplingFrequency * ms;
            switch (soundSampleFrequency)
            {
                case TSoundSampleFrequency.SF16kHz:
                    samples *= 2;
                    break;
                case TSoundSampleFrequency.SF24kHz:
                    samples *= 3;
                    break;
                case TSoundSampleFrequency.SF48kHz:
                    samples *= 6;
                    break;
                case TSoundSampleFrequency.SF8kHz:
                default:
                    break;
            }
            // Samples are written in blocks of 8000 followed by one shorter block. Continuing the
            // example, 20000 samples give two full blocks and a rest of 4000.
            int noOfBuffers = (int)Math.Floor(samples / samplingFrequency);
            for (int t = 0; t < noOfBuffers; t++)
            {
                unsafe
                {
                    fixed (ushort* bytePtr = new ushort[samplingFrequency])
                    {
                        wavFile.Write(new IntPtr(bytePtr), samplingFrequency);
                    }
                }
            }
            int rest=(int)(samples-noOfBuffers*samplingFrequency);
            if (rest > 0)
            {
                unsafe
                {
                    fixed (ushort* bytePtr = new ushort[rest])
                    {
                        wavFile.Write(new IntPtr(bytePtr), rest);
                    }
                }
            }
            return 0;
        }

        public int FlushSoundFile()
        {
            return 0;
        }

        /// <summary>
        /// The simulator reports the whole range from 0 to int.MaxValue as available.
        /// </summary>
        public int GetSoundBufferLimits(out long StartTime, out long StopTime)
        {
            StartTime = 0;
            StopTime = 0x7fffffff;
            return 0;
        }

        public int CloseSoundFile(string ChunkNames, Byte[] Chunk, int ChunkLength)
        {
            try
            {
                // Each byte of the chunk is widened to ushort and written, and then the file is
                // closed. Any exception is swallowed and 0 is returned.
                for (int t = 0; t < ChunkLength; t++)
                {
                    ((FileTools)wavFile).Write((ushort)Chunk[t]);
                }
                wavFile.Close();
            }
            catch
            {
                // ignore
            }
            return 0;
        }

        public int AppendChunk(string ChunkNames, Byte[] Chunk, int ChunkLength)
        {
            try
            {
                // Uses the same byte-by-byte write and close as CloseSoundFile, and swallows any
                // exception in the same way.
                for (int t = 0; t < ChunkLength; t++)
                {
                    ((FileTools)wavFile).Write((ushort)Chunk[t]);
                }
                wavFile.Close();
            }
            catch
            {
                // ignore
            }
            return 0;
        }

        public void FlushSoundBuffer()
        {
        }

        #endregion

        #region IFrontend Members

        public TOnOff TachoPullUp
        {
            get
            {
                return tachoPullUp;
            }
            set
            {
                tachoPullUp = value;
            }
        }

        public TOnOff TachoLED
        {
            get
            {
                return tachoLED;
            }
            set
            {
                tachoLED = value;
            }
        }

        #endregion

        #region IFrontend Members


        public float PhaseCorrection
        {
            get { return phaseCorrection; }
        }

        #endregion

        #region IFrontend Members


        public bool TachoCCLDSupported
        {
            get { return true; }
        }

        #endregion

        #region IFrontend Members

        public TSoundBitsPerSample SoundBitsPerSample
        {
            get
            {
                return soundBitsPerSample;
            }
            set
            {
                soundBitsPerSample = value;
            }
        }

        #endregion
    }
}
