using System;
using PRIROLOR.BasicEnv.Application;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class implements the Simple On Time CIC feature for the BKPC (non-EnvAll) analysers.
    /// It handles commands and try to start CIC measurements depending on the current time.
    /// </summary>
    public class OnTimeCICCheck : IDisposable
    {
        private const int MaxNoOfCICChecks = 4;  // max 4 CIC checks are supported

        protected bool disposed;
        private bool running;
        private FrontendBase frontEnd;
        private IMeasurementMachine measurementMachine;

        private int numberOfCICChecks;
        private long[] CICTimes = new long[MaxNoOfCICChecks];  // time in seconds from midnight
        private long startDateTimeInSec;
        private long totalTime;

        private bool[] timerTriggerInput;
        private bool[] levelTriggerEnhancedInput;

        private int currentCICTime;

        private Thread autoStartCICThread = null;

        public bool[] TimerTriggerInput
        {
            set { timerTriggerInput = value; }
        }

        public bool[] LevelTriggerEnhancedInput
        {
            set { levelTriggerEnhancedInput = value; }
        }

        /// <summary>
        /// Number of CIC check this simple OnTimeCICCheck class tries to execute. 
        /// Maximum is 4, minimum 0 (means that no CIC check are executed.
        /// </summary>
        public int NoOfCICChecks
        {
            set
            {
                // Values outside 0..4 are ignored, so the previous count stays in effect.
                if ((value != numberOfCICChecks) && (value >= 0) && (value <= MaxNoOfCICChecks))
                {
                    numberOfCICChecks = value;
                }
            }
        }

        /// <summary>
        /// Define the time of the day when one of the maximum of four CIC checks is allowed to start. The times 
        /// are counted from 0 and should be set before Measure is pressed.
        /// </summary>
        /// <param name="cicCheckNo">Index of the CIC measurement, 1 to 4 are valid values.</param>
        /// <param name="cicTime">time of day used as start time of CIC measurement</param>
        public void SetCICTime(int cicCheckNo, TimeSpan cicTime)
        {
            if (cicCheckNo >= 1 && cicCheckNo <= MaxNoOfCICChecks)
            {
                // Days in the TimeSpan are dropped, so the stored value is always within one day.
                // Example: 1.02:30:00 is stored as 9000. Indexes outside 1..4 are ignored without
                // error.
                CICTimes[cicCheckNo - 1] = cicTime.Hours * 3600 + cicTime.Minutes * 60 + cicTime.Seconds;
            }
        }

        /// <summary>
        /// Constructor of the on time CIC check. 
        /// </summary>
        /// <param name="frontEnd">Instance serving as the interface to measurement frontend</param>
        /// <param name="measurementMachine">Instance serving as the interface to measurement machine</param>
        public OnTimeCICCheck(FrontendBase frontEnd, IMeasurementMachine measurementMachine)
        {
            this.frontEnd = frontEnd;
            this.measurementMachine = measurementMachine;
            this.running = false;
            numberOfCICChecks = 0;
            for (int i = 0; i < MaxNoOfCICChecks; i++)
            {
                CICTimes[i] = 0;
            }
            this.startDateTimeInSec = 0;
            this.totalTime = 0;
        }
        /// <summary>
        /// returns m_index of current time in list of CICTimes. 
        /// </summary>
        public int CurrentCICTime
        {
            get { return currentCICTime; }
        }

        /// <summary>
        /// Handles Start, Stop and Time command and try to run a CIC if it's the right time.
        /// </summary>
        /// <param name="command">indicates supported commands Start, Stop and Second</param>
        /// <param name="data">might specify more information e.g. timing mode one of those commands</param>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:

                    this.running = true;
                    DateTime localStartTime = this.frontEnd.startDateTime.ToLocalTime();
                    // Only the time of day of the start is kept, as seconds from local midnight
                    // (0..86399), so it can be compared with CICTimes.
                    this.startDateTimeInSec = localStartTime.Hour * 3600 + localStartTime.Minute * 60 + localStartTime.Second;
                    this.totalTime = 0;

                    break;

                case CommandType.Continue:
                    // A Pause command is treated as a resume and sets running back to true.
                    this.running = true;    // Resume
                    break;

                case CommandType.Stop:
                    this.running = false;
                    break;

                case CommandType.Reset:
                    this.running = false;
                    // Reset clears the elapsed count but keeps the start time until the next
                    // Start.
                    this.totalTime = 0;
                    break;

                case CommandType.Compute:
                    // We are only interested in the single second timer. It controls the total aquisition
                    // time ticker.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;

                case CommandType.BackErase: case CommandType.None: case CommandType.AxisDescriptor: case CommandType.ResetLogging:
                case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod: case CommandType.ResetTotalPeriodEarlyWarning: case CommandType.BufferOverrun:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("OnTimeCICCheck: Unknown command:" + command);
            }
        }

        /// <summary>
        /// private method which calculates time in seconds from midnight and compares it with the values specified by the user.
        /// If a match is found and the No of CICChecks are above 0, the thread which is waiting for firing CIC measurement is notified.
        /// </summary>
        private void Compute()
        {
            // Elapsed seconds are counted on every single-second tick, even while not running, so
            // pauses and stops still advance the wall-clock estimate.
            totalTime++;
            if (this.running && (numberOfCICChecks > 0))
            {
                // Either active trigger input suppresses the calibration for this second. Only
                // element 0 of each array is consulted, and a null array counts as not triggered.
                bool inputHasTriggered = false;
                if (levelTriggerEnhancedInput != null)
                {
                    inputHasTriggered = inputHasTriggered || levelTriggerEnhancedInput[0];
                }
                if (timerTriggerInput != null)
                {
                    inputHasTriggered = inputHasTriggered || timerTriggerInput[0];
                }

                if (inputHasTriggered == false)
                {
                    // calculate current time in seconds from midnight
                    long currentTime = (this.startDateTimeInSec + this.totalTime) % (24 * 3600);
                    // Only the first numberOfCICChecks slots are considered. Unset slots hold 0
                    // and match midnight.
                    for (int i = 0; i < numberOfCICChecks; i++)
                    {
                        // if current time is equal to the time list, go and start CIC Calibration of frontend.
                        if (CICTimes[i] == currentTime)
                        {
                            currentCICTime = i;
                            // The calibration is started on its own thread so the one-second tick
                            // handler returns at once. A new thread replaces the stored reference
                            // on each match, and only the latest one is joined on Dispose.
                            autoStartCICThread = new Thread(new ThreadStart(this.DoStartCICCalibration));
                            autoStartCICThread.Name = "CICCalibrationStart";
                            autoStartCICThread.Start();

                            // Only the first matching slot starts a calibration, so duplicate
                            // times in CICTimes produce one start, reported as the lowest index.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// private method to be started in the thread spawned in Compute(). It asks machine to start CIC Calibration for the right time.
        /// </summary>
        private void DoStartCICCalibration()
        {
            measurementMachine.StartCICCalibration(CICType.OnTimeCIC);  // CIC operation, apply correction
        }

        /// <summary>
        /// Destructor: Calls Dispose.
        /// </summary>
        ~OnTimeCICCheck()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Class Dispose implementation.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed first, so the finalizer does not run a second,
            // unmanaged-only pass after this explicit dispose.
            System.GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Internal Dispose handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        // Free other state (managed objects).
                        if ((autoStartCICThread != null) && (autoStartCICThread.Join(10000) == false) )
                        {
                            autoStartCICThread.Abort();
                        }
                        autoStartCICThread = null;

                        frontEnd = null;
                        measurementMachine = null;
                        timerTriggerInput = null;
                        levelTriggerEnhancedInput = null;
                    }
                }
                // Set outside the disposing branch so that a finalizer call also marks the object
                // as disposed.
                this.disposed = true;
            }
        }
        #endregion
    }
}
