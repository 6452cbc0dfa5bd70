/*
 * Tracks the highest SPL, peak and CPB levels seen on one channel during a measurement. On each
 * Compute tick from Timer3 it compares the frontend's LMax, Lpk and CPB max arrays element by
 * element with the held maxima in NMTMaxInOut and keeps the larger. CommandHandler sends Reset and
 * Start to Reset and Compute to Compute, and the Running setter gates the work. FrontendInputs
 * must be set before a running tick. Outside manual stop mode the tracker stops itself after
 * presetTime * samplesPerSecond ticks and notifies the measurement machine.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using DEVDef = PRIROLOR.BasicEnv.Hardware.DEVDef;
using TChannels = PRIROLOR.BasicEnv.Hardware.TChannels;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class NMTMax : IDisposable
    {
        #region atributy
        protected bool disposed = false;

        private TChannels channel;
        private IMeasurementMachine measurementMachine;
        private FrontendBase frontEnd;

        //ovladaci vstupy
        protected bool running;
        private bool manualStopMode;
        private Int32 presetTime;
        private FreqWeight frequencyWeighting;
        private TimeWeight timeWeighting;
        private Int32 weightingIndex;

        private Int32 samplesPerSecond;
        private Int32 count;

        //pomocne promenne
        private Int16[] splInput;
        private Int16[] lpeakInput;
        private Int16[,] cpbSplInput;

        //vypocitane vystupy
        private NMTMaxInOut outputs;
        #endregion

        #region vlastnosti
        /// <summary>
        /// Stores references to this channel's rows; Compute reads them on every running tick, so
        /// this must be set before running starts.
        /// </summary>
        public OutputsCPB FrontendInputs
        {
            set
            {
                splInput = value.LMaxOutput[(int) channel];
                lpeakInput = value.LpkOutput[(int) channel];
                cpbSplInput = value.CpbMaxOutput[(int) channel];
            }
        }

        public NMTMaxInOut Outputs
        {
            get
            {
                return outputs;
            }
        }

        public FrontendBase FrontEnd
        {
            set { frontEnd = value; }
        }

        public FreqWeight FrequencyWeighting
        {
            set
            {
                frequencyWeighting = value;
                WeightingIndex();
            }
        }

        public TimeWeight TimeWeighting
        {
            set
            {
                timeWeighting = value;
                WeightingIndex();
            }
        }

        public Boolean ManualStopMode
        {
            set { manualStopMode = value; }
        }

        public Int32 PresetTime
        {
            set { presetTime = value; }
        }

        public Int32 SamplesPerSecond
        {
            set { samplesPerSecond = value; }
        }
        #endregion

        /// <summary>
        /// Defaults are A, Fast, 2 samples per second and a 30 second preset. Outputs are sized for
        /// 3 SPL time weightings by 4 frequency weightings (12 max values), 4 peak values and 2 by
        /// 36 CPB values.
        /// </summary>
        public NMTMax(TChannels channel, IMeasurementMachine measurementMachine)
        {
            this.channel = channel;
            this.measurementMachine = measurementMachine;

            frequencyWeighting = FreqWeight.A;
            timeWeighting = TimeWeight.Fast;
            WeightingIndex();

            samplesPerSecond = 2;
            presetTime = 30;

            outputs = new NMTMaxInOut(3, 2, 4, 36);
            Reset();
        }

        #region metody
        /// <summary>
        /// Start and Reset both only clear the maxima; running is left to the Running setter, and
        /// Compute fires only for Timer3.
        /// </summary>
        public void CommandHandler(CommandType command, Object data)
        {
            switch (command)
            {
                case CommandType.Reset:
                    Reset();
                    break;
                case CommandType.Start:
                    Reset();
                    break;
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3) {
                        Compute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Every held maximum starts at DEVDef.ErrorValGen(), which the first running tick compares
        /// against; count restarts, so the preset stop counts from zero.
        /// </summary>
        public void Reset()
        {
            count = 0;

            for (Int32 i = 0; i < outputs.peakMax.Length; ++i)
            {
                outputs.peakMax[i] = DEVDef.ErrorValGen();
            }
            for (Int32 i = 0; i < outputs.max.Length; ++i)
            {
                outputs.max[i] = DEVDef.ErrorValGen();
            }

            for (Int32 i = 0; i < outputs.cpbMax.GetLength(0); ++i)
            {
                for (Int32 j = 0; j < outputs.cpbMax.GetLength(1); ++j)
                {
                    outputs.cpbMax[i, j] = DEVDef.ErrorValGen();
                }
            }
        }

        [CLSCompliant(false)]
        public Boolean Running
        {
            set
            {
                running = value;
            }
        }

        private void Compute()
        {
            if (running)
            {
                // Loop bounds come from the inputs, so splInput must hold at most 12 values,
                // lpeakInput at most 4 and cpbSplInput at most 2 by 36. Output elements beyond the
                // input lengths keep their reset values.
                for (Int32 i = 0; i < splInput.Length; ++i)
                {
                    // Keeps the larger level; for example, held 7000 and new 7250 leave 7250.
                    // Values can only rise until Reset.
                    outputs.max[i] = Math.Max(outputs.max[i], splInput[i]);
                }
                for (Int32 i = 0; i < lpeakInput.Length; ++i)
                {
                    outputs.peakMax[i] = Math.Max(outputs.peakMax[i], lpeakInput[i]);
                }

                for (Int32 i = 0; i < cpbSplInput.GetLength(0); ++i)
                {
                    for (Int32 j = 0; j < cpbSplInput.GetLength(1); ++j)
                    {
                        outputs.cpbMax[i, j] = Math.Max(outputs.cpbMax[i, j], cpbSplInput[i, j]);
                    }
                }

                // Outputs change on every tick with no per-second publishing, so count serves only
                // the preset stop.
                ++count;
                // With the defaults the stop comes at tick 60. Both factors must be nonzero, and
                // measurementMachine must be a MeasurementMachineNMT for the cast.
                if ((count % (presetTime * samplesPerSecond)) == 0 && (!manualStopMode))
                {
                    running = false;
                    ((MeasurementMachineNMT)measurementMachine).MeasurementDone();
                }
            }
        }

        /// <summary>
        /// Computes 3 * frequency + time and is rerun by both weighting setters.
        /// </summary>
        private void WeightingIndex()
        {
            weightingIndex = 3 * (Int32) frequencyWeighting + (Int32) timeWeighting;
        }
        #endregion

        #region Interface IDisposable implementation
        ~NMTMax()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the finalizer passes false, so
        /// references are cleared only on explicit Dispose.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            lock (this)
            {
                if (!disposed)
                {
                    // Explicitly set root references to null to expressly tell the GarbageCollector 
                    // that the resources have been disposed of and its ok to release the memory allocated for them.
                    if (disposing)
                    {
                        splInput = null;
                        lpeakInput = null;
                        cpbSplInput = null;
                        frontEnd = null;
                        measurementMachine = null;
                    }
                    disposed = true;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// max holds one value per pair of frequency and SPL time weighting in a flat array; cpbMax has
    /// one row per CPB time weighting.
    /// </summary>
    public class NMTMaxInOut
    {
        public Int16[] max;
        public Int16[] peakMax;
        public Int16[,] cpbMax;

        public NMTMaxInOut(Int32 noSplTimeWeightings, Int32 noSplCpbTimeWeightings, Int32 noFrequencyWeightings, Int32 noSpectralLines)
        {
            max = new Int16[noFrequencyWeightings * noSplTimeWeightings];
            peakMax = new Int16[noFrequencyWeightings];
            cpbMax = new Int16[noSplCpbTimeWeightings, noSpectralLines];
        }
    }
}
