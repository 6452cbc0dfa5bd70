/*
 * Computes a running level from maxima taken over blocks of five input values. Each Timer3 Compute
 * with a new input and auto CIC off folds the value into the current block maximum, and every
 * fifth value closes the block. While running, each closed block maximum is converted with
 * DB100.FromdB100 and added to a sum. LTm5Output is that sum divided by the number of summed
 * blocks, converted back with DB100.TodB100. The sum and block count are saved after each block in
 * a two-row back-erase buffer, so BackErase drops the most recent block.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class TaktMax : IDisposable
	{
        private const short MaxNoOfInputs = 2;
        /// <summary>
        /// A back-erase row holds noOfOutputs + 1 = 2 values: the sum and the block count.
        /// </summary>
        private const int noOfOutputs = 1;
        protected bool disposed;
        /* Variables set once by the environment */
        private bool[] autoCicRunning;
        /* Variables which may change at any time */
        private short[] lMaxInput;

		/* Outputs */
        private short[] lTm5Output;
        public short[] LTm5Output { get { return this.lTm5Output; } }
        /* Internal fields */
        private bool running;
        private short taktMax;
        private short lMax;
        /// <summary>
        /// NaN until the first ResetCounters, which Start, Reset and BufferOverrun call.
        /// </summary>
        private double taktMaxDose;
        /// <summary>
        /// count: values in the current five-value block; countLeq: closed blocks summed while
        /// running.
        /// </summary>
        private int count;
        private int countLeq;

        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }
        public short[] LMaxInput { set { this.lMaxInput = value; } }
        public TaktMax()
        {
            this.running = false;
            this.lMax = short.MinValue;
            this.taktMax = short.MinValue;
            this.taktMaxDose = double.NaN;
            this.count = 0;
            this.countLeq = 0;
            /* Back-erase */
            int backEraseBufferSizeDim2 = TaktMax.noOfOutputs + 1;
            this.backEraseBuffer = new double[2, backEraseBufferSizeDim2];
            this.backEraseWrite = 0;
            this.backEraseRead  = 0;
            this.backEraseBufferFull = false;    
            this.lTm5Output = new short[1];
        }

        /// <summary>
        /// Start, Reset and BufferOverrun clear the sum and block count and restart back-erase.
        /// Continue only restarts the current block and back-erase, keeping the sum. Stop keeps all
        /// counts.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    this.running = true;
                    this.ResetCounters();
                    break;
                case CommandType.Continue:
                    this.running = true;
                    this.count = 0;
                    this.ResetBackErase(); /* Back-erase. */
                    break;
                case CommandType.Stop:
                    this.running = false;
                    break;
                case CommandType.Reset:
                    this.running = false;
                    this.ResetCounters();
                    break;
                case CommandType.BufferOverrun:
                    this.ResetCounters();
                    break;
                case CommandType.Compute:
                    FrontendBase.Timers ratesConsidered = (FrontendBase.Timers)data;
                    if (ratesConsidered == FrontendBase.Timers.Timer3)
                    {
                        this.Compute();
                    }
                    break;
                case CommandType.BackErase:
                    if (this.backEraseBufferFull == true || this.backEraseWrite > 1)
                        this.RecallBackErase();
                    break;
                case CommandType.AxisDescriptor:
                case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
                case CommandType.None:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("TaktMax: Unknown command:" + command);
            }
        }
        private void ResetCounters()
        {
            this.taktMaxDose = 0;
            this.count = 0;
            this.countLeq = 0;
            this.ResetBackErase();  /* Back-erase. */
        }
        public void Compute()
        {
            // A null flag array counts as auto CIC off. An input of short.MinValue means no new
            // value, so nothing is counted, but the output is still recomputed.
            bool acOff = this.autoCicRunning == null || this.autoCicRunning[0] == false;

            /* There are new input values. */
            if (this.lMaxInput[0] != short.MinValue)
            {
                /* And auto CIC is not running. */
                if (acOff == true)
                {
                    // The first value of a block replaces the previous block maximum.
                    if (this.count == 0)
                    {
                        this.lMax = short.MinValue;
                    }

                    short lMaxTemp;
                    
                    lMaxTemp = this.lMaxInput[0];

                    this.lMax = Math.Max(lMaxTemp, this.lMax);   // L_AFMax.
                   
                    this.count++;
                    /* You have received 5 sec of data, compute the Lm for this period. */
                    if (this.count == 5)
                    {
                        this.count = 0;
                        this.taktMax = this.lMax;
                        // Blocks keep closing while stopped, but only blocks closed while running
                        // are summed and saved.
                        if (this.running == true)
                        {
                            /* Sum the lmax for this period */
                            this.taktMaxDose += DB100.FromdB100(this.taktMax);
                            this.countLeq++;
                            this.SaveBackErase();   /* Back-erase. */
                        }
                    }
                }
            }
            // short.MinValue means no block has been summed yet; after three blocks the output is
            // TodB100(sum / 3).
            if (this.countLeq == 0)
            {
                this.lTm5Output[0] = short.MinValue;
            }
            else
            {
                this.lTm5Output[0] = DB100.TodB100(this.taktMaxDose / this.countLeq);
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
        }

        /// <summary>
        /// Recalls the last saved Back-Erase result from the Back-Erase buffer, and clears 
        /// the buffer. A full buffer contains a result for each back step.
        /// </summary>
        private void RecallBackErase()
        {
            if (this.ignoreBackErase == true)
                return;
            
            // Trace with two rows: a reset stores S0 in row 0 and sets write to 1. The next save
            // writes row 1, wraps write to 0 and sets full, leaving read at 0, so a recall gives
            // S0. Later saves move read to the other row. A recall therefore undoes the last
            // closed block.
            this.taktMaxDose = this.backEraseBuffer[this.backEraseRead, 0];
            // The count is held as a double in the buffer and cast back here.
            this.countLeq = (int)this.backEraseBuffer[this.backEraseRead, 1];
            
            // The restored values become the new snapshot 0, so a second BackErase waits for
            // another closed block.
            this.ResetBackErase();
        }

        /// <summary>
        /// Stores the current results in the Back-Erase buffer. 
        /// </summary>
        private void SaveBackErase()
        {
            if (this.ignoreBackErase == true)
                return;

            this.backEraseBuffer[this.backEraseWrite, 0] = this.taktMaxDose;            
            this.backEraseBuffer[this.backEraseWrite, 1] = this.countLeq;            
            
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
        /// True drops the buffer and makes all back-erase methods return at once.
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

        private bool ignoreBackErase;

        /* Back-erase variables. */
        private double[,] backEraseBuffer;
        private int backEraseWrite;
        private int backEraseRead;
        private bool backEraseBufferFull;

        #region IDisposable Members

        ~TaktMax()                           // destructor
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
        protected virtual void Dispose(bool disposing){
            lock(this)
            {
                if(disposed == false) 
                {
                    if(disposing == true) 
                    {
                        /* Variables set once by the environment */
                        this.autoCicRunning = null;
                        /* Variables which may change at any time */
                        this.lMaxInput = null;
                    }

                    disposed = true;
                }
            }
        }
        #endregion
	}
}
