/*
 * Counts Timer3 Compute ticks and tells the measurement machine when a measurement is done, when
 * the buildup time is over, or when the escape time is over. Start and Continue set running; Stop,
 * BufferOverrun and Reset clear it. While running, a pending done flag is reported ahead of the
 * buildup countdown. The escape countdown advances only when the block is not running. Each
 * countdown is loaded from its time when its start flag is set true, so BuildupTime and EscapeTime
 * must be set first.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public delegate void RTStateFunctionBlockDelegate();
    public class RTStateFunctionBlock
    {
        #region Class variables
        /// <summary>
        /// Say if the state has been activated.Measurement done, Timer changed
        /// </summary>
        private bool running;
        /// <summary>
        /// Parent measurement machine instance.
        /// </summary>
        private MeasurementMachineBase measurementMachine;
        private bool measurementDone;
        private bool startEscape;
        /// <summary>
        /// Escape time for back counter.
        /// </summary>
        private int escapeTime;
        /// <summary>
        /// Back counter.
        /// </summary>
        private int escapeTimerCounter;
        private bool startBuildup;
        /// <summary>
        /// Back counter.
        /// </summary>
        private int buildupTimeCounter;
        /// <summary>
        /// Buildup time for back counter.
        /// </summary>
        private int buildupTime;
        #endregion

        #region Class properties
        public bool MeasurementDone
        {
            set { measurementDone = value; }
        }
        public bool StartEscape
        {
            set
            {
                if (value)
                {
                    // The counter is copied only here, so a later change of EscapeTime does not
                    // affect a countdown already in progress.
                    escapeTimerCounter = escapeTime;
                }
                startEscape = value;
            }
        }
        public int EscapeTime
        {
            set { escapeTime = value; }
        }
        public bool StartBuildup
        {
            set
            {
                if (value)
                {
                    // Example: BuildupTime 3 fires BuildupTimeReached on the third running tick. A
                    // time of 0 or less fires on the first tick.
                    buildupTimeCounter = buildupTime;
                }
                startBuildup = value;
            }
        }
        public int BuildupTime
        {
            set { buildupTime = value; }
        }
        #endregion

        #region Public methods
        public RTStateFunctionBlock(MeasurementMachineBase measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            measurementDone = false;
            startEscape = false;
            startBuildup = false;
            buildupTime = 0;
            escapeTime = 0;
            running = false;
        }

        #endregion
        #region CommandHandler
        /// <summary>
        /// Any command not listed throws ArgumentOutOfRangeException. Compute only acts on Timer3
        /// ticks.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    running = true;
                    break;

                case CommandType.Continue:
                    running = true;
                    break;
                case CommandType.BufferOverrun:
                    running = false;
                    break;
                case CommandType.Stop:
                    running = false;
                    break;
                case CommandType.Reset:
                    running = false;
                    break;
                case CommandType.Compute:
                    // data must be a boxed FrontendBase.Timers for Compute, or the cast throws.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;
                case CommandType.ResetPeriodReport:
                case CommandType.AxisDescriptor:
                case CommandType.ResetTotalPeriod:
                case CommandType.ResetLogging:
                case CommandType.BackErase:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("RTStateFunctionBlock: Unknown command:" + command);
            }
            return;
        }

        #endregion

        #region Compute methods
        public void Compute()
        {
            if (running)
            {
                // A pending done flag takes the whole tick, so the buildup countdown skips that
                // tick.
                if (measurementDone)
                {
                    measurementMachine.MeasurementDone();
                    // Cleared after the call, so each setting is reported once.
                    measurementDone = false;
                }
                else if (startBuildup)
                {
                    buildupTimeCounter--;
                    if (buildupTimeCounter <= 0)
                    {
                        measurementMachine.BuildupTimeReached();
                        startBuildup = false;
                    }
                }
            }
            else if (startEscape)
            {
                // Escape continues after Stop or BufferOverrun, since those clear running but not
                // startEscape.
                escapeTimerCounter--;
                if (escapeTimerCounter <= 0)
                {
                    // Reset also clears running without clearing startEscape, so the escape
                    // countdown continues after it too.
                    measurementMachine.EscapeTimeReached();
                    startEscape = false;
                }
            }
            return;
        }

        #endregion
    }
}
