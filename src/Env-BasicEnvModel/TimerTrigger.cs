/*
 * Produces a timed trigger flag. While enabled and running, each Timer3 Compute advances tick
 * counters, sets TimerTriggerOutput[0] every Period seconds and holds it for Duration seconds
 * before clearing it. If the period is one of the clock-aligned values and SyncWithClock is on,
 * the first trigger waits until the start time of day plus elapsed ticks is a multiple of the
 * period, capped at one hour. Auto CIC forces the flag off but keeps the elapsed count. Start and
 * Reset clear every counter.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class TimerTrigger : IDisposable
    {
        private const short MaxNoOfInputs = 5;
        protected bool disposed;
        /* Variables set once by the environment */
        private bool[] autoCicRunning;
        /* Variables which may change at any time */
        private bool[] timerTriggerOutput;

        public bool[] AutomaticCicRunning { set { this.autoCicRunning = value; } }
        private bool running;
        private bool enabled;
        private FrontendBase frontEnd;
        private TimeSpan period;
        private bool syncWithClock;
        /// <summary>
        /// Period in whole seconds, fractions dropped; logRateLimitedToMax caps it at 3600 for the
        /// clock alignment.
        /// </summary>
        private long logRate;
        private bool useSyncWithClock;
        private long startDateTimeInSec;
        /// <summary>
        /// time: ticks since the last trigger; totalTime: ticks since Start, -1 before the first
        /// tick; durationTime: ticks the flag has been held.
        /// </summary>
        private long time;
        private long totalTime;
        private TimeSpan duration;
        private long durationInSec;
        private long durationTime;
        private bool firstTrigger;
        private long logRateLimitedToMax;

        /// <summary>
        /// Constructor 
        /// </summary>
        public TimerTrigger(FrontendBase frontEnd)
        {
            this.frontEnd = frontEnd;
            this.enabled = false;
            this.running = false;
            // Set before Period below, because the Period setter calls CheckSyncWithClock, which
            // returns false while this flag is off.
            useSyncWithClock = true;
            this.timerTriggerOutput = new bool[1];
            this.Period = new TimeSpan(0, 0, 20);
            this.Duration = new TimeSpan(0, 1, 0);
            this.durationTime = 0;
        }

        public TimeSpan Duration { get { return duration; } set { duration = value; durationInSec = (long)duration.Days * 86400 + (long)duration.Hours * 3600 + (long)duration.Minutes * 60 + (long)duration.Seconds; } }
        public bool[] TimerTriggerOutput { get { return timerTriggerOutput; } }
        public bool SyncWithClock { get { return useSyncWithClock; } set { useSyncWithClock = value; } }
        /// <summary>
        /// Example: 1 h 30 min gives 5400 s, which is not in the clock list, so syncWithClock is
        /// false and the cap gives 3600. syncWithClock is recomputed only here, not when
        /// SyncWithClock changes, but Compute checks both flags.
        /// </summary>
        public TimeSpan Period { set { period = value; logRate = (long)period.Days * 86400 + (long)period.Hours * 3600 + (long)period.Minutes * 60 + (long)period.Seconds; syncWithClock = CheckSyncWithClock(logRate); logRateLimitedToMax = logRate > 3600 ? 3600 : logRate; } }
        public bool Enabled { set { enabled = value; } }


        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    this.running = true;
                    DateTime startTimeInSeconds = frontEnd.startDateTime.ToLocalTime();
                    // Seconds since local midnight of the start time; 10:00:07 gives 36007.
                    this.startDateTimeInSec = (long)startTimeInSeconds.Hour * 3600 + (long)startTimeInSeconds.Minute * 60 + (long)startTimeInSeconds.Second;
                    // -1 so the first counted tick brings the counters to 0.
                    this.time = -1;
                    this.totalTime = -1;
                    this.durationTime = 0;
                    this.timerTriggerOutput[0] = false;
                    this.firstTrigger = true;
                    break;

                case CommandType.Continue:
                    this.running = true;
                    break;

                case CommandType.Stop:
                    this.running = false;
                    this.timerTriggerOutput[0] = false;
                    // Runs once more with running false, which at most advances totalTime.
                    this.Compute();
                    break;

                case CommandType.Reset:
                    this.running = false;
                    this.time = -1;
                    this.totalTime = -1;
                    this.durationTime = 0;
                    this.timerTriggerOutput[0] = false;
                    this.firstTrigger = true;
                    break;

                case CommandType.Compute:
                    FrontendBase.Timers ratesConsidered = (FrontendBase.Timers)data;
                    if (ratesConsidered == FrontendBase.Timers.Timer3)
                    {
                        this.Compute();
                    }
                    break;
                case CommandType.BufferOverrun:
                case CommandType.BackErase:
                case CommandType.None:
                case CommandType.AxisDescriptor: case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("TimerTrigger: Unknown command:" + command);
            }
        }

        private void Compute()
        {
            // A null flag array counts as auto CIC off.
            if (this.autoCicRunning != null && this.autoCicRunning[0] == true)
            {
                this.timerTriggerOutput[0] = false;
                // totalTime keeps counting elapsed ticks, but only once a Start has moved it off
                // -1.
                if (this.enabled == true && this.totalTime != -1)
                    this.totalTime++;
            }
            else if (this.running == true && this.enabled == true)
            {
                this.totalTime++;
                this.time++;

                // Only the first trigger after Start waits for clock alignment. Example: with a
                // start of 36007 and a period of 20, the tick with totalTime 13 gives 36020, a
                // multiple of 20, and triggers.
                if (this.syncWithClock == true && this.useSyncWithClock == true && firstTrigger == true)
                {
                    long currentTime = (startDateTimeInSec + this.totalTime);
                    if (currentTime % this.logRateLimitedToMax == 0)
                    {
                        this.timerTriggerOutput[0] = true;
                        this.durationTime++;
                        this.time = 0;
                        this.firstTrigger = false;
                    }
                }
                else
                {
                    // Example with period 60 and duration 10, no sync: the 60th tick sets the flag
                    // with durationTime 1, and the next nine ticks bring it to 10. The tick after
                    // that exceeds 10 and clears the flag, so it stays true for 10 ticks.
                    if ((this.time % this.logRate == 0) && (this.time > 0))
                    {
                        this.timerTriggerOutput[0] = true;
                        this.durationTime++;
                        this.time = 0;
                    }
                    else if (this.timerTriggerOutput[0] == true)
                    {
                        this.durationTime++;
                        if (this.durationTime > this.durationInSec)
                        {
                            this.timerTriggerOutput[0] = false;
                            this.durationTime = 0;
                        }
                    }
                }
            }
            else if (this.enabled == true && this.totalTime != -1)
            {
                this.totalTime++;
            }
        }

        /// <summary>
        /// Returns true only for the listed periods: under a minute, the divisors of 60; under an
        /// hour, those divisors times 60; from an hour up, a fixed list of 1 to 48 whole hours. It
        /// always returns false while SyncWithClock is off.
        /// </summary>
        internal bool CheckSyncWithClock(long period)
        {
            if (this.useSyncWithClock == false)
                return false;

            if (period < 60)
            {
                if (period == 1 || period == 2 || period == 3 || period == 4 || period == 5 || period == 6
                    || period == 10 || period == 12 || period == 15 || period == 20 || period == 30)
                    return true;
                else
                    return false;
            }
            else if (period < 3600)
            {
                if (period == 60 || period == 120 || period == 180 || period == 240 || period == 300 || period == 360
                    || period == 600 || period == 720 || period == 900 || period == 1200 || period == 1800)
                    return true;
                else
                    return false;
            }
            else
            {
                if (period == 3600 || period == 7200 || period == 10800 || period == 14400 || period == 18000
                    || period == 21600 || period == 28800 || period == 36000 || period == 43200 || period == 54000
                    || period == 64800 || period == 72000 || period == 86400 || period == 129600 || period == 172800)
                    return true;
                else
                    return false;
            }
        }

        #region IDisposable Members

        ~TimerTrigger()                           // destructor
        {
            Dispose(false);
        }

        public void Dispose()               // implement IDisposable
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// An explicit Dispose clears the flag array and front-end references; the finalizer path
        /// only sets disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposed == false)
                {
                    if (disposing == true)
                    {
                        /* Variables set once by the environment */
                        this.autoCicRunning = null;
                        this.frontEnd = null;
                    }

                    disposed = true;
                }
            }
        }
        #endregion
    }
}
