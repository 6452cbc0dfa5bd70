/*
 * Averages one channel's levels over a measurement. On each Compute tick from Timer3 it converts
 * the frontend's Leq, LIeq and CPB Int16 values with DB100.FromdB100 and adds them to running
 * sums. Every samplesPerSecond ticks it writes the mean, converted back with TodB100, into
 * NMTLeqAveragerInOut. CommandHandler sends Reset and Start to Reset and Compute to Compute, while
 * the Running setter decides whether a tick accumulates. FrontendInputs must be assigned before a
 * running tick. Outside manual stop mode the averager stops itself after presetTime seconds and
 * notifies the measurement machine.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using DB100 = PRIROLOR.Platform.Data.DB100;
using DEVDef = PRIROLOR.BasicEnv.Hardware.DEVDef;
using TChannels = PRIROLOR.BasicEnv.Hardware.TChannels;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class NMTLeqAverager : IDisposable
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
        /// <summary>
        /// Ticks accumulated since the last Reset; it divides the sums to give the mean and drives
        /// both publishing and the preset stop.
        /// </summary>
        private Int32 count;

        //vnitrni atributy
        private Double[] dose;
        /// <summary>
        /// Sums are kept in the FromdB100 domain, so the mean is taken there rather than on the
        /// Int16 levels; dose and doseI hold 4 entries and doseCpb holds 36.
        /// </summary>
        private Double[] doseI;
        private Double[] doseCpb;

        //pomocne promenne
        private Int16[] leqInput;
        private Int16[] lieqInput;
        private Int16[,] cpbLeqInput;
        private Boolean[] overloadInput;

        //vypocitane vystupy
        private NMTLeqAveragerInOut outputs;
        #endregion

        #region vlastnosti
        /// <summary>
        /// Stores references to this channel's rows of each frontend output; Compute reads them on
        /// every running tick, so this must be set before running starts.
        /// </summary>
        public OutputsCPB FrontendInputs
        {
            set
            {
                leqInput = value.LeqOutput[(int) channel];
                lieqInput = value.LimOutput[(int) channel];
                cpbLeqInput = value.CpbLeqOutput[(int) channel];
                overloadInput = value.OverloadOutput[(int) channel];
            }
        }
        public NMTLeqAveragerInOut Outputs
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
        /// With these defaults an unconfigured run stops after 2 * 30 = 60 ticks; Reset then fills
        /// every output with the error value.
        /// </summary>
        public NMTLeqAverager(TChannels channel, IMeasurementMachine measurementMachine)
        {
            this.channel = channel;
            this.measurementMachine = measurementMachine;

            frequencyWeighting = FreqWeight.A;
            timeWeighting = TimeWeight.Fast;
            WeightingIndex();

            samplesPerSecond = 2;
            presetTime = 30;

            dose = new double[4];
            doseI = new double[4];
            doseCpb = new double[36];

            outputs = new NMTLeqAveragerInOut(4, 36);
            Reset();
        }

        #region metody
        /// <summary>
        /// Start and Reset both only clear state and leave running untouched; for Compute, data
        /// must be a FrontendBase.Timers or the unboxing cast throws.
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
        /// Outputs hold DEVDef.ErrorValGen() until the first publishing tick; the sums, count,
        /// elapsed time and latched overload all restart from zero.
        /// </summary>
        public void Reset()
        {
            count = 0;
            outputs.elapsedTime = 0;
            for (Int32 i = 0; i < outputs.leq.Length; ++i)
            {
                outputs.leq[i] = DEVDef.ErrorValGen();
                outputs.lieq[i] = DEVDef.ErrorValGen();
                dose[i] = 0.0;
                doseI[i] = 0.0;
            }

            // cpbLeq is [1, 36], so its Length equals the column count and row 0 covers every
            // element.
            for (Int32 i = 0; i < outputs.cpbLeq.Length; ++i)
            {
                outputs.cpbLeq[0, i] = DEVDef.ErrorValGen();
                doseCpb[i] = 0.0;
            }

            outputs.latchedOverload = false;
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
                // Loop bounds come from the inputs, so each input must be no longer than the
                // matching sum and output arrays (4, or 36 for CPB).
                for (Int32 i = 0; i < leqInput.Length; ++i)
                {
                    dose[i] += DB100.FromdB100(leqInput[i]);
                    doseI[i] += DB100.FromdB100(lieqInput[i]);
                }

                for (Int32 i = 0; i < cpbLeqInput.GetLength(1); ++i)
                {
                    doseCpb[i] += DB100.FromdB100(cpbLeqInput[0, i]);
                }

                // Outputs refresh only when count is a multiple of samplesPerSecond, and the mean
                // divides by the whole count; for example, at 2 per second, tick 6 publishes sum /
                // 6.
                ++count;
                //aktualizace v danem okamziku
                if ((count % samplesPerSecond) == 0)
                {
                    for (Int32 i = 0; i < leqInput.Length; ++i)
                    {
                        outputs.leq[i] = DB100.TodB100(dose[i] / count);
                        outputs.lieq[i] = DB100.TodB100(doseI[i] / count);
                    }
                    for (Int32 i = 0; i < cpbLeqInput.GetLength(1); ++i)
                    {
                        outputs.cpbLeq[0, i] = DB100.TodB100(doseCpb[i] / count);
                    }
                    // The integer division is exact because count is a multiple here; count 6 at 2
                    // per second gives 3000 milliseconds.
                    outputs.elapsedTime = (Int32)(count / samplesPerSecond) * 1000;
                }
                //Preteceni primo nameriho signalu (zverejneni hodnot ihned)
                if (overloadInput[0])
                {
                    // This is checked on every tick, not only on publishing ticks, and once set it
                    // stays true until Reset.
                    outputs.latchedOverload = true;
                }

                // With the defaults, 30 * 2 = 60. If running is set again without a Reset, count
                // keeps going and the next stop is at 120. Both values must be nonzero, and
                // measurementMachine must be a MeasurementMachineNMT for the cast.
                if ((count % (presetTime * samplesPerSecond)) == 0 && (!manualStopMode))
                {
                    running = false;
                    ((MeasurementMachineNMT)measurementMachine).MeasurementDone();
                }
            }
        }

        /// <summary>
        /// Computes 3 * frequency + time; for example, frequency value 1 and time value 2 give 5.
        /// Both weighting setters rerun it.
        /// </summary>
        private void WeightingIndex()
        {
            weightingIndex = 3 * (Int32)frequencyWeighting + (Int32)timeWeighting;
        }
        #endregion

        #region Interface IDisposable implementation
        ~NMTLeqAverager()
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
                        leqInput = null;
                        lieqInput = null;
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

    /// <summary>
    /// elapsedTime is in milliseconds; cpbLeq has a single row of spectral lines.
    /// </summary>
    public class NMTLeqAveragerInOut
    {
        public Int16[] leq;
        public Int16[] lieq;
        public Int16[,] cpbLeq;
        public Boolean latchedOverload;
        public Int32 elapsedTime;

        public NMTLeqAveragerInOut(Int32 noFrequencyWeightings, Int32 noSpectralLines)
        {
            leq = new Int16[noFrequencyWeightings];
            lieq = new Int16[noFrequencyWeightings];
            cpbLeq = new Int16[1, noSpectralLines];
        }
    }

}
