using System;
using System.Linq;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Used to implement the CPB averagar when used in a multiChannel context
    /// </summary>
    public class LeqAveragerCpbMultiChannel : IDisposable
    {
        // Used to determine if the software channel is enabled
        private bool[] enabled;

        // Consists of several LeqAveragerCpb for each distinct channel
        private LeqAveragerCpb[] leqAveragerCpb;

        private int numberOfChannels;

        // Flag: Has Dispose already been called?
        private bool disposed = false;

        #region Inputs to the LeqAveragerCpbMultiChannel
        /// <summary>
        /// value must hold at least numberOfChannels entries. Entry i goes to channel i whether or
        /// not that channel is enabled.
        /// </summary>
        public short[][,] LeqCpbInput
        {
            set 
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqAveragerCpb[i].LeqCpbInput = value[i];
                }
            }
        }

        public bool[][] OverloadInput
        {
            set
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqAveragerCpb[i].OverloadInput = value[i];
                }
            }
        }
        #endregion

        #region Outputs from the LeqAveragerCpbMultiChannel
        /// <summary>
        /// Data structure describes [numberOfChannels][Index,Time] where the time is defined in terms of CPB Tympanie BW [0..59].
        /// The array is filled and available at Leq CPB average time.
        /// The contributions are summed up in dB according to dB(db(n) + 10 * log( (n+1) / n ) 
        /// The sum starts with 0 and the number of summation levels is available in the CpbAveragingNumberOutput.
        /// Division is made with dB(10 * log (totalSummationLevels) ) and NOT in dB domain.
        /// </summary>
        private short[][,] leqCpbOutput;
        /// <summary>
        /// Each get copies the current per-channel arrays into one shared outer array and returns
        /// that same instance, so callers see it refreshed on the next read.
        /// </summary>
        public short[][,] LeqCpbOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqCpbOutput[i] = leqAveragerCpb[i].LeqCpbOutput;
                }
                return leqCpbOutput;
            }
        }

        /// <summary>
        /// Data structure describes [numberOfChannels][ordBandCode] where the ordered cpb band code is defined as
        /// [0:90Hz], [3:250Hz], [29:11200Hz],...[51:180000Hz].
        /// The array is filled and available at leq CPB averaging time.
        /// </summary>
        private int[][] leqCpbStatusOutput;
        public int[][] LeqCpbStatusOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqCpbStatusOutput[i] = leqAveragerCpb[i].LeqCpbStatusOutput;
                }
                return leqCpbStatusOutput;
            }
        }

        /// <summary>
        /// Output from the LeqAveraverCpb
        /// </summary>
        private short[][] leqSILOutput;
        public short[][] LeqSILOutput
        {
            get
            {
                for(int i = 0; i < numberOfChannels; i ++)
                {
                    leqSILOutput[i] = leqAveragerCpb[i].LeqSILOutput;
                }
                return leqSILOutput;
            }
        }

        private short[][] leqPSILOutput;
        public short[][] LeqPSILOutput
        {
            get 
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqPSILOutput[i] = leqAveragerCpb[i].LeqPSILOutput;
                }
                return leqPSILOutput;
            }
        }

        private short[][] leqSIL3Output;
        public short[][] LeqSIL3Output
        {
            get 
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqSIL3Output[i] = leqAveragerCpb[i].LeqSIL3Output;
                }
                return leqSIL3Output;
            }
        }

        /// <summary>
        /// This output is used to drive the Speech Intelligent Service on the Front end.
        /// It is only used if Processing is present. Not guaranteed to be non-null.
        /// </summary>
        private short[][] leqTaiSILOutput;
        public short[][] LeqTaiSILOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqTaiSILOutput[i] = leqAveragerCpb[i].LeqTaiSILOutput;
                }
                return leqTaiSILOutput;
            }
        }

        private long[] elapsedTimeOutput;
        public long[] ElapsedTimeOutput
        {
            get
            {
                return elapsedTimeOutput;
            }
        }
        #endregion

        #region Constructors
        public LeqAveragerCpbMultiChannel(int numberOfChannels)
        {
            this.numberOfChannels = numberOfChannels;
            this.enabled = new bool[numberOfChannels];
            leqAveragerCpb = new LeqAveragerCpb[numberOfChannels];
            for (int i = 0; i < numberOfChannels; i++)
            {
                // Every channel starts disabled, so only StartRefLevelSearchCommand reaches a
                // channel before EnableChannel is called.
                enabled[i] = false;
                leqAveragerCpb[i] = new LeqAveragerCpb();
            }

            leqCpbOutput = new short[numberOfChannels][,];
            leqCpbStatusOutput = new int[numberOfChannels][];
            leqSILOutput = new short[numberOfChannels][];
            leqPSILOutput = new short[numberOfChannels][];
            leqSIL3Output = new short[numberOfChannels][];
            leqTaiSILOutput = new short[numberOfChannels][];
            elapsedTimeOutput = new long[1];
            // Elapsed time lives in a one-element array so a caller holding the reference sees
            // each update without asking again.
            elapsedTimeOutput[0] = 0;

            count = 0;
            
        }
        #endregion

        #region Command handler
        /// <summary>
        /// Each lifecycle command first updates the local run state and counter, then falls through
        /// to the shared block so every channel gets the same command. Unlisted commands throw.
        /// </summary>
        public void CommandHandler(PRIROLOR.BasicEnv.Application.CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    running = true;
                    count = 0;
                    // Run starts the elapsed-time count from zero but does not reset
                    // ElapsedTimeOutput here. The next Compute tick overwrites it.
                    goto case CommandType.BackErase;
                case CommandType.Continue:
                    running = true;
                    // Continue keeps the current count, so elapsed time resumes from where Pause
                    // left it.
                    goto case CommandType.BackErase;
                case CommandType.Stop:
                    running = false;
                    goto case CommandType.BackErase;
                case CommandType.Reset:
                    running = false;
                    count = 0;
                    // Stop clears the published elapsed time at once, not on the next tick,
                    // because Compute stops writing while not running.
                    elapsedTimeOutput[0] = count;
                    goto case CommandType.BackErase;
                case CommandType.Compute:
                    // Only the one-second timer advances the count. Every Compute, whatever its
                    // timer, is still forwarded to the channels.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    goto case CommandType.BackErase;
                case CommandType.AxisDescriptor:
                case CommandType.BackErase:
                    for (int channel = 0; channel < numberOfChannels; channel++)
                    {
                        if (enabled[channel])
                        {
                            leqAveragerCpb[channel].CommandHandler(command, data);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("LeqAveragerCpbMultiChannel: Unknown command:" + command);
            }
        }
        #endregion

        #region Compute
        private long count;
        private bool running = false;
        /// <summary>
        /// Runs once per Compute timer tick. Elapsed time is the tick count times 1000, so 5 ticks
        /// give 5000.
        /// </summary>
        private void Compute()
        {
            if (running == true)
            {
                count++;
                elapsedTimeOutput[0] = count * 1000L;
            }
        }
        #endregion

        #region Select channels where this component is actually needed
        /// <summary>
        /// Channels, where this component is needed, is decided from this method
        /// </summary>
        /// <param name="enable"></param>
        public void EnableChannel(bool[] enable)
        {
            // The array is copied, so later changes to the caller's array have no effect until
            // this is called again. Its length must be at least numberOfChannels, or command
            // forwarding throws.
            this.enabled = (bool[])enable.Clone();
        }
        #endregion

        #region Parameters
        public PRIROLOR.BasicEnv.Application.FreqWeight FreqWeightCPB
        {
            set
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqAveragerCpb[i].FreqWeightCPB = value;
                }
            }
        }

        public bool IgnoreBackErase
        {
            set
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqAveragerCpb[i].IgnoreBackErase = value;
                }
            }
        }
        #endregion

        #region Parameters in cpb mode
        public void FrequencyRange(PRIROLOR.BasicEnv.Application.CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
        {
            for (int i = 0; i < numberOfChannels; i++)
            {
                leqAveragerCpb[i].FrequencyRange(bandwidth, lowerIndex, higherIndex);
            }
        }
        #endregion

        #region Parameters for single frequency band mode
        public int SingleFrequencyBandToCopy
        {
            get
            {
                // Reads channel 0 only. The setter writes the same value to all channels, so they
                // agree unless changed elsewhere. With zero channels this throws.
                return leqAveragerCpb[0].SingleFrequencyBandToCopy;
            }
            set
            {
                for (int i = 0; i < numberOfChannels; i++)
                {
                    leqAveragerCpb[i].SingleFrequencyBandToCopy = value;
                }
            }
        }
        #endregion

        ~LeqAveragerCpbMultiChannel()
        {
            Dispose(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Child averagers are disposed for both Dispose and finalization. After this, the
            // properties that index leqAveragerCpb hit null entries.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The lock and flag make a second Dispose, or the finalizer after it, do nothing.
            lock (this)
            {
                if (disposed == false)
                {
                    //Dispose all child objects
                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        leqAveragerCpb[i].Dispose();
                        leqAveragerCpb[i] = null;
                    }
                    disposed = true;
                }

            }
        }
        #endregion
    }
}
