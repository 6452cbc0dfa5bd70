/*
 * Keeps a running average of a single level input over a rolling window of logging periods, with
 * default window size 15. Each one-second Compute converts the input from dB100 to linear form,
 * adds it to the current period's totals and copies those totals into the current slot. The
 * single-value output is then recomputed across all slots. ResetLogging moves to the next slot in
 * a ring, so the window drops its oldest period. Start clears everything; Stop and Continue only
 * pause or resume accumulation.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class LAeqAveragerTrend : IDisposable
    {
        private const short MaxNoOfInputs = 2;

        // Flag: Has Dispose already been called?
        protected bool disposed = false;

        // Automatic CIC Status on/off
        private bool[] autoCicRunning;
        /// <summary>
        /// Only element 0 is read. A null array counts as "no CIC running", so samples are
        /// accumulated.
        /// </summary>
        public bool[] AutomaticCicRunning
        {
            set { autoCicRunning = value; }
        }

        private short[] leqOutput;
        /// <summary>
        /// Only element 0 is read, and short.MinValue there marks a sample that is skipped.
        /// </summary>
        public short[] LeqInput
        {
            set { leqInput = value; }
        }

        private short[] leqInput;
        /// <summary>
        /// A one-element array allocated once and rewritten in place on each Timer3 Compute. It
        /// holds short.MinValue while no slot has any sample.
        /// </summary>
        public short[] LeqOutput
        {
            get
            {
                return leqOutput;
            }
        }

        // Intermediate variables
        private double doseLeq;
        private long countLeq;
        /// <summary>
        /// Holds one linear sum per logging period, with the matching sample counts in
        /// trendDoseCount at the same index.
        /// </summary>
        private double[] trendDose;
        private long[] trendDoseCount;
        private short trendIndex;
        private bool running;


        #region Constructors
        /// <summary>
        /// The slot arrays must be allocated before ResetTrends, because that method loops over
        /// them.
        /// </summary>
        public LAeqAveragerTrend()
        {
            this.running = false;
            this.noOfTrends = 15;
            this.trendDose = new double[noOfTrends];
            this.trendDoseCount = new long[noOfTrends];
            this.ResetLeqAverager();
            this.ResetTrends();
            this.leqOutput = new short[1];
        }
        #endregion

        #region Trend periods parameter
        private short noOfTrends;
        /// <summary>
        /// Setting this reallocates both slot arrays to zero and moves trendIndex back to the
        /// first slot. A value of zero breaks Compute.
        /// </summary>
        public short TrendPeriods
        {
            get
            {
                return this.noOfTrends;
            }
            set
            {
                this.noOfTrends = value;
                this.trendDose = new double[noOfTrends];
                this.trendDoseCount = new long[noOfTrends];
                this.trendIndex = 0;
            }
        }
        #endregion

        #region Command handler
        public void CommandHandler(PRIROLOR.BasicEnv.Application.CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    ResetLeqAverager();
                    this.ResetTrends();
                    this.running = true;
                    break;
                case CommandType.Continue:
                    this.running = true;
                    break;
                case CommandType.Stop:
                    this.running = false;
                    break;
                case CommandType.ResetLogging:
                    ResetLeqAverager();
                    // The finished period's slot keeps its final totals. Only the new slot and the
                    // running accumulator start from zero. For example, with 15 slots and
                    // trendIndex 14, the index wraps to 0 and the oldest period is overwritten.
                    ++this.trendIndex;
                    if (this.trendIndex >= this.noOfTrends)
                    {
                        this.trendIndex = 0;
                    }
                    this.trendDose[this.trendIndex] = 0;
                    this.trendDoseCount[this.trendIndex] = 0;
                    break;
                case CommandType.Compute:
                    // The data object must be a FrontendBase.Timers value or the cast throws.
                    // Compute commands for any other timer are ignored.
                    if ((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("LeqAveragerXMin: Unknown command:" + command);
            }
        }
        #endregion

        #region Private methods        
        private void ResetLeqAverager()
        {
            this.doseLeq = 0;
            this.countLeq = 0;
        }

        private void ResetTrends()
        {
            this.trendIndex = 0;
            for (int index = 0; index < this.trendDose.Length; ++index)
            {
                this.trendDose[index] = 0;
                this.trendDoseCount[index] = 0;
            }
        }
        #endregion

        #region Private methods
        private void Compute()
        {
            // Check if a CIC is running on the Leq result. If so do not add to average.
            bool accumulate = (autoCicRunning == null || autoCicRunning[0] == false);

            if (this.running == true )
            {
                if (accumulate == true &&
                    leqInput[0] != short.MinValue)                 // skip averaging for unvalid values
                {
                    double valueLin = DB100.FromdB100(leqInput[0]);
                    this.doseLeq += valueLin;
                    this.countLeq++;
                }
            }
            // This copy runs even while stopped, so the output is still recomputed from the
            // current slots.
            this.trendDose[this.trendIndex] = this.doseLeq;
            this.trendDoseCount[this.trendIndex] = this.countLeq;

            this.leqOutput[0] = this.CalculateTrend();
        }

        /// <summary>
        /// The result is weighted by sample count, not a mean of per-slot averages. For example,
        /// slots with sums 10 and 30 over 2 and 3 samples give 40/5 = 8 in linear terms before
        /// conversion back to dB100.
        /// </summary>
        private short CalculateTrend()
        {
            double doseTmp = 0;
            long countTmp = 0;
            for (int i = 0; i < this.trendDose.Length; i++)
            {
                doseTmp += this.trendDose[i];
                countTmp += this.trendDoseCount[i];
            }

            if (countTmp == 0 && doseTmp == 0)
            {
                return short.MinValue;
            }
            else
            {
                return DB100.TodB100(doseTmp / countTmp);
            }
        }
        #endregion

        // Use C# destructor syntax for finalization code.
        ~LAeqAveragerTrend()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposal only drops the references to the inputs and slot arrays. The locked flag makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposed == false)
                {
                    if (disposing)
                    {
                        autoCicRunning = null;
                        leqInput = null;
                        this.trendDose = null;
                        this.trendDoseCount = null;
                    }

                    disposed = true;
                }

            }
        }
        #endregion
    }
}
