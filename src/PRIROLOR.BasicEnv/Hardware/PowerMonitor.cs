/*
 * Tracks the device's power source and power state, tells subscribers about changes, and asks them
 * to suspend after a set period of system idle. The constructor reads the starting power source
 * and state, opens a read-only message queue, registers it for power notifications and starts a
 * background thread. That thread waits on the queue for up to 1000 ms at a time. When messages
 * arrive it drains them through InterpretMessageBuffer, which updates currentPowerState or
 * currentPowerSource, reloads suspendRequestTimer and invokes delegates under lock(this). When a
 * wait ends without data, the thread counts suspendRequestTimer down while the state is system
 * idle, and raises onSuspendRequest when the count reaches 1. Terminate must be called to stop the
 * thread and release both handles.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;
using Power = PRIROLOR.Platform.Utility.Win32.Power;
using Win32 = PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Hardware
{
    /// <summary>
    /// An instance holds two OS handles and a running thread from a successful construction until
    /// Terminate. Public methods run on the caller's thread while BKpmProc reads and writes the
    /// same fields. Only the callback delegates are guarded by lock(this).
    /// </summary>
    public class PowerMonitor
    {
        /// <summary>
        /// A value of IntPtr.Zero means the handle is not held. Terminate tests each handle against
        /// zero before releasing it, and resets it to zero afterwards.
        /// </summary>
        private IntPtr hPowerMsgQueue, hPowerNotifications;
        private PRIROLOR.Platform.Utility.Win32.Messages.MSGQUEUEOPTIONS queueOptions;

        // Power State Change
        //   Own a monitor whose job is to:
        //    -Maintain timer for Suspend requests
        //    -State change for system (i.e. User input/ idletime)
        //    -PowerSuppy change AC/Battery
        //    -System resumes
        //
        // Background power state monitor thread
        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread BKpmThread;
        /// <summary>
        /// Set by Terminate and tested by the background loop after every wait, so the thread ends
        /// within about one wait period.
        /// </summary>
        private bool stopBKpmThread;
        /// <summary>
        /// Countdown measured in background-loop ticks. 0 means disabled, and 1 means fire on the
        /// next tick. A value of 5 set on a transition into idle goes 5→4→3→2→1 over four quiet
        /// ticks, then fires on the fifth.
        /// </summary>
        private int suspendRequestTimer;
        /// <summary>
        /// Holds either ACSuspendRequestTimeout or BattSuspendRequestTimeout, matching
        /// currentPowerSource. It is copied into suspendRequestTimer on every transition and every
        /// power status change.
        /// </summary>
        private int currentSuspendRequestTimeout; /* set in UpdateCurrentSuspendRequestTimeout() */
        private int ACSuspendRequestTimeout;
        private int BattSuspendRequestTimeout;
        private BKPowerManager.PowerSource currentPowerSource; /* AC / Battery */
        /// <summary>
        /// Holds the state name taken from the latest transition message. InSystemIdle compares it
        /// to "systemidle" ignoring case.
        /// </summary>
        private string currentPowerState; /* i.e. User Input, System Idle */

        // Formats power values for the log
        LogFormatter lf;

        // Callbacks
        private BKPowerManager.PowerStateChangeCallback onPowerStateChange;
        private BKPowerManager.SuspendRequestCallback onSuspendRequest;
        private BKPowerManager.ResumeCallback onResume;
        private BKPowerManager.PowerSourceChangeCallback onPowerSourceChange;

        /* Setup the power monitoring.  ACSuspendRequestTimeout and
         * BattSuspendRequestTimeout parameters are required because this constructor
         * reads the current PowerSource.
         */
        public PowerMonitor(int ACSuspendRequestTimeout, int BattSuspendRequestTimeout)
        {
            // These values are used in case this ctor fails
            hPowerMsgQueue = IntPtr.Zero;
            hPowerNotifications = IntPtr.Zero;

            Log("PowerMonitor constructor+");

            this.ACSuspendRequestTimeout = ACSuspendRequestTimeout;
            this.BattSuspendRequestTimeout = BattSuspendRequestTimeout;

            // lf must exist before the power source is read, because the verbose read below logs
            // every status field through it. That read can throw before any handle is opened, so
            // there is nothing to release in that case.
            lf = new LogFormatter();

            // get initial state of system
            this.currentPowerSource = this.GetCurrentPowerSource(true);
            // Seeded here so that InSystemIdle has a value to test before the first transition
            // message arrives.
            this.currentPowerState = BKPowerManager.GetSystemPowerState();

            Log("Initial PowerSource=" + this.currentPowerSource);
            Log("Initial PowerState =" + this.currentPowerState);

            // Update the timeout value of the suspend timer.  This value is specific to
            // the power source
            this.UpdateCurrentSuspendRequestTimeout();


            // create message queue
            this.queueOptions.Size = Marshal.SizeOf((this.queueOptions).GetType());
            this.queueOptions.Flags = 1;
            this.queueOptions.MaxMessages = 20;
            // MaxMessage equals the size of the buffer EmptyPowerMessageQueue reads into, so every
            // queued message fits in that buffer.
            this.queueOptions.MaxMessage = PowerMessageBuffer.size();
            this.queueOptions.ReadAccess = true; // other process must request write access

            // A zero handle from either call is treated as failure by the check below. The mask 7
            // passed next is bits 1, 2 and 4, which InterpretMessageBuffer handles as transition,
            // resume and power status change. Message 8 has a case there but is not in this mask.
            hPowerMsgQueue = Win32.Messages.CreateMsgQueue("PowerMsgQueue", ref this.queueOptions);

            // transition, resume and power status change notifications
            hPowerNotifications = Power.RequestPowerNotifications(hPowerMsgQueue, 7);

            // The handles are checked before the thread is started, and any that were opened
            // are released if this throws.
            if (IntPtr.Zero == hPowerMsgQueue || IntPtr.Zero == hPowerNotifications)
            {
                // No thread exists yet, so Terminate only releases whichever handles are nonzero
                // before the exception leaves the constructor.
                Terminate();
                throw new InvalidOperationException("BKPowerMonitor failed in constructor");
            }

            // The do-while loop tests this flag only after its first wait, so it must be false
            // before the thread starts.
            stopBKpmThread = false;

            BKpmThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(BKpmProc);
            BKpmThread.Name = "Power state monitor";
            // From here on the background thread reads hPowerMsgQueue and updates the timer and
            // state fields at the same time as calls to the public methods.
            BKpmThread.Start();

            Log("PowerMonitor constructor-");

        }// ctor PowerMonitor

        /// <summary>
        /// The thread is joined before any handle is closed, so it is no longer waiting on or
        /// reading the queue when the queue goes away. Join can take up to one 1000 ms wait, plus
        /// any message draining and callbacks in progress. A second call does nothing, because each
        /// step checks its field and then clears it.
        /// </summary>
        public void Terminate()
        {
            // Cause thread to end
            if (null != BKpmThread)
            {
                this.stopBKpmThread = true;

                // Wait for thread to die
                this.BKpmThread.Join();

                this.BKpmThread = null;
            }// if pump thread

            // End power notifications
            if (IntPtr.Zero != this.hPowerNotifications)
            {
                // Notifications are stopped before the queue is closed, because they were
                // registered to post into that queue.
                Power.StopPowerNotifications(this.hPowerNotifications);
                this.hPowerNotifications = IntPtr.Zero;
            }



            //End power messages
            if (IntPtr.Zero != this.hPowerMsgQueue)
            {
                Win32.Messages.CloseMsgQueue(this.hPowerMsgQueue);
                this.hPowerMsgQueue = IntPtr.Zero;
            }
        }// Terminate

        /* Callback function creation */

        public void AddPowerStateChangeCallback(BKPowerManager.PowerStateChangeCallback callback)
        {
            // Each delegate is combined and split under lock(this), and invoked under the same
            // lock on the background thread. Subscribers therefore run on that thread, and an Add
            // or Remove from another thread waits while a callback is running.
            lock (this)
            {
                this.onPowerStateChange += callback;
            }
        }// AddPowerStateChangeCallback

        public void RemovePowerStateChangeCallback(BKPowerManager.PowerStateChangeCallback callback)
        {
            lock (this)
            {
                this.onPowerStateChange -= callback;
            }
        }// RemovePowerStateChangeCallback

        public void AddSuspendRequestCallback(BKPowerManager.SuspendRequestCallback callback)
        {
            lock (this)
            {
                this.onSuspendRequest += callback;
            }
        }// AddSuspendRequestCallback

        public void RemoveSuspendRequestCallback(BKPowerManager.SuspendRequestCallback callback)
        {
            lock (this)
            {
                this.onSuspendRequest -= callback;
            }
        }// RemoveSuspendRequestCallback

        public void AddResumeCallback(BKPowerManager.ResumeCallback callback)
        {
            lock (this)
            {
                this.onResume += callback;
            }
        }

        public void RemoveResumeCallback(BKPowerManager.ResumeCallback callback)
        {
            lock (this)
            {
                this.onResume -= callback;
            }
        }

        public void AddPowerSourceChangeCallback(BKPowerManager.PowerSourceChangeCallback callback)
        {
            lock (this)
            {
                this.onPowerSourceChange += callback;
            }
        }

        public void RemovePowerSourceChangeCallback(BKPowerManager.PowerSourceChangeCallback callback)
        {
            lock (this)
            {
                this.onPowerSourceChange -= callback;
            }
        }

        // Allow application to specify suspend request timeout
        public void SetSuspendRequestTimeout(BKPowerManager.PowerSource powerSource, int val)
        {
            // Any source other than AC updates the battery timeout.
            if (BKPowerManager.PowerSource.AC == powerSource)
            {
                this.ACSuspendRequestTimeout = val;
            }
            else
            {
                this.BattSuspendRequestTimeout = val;
            }
            // Only currentSuspendRequestTimeout changes here. A countdown already running keeps
            // its value until the next transition or power status change reloads
            // suspendRequestTimer.
            this.UpdateCurrentSuspendRequestTimeout();

        }// SetSuspendRequestTimeout

        /// <summary>
        /// Uses the same mapping as SetSuspendRequestTimeout: every non-AC source reads the battery
        /// value.
        /// </summary>
        public int GetSuspendRequestTimeout(BKPowerManager.PowerSource powerSource)
        {
            if (BKPowerManager.PowerSource.AC == powerSource)
                return this.ACSuspendRequestTimeout;
            else
                return this.BattSuspendRequestTimeout;
        }// GetSuspendRequestTimeout

        // Determine if system is in System Idle state
        private bool InSystemIdle()
        {
            // The comparison ignores case using the current culture, so "SystemIdle" and
            // "systemidle" both count as idle.
            return this.currentPowerState.Equals("systemidle",
                    System.StringComparison.CurrentCultureIgnoreCase);
        }// InSystemIdle

        /*
         * Background thread that pumps power messages
         */

        private void BKpmProc()
        {
            do
            {
                // Only WAIT_OBJECT_0 counts as data. A timeout and any other wait result both fall
                // through to a timer tick.
                bool dataPresent = (Win32.Synchronisation.WAIT_OBJECT_0 ==
                    Win32.Synchronisation.WaitForSingleObject(hPowerMsgQueue, 1000));

                if (dataPresent)
                {
                    this.EmptyPowerMessageQueue(this.hPowerMsgQueue);
                    // In a do-while, continue jumps to the loop condition, so a stop request is
                    // still seen. A wait that delivered messages does not count the timer down.
                    continue;
                }

                // Each quiet wait is one tick: 0 does nothing, 1 may fire, and larger values count
                // down.
                switch (this.suspendRequestTimer)
                {
                    case 0:
                        /* Idle */
                        break;

                    case 1:
                        /* reset the suspend request timer.  it must receive input or trans to
                         * System Idle to be re-enabled */

                        this.suspendRequestTimer = 0;

                        if (!this.InSystemIdle())
                        {
                            /* eg. already resumed */
                            break;
                        }

                        // The delegate gets Environment.TickCount, which is milliseconds since the
                        // system started. It is called only if the state is still system idle when
                        // the count runs out.
                        lock (this)
                        {
                            if (null != this.onSuspendRequest)
                                this.onSuspendRequest(System.Environment.TickCount);
                        }

                        break;

                    // The count goes down only while the state is idle. Any other state clears it
                    // to 0, and it stays disabled until a transition or power status change
                    // reloads it.
                    default:
                        // if IN System Idle
                        if (this.InSystemIdle())
                            this.suspendRequestTimer--;
                        else
                            this.suspendRequestTimer = 0;
                        break;
                }// switch
            } while (!this.stopBKpmThread);
        }// BKpmProc

        /// <summary>
        /// Reads without blocking until ReadMsgQueue returns false, handing each message to
        /// InterpretMessageBuffer before the next read overwrites the same buffer.
        /// </summary>
        private void EmptyPowerMessageQueue(IntPtr hPowerMsgQueue)
        {
            unsafe
            {

                int size = PowerMessageBuffer.size();
                int lpNumberOfBytesRead = 0;
                int dwFlags = 0;

                PowerMessageBuffer buffer;

                // buffer is a stack local, so its address stays fixed without pinning. pBuffer is
                // valid only for the length of this call.
                IntPtr pBuffer = new IntPtr(&buffer); /* Get pointer to buffer as IntPtr */

                while (Win32.Messages.ReadMsgQueue(hPowerMsgQueue,
                    pBuffer, size, ref lpNumberOfBytesRead,
                    0/* i.e. don't block */,
                    ref dwFlags))
                {
                    // Message and Flags come from the fixed header. pBuffer is passed too, so a
                    // transition's state string, which follows the header, can be read in place.
                    this.InterpretMessageBuffer((int)buffer.fixedPart.Message,
                            (int)buffer.fixedPart.Flags, pBuffer);
                }
            }// unsafe
        }// EmptyPowerMessageQueue

        /// <summary>
        /// Dispatches on the message code from the header. Transition and power status change both
        /// reload suspendRequestTimer; resume does not.
        /// </summary>
        private void InterpretMessageBuffer(int message, int Flags, IntPtr pBuffer)
        {
            switch (message)
            {
                case 1: /* PBT_TRANSITION */
                    // Only the header is copied into Transition. The state string is read straight
                    // from the buffer just past it.
                    Transition transition = (Transition)
                            Marshal.PtrToStructure(pBuffer, typeof(Transition));

                    int headerLengthInBytes = Marshal.SizeOf(transition.fixedPart.GetType());

                    // Length of the fixedPart expresses the size of the system message, including
                    // the nul char in the state string.
                    int stateStrLenInWords = (transition.fixedPart.Length / 2);

                    unsafe
                    {
                        // Example: the state "SystemIdle" is 10 UTF-16 characters plus a nul,
                        // which is 22 bytes in Length. 22 / 2 gives 11 characters, and minus 1
                        // gives 10, so the nul is not included.
                        byte* ptrStateString = (byte*)(IntPtr)pBuffer + headerLengthInBytes;
                        this.currentPowerState = Marshal.PtrToStringUni(new IntPtr(ptrStateString),
                                stateStrLenInWords - 1/* strip nul char */);
                    }

                    this.Log("PBT_TRANSITION to " + this.currentPowerState + " (Flags=" +
                            lf.Flags(transition.fixedPart.Flags) + ")");

                    /* PowerMonitor Callbacks */
                    lock (this)
                    {
                        if (null != this.onPowerStateChange)
                        {
                            // After subscribers are told, the countdown is reloaded. A transition
                            // into system idle therefore starts a full countdown, and a transition
                            // to any other state clears it on the next tick.
                            this.onPowerStateChange(this.currentPowerState);
                        }
                    }


                    /* Reset automatic suspend timers */
                    this.suspendRequestTimer = this.currentSuspendRequestTimeout;

                    break;

                case 2: /* PBT_RESUME */
                    // Resume does not reread the power source or reload the countdown. It only
                    // logs and notifies.
                    Resume resume = (Resume)Marshal.PtrToStructure(pBuffer, typeof(Resume));
                    this.Log(resume, Flags);

                    /* Callbacks - application can preformance corrective action if needed */
                    lock (this)
                    {
                        if (null != this.onResume)
                        {
                            this.onResume();
                        }
                    }
                    break;

                case 4: /* PBT_POWERSTATUSCHANGE */
                    PowerStatusChange powerStatusChange =
                            (PowerStatusChange)Marshal.PtrToStructure(pBuffer, typeof(PowerStatusChange));
                    Log(powerStatusChange, Flags);

                    // The old source is kept so subscribers are told only when the source actually
                    // changes.
                    BKPowerManager.PowerSource oldPowerSource = this.currentPowerSource;
                    this.currentPowerSource = this.GetCurrentPowerSource(false);

                    // The timeout and countdown are reloaded even when the source is unchanged, so
                    // every power status change restarts the suspend countdown.
                    this.UpdateCurrentSuspendRequestTimeout();

                    /* Reset automatic suspend timers */
                    this.suspendRequestTimer = this.currentSuspendRequestTimeout;

                    /* If power source has not changed, don't bother the client */
                    if (this.currentPowerSource == oldPowerSource)
                        break;

                    Log("Current Suspend Request Timeout = " +
                            this.currentSuspendRequestTimeout.ToString());

                    /* Power Source Changed - callbacks */
                    lock (this)
                    {
                        if (null != this.onPowerSourceChange)
                        {
                            this.onPowerSourceChange(this.currentPowerSource);
                        }

                    }

                    break;

                // Code 8 is not in the mask passed to RequestPowerNotifications, and it is only
                // logged if it arrives.
                case 8: /* PBT_POWERINFOCHANGE */
                    Log("PBT_POWERINFOCHANGE");
                    break;

                default:
                    Log("PTB_???");
                    break;
            }
        }// InterpretMessageBuffer

        /// <summary>
        /// Any source other than AC selects the battery timeout.
        /// </summary>
        private void UpdateCurrentSuspendRequestTimeout()
        {
            if (BKPowerManager.PowerSource.AC == this.currentPowerSource)
            {
                this.currentSuspendRequestTimeout = this.ACSuspendRequestTimeout;
            }
            else
            {
                this.currentSuspendRequestTimeout = this.BattSuspendRequestTimeout;
            }
        }// UpdateCurrentSuspendRequestTimeout

        /// <summary>
        /// Every line sent to the kernel debug output starts with TickCount in milliseconds and
        /// ends with CRLF.
        /// </summary>
        void Log(string s)
        {
            Win32.Kernel.NKDbgPrintfW(System.Environment.TickCount.ToString() + " " + s + "\r\n");
        }// Log

        /// <summary>
        /// Only Flags is logged; the contents of the Resume struct are not read.
        /// </summary>
        void Log(Resume resume, int Flags)
        {
            this.Log("PBT_RESUME (Flags=" + lf.Flags(Flags) + ")");
        }// Log

        void Log(PowerMonitor.PowerStatusChange powerStatusChange, int Flags)
        {
            this.Log("PBT_POWERSTATUSCHANGE (Flags=" + lf.Flags(Flags) + ")");
        }

        /// <summary>
        /// Writes each field of the power info block on its own line, between brace lines.
        /// </summary>
        void Log(Power.POWER_BROADCAST_POWER_INFO i, int Flags)
        {
            this.Log("PTB_POWERINFOCHANGE (Flags=" + lf.Flags(Flags) + ")");
            this.Log("{");
            this.Log(" ACLineStatus=                 " + lf.LineStatus(i.ACLineStatus));
            this.Log(" BatteryFlag=                  " + lf.BatteryFlag(i.BatteryFlag));
            this.Log(" BatteryLifePct=               " + lf.LifePercent(i.BatteryLifePercent));
            this.Log(" BatteryFullLifeTime=          " + lf.LifeTime(i.BatteryFullLifeTime));
            this.Log(" BatteryLifeTime=              " + lf.LifeTime(i.BatteryLifeTime));
            this.Log(" BatteryNumLevels=             " + lf.MainNumLevels(i.NumLevels));
            this.Log("}");
        }// Log

        /// <summary>
        /// Called by GetCurrentPowerSource when verbose is true, which is the case only for the
        /// constructor's first read.
        /// </summary>
        internal void Log(Power.SYSTEM_POWER_STATUS_EX2 s)
        {
            this.Log("GetSystemPowerStatusEx2");
            this.Log("{");
            this.Log(" ACLineStatus=                 " + lf.LineStatus(s.ACLineStatus));
            this.Log(" BatteryFlag=                  " + lf.BatteryFlag(s.BatteryFlag));
            this.Log(" BatteryLifePct=               " + lf.LifePercent(s.BatteryLifePercent));
            this.Log(" BatteryLifeTime=              " + lf.LifeTime(s.BatteryLifeTime));
            this.Log(" BatteryFullLifeTime=          " + lf.LifeTime(s.BatteryFullLifeTime));
            this.Log(" BatteryVoltage=               " + lf.uint16(s.BatteryVoltage) + " mV");
            this.Log(" BatteryCurrent=               " + lf.int16(s.BatteryCurrent) + " mA");
            this.Log(" BatteryAverageCurrent=        " + lf.int16(s.BatteryAverageCurrent) + " mA");
            this.Log(" BatteryAverageInterval=       " + lf.uint32(s.BatteryAverageInterval) + " mS");
            this.Log(" BatterymAHourConsumed=        " + lf.uint32(s.BatterymAHourConsumed) + " mAH");
            this.Log(" BatteryTemperature=           " + lf.BatteryTemperature(s.BatteryTemperature) + " C");
            this.Log(" BatteryChemistry=             " + lf.BatteryChemistry(s.BatteryChemistry));
            this.Log("}");
        }// Log

        /// <summary>
        /// Asks the platform for extended power status, optionally logs every field, and returns AC
        /// or Battery. It throws InvalidOperationException if the query fails.
        /// </summary>
        private BKPowerManager.PowerSource GetCurrentPowerSource(bool verbose)
        {
            Power.SYSTEM_POWER_STATUS_EX2 sPowerStatusEx;
            sPowerStatusEx = new Power.SYSTEM_POWER_STATUS_EX2();

            unsafe
            {

                // A nonzero fUpdate asks for a fresh reading from the battery driver rather than
                // cached values.
                int fUpdate = 1;

                int retval = Power.GetSystemPowerStatusEx2(ref sPowerStatusEx,
                    Marshal.SizeOf(sPowerStatusEx), fUpdate);

                // A zero return is treated as failure. The exception is thrown before anything is
                // logged or returned.
                if (0 == retval)
                {
                    throw new InvalidOperationException("BKPowerMonitor failed in " +
                            "GetCurrentPowerSource()");
                }

                if (verbose)
                    this.Log(sPowerStatusEx);



            } // unsafe

            // Only an ACLineStatus of 1 counts as AC. Every other value, including readings that
            // are neither 0 nor 1, falls back to Battery.
            if (1 == sPowerStatusEx.ACLineStatus)
            {
                Log("Power source is AC");
                return BKPowerManager.PowerSource.AC;
            }

            Log("Power source is Battery");       // default
            return BKPowerManager.PowerSource.Battery;
        }

        /// <summary>
        /// Layout of one queue message: a POWER_BROADCAST header followed by room for a
        /// POWER_BROADCAST_POWER_INFO block. A transition's state string is read from the bytes
        /// after the header, so it must fit within this size.
        /// </summary>
        struct PowerMessageBuffer
        {
            public Power.POWER_BROADCAST fixedPart;
            public Power.POWER_BROADCAST_POWER_INFO infoPart; /* Transition and Resume */

            /// <summary>
            /// sizeof on a struct needs an unsafe context. The same value sets the queue's
            /// MaxMessage and the read size, so the two always match.
            /// </summary>
            unsafe public static int size()
            {
                return sizeof(PowerMessageBuffer);
            }
        };

        /// <summary>
        /// Only the header is declared, so Marshal.SizeOf on fixedPart gives the offset where the
        /// state string starts.
        /// </summary>
        struct Transition
        {
            /*
             * Note: The message is structured as a Power::POWER_BROADCAST followed
             * by a wchar[] containing the new state.  Length in Power::POWER_BROADCAST
             * accounts for the length of the power state, but makes no reference
             * to Power::POWER_BROADCAST_POWER_INFO as per
             * http://msdn.microsoft.com/en-us/library/ms844905.aspx
             */
            public Power.POWER_BROADCAST fixedPart;

            /* Don't use PowerBroadcastPowerInfo.  It's not part of the message */

            /*
             *           [ nul-terminated string containing the new state ]
             */
        }

        struct PowerInfoChange
        {
            public Power.POWER_BROADCAST fixedPart;
            public Power.POWER_BROADCAST_POWER_INFO infoPart;
        }

        /* public because it is used externally */
        public struct PowerStatusChange
        {
            /// <summary>
            /// Only the header is declared. The matching Log overload uses just Flags.
            /// </summary>
            public Power.POWER_BROADCAST fixedPart;
        }

        /* public because it is used externally */
        public struct Resume
        {
            public Power.POWER_BROADCAST fixedPart;
        }

    }// class PowerMonitor



}// PRIROLOR.BasicEnv.Hardware
