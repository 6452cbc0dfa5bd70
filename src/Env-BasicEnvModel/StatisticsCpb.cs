/*
 * Keeps a separate level histogram for each spectral line of a CPB input, stored directly in one
 * flat output array. AxisDescriptor sets how many lines are counted. While running with auto CIC
 * off, each Timer0 Compute adds one value per line from the Fast or Slow input row. The run-state
 * commands clear, pause or resume counting. Every fifth counted tick the counts of all lines are
 * copied into a six-row back-erase buffer, so BackErase can restore an earlier state.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class StatisticsCpb : IDisposable
	{
        /// <summary>
        /// With classWidth 100 this span gives 15000 / 100 = 150 classes per line.
        /// </summary>
        public static readonly short dynamicRange = 15000;
        public static readonly short classWidth = 100;
        /// <summary>
        /// Counted Compute ticks between back-erase snapshots.
        /// </summary>
        private int maxSecondCounter = 5;
        private const short MaxNoOfInputs = 2;
        protected bool disposed;
        /* Variables set once by the environment */
        private int noOfSpectralLines;
        private int noLevelCounters;
        private int noLevelCountersPlusExtras;
        private bool[] autoCicRunning;

        /* Variables which may change at any time */
        private short[,] cpbInput;
        
        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }
        public short[,] CpbInput { set { this.cpbInput = value; } }

		/* Outputs */
        private int[] fullStatisticsOutput;
        public int[] FullStatisticsOutput { get { return this.fullStatisticsOutput; } }
		/* Internal fields */
        private short underRangeLimit;
        private short overRangeLimit;
        private bool running;
        private StatisticsBaseCpb statisticsBase;
        /// <summary>
        /// Same rounding as the broadband histogram but with classWidth 100: 93.5 gives 9350, then
        /// 9350 / 100 = 93, so 9300, and an under-range limit of -5700. The span stays 15000, so
        /// 150 classes still fit.
        /// </summary>
        public float FullScaleLevel { set { this.overRangeLimit = (short)(value * 100); this.overRangeLimit = (short)(this.overRangeLimit / StatisticsCpb.classWidth); this.overRangeLimit = (short)(this.overRangeLimit * StatisticsCpb.classWidth); this.underRangeLimit = (short)(this.overRangeLimit - StatisticsCpb.dynamicRange); } }

        public StatisticsBaseCpb StatisticsBase { get { return this.statisticsBase; } set { this.statisticsBase = value; } }

        public DSPCpbBandwidth DSPBandwidth { set { this.dSPCpbBandwidth = value; } }
    
        public StatisticsCpb()
        {
            // Starts from the broadband initial 14000, giving an under-range limit of -1000.
            this.overRangeLimit = Statistics.overRangeLimitInitial;
            this.underRangeLimit = (short)(this.overRangeLimit - StatisticsCpb.dynamicRange);
            this.noLevelCounters =  (this.overRangeLimit - this.underRangeLimit) / StatisticsCpb.classWidth;
            // 150 classes plus total, under-range and over-range gives 153 values per line.
            this.noLevelCountersPlusExtras = this.noLevelCounters + Statistics.noExtraLevelCounters;

            // 36 blocks of 153; block i starts at i * 153.
            this.fullStatisticsOutput = new int[36 * (this.noLevelCountersPlusExtras)];
            this.running = false;
            this.statisticsBase = StatisticsBaseCpb.Fast;
            this.ResetStatistics();
            
            /* BackErase */
            this.backEraseBuffer = new int[6, 36, this.noLevelCountersPlusExtras];
            this.backEraseWrite = 0;
            this.backEraseRead  = 0;
            this.backEraseBufferFull = false; 
        }

        /// <summary>
        /// Clears only the blocks of the current spectral lines.
        /// </summary>
        private void ResetStatistics()
        {
            int j;
            for (int i = 0; i < this.noOfSpectralLines; i++)
            {
                j = i * this.noLevelCountersPlusExtras;
                for (int k = 0; k < this.noLevelCountersPlusExtras; k++)
                    this.fullStatisticsOutput[j + k] = 0;
            }
        }
       /// <summary>
       /// ResetLogging and None are ignored. ResetPeriodReport, ResetTotalPeriod and any other
       /// unlisted command reach the default and throw.
       /// </summary>
       public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.AxisDescriptor:
                    AxisDescriptor e = (AxisDescriptor)data;
                    this.noOfSpectralLines = e.Count;
                    break;
                case CommandType.Start:
                    this.ResetStatistics();
                    this.running = true;
                    this.ResetBackErase();
                    break;
                case CommandType.Continue:
                    this.running = true;
                    this.ResetBackErase();
                    break;
                case CommandType.Stop:
                    this.running = false;
                    break;
                case CommandType.Reset:
                    this.ResetStatistics();
                    this.running = false;
                    this.ResetBackErase();
                    break;
                case CommandType.BufferOverrun:
                    this.ResetStatistics();
                    this.ResetBackErase();
                    break;
                case CommandType.Compute:
                    FrontendBase.Timers ratesConsidered = (FrontendBase.Timers)data;
                    if (ratesConsidered == FrontendBase.Timers.Timer0)
                        this.Compute(); // Compute statictics only
                    break;
               case CommandType.BackErase:
                    // Needs a save since the last reset; with saves every five ticks, that takes
                    // at least five counted ticks.
                    if (this.backEraseBufferFull == true || this.backEraseWrite > 1)
                        this.RecallBackErase();
                    break;
                
                case CommandType.ResetLogging:
                case CommandType.None:
                    return;
               default:
                    throw new System.ArgumentOutOfRangeException("MaxMinCpb: Unknown command:" + command);
            }

        }
        /// <summary>
        /// There is no copy step: IncrementCounter writes straight into FullStatisticsOutput.
        /// </summary>
        public void Compute()
        {
            bool acOn = this.autoCicRunning != null && this.autoCicRunning[0] == true;

            /* Update statistics if running and auto CIC is not running. */
            if (this.running == true)
            {
                if (acOn == false)
                {
                    // Fast reads row 0 and Slow row 1 of the CPB input; any other base counts
                    // nothing but still advances secondCounter.
                    if (this.statisticsBase == StatisticsBaseCpb.Fast)
                        this.IncrementCounter(this.cpbInput, 0);
                    else if (this.statisticsBase == StatisticsBaseCpb.Slow)
                        this.IncrementCounter(this.cpbInput, 1);

                    this.secondCounter++;           // Increment before saving.
                    // Because ResetBackErase sets the counter to 0, snapshots are taken on the
                    // 5th, 10th, 15th and later counted ticks.
                    if (this.secondCounter == this.maxSecondCounter)
                    {
                        this.SaveBackErase();
                        this.secondCounter = 0;     // Reset the counter.
                    }
                }
            }
        }
        /// <summary>
        /// With limits -1000 and 14000, a value of 2350 gives (2350 + 1000) / 100 = 33.
        /// </summary>
        private int Index(int dBValue)
        {
            int index;

            /* Calculate level class index */
            index = (dBValue - this.underRangeLimit) / StatisticsCpb.classWidth;

            return index;
        }
        /// <summary>
        /// k is the start of line i's block. Within the block, index noLevelCounters is the total,
        /// +1 is under-range and +2 is over-range.
        /// </summary>
        private void IncrementCounter(short[,] cpbValue, int index)
        {
            int k = 0;
            for (int i = 0; i < this.noOfSpectralLines; i++)
            {
                this.fullStatisticsOutput[k + this.noLevelCounters]++;
                if (cpbValue[index, i] < this.underRangeLimit)
                {
                    this.fullStatisticsOutput[k + this.noLevelCounters + 1]++;
                }
                else if (cpbValue[index, i] >= this.overRangeLimit)
                {
                    this.fullStatisticsOutput[k + this.noLevelCounters + 2]++;
                }
                else
                {
                    this.fullStatisticsOutput[k + this.Index(cpbValue[index, i])]++;
                }
                k += this.noLevelCountersPlusExtras;
            }

        }

        /// <summary>
        /// Resets the Back-Erase buffer. 
        /// </summary>
        private void ResetBackErase()
        {
            if (this.ignoreBackErase == true)
                return;

            this.backEraseWrite = 0;
            this.backEraseRead = 0;
            this.backEraseBufferFull = false;       
     
            this.SaveBackErase();
            // Restarts the five-tick count, so the next snapshot comes five counted ticks after
            // this one.
            this.secondCounter = 0;
        }

        /// <summary>
        /// Recalls the last saved Back-Erase result from the Back-Erase buffer, and clears 
        /// the buffer. A full buffer contains a result for each back step.
        /// </summary>
        private void RecallBackErase()
        {
            if (this.ignoreBackErase == true)
                return;

            int k = 0;
            for (int i = 0; i < this.noOfSpectralLines; i++)
            {
                for (int j = 0; j < this.noLevelCountersPlusExtras; j++)
                {
                    // Restores the oldest snapshot for each current line. With six rows and a save
                    // every five ticks, that undoes up to five saves plus any ticks since the
                    // newest save.
                    this.fullStatisticsOutput[k + j] = this.backEraseBuffer[this.backEraseRead, i, j];
                }
                k += this.noLevelCountersPlusExtras;
            }
            
            // The restored counts become snapshot 0, so another BackErase needs a new save first.
            this.ResetBackErase();
        }
        /// <summary>
        /// Stores the current results in the Back-Erase buffer. 
        /// </summary>
        private void SaveBackErase()
        {
            if (this.ignoreBackErase == true)
                return;

            int k = 0;
            for (int i = 0; i < this.noOfSpectralLines; i++)
            {
                for (int j = 0; j < this.noLevelCountersPlusExtras; j++)
                {
                    // Copies each line block into row backEraseWrite. The ring logic after it is
                    // the same as in the broadband histogram: read stays 0 until the buffer fills,
                    // then trails write so it names the oldest row.
                    this.backEraseBuffer[this.backEraseWrite, i, j] = this.fullStatisticsOutput[k + j]; 
                }
                k += this.noLevelCountersPlusExtras;
            }
                        
            backEraseWrite++;
            if (backEraseWrite == backEraseBuffer.GetLength(0))
                backEraseWrite = 0;

            if (backEraseBufferFull == true)
            {
                backEraseRead++;
                if (backEraseRead == backEraseBuffer.GetLength(0))
                    backEraseRead = 0;
            }
            else if (backEraseWrite == 0)
                    backEraseBufferFull = true;
        }

        /// <summary>
        /// True drops the buffer, after which every back-erase method returns at once.
        /// </summary>
        public bool IgnoreBackErase
        {
            set
            {
                this.ignoreBackErase = value;
                if (this.ignoreBackErase == true)
                    this.backEraseBuffer = null;
            }
        }

        private bool ignoreBackErase;               // Ignores BackErase when referring to external data files in the log.
        /* Back-erase variables. */
        private int[, ,] backEraseBuffer;
        private int backEraseWrite;
        private int backEraseRead;
        private bool backEraseBufferFull;
        /* To handle second in the Dodec1 board. */
        private int secondCounter;

        /* For display only. */
        private DSPCpbBandwidth dSPCpbBandwidth;

        #region IDisposable Members

        ~StatisticsCpb()                           // destructor
        {
            Dispose(false);
        }

        public void Dispose()               // implement IDisposable
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// An explicit Dispose clears the input references; the finalizer path only sets disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposed == false)
                {
                    if (disposing == true)
                    {
                        this.autoCicRunning = null;
                        this.cpbInput = null;
                    }

                    disposed = true;
                }
            }
        }
        #endregion

    }
}
