/*
 * Builds a level histogram of input samples over a measurement run. On each Timer3 Compute, while
 * running and auto CIC is off, the chosen input is sorted into 20-unit classes between an
 * under-range limit and an over-range limit. The class counts, plus total, under-range and
 * over-range counts, are then copied into FullStatisticsOutput. CommandHandler drives the run
 * state. After each counted update a snapshot of all counters goes into a six-row ring buffer, so
 * a BackErase command can roll the counters back to the oldest stored snapshot.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class Statistics : IDisposable
	{
        /// <summary>
        /// Initial over-range limit; StatisticsCpb also starts from this value, and the under-range
        /// limit is always this limit minus dynamicRange.
        /// </summary>
        public static readonly short overRangeLimitInitial = 14000;
        /// <summary>
        /// Span between the two limits, so it stays 13000 whatever FullScaleLevel sets; 13000 /
        /// classWidth 20 gives 650 level classes.
        /// </summary>
        public static readonly short dynamicRange = 13000;
        public static readonly short classWidth = 20;
        private const short MaxNoOfInputs = 3;
        private const int noOfOutputs = 2;
        /// <summary>
        /// Slots after the level classes in the output and back-erase rows: total, under-range and
        /// over-range counts, in that order.
        /// </summary>
        public static readonly int noExtraLevelCounters = 3;
        protected bool disposed;
        /* Variables set once by the environment */
        private bool[] autoCicRunning;
        /* Variables which may change at any time */
        private short[,] lInst10msInput;
        private short[] leq1sInput;



        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }
        public short[,] LInst10msInput { set { this.lInst10msInput = value; } }
        public short[] Leq1sInput { set { this.leq1sInput = value; } }

		/* Outputs */
        private int[] fullStatisticsOutput;
        public int[] FullStatisticsOutput { get { return this.fullStatisticsOutput; } }
		/* Internal fields */
        private int totalCounter;
        private int underRangeCounter;
        private int overRangeCounter;
        private int[] levelCounters;
        private short underRangeLimit;
        private short overRangeLimit;
        private short[] dBValue;
        private short[] dBValueLeq;
        private bool running;
        private int noOfInputSamples;
        private StatisticsBase statisticsBase;
        /// <summary>
        /// Rounds the level, scaled by 100, down to a multiple of classWidth and puts the
        /// under-range limit dynamicRange below it. For example, 93.5 gives 9350, then 9350 / 20 =
        /// 467, then 467 * 20 = 9340, so the limits become 9340 and -3660. The span stays 13000, so
        /// levelCounters still fits; existing counts are left as they are.
        /// </summary>
        public float FullScaleLevel 
        {
            set 
            {
                this.overRangeLimit = (short)(value * 100);
                this.overRangeLimit = (short)(this.overRangeLimit / Statistics.classWidth);
                this.overRangeLimit = (short)(this.overRangeLimit * Statistics.classWidth);
                this.underRangeLimit = (short)(this.overRangeLimit - Statistics.dynamicRange);
            } 
        }

        public StatisticsBase StatisticsBase 
        {
            get {return this.statisticsBase;}
            set {this.statisticsBase = value;}
        }


        public Statistics()
        {
            this.overRangeLimit = Statistics.overRangeLimitInitial;
            this.underRangeLimit = (short)(this.overRangeLimit - Statistics.dynamicRange);
            // (14000 - 1000) / 20 = 650 counters.
            this.levelCounters = new int[(this.overRangeLimit - this.underRangeLimit) / Statistics.classWidth];
            this.running = false;
            this.statisticsBase = StatisticsBase.LAS;
            // Compute copies exactly this many values from a 10 ms input row, so each row it reads
            // must hold at least 100 values.
            this.noOfInputSamples = 100;
            this.dBValue = new short[this.noOfInputSamples];
            // One-element buffer so the single 1 s value per call can go through the same
            // IncrementCounter as the sample array.
            this.dBValueLeq = new short[1];

            // 650 classes plus 3 extras gives 653 entries.
            this.fullStatisticsOutput = new int[this.levelCounters.Length + Statistics.noExtraLevelCounters];

            this.ResetStatistics();
            int backEraseBufferSizeDim2 = this.levelCounters.Length + Statistics.noExtraLevelCounters;
            // Six snapshot rows of 653 values, each laid out like FullStatisticsOutput.
            this.backEraseBuffer = new int[6, backEraseBufferSizeDim2];
            this.backEraseWrite = 0;
            this.backEraseRead  = 0;
            this.backEraseBufferFull = false;    
        }

        /// <summary>
        /// Clears the counters but not FullStatisticsOutput, which keeps its old values until the
        /// next Compute copies the zeros in.
        /// </summary>
        private void ResetStatistics()
        {
            this.totalCounter = 0;
            this.underRangeCounter = 0;
            this.overRangeCounter = 0;
            for (int i = 0; i < this.levelCounters.Length; i++)
                this.levelCounters[i] = 0;
        }

        /// <summary>
        /// Start clears counts and begins counting, Continue resumes without clearing, Stop pauses,
        /// Reset clears and stops, and BufferOverrun clears without changing the run state. Every
        /// command here that clears or resumes also restarts back-erase with a snapshot of the
        /// current counters. Unlisted commands throw ArgumentOutOfRangeException.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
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
                    if (ratesConsidered == FrontendBase.Timers.Timer3)
                         this.Compute(); // Compute statictics only

                    break;
                case CommandType.BackErase:
                    // write > 1 means at least one save since the last back-erase reset, so there
                    // is an earlier snapshot to return to. Right after a reset write is 1, and
                    // BackErase does nothing.
                    if (this.backEraseBufferFull == true || this.backEraseWrite > 1)
                        this.RecallBackErase();
                    break;
                case CommandType.AxisDescriptor:
                case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
                case CommandType.None:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("MaxMinCpb: Unknown command:" + command);
            }
        }

        /// <summary>
        /// The output is refreshed even when stopped or when auto CIC is on, so after each Timer3
        /// tick it mirrors the current counters.
        /// </summary>
        public void Compute()
        {
            // A null flag array counts as auto CIC off.
            bool acOn = this.autoCicRunning != null && this.autoCicRunning[0];

            /* Update statistics if running and auto CIC is not running. */
            if (this.running == true)
            {
                if (acOn == false)
                {
                    // LAS and LAF take row 0 and LBS and LBF take row 1 of the 10 ms input, 100
                    // values per call. Leq takes leq1sInput[3], and any other base takes
                    // leq1sInput[0], one value per call.
                    if ((this.statisticsBase == StatisticsBase.LAS) || (this.statisticsBase == StatisticsBase.LAF))
                    {
                        for (int i = 0; i < this.noOfInputSamples; i++)
                            this.dBValue[i] = this.lInst10msInput[0, i]; // L_AF
                        this.IncrementCounter(this.dBValue);
                    }
                    else if ((this.statisticsBase == StatisticsBase.LBS) || (this.statisticsBase == StatisticsBase.LBF))
                    {
                        for (int i = 0; i < this.noOfInputSamples; i++)
                            this.dBValue[i] = this.lInst10msInput[1, i];
                        this.IncrementCounter(this.dBValue);
                    }
                    else if (statisticsBase == StatisticsBase.Leq)
                    { 
                        this.dBValueLeq[0] = this.leq1sInput[3]; // Leq1s;
                        this.IncrementCounter(this.dBValueLeq); 
                    }
                    else 
                    { 
                        this.dBValueLeq[0] = this.leq1sInput[0]; // L1Eq1s;
                        this.IncrementCounter(this.dBValueLeq); 
                    }

                    // A snapshot is stored after every counted update, so the six rows reach back
                    // at most five updates.
                    this.SaveBackErase();
                }
            }

            for (int i = 0; i < this.levelCounters.Length; i++)
                this.fullStatisticsOutput[i] = this.levelCounters[i];

            // Output layout: indices 0 to 649 are classes, 650 is total, 651 is under-range and
            // 652 is over-range.
            this.fullStatisticsOutput[this.levelCounters.Length] = this.totalCounter;
            this.fullStatisticsOutput[this.levelCounters.Length + 1] = this.underRangeCounter;
            this.fullStatisticsOutput[this.levelCounters.Length + 2] = this.overRangeCounter;
        }

        /// <summary>
        /// With limits 1000 and 14000, a value of 5437 gives (5437 - 1000) / 20 = 221.
        /// IncrementCounter only passes values inside the limits, so the result is 0 to 649.
        /// </summary>
        private int Index(int dBValue)
        {
            int index;

            /* Calculate level class index */
            index = (dBValue - this.underRangeLimit) / Statistics.classWidth;

            return index;
        }

        /// <summary>
        /// Each value adds one to totalCounter and to exactly one of under-range, over-range or a
        /// level class, so the total equals the sum of the other counts.
        /// </summary>
        private void IncrementCounter(short[] dBValue)
        {
            for (int i = 0; i < dBValue.Length; i++)
            {
                this.totalCounter++;

                if (dBValue[i] < this.underRangeLimit)
                {
                    this.underRangeCounter++;
                }
                else if (dBValue[i] >= this.overRangeLimit)
                {
                    this.overRangeCounter++;
                }
                else
                {
                    this.levelCounters[this.Index(dBValue[i])]++;
                }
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
     
            // The current counters become snapshot 0, leaving write at 1 and read at 0; a
            // BackErase returns to this snapshot until the buffer wraps.
            this.SaveBackErase();
        }

        /// <summary>
        /// Recalls the last saved Back-Erase result from the Back-Erase buffer, and clears 
        /// the buffer. A full buffer contains a result for each back step.
        /// </summary>
        private void RecallBackErase()
        {
            if (this.ignoreBackErase == true)
                return;
            
            int dim2 = 0;

            for (int j = 0, k = this.levelCounters.Length; j < k; j++)
            {
                // Restores the row at read, the oldest stored snapshot: slot 0 until the buffer
                // fills, then the slot just after the newest.
                this.levelCounters[j] = this.backEraseBuffer[this.backEraseRead, dim2];
                dim2++;
            }

            this.totalCounter = this.backEraseBuffer[this.backEraseRead, dim2];
            dim2++;
            this.underRangeCounter = this.backEraseBuffer[this.backEraseRead, dim2];
            dim2++;
            this.overRangeCounter = this.backEraseBuffer[this.backEraseRead, dim2];
            
            // The restored counters become the new snapshot 0, so a second BackErase needs at
            // least one more save first.
            this.ResetBackErase();
        }

        /// <summary>
        /// Stores the current results in the Back-Erase buffer. 
        /// </summary>
        private void SaveBackErase()
        {
            if (this.ignoreBackErase == true)
                return;

            int dim2 = 0;
            for (int j = 0, k = this.levelCounters.Length; j < k; j++)
            {
                this.backEraseBuffer[this.backEraseWrite, dim2] = levelCounters[j];
                dim2++;
            }
            this.backEraseBuffer[this.backEraseWrite, dim2] = this.totalCounter;
            dim2++;
            this.backEraseBuffer[this.backEraseWrite, dim2] = this.underRangeCounter;
            dim2++;
            this.backEraseBuffer[this.backEraseWrite, dim2] = this.overRangeCounter;
            
            // Ring trace with 6 rows: after a reset write is 1, and five saves bring write back to
            // 0 and set full. From then on each save overwrites the oldest row and moves read on
            // by one, so read names the snapshot five saves back.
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
        /// True drops the buffer and makes every back-erase method return at once. False rebuilds a
        /// 6-row buffer if there is none and stores the current counters as snapshot 0.
        /// </summary>
        public bool IgnoreBackErase
        {
            set
            {
                this.ignoreBackErase = value;
                if (this.ignoreBackErase == true)
                    this.backEraseBuffer = null;
                else if (this.backEraseBuffer == null)
                {
                    this.backEraseBuffer = new int[6, this.levelCounters.Length + Statistics.noExtraLevelCounters];
                    this.ResetBackErase();
                }
            }
        }

        private bool ignoreBackErase;
        
        /// <summary>
        /// Back-erase variables.
        /// </summary>
        private int[,] backEraseBuffer;
        private int backEraseWrite;
        private int backEraseRead;
        private bool backEraseBufferFull;

        #region IDisposable Members

        ~Statistics()                           // destructor
        {
            Dispose(false);
        }

        public void Dispose()               // implement IDisposable
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Locks the instance so disposed is set once. Only an explicit Dispose clears the input
        /// references; the finalizer path just marks the object disposed.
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
                        this.lInst10msInput = null;
                        this.leq1sInput = null;
                    }

                    disposed = true;
                }
            }
        }
        #endregion

    }
}
