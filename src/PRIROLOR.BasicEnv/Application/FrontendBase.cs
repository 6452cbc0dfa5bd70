/*
 * Drives a measurement front end through a table-based state machine and passes its actions to the
 * DSP through setupInterface. Public calls such as Start, Pause, Continue and Stop take the lock
 * on this object and feed an msI input to NewMeasurementInput. That method runs the action from
 * measurementActionTable, which writes Par_Mode bits, and then moves to the state from
 * measurementStateTable. When the move needs confirmation, the caller then blocks in WaitDone. DSP
 * callbacks (OnHeader, OnStopFooter, PresetTimeCheck and the Footer methods) feed further inputs
 * that finish the move, set stateEvent and raise listener events. A preset-time counter advanced
 * by FooterSlow pauses the measurement once it reaches presetTime.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
        public class FrontendBase : IFrontendBase, IDisposable
    {
        /// <summary>
        /// Number of count units BackErase takes off the preset count; it is also the starting
        /// value of presetTime.
        /// </summary>
        private const int backEraseTime = 5;
        /// <summary>
        /// Millisecond values: ms200 is used as the settling time and as the RMS reset pulse, and
        /// ms1000 as the wait after the reset bit is cleared.
        /// </summary>
        internal const int ms100 = 100;
        internal const int ms200 = 200;
        internal const int ms10  = 10;
        internal const int ms1000 = 1000;
        internal const int ms2000 = 2000;
        internal const int ms500 = 500;
        internal const int ms5 = 5;

        /// <summary>
        /// Inputs of the state machine. Each value is a column index into measurementStateTable and
        /// measurementActionTable, so the order must stay in step with the table columns;
        /// noOfmeasurementStateInputs equals the column count of 13.
        /// </summary>
        internal enum msI
        {
            start,
            pause,
            pausePresetTime,
            cont,
            stop,
            headerRunning,
            headerPaused,
            headerStopped,
            footerRunning,
            footerPaused,
            footerStopped,
            bufferOverrunInFrontend,
            stopStart,
            noOfmeasurementStateInputs
        }

        /// <summary>
        /// Actions that NewMeasurementInput runs before it changes state. startMeas, contMeas,
        /// pauseMeas, pauseMeasNoDesc, stopMeas and stopMeasInternal make it return true, so the
        /// caller then waits in WaitDone.
        /// </summary>
        private enum mA
        {
            startMeas,
            startMeasNoDelay,
            contMeas,
            pauseMeas,
            pauseMeasNoDesc,
            pauseMeasInternal,
            stopMeas,
            /// <summary>
            /// delay is the confirming action: it tells listeners the stored description and
            /// signals stateEvent, which releases a caller blocked in WaitDone.
            /// </summary>
            delay,
            nop,
            ptReached,
            error,
            bufferOverrunInFrontend,
            stopMeasInternal,
            noOfMeasurementActions
        };

        /// <summary>
        /// Descriptions handed to measurementChanged listeners and mapped by executeCommand to a
        /// CommandType; nopDesc maps to nothing.
        /// </summary>
        public enum measurementDescState
        {
            startDesc,
            stopDesc,
            continueDesc,
            backEraseDesc,
            resetDesc,
            nopDesc
        }

        /// <summary>
        /// Indexes the per-filter flags of the automatic CIC (autoCicRunning).
        /// </summary>
        public enum FilterTypes { OneThird }

        /// <summary>
        /// Ordinals 0 to 4 equal the data the Footer methods send with CommandType.Compute:
        /// FooterTimer0 to FooterTimer2 send 0 to 2, FooterSlow sends 3 and FooterFFT sends 4.
        /// </summary>
        public enum Timers
        {
            Timer0,
            Timer1,
            Timer2,
            Timer3,
            TimerFFT
        }


        /// <summary>
        /// Gives the next state for a current state (rows, labelled in order stopped, paused,
        /// running, wfs, wfp, wfr, wfpp, error, stopStart) and an input (columns in msI order). An
        /// error entry makes NewMeasurementInput throw, so the stored state never becomes error.
        /// Each wf row holds until its DSP report arrives: wfs waits for footerStopped, wfp for
        /// headerPaused, wfr for headerRunning and wfpp for footerPaused. Example: paused plus
        /// start gives wfr, and headerRunning then gives running.
        /// </summary>
        private mS[,] measurementStateTable = { 
              // start          pause			pausepresettime                  cont                    stop          headerRunning     headerPaused      headerStopped     footerRunning     footerPaused       footerStopped     bufferOverrun,stopStart        
			/*****************************************************************************************************************************************************************************************/ 
			/* stopped      */{mS.running,       mS.wfp,             mS.error           ,           mS.error,                     mS.error,        mS.error,          mS.error,             mS.error,           mS.error,           mS.error,         mS.error   ,       mS.stopped,     mS.error},
			/* paused       */{mS.wfr,           mS.error,           mS.error           ,           mS.wfr,                       mS.wfs,          mS.error,          mS.paused,            mS.error,           mS.error,           mS.paused,        mS.error   ,       mS.paused,      mS.stopStart},
			/* running      */{mS.error,         mS.wfp,             mS.wfpp            ,           mS.error,                     mS.wfs,          mS.running,        mS.running,           mS.error,           mS.running,         mS.error,         mS.error   ,       mS.paused,      mS.error},
			/* wfs          */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.wfs,            mS.wfs,               mS.wfs,             mS.wfs,             mS.wfs,           mS.stopped ,       mS.wfs,         mS.error},
			/* wfp          */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.wfp,            mS.paused,            mS.error,           mS.wfp,             mS.error,         mS.error   ,       mS.wfp,         mS.error},
			/* wfr          */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.running,        mS.wfr,               mS.error,           mS.error,           mS.wfr,           mS.error   ,       mS.wfr,         mS.error},
			/* wfpp         */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.wfpp,           mS.wfpp,              mS.error,           mS.wfpp,            mS.paused,        mS.error   ,       mS.wfpp,        mS.error},
			/* error        */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.error,          mS.error,             mS.error,           mS.error,           mS.error,         mS.error   ,       mS.error,       mS.error},
			/* stopStart    */{mS.error,         mS.error,           mS.error           ,           mS.error,                     mS.error,        mS.error,          mS.stopStart,         mS.stopStart,       mS.error,           mS.stopStart,     mS.wfr     ,       mS.stopStart,   mS.error}};

        /// <summary>
        /// Gives the action for each state and input, with the same shape and index order as
        /// measurementStateTable, so each entry must agree with the state entry beside it. Start
        /// from stopped runs startMeasNoDelay, which needs no confirmation. Start from paused runs
        /// startMeas and waits for the header. bufferOverrunInFrontend runs in every row, even
        /// where the state entry is error.
        /// </summary>
        private mA[,] measurementActionTable = {
              // start          pause			pausepresettime                  cont                    stop             headerRunning   headerPaused           headerStopped      footerRunning          footerPaused          footerStopped      bufferOverrun,stopStart
            /***********************************************************************************************************************************************************************************/ 
			/* stopped      */{mA.startMeasNoDelay,      mA.pauseMeasNoDesc,     mA.error  ,                mA.error,                     mA.error,                mA.error,          mA.error,              mA.error,           mA.error,               mA.error,               mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* paused       */{mA.startMeas,              mA.error,            mA.error  ,                mA.contMeas,                  mA.stopMeas,            mA.error,          mA.nop,                mA.error,           mA.error,               mA.nop,              mA.error,      mA.bufferOverrunInFrontend,   mA.stopMeasInternal},
			/* running      */{mA.error,                 mA.pauseMeas,      mA.pauseMeasInternal,            mA.error,                     mA.stopMeas,            mA.nop,            mA.nop,                mA.error,           mA.nop,                 mA.error,            mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* wfs          */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,                mA.nop,            mA.nop,                mA.nop,             mA.nop,                 mA.nop,                mA.delay,       mA.bufferOverrunInFrontend,   mA.error},
			/* wfp          */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,                mA.nop,            mA.delay,              mA.error,           mA.nop,                 mA.error,              mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* wfr          */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,                mA.delay,          mA.nop,                mA.error,           mA.error,               mA.nop,                mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* wfpp         */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,               mA.nop,             mA.nop,                mA.error,           mA.nop,                mA.ptReached ,         mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* error        */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,                mA.error,          mA.error,              mA.error,           mA.error,               mA.error,              mA.error,       mA.bufferOverrunInFrontend,   mA.error},
			/* stopStart    */{mA.error,                  mA.error,            mA.error  ,                mA.error,                     mA.error,                mA.error,          mA.nop,                mA.nop,             mA.error,               mA.nop,                mA.startMeas,   mA.bufferOverrunInFrontend,   mA.error}};


        internal enum SoundChannel
        {
            UpperChannel,
            LowerChannel

        };

        /// <summary>
        /// Picks the mask in SelectSoundMask; LowerChannel gives MSndOR.
        /// </summary>
        private SoundChannel soundChannel = SoundChannel.LowerChannel;

        /// <summary>
        /// Row index into both tables, set by NewMeasurementInput after a legal transition.
        /// </summary>
        internal mS currentMeasurementState;
        /// <summary>
        /// Remembered between the action that starts a move and the delay action that confirms it,
        /// so listeners hear of a start, continue or pause only after the DSP reports it. Starts as
        /// stopDesc, and pauseMeasNoDesc leaves it unchanged.
        /// </summary>
        private measurementDescState measDescState = measurementDescState.stopDesc;

        /// <summary>
        /// Preset length in FooterSlow ticks.
        /// </summary>
        private int presetTime;
        /// <summary>
        /// Ticks counted by FooterSlow while running with the preset time on; PresetTimeCheck
        /// compares this count with presetTime.
        /// </summary>
        internal int presetTimeCounter;
        internal TOnOff presetTimeMode;
        /// <summary>
        /// Set when PresetTimeCheck trips; BackErase reads it and Continue clears it.
        /// </summary>
        internal bool presetTimeReached;

        [CLSCompliant(false)]
        protected FrontendBase.DelegateExecuteCommand onExecuteCommand = null;
        /// <summary>
        /// Snapshot of the invocation list of onExecuteCommand. It is rebuilt on every add and
        /// remove, is null after the last removal, and OnExecuteCommand loops over it.
        /// </summary>
        protected Delegate[] executeCommandEventHandlers;

        /// <summary>
        /// Synchronized accessors lock this instance, so subscribing blocks while another thread
        /// holds the monitor, for example during the sleeps inside Start.
        /// </summary>
        public event FrontendBase.DelegatePresetTimeAllowed PresetTimeAllowed { [MethodImpl(MethodImplOptions.Synchronized)] add { onPresetTimeAllowed += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onPresetTimeAllowed -= value; } }
        public event FrontendBase.DelegatePresetTimeReached PresetTimeReached { [MethodImpl(MethodImplOptions.Synchronized)] add { onPresetTimeReached += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onPresetTimeReached -= value; } }
        public event FrontendBase.DelegateBufferOverrun BufferOverrun { [MethodImpl(MethodImplOptions.Synchronized)] add { onBufferOverrun += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onBufferOverrun -= value; } }
        internal event FrontendBase.MeasurementChanged measurementChanged { [MethodImpl(MethodImplOptions.Synchronized)] add { onMeasurementChanged += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onMeasurementChanged -= value; } }

        /// <summary>
        /// Auto-reset event that starts unsignalled; each delay action sets it once and each
        /// WaitDone consumes one signal.
        /// </summary>
        private System.Threading.AutoResetEvent stateEvent;
        private bool instrument2270;
        private FrontendSettings settings = null;
        private FrontendOutputs outputs = null;
        private bool disposed = false;

        private SplitterBase splitter;
        private IFrontendWrapper setupInterface;
        /// <summary>
        /// One entry per channel, indexed by (int)TChannels.
        /// </summary>
        internal short[] dBCorrection = null;
        /// <summary>
        /// Active underrange limits, two channels by four frequency weightings, indexed by
        /// (int)TChannels and (int)FreqWeight.
        /// </summary>
        internal short[][] underRangeLimits = null;
        /// <summary>
        /// Per-channel limits filled from a transducer table by SetTransduerUnderrange and copied
        /// into underRangeLimits by UseTransducerUnderrange.
        /// </summary>
        internal short[][] transducerUnderrangeLimits = null;
        /// <summary>
        /// DSPMode is a scratch copy of Par_Mode, overwritten by every read. dspStop, dspPause,
        /// rmsReset and GPSync are bit masks filled by UpdateDspConst. MSndOL and MSndOR are the
        /// sound masks chosen by SelectSoundMask, and ParResLim is the value written to Par_ResLim.
        /// </summary>
        internal Int32 DSPMode, dspStop, dspPause, rmsReset, GPSync, MSndOL, MSndOR, ParResLim, ParSOLim;



        /// <summary>
        /// Ordinals match the Int16 DSP state the callbacks receive and cast: 0 is running, 1 is in
        /// pause and 2 is stopped. Other values fall to the default branches.
        /// </summary>
        protected enum DspState
        {
            Running,
            InPause,
            Stopped,
            NoOfStates
        }

        /// <summary>
        /// Starts in the stopped state with the preset time off. InitializeOutputs and
        /// InitializeSettings are virtual and are called here, so an override runs before the body
        /// of a derived constructor. startDateTime holds the construction time until a start
        /// replaces it.
        /// </summary>
        public FrontendBase(string name, bool Instrument2270)
        {
            this.name = name;
            instrument2270 = Instrument2270;
            startDateTime = new DateTimeZone(DateTime.UtcNow, Platform.Utility.DotNETExtensions.System.BKTimeZone.CurrentTimeZone, Platform.Utility.DotNETExtensions.System.BKTimeZone.DaylightSavingsActive);
            presetTimeMode = TOnOff.EOff;
            presetTime = backEraseTime;
            presetTimeCounter = 0;
            presetTimeReached = false;
            currentMeasurementState = mS.stopped;

            stateEvent = new System.Threading.AutoResetEvent(false);

            dBCorrection = new short[2];
            underRangeLimits = new short[2][] { new short[4] { 0, 0, 0, 0 }, new short[4] { 0, 0, 0, 0 } };
            transducerUnderrangeLimits = new short[2][] { new short[4] { 0, 0, 0, 0 }, new short[4] { 0, 0, 0, 0 } };
            
            InitializeOutputs();
            InitializeSettings();

        }

        /// <summary>
        /// Defaults to true, so with no SetupInterface set the property reports an error.
        /// </summary>
        public bool GetCCLError
        {
            get
            {
                bool Error = true;

                if (SetupInterface != null)
                {
                    SetupInterface.GetCCLError(out Error);
                }
                return Error;
            }
        }


        internal virtual SplitterBase Splitter
        {
            get { return splitter; }
            set { splitter = value; }
        }

        internal virtual IFrontendWrapper SetupInterface
        {
            get { return setupInterface; }
            set { setupInterface = value; }
        }

        private bool initialize = true;

        /// <summary>
        /// One-shot: the first call clears initialize, and every later call returns at once.
        /// </summary>
        public virtual void Initialize()
        {
            if (!initialize)
                return;


            initialize = false;
        }

        public virtual void DefaultSettings(){}
        internal virtual void InitializeSettings() {}
        internal virtual void InitializeOutputs() { }
        
 
        public virtual FrontendOutputs Outputs
        {
            get { return outputs; }
            set { outputs = value; }
        }

        public virtual FrontendSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Pause from the initial stopped state runs pauseMeasNoDesc, moves to wfp and blocks until
        /// a paused header arrives. setupInterface must be set before this call.
        /// </summary>
        public virtual void StartUp()
        {
            this.Pause();
        }

        /// <summary>
        /// splitter must be set, because there is no null check here.
        /// </summary>
        public virtual float CpuInstantaneousLoad
        {
            get
            {
                return splitter.CpuInstantaneousLoad;
            }
        }


        /// <summary>
        /// Resets the preset count before feeding the input. From stopped the state goes straight
        /// to running with no wait. From paused it goes to wfr and the call blocks until
        /// headerRunning confirms. Any other state makes NewMeasurementInput throw.
        /// </summary>
        public virtual void Start()
        {
            bool needwait = false;

            lock (this)
            {
                presetTimeCounter = 0;
                presetTimeReached = false;

                needwait = NewMeasurementInput(msI.start);
                // Set after the input, so the next settling wait, such as the one at the top of
                // Stop, uses 200 ms.
                setupInterface.SetSetttlingTime(ms200);
            }
            // Waiting happens after the lock is released, so a thread that takes the monitor on
            // this, such as one between SplitterRunning(true) and SplitterRunning(false), can
            // deliver the header that sets stateEvent.
            if (needwait)
            {
                WaitDone();
            }

        }
        /// <summary>
        /// Legal only from paused or running; both move to wfs, and the call then blocks until
        /// footerStopped arrives.
        /// </summary>
        public virtual void Stop()
        {
            bool needwait = false;
            int SettlingTime;
            // The settling sleep runs before the lock is taken, so other callers that lock are not
            // held up by it.
            setupInterface.GetSetttlingTime(out SettlingTime);
            System.Threading.Thread.Sleep(SettlingTime);
            lock (this)
            {
                needwait = NewMeasurementInput(msI.stop);
            }

            if (needwait)
            {
                WaitDone();
            }
        }
        /// <summary>
        /// From paused this runs contMeas, moves to wfr and blocks until headerRunning arrives;
        /// listeners then hear continueDesc. Clearing presetTimeReached first makes a later
        /// BackErase work from the current count instead of from presetTime.
        /// </summary>
        public virtual void Continue()
        {
            bool needwait = false;
            lock (this)
            {
                if (presetTimeReached)
                    presetTimeReached = false;

                needwait = NewMeasurementInput(msI.cont);
            }
            if (needwait)
            {
                WaitDone();
            }

        }

        /// <summary>
        /// Legal from stopped or running; both go to wfp and block until headerPaused arrives. From
        /// running, listeners hear stopDesc when the header arrives. From stopped, they hear the
        /// stored description unchanged.
        /// </summary>
        public virtual void Pause()
        {
            bool needwait = false;
            lock (this)
            {
                needwait = NewMeasurementInput(msI.pause);
                setupInterface.SetSetttlingTime(ms200);
            }
            if (needwait)
            {
                WaitDone();
            }
        }

        /// <summary>
        /// True only in paused; the waiting states wfp and wfpp read false.
        /// </summary>
        public bool IsPaused
        {
            get { return currentMeasurementState == mS.paused; }
        }

        /// <summary>
        /// Takes backEraseTime off the preset count, only with the preset time on (EOn); listeners get
        /// backEraseDesc in every mode. PresetTimeCheck zeroes the count when the preset is
        /// reached. So here the count is set from presetTime, leaving backEraseTime to run: preset
        /// 60 gives 55, and presetTimeReached stays true. A count at or below backEraseTime
        /// restarts from 0, e.g. 4 gives 0 and 12 gives 7.
        /// </summary>
        public virtual void BackErase()
        {
            bool needwait = false;
            lock (this)
            {
                // Listeners hear backEraseDesc before the count changes. No state-machine input is
                // fed, so the DSP mode is untouched.
                OnMeasurementChanged(measurementDescState.backEraseDesc);
                if (presetTimeMode == TOnOff.EOn)
                {
                    if (presetTimeReached)
                    {
                        if (presetTime <= backEraseTime)
                        {
                            presetTimeCounter = 0;
                            presetTimeReached = false;
                        }
                        else
                            presetTimeCounter = presetTime - backEraseTime;
                    }
                    else
                    {
                        if (presetTimeCounter <= backEraseTime)
                        {
                            presetTimeCounter = 0;
                            presetTimeReached = false;
                        }
                        else
                            presetTimeCounter = presetTimeCounter - backEraseTime;
 
                    }
                }
            }
            if (needwait)
            {
                WaitDone();
            }
        }

        /// <summary>
        /// Pulses the RMS reset bit, holding the lock for at least ms200, and restarts the preset
        /// count without any state-machine input. Listeners then hear resetDesc.
        /// </summary>
        public virtual void Reset()
        {
            lock (this)
            {
                presetTimeCounter = 0;
                presetTimeReached = false;
                ResetMeasurement();
                OnMeasurementChanged(measurementDescState.resetDesc);
            }
        }
        
        /// <summary>
        /// Sleeps for the settling time while holding the lock, so every other lock(this) caller
        /// waits as well.
        /// </summary>
        public virtual void WaitForSettling()
        {
            lock (this)
            {
                int SettlingTime;
                setupInterface.GetSetttlingTime(out SettlingTime);
                System.Threading.Thread.Sleep(SettlingTime);
            }
        }

        /// <summary>
        /// Reads and writes take the lock so that the mode, count and reached flag change together.
        /// </summary>
        internal virtual TOnOff PresetTimeMode
        {
            get
            {
                TOnOff Mode;
                lock (this)
                {
                    Mode = presetTimeMode;
                }
                return Mode;
            }
            // Only EOff to EOn (preset time switched on) restarts the count; every other change keeps the count
            // and the reached flag.
            set
            {
                lock (this)
                {
                    if ((TOnOff.EOff == presetTimeMode) && (value == TOnOff.EOn))
                    {
                        presetTimeMode = value;
                        presetTimeCounter = 0;
                        presetTimeReached = false;
                    }
                    else
                        presetTimeMode = value;
                }
            }
        }
        internal virtual int PresetTime
        {
            get
            {
                int PresetTime;
                lock (this) { PresetTime = presetTime; }
                return PresetTime;
            }
            // With the preset time on (EOn), a new preset equal to the count restarts it. A preset below the
            // count clamps the count, so the next Running check trips at once: count 40 with new
            // preset 30 gives 30 >= 30.
            set
            {
                lock (this)
                {
                    presetTime = value;
                    if (presetTimeMode == TOnOff.EOn)
                    {
                        if (presetTime == presetTimeCounter)
                        {
                            presetTimeCounter = 0;
                            presetTimeReached = false;
                        }
                        else if (presetTimeCounter > presetTime)
                        {
                            presetTimeCounter = presetTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both methods forward to setupInterface and take no lock.
        /// </summary>
        public virtual void Suspend()
        {
            setupInterface.Suspend();
        }
        public virtual void UnSuspend()
        {
            setupInterface.Resume();
        }

        protected DateTimeZone locStartDateTime;

        /// <summary>
        /// Set by executeCommand on startDesc to the start instant rounded to a whole second.
        /// </summary>
        public virtual DateTimeZone startDateTime
        {
            get
            {
                return locStartDateTime;
            }
            set
            {
                locStartDateTime = value;
            }
        }

        /// <summary>
        /// Uses the explicit conversion from DateTimeZone to DateTime.
        /// </summary>
        public virtual DateTime MeasurementStartDateTime
        {
            get
            {
                return (DateTime)this.startDateTime;
            }
        }

        private string name = "";
        public string Name { get { return name; } }

        internal bool busy = false;

        /// <summary>
        /// Mirrors busy, which SplitterBusy sets.
        /// </summary>
        public virtual bool Busy
        {
            get { return busy; }
        }

        /// <summary>
        /// Each change rebuilds executeCommandEventHandlers, so OnExecuteCommand can call the
        /// handlers one by one.
        /// </summary>
        public event FrontendBase.DelegateExecuteCommand ExecuteCommand
        {
            add
            {
                onExecuteCommand += value;
                executeCommandEventHandlers = onExecuteCommand.GetInvocationList();
            }
            remove
            {
                onExecuteCommand -= value;
                if (onExecuteCommand == null)
                {
                    executeCommandEventHandlers = null;
                }
                else
                {
                    executeCommandEventHandlers = onExecuteCommand.GetInvocationList();
                }
            }
        }

        /// <summary>
        /// true enters the monitor on this and false leaves it, so calls must pair up on the same
        /// thread. Between them, every lock(this) method and every event subscription waits.
        /// </summary>
        internal void SplitterRunning(bool value)
        {
            if (value)
            {
                System.Threading.Monitor.Enter(this);
            }
            else
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        internal void SplitterBusy(bool value)
        {
            busy = value;
        }

        private bool stacked;

        internal virtual bool Stacked
        {
            get { return stacked; }
            set { stacked = value; }
        }


 
        /// <summary>
        /// (int)Ch must be 0 or 1, the length of dBCorrection; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal virtual void SetDBCorrection(TChannels Ch, short value)
        {
            dBCorrection[(int)Ch] = value;
        }

        internal virtual short GetDBCorrection(TChannels Ch)
        {
            return dBCorrection[(int)Ch];
        }

        /// <summary>
        /// Reads one limit: Ch selects the channel (0 or 1) and freqWeight selects one of four
        /// columns.
        /// </summary>
        internal virtual short GetUnderrange(TChannels Ch, FreqWeight freqWeight)
        {
            return underRangeLimits[(int)Ch][(int)freqWeight];
        }

        /// <summary>
        /// Int16.MinValue (-32768) is the lowest short, so no reading can fall under these limits.
        /// </summary>
        internal virtual void NoUnderrange(TChannels Ch)
        {
            for (int i = 0; i < 4; i++)
            {
                underRangeLimits[(int)Ch][i] = Int16.MinValue;
            }
        }

        /// <summary>
        /// Copies columns 0 to 3 of row extended of the freqWeight table into this channel's
        /// transducer limits, so the table needs that row and at least four columns. The copied
        /// limits take effect only after UseTransducerUnderrange.
        /// </summary>
        internal virtual void SetTransduerUnderrange(TChannels Ch, Int16[,] freqWeight, int extended)
        {
            for (int i = 0; i < 4; i++)
            {
                transducerUnderrangeLimits[(int)Ch][i] = freqWeight[extended, i];
            }
        }

        /// <summary>
        /// Overwrites the four active limits of Ch, undoing NoUnderrange for that channel.
        /// </summary>
        internal virtual void UseTransducerUnderrange(TChannels Ch)
        {
            for (int i = 0; i < 4; i++)
            {
                underRangeLimits[(int)Ch][i] = transducerUnderrangeLimits[(int)Ch][i];
            }
        }
        /// <summary>
        /// Must run before the start, stop, pause and reset helpers, because they build Par_Mode
        /// from these masks.
        /// </summary>
        internal virtual void UpdateDspConst()
        {
            setupInterface.GetDspCon("ConMStop", out dspStop);
            setupInterface.GetDspCon("ConMPause", out dspPause);
            setupInterface.GetDspCon("ConMRMSReset", out rmsReset);
            setupInterface.GetDspCon("ConMGPSync", out GPSync);
        }

        /// <summary>
        /// Returns true when logRate is 1, 2, 3, 4, 5, 6, 10, 12, 15, 20 or 30, or one of those
        /// values times 60 or times 3600. Each band checks only its own multiples. Examples: 20
        /// gives true; 90 falls in the middle band and gives false; 7200 gives true; zero or a
        /// negative value gives false.
        /// </summary>
        internal virtual bool SyncWithClock(long logRate)
        {
            if (logRate < 60)
            {
                if ((logRate == 1) || (logRate == 2) || (logRate == 3) || (logRate == 4) || (logRate == 5) || (logRate == 6) || (logRate == 10) || (logRate == 12) || (logRate == 15) || (logRate == 20) || (logRate == 30))
                {
                    return true;
                }
            }
            else if (logRate < 1 * 60 * 60)
            {
                if ((logRate == 1 * 60) || (logRate == 2 * 60) || (logRate == 3 * 60) || (logRate == 4 * 60) || (logRate == 5 * 60) || (logRate == 6 * 60) || (logRate == 10 * 60) || (logRate == 12 * 60) || (logRate == 15 * 60) || (logRate == 20 * 60) || (logRate == 30 * 60))
                {
                    return true;
                }
            }
            else
            {

                if ((logRate == 1 * 60 * 60) || (logRate == 2 * 60 * 60) || (logRate == 3 * 60 * 60) || (logRate == 4 * 60 * 60) || (logRate == 5 * 60 * 60) || (logRate == 6 * 60 * 60) || (logRate == 10 * 60 * 60) || (logRate == 12 * 60 * 60) || (logRate == 15 * 60 * 60) || (logRate == 20 * 60 * 60) || (logRate == 30 * 60 * 60))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// UpperChannel gives MSndOL and LowerChannel gives MSndOR.
        /// </summary>
        internal virtual int SelectSoundMask
        {
            get
            {
                
                if (SoundChannel.UpperChannel == soundChannel)
                {
                    return MSndOL;
                }
                else
                {
                    return MSndOR;
                }
                
            }
        }
        /// <summary>
        /// The caller must hold the monitor on this, or Monitor.Exit throws
        /// SynchronizationLockException. The monitor is released while the handlers run, so they
        /// can call back into locking methods. It is taken again in finally, even if a handler
        /// throws.
        /// </summary>
        protected virtual void OnExecuteCommand(CommandType command, object data)
        {
            if (onExecuteCommand != null)
            {
                System.Threading.Monitor.Exit(this);
                try
                {
                    for (Int32 i = 0, n = executeCommandEventHandlers.Length; i < n; i++)
                        ((FrontendBase.DelegateExecuteCommand)executeCommandEventHandlers[i])(command, data);
                }
                finally
                {
                    System.Threading.Monitor.Enter(this);
                }
            }
        }


        /// <summary>
        /// Runs the overrun action in every state, but the state table moves running to paused and
        /// throws from error. The action calls OnExecuteCommand and OnBufferOverrun, so the monitor
        /// must be held.
        /// </summary>
        internal virtual void BufferOverrunInFrontend()
        {
            NewMeasurementInput(msI.bufferOverrunInFrontend);
        }

        /// <summary>
        /// Maps a description to a command. stopDesc, which pauses store, raises Stop; nopDesc,
        /// which stopMeas stores, raises nothing. startDesc also sets startDateTime.
        /// </summary>
        internal virtual void executeCommand(measurementDescState newState)
        {
            switch (newState)
            {
                case measurementDescState.backEraseDesc:
                    OnExecuteCommand(CommandType.BackErase, null);
                    break;
                case measurementDescState.continueDesc:
                    OnExecuteCommand(CommandType.Continue, null);
                    break;
                case measurementDescState.resetDesc:
                    OnExecuteCommand(CommandType.Reset, null);
                    break;
                case measurementDescState.startDesc:
                    DateTime startTime = DateTime.UtcNow;
                    // Rounds to the nearest second, with halves rounding up. A second is
                    // 10,000,000 ticks, so a remainder of 3,000,000 is dropped, and a remainder of
                    // 7,000,000 gets 3,000,000 added to reach the next second. A remainder of
                    // exactly 5,000,000 rounds up.
                    Int64 Rest = startTime.Ticks % TimeSpan.TicksPerSecond;
                    if (Rest < TimeSpan.TicksPerSecond / 2)
                        startTime = startTime.AddTicks(-Rest);
                    else
                        startTime = startTime.AddTicks(TimeSpan.TicksPerSecond - Rest);
                    startDateTime = new DateTimeZone(startTime, Platform.Utility.DotNETExtensions.System.BKTimeZone.CurrentTimeZone, Platform.Utility.DotNETExtensions.System.BKTimeZone.DaylightSavingsActive);
                    // The Start command carries splitter.DSPTime as its data, so splitter must be
                    // set.
                    OnExecuteCommand(CommandType.Start, this.splitter.DSPTime);
                    break;
                case measurementDescState.stopDesc:
                    OnExecuteCommand(CommandType.Stop, null);
                    break;
                default:
                    break;
            }
        }

        protected virtual mS MeasurementState { get { return currentMeasurementState; } }


        /// <summary>
        /// Timer footer callbacks: each raises Compute with its Timers ordinal and must be called
        /// with the monitor held, because OnExecuteCommand releases it.
        /// </summary>
        protected virtual void FooterTimer2(Int16 DspState)
        {
            OnExecuteCommand(CommandType.Compute, 2);
        }

        protected virtual void FooterTimer0(Int16 DspState)
        {
            OnExecuteCommand(CommandType.Compute, 0);
        }

        protected virtual void FooterTimer1(Int16 DspState)
        {
            OnExecuteCommand(CommandType.Compute, 1);
        }


        /// <summary>
        /// Advances the count by one per call while the DSP runs, only with the preset time on (EOn), and
        /// never in wfpp, so the count is frozen while the preset pause is pending. Remaining time
        /// is written with the preset time on, e.g. preset 60 with count 45 gives 15.
        /// Other modes write -1. Outputs must be set.
        /// </summary>
        internal virtual void FooterSlow(Int16 DspState)
        {
            // The Int16 from the DSP is cast to DspState; only Running advances the count, and
            // every value still leads to the output write.
            DspState DSPstate = (DspState)DspState;
            if (DSPstate == FrontendBase.DspState.Running)
            {
                if ((currentMeasurementState != mS.wfpp)&& (presetTimeMode == TOnOff.EOn))
                        presetTimeCounter++;
            }

            // If a listener vetoes the preset pause, the count keeps climbing past presetTime and
            // the written value turns negative: preset 60 with count 61 gives -1.
            if (presetTimeMode == TOnOff.EOn)
                outputs.TimeRemainingOutput[0] = presetTime - presetTimeCounter;
            else
                outputs.TimeRemainingOutput[0] = -1;

            OnExecuteCommand(CommandType.Compute,3);
        }

        internal virtual void FooterFFT(Int16 DspState)
        {
            OnExecuteCommand(CommandType.Compute, 4);
        }

        /// <summary>
        /// Feeds the header that matches the DSP state; whether it is legal depends on the current
        /// state. For example, headerStopped throws from running but is ignored in wfs.
        /// </summary>
        internal virtual void OnHeader(Int16 DspState)
        {
            switch ((DspState)DspState)
            {
                case FrontendBase.DspState.Running:
                    NewMeasurementInput(msI.headerRunning);
                    break;
                case FrontendBase.DspState.InPause:
                    NewMeasurementInput(msI.headerPaused);
                    break;
                case FrontendBase.DspState.Stopped:
                    NewMeasurementInput(msI.headerStopped);
                    break;
                default:
                    break;
            }
            
        }
        /// <summary>
        /// Only Stopped feeds footerStopped. That input moves wfs to stopped and moves stopStart to
        /// wfr, starting the measurement again; running or paused reports are ignored.
        /// </summary>
        internal virtual void OnStopFooter(Int16 DspState)
        {
            switch ((DspState)DspState)
            {
                case FrontendBase.DspState.Stopped:
                    NewMeasurementInput(msI.footerStopped);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Blocks with no timeout until a delay action sets stateEvent. Call it without holding the
        /// lock, so the confirming input can reach NewMeasurementInput in the meantime.
        /// </summary>
        internal void WaitDone()
        {

            if (!stateEvent.WaitOne())
            {
                string s = string.Format("Timeout while waiting for DSP mode change. Current State : {0}, ",
                                    currentMeasurementState.ToString());
                throw new Exception(s);
            }
        }

        internal bool Instrument2270 { get { return instrument2270; } }

        /// <summary>
        /// The order matters. The RMS reset bit is held for the settling time, then cleared in the
        /// same write that updates the sound mask. A further 1000 ms wait lets the reset finish
        /// before stop and pause are cleared. The whole call blocks for the settling time plus one
        /// second.
        /// </summary>
        private void StartMeasurement()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            setupInterface.SetDspPar("Par_Mode", rmsReset | DSPMode); //Reset RMS
            setupInterface.SetSetttlingTime(FrontendBase.ms200); 

            int SettlingTime;
            setupInterface.GetSetttlingTime(out SettlingTime);// Vent til reset af RMS slutter 
            System.Threading.Thread.Sleep(SettlingTime);

            // With sound off the mask bits are cleared; otherwise they are set. In the else branch
            // & binds tighter than |, so rmsReset is cleared before the mask is added.
            if (FrontendSettings.SoundRecording.Off == Settings.SoundEnable)
                setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode & ~SelectSoundMask); // Start measurement
            else
                setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode | SelectSoundMask); // Start measurement

            System.Threading.Thread.Sleep(ms1000);// Vent til reset af Leq slutter

            // Par_Mode is read again, so clearing stop and pause works on the value the DSP now
            // holds.
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            setupInterface.SetDspPar("Par_Mode", ~(dspStop | dspPause) & DSPMode); // Start measurement
            setupInterface.SetDspPar("Par_ResLim", ParResLim); 
        }
        /// <summary>
        /// Same reset sequence as StartMeasurement, but without the sound mask and without clearing
        /// stop and pause, so a paused or stopped DSP stays that way.
        /// </summary>
        public void RMSReset()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            setupInterface.SetDspPar("Par_Mode", rmsReset | DSPMode); //Reset RMS
            setupInterface.SetSetttlingTime(FrontendBase.ms200); // Pauser DSP i 200 msek

            int SettlingTime;
            setupInterface.GetSetttlingTime(out SettlingTime);// Vent til reset af RMS slutter
            System.Threading.Thread.Sleep(SettlingTime);

            setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode); // Start measurement

            System.Threading.Thread.Sleep(ms1000); // Vent til reset af Leq slutter
            setupInterface.SetDspPar("Par_ResLim", ParResLim);

        }
        /// <summary>
        /// Clears only the stop and pause bits; all other Par_Mode bits stay as they are.
        /// </summary>
        internal void ContinueMeasurement()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            setupInterface.SetDspPar("Par_Mode", ~(dspStop | dspPause) & DSPMode);
        }

        /// <summary>
        /// Sets stop and clears both pause and rmsReset in a single write.
        /// </summary>
        internal void StopMeasurement()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            DSPMode = ~rmsReset & DSPMode;
            setupInterface.SetDspPar("Par_Mode", dspStop | (~dspPause & DSPMode));
        }

        /// <summary>
        /// The sound mask is updated in its own write before the pause bit, with a 1 ms sleep and a
        /// fresh read between the two writes.
        /// </summary>
        internal void PauseMeasurement()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);

            if (FrontendSettings.SoundRecording.Off == Settings.SoundEnable)
                setupInterface.SetDspPar("Par_Mode", DSPMode & ~SelectSoundMask); // Stop sound
            else
                setupInterface.SetDspPar("Par_Mode", DSPMode | SelectSoundMask); // Start sound

            System.Threading.Thread.Sleep(1);

            setupInterface.GetDspPar("Par_Mode", out DSPMode);

            setupInterface.SetDspPar("Par_Mode", dspPause | (~dspStop & DSPMode));
            setupInterface.SetDspPar("Par_ResLim", ParResLim);
        }

        /// <summary>
        /// Pulses rmsReset for ms200; the second write uses the value read before the pulse.
        /// </summary>
        internal virtual void ResetMeasurement()
        {
            setupInterface.GetDspPar("Par_Mode", out DSPMode);
            setupInterface.SetDspPar("Par_Mode", rmsReset | DSPMode);
            System.Threading.Thread.Sleep(ms200);
            setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode);
        }

        /// <summary>
        /// Looks up and runs the action first, then looks up the next state. If that state is
        /// error, it throws after the action has already touched the DSP or listeners, and
        /// currentMeasurementState keeps its old value. Returns true when the caller must WaitDone
        /// for a confirming header or footer. Example: running plus stop runs stopMeas, returns
        /// true and moves to wfs.
        /// </summary>
        internal Boolean NewMeasurementInput(msI Input)
        {
            Boolean paused = false;
            mA actualAction = measurementActionTable[(int)currentMeasurementState, (int)Input];
            switch (actualAction)
            {
                case mA.startMeas:
                    StartMeasurement();
                    measDescState = measurementDescState.startDesc;
                    paused = true;
                    break;
                case mA.startMeasNoDelay:
                    StartMeasurement();
                    measDescState = measurementDescState.startDesc;
                    // No confirmation is needed here, so listeners hear startDesc at once.
                    OnMeasurementChanged(measDescState);
                    break;
                case mA.contMeas:
                    ContinueMeasurement();
                    measDescState = measurementDescState.continueDesc;
                    paused = true;
                    break;
                case mA.pauseMeas:
                    PauseMeasurement();
                    measDescState = measurementDescState.stopDesc;
                    paused = true;
                    break;
                case mA.pauseMeasNoDesc:
                    PauseMeasurement();
                    paused = true;
                    break;
                case mA.pauseMeasInternal:
                    PauseMeasurement();
                    measDescState = measurementDescState.stopDesc;
                    // pauseMeasInternal returns false, so PresetTimeCheck does not block.
                    // Listeners hear stopDesc now, and the later footerPaused moves wfpp to
                    // paused.
                    OnMeasurementChanged(measDescState);
                    break;
                case mA.stopMeas:
                    StopMeasurement();
                    measDescState = measurementDescState.nopDesc;
                    paused = true;
                    break;
                case mA.delay:
                    OnMeasurementChanged(measDescState);
                    // Signals only after the listeners return, so a caller woken from WaitDone
                    // sees their work finished.
                    stateEvent.Set();
                    break;
                case mA.ptReached:
                    OnPresetTimeReached();
                    break;
                case mA.bufferOverrunInFrontend:
                    // Command handlers run with the monitor released, and the BufferOverrun event
                    // follows.
                    OnExecuteCommand(CommandType.BufferOverrun, null);
                    OnBufferOverrun();
                    break;
                case mA.stopMeasInternal:
                    StopMeasurement();
                    paused = true;
                    break;
                default:
                    break;
            }
            mS newState = measurementStateTable[(int)currentMeasurementState, (int)Input];
            if (newState == mS.error)
            {
                string s = string.Format(" Current State : {0}, Input : {1} ",
                                             currentMeasurementState.ToString(),
                                             Input.ToString());

                throw new Exception(s);
            }
            else
            {
                currentMeasurementState = newState;
            }
            return paused;
        }


        /// <summary>
        /// Handlers registered through PresetTimeAllowed.
        /// </summary>
        private DelegatePresetTimeAllowed onPresetTimeAllowed;

        /// <summary>
        /// Allow starts as true, so with no handler the preset pause always goes ahead. With
        /// several handlers, the value left by the last one invoked wins.
        /// </summary>
        public void OnPresetTimeAllowed(out Boolean Allow)
        {
            Allow = true;
            if (onPresetTimeAllowed != null)
            {
                onPresetTimeAllowed( out Allow);
            }
        }

        private DelegatePresetTimeReached onPresetTimeReached;

        /// <summary>
        /// Does not release the monitor, unlike OnBufferOverrun and OnExecuteCommand.
        /// </summary>
        public void OnPresetTimeReached()
        {
            if (onPresetTimeReached != null)
            {
                onPresetTimeReached( );
            }
        }

        private DelegateBufferOverrun onBufferOverrun;

        /// <summary>
        /// Releases the monitor around the handler, so it must be called with the monitor held.
        /// </summary>
        public void OnBufferOverrun()
        {
            if (onBufferOverrun != null)
            {
                System.Threading.Monitor.Exit(this);
                onBufferOverrun();
                System.Threading.Monitor.Enter(this);
            }
        }
        private MeasurementChanged onMeasurementChanged;

        /// <param name="NewState">The disaired new MeasurementState.</param>
        internal virtual void OnMeasurementChanged(measurementDescState NewState)
        {
            // Listeners run on the calling thread; from Start, Pause, Reset and BackErase they run
            // with the monitor on this held.
            if (onMeasurementChanged != null)
            {
                onMeasurementChanged(NewState);
            }
        }

        /// <summary>
        /// Trips when the counter has reached the preset with the preset time on (EOn),
        /// unless already in wfpp. Listeners may veto. On Allow the count restarts and
        /// pausePresetTime moves running to wfpp without waiting. The later footerPaused moves wfpp
        /// to paused and raises PresetTimeReached.
        /// </summary>
        protected virtual void PresetTimeCheck(Int16 DspState)
        {
            switch ((DspState)DspState)
            {
                case FrontendBase.DspState.Running:
                    if (this.currentMeasurementState != mS.wfpp &&
                        presetTimeMode == TOnOff.EOn &&
                         (presetTimeCounter >= presetTime))
                    {
                        Boolean Allow = false;
                        OnPresetTimeAllowed(out Allow);
                        if (Allow)
                        {
                            presetTimeReached = true;
                            presetTimeCounter = 0;
                            this.NewMeasurementInput(msI.pausePresetTime);
                        }
                    }
                    break;
                case FrontendBase.DspState.InPause:
                    // InPause feeds footerPaused, which finishes the preset pause in wfpp. In
                    // paused it does nothing, and in running it throws.
                    NewMeasurementInput(msI.footerPaused);
                    break;
                // Stopped falls through to default and is ignored.
                case FrontendBase.DspState.Stopped:

                default:
                    break;
            }
        }

        public delegate void DelegateBufferOverrun();

        public delegate void DelegateExecuteCommand(CommandType command, object data);

        /// <summary>
        /// The out parameter lets each handler veto the preset pause; see OnPresetTimeAllowed.
        /// </summary>
        public delegate void DelegatePresetTimeAllowed(out Boolean Allow);

        public delegate void DelegatePresetTimeReached();

        internal delegate void MeasurementChanged(measurementDescState NewState);

        /// <summary>
        /// The sound-file calls forward to setupInterface under the lock, so they wait while a
        /// start, stop or settling sleep holds it.
        /// </summary>
        public virtual Int32 OpenSoundFile(string fileName)
        {
            Int32 ChunkLength;
            lock (this)
            {
                ChunkLength = setupInterface.OpenSoundFile(fileName);
            }
            return ChunkLength;
        }
        /// <summary>
        /// Takes no lock, unlike the sound-file calls around it.
        /// </summary>
        public virtual void WaitForMatronSwitch()
        {
            this.setupInterface.WaitForMatronSwitch();
        }

        public virtual void StopWaitForMatronSwitch()
        {
            this.setupInterface.StopWaitForMatronSwitch();
        }

        public virtual Int32 CloseSoundFile(string ChunkName, byte[] Chunk, Int32 ChunkLength)
        {
            Int32 Written;
            lock (this)
            {
                Written = setupInterface.CloseSoundFile(ChunkName, Chunk, ChunkLength);
            }
            
            return Written;
        }

        public virtual Int32 AppendChunk(string ChunkName, byte[] Chunk, Int32 ChunkLength)
        {
            Int32 Written;
            lock (this)
            {
                Written = setupInterface.AppendChunk(ChunkName, Chunk, ChunkLength);
            }
            
            return Written;
        }

        /// <summary>
        /// StartTime and StopTime are passed by reference, so setupInterface can update both.
        /// </summary>
        public virtual Int32 WriteToSoundFile(ref Int64 StartTime, ref Int64 StopTime)
        {
            Int32 Written;
            lock (this)
            {
                Written = setupInterface.WriteToSoundFile(ref StartTime, ref StopTime);
            }
            
            return Written;
        }
        public virtual Int32 FlushSoundFile()
        {
            Int32 Written;
            lock (this)
            {
                Written = setupInterface.FlushSoundFile();
            }
            return Written;
            
        }



        #region IDisposable related
        // Use C# destructor syntax for finalization logic.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~FrontendBase()
        {
            Dispose(false);
        }

        //Implement IDisposable.
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);   // "tell GC not to bother calling Finalize for this instance"
            // Dispose(true) is passed true as argument because this is a 
            // "regular" (as opposed to "exceptional") exit
            Dispose(true);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects.
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does any work; the finalizer path does nothing.
            if (disposing)
            {
                if (!this.disposed)
                {
                    if (settings != null)
                    {
                        settings.Dispose();
                        settings = null;
                    }
                    if (outputs != null)
                    {
                        outputs.Dispose();
                        outputs = null;
                    }
                }
                // These calls sit outside the disposed check, so every Dispose(true) repeats them;
                // setupInterface must be set.
                setupInterface.StopWaitForNewData();

                try
                {
                    // In the simulator the setup is killed; on hardware only the DSP variable is
                    // cleared.
                    if (FrontendWrapperFactory.RunningSimulator)
                    {
                        setupInterface.KillSetup();
                    }
                    else
                    {
                        setupInterface.ClearDSPVariable();
                    }
                }
                finally
                {
                    // disposed is set even if those calls throw, so settings and outputs are never
                    // disposed twice.
                    disposed = true;
                }
            }
        }
        #endregion


    }

}
