namespace PRIROLOR.BasicEnv.Hardware
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using PRIROLOR.Platform.Utility.Win32;
    using Win32 = PRIROLOR.Platform.Utility.Win32;

    public class BKPowerManager
    {
        /// <summary> Names of events used to report activity</summary>
        const string userActivityEvent     = @"PowerManager/ActivityTimer/UserActivity";
        const string systemActivityEvent   = @"PowerManager/ActivityTimer/SystemActivity";
        const string reloadActivityTimeoutsEvent = @"PowerManager/ReloadActivityTimeouts";

        /// <summary>
        /// Activity timers
        /// </summary>
        public enum PowerActivityTimer
        {
            userActivity = 0,
            systemActivity = 1
        }

        /// <summary>
        /// Power sources
        /// </summary>
        public enum PowerSource
        {
            AC = 0,
            Battery = 1
        }

        /// <summary>
        /// System timeouts
        /// </summary>
        public enum PowerTimeout
        {
            userIdle = 0,
            systemIdle = 1,
            suspendRequest = 2
        }

        /// <summary>
        /// Causes of power up
        /// </summary>
        [Flags]
        public enum PowerUpCause
        {
            PowerUpCauseExternalRTC = 1
        }

        /// <summary>
        /// Causes of wake up
        /// </summary>
        [Flags]
        public enum WakeCause
        {
            WakeCausePwrBut = 1,
            WakeCauseRTC = 2,
            WakeCauseUSB = 4
        }

        /// <summary>
        /// Battery power state values
        /// </summary>
        public static PowerSource[] allPowerSources = { PowerSource.AC,
                                                   PowerSource.Battery
        };
        /// <summary>
        /// System Timeout values
        /// </summary>
        public static PowerTimeout[] allPowerTimeouts = { PowerTimeout.userIdle,
                                                     PowerTimeout.systemIdle,
                                                     PowerTimeout.suspendRequest
        };
        /// <summary>
        /// Activity Timers
        /// </summary>
        public static PowerActivityTimer[] allPowerActivityTimers = { PowerActivityTimer.userActivity,
                                                                 PowerActivityTimer.systemActivity
        };

        #region private declarations

        /// <summary> Used for binding to <see cref="userActivityEvent"/> in unmanaged layer</summary>
        private static IntPtr hevUserActivity          = IntPtr.Zero;
        /// <summary> Used for binding to <see cref="systemActivityEvent"/> in unmanaged layer</summary>
        private static IntPtr hevSystemActivity        = IntPtr.Zero;
        /// <summary> Used for binding to <see cref="reloadActivityTimeoutsEvent"/> in unmanaged layer</summary>
        private static IntPtr hReloadActivityTimeouts  = IntPtr.Zero;

        /// <summary> Handles messages from unmanaged layer</summary>
        private static PowerMonitor powerMonitor       = null;

        /// <summary>
        /// Calculation how many minutes is left on battery
        /// </summary>
        private static Win32.Power.SYSTEM_POWER_STATUS_EX2 status = new Win32.Power.SYSTEM_POWER_STATUS_EX2();
        private static int sizeOfSystemPowerStatusEx2 = Marshal.SizeOf( typeof( Win32.Power.SYSTEM_POWER_STATUS_EX2 ) );
        #endregion

        #region public methods

        /// <summary>
        /// Runs Initialize on first use of the class, so every static method can assume the events
        /// and monitor exist. A failure here surfaces as a TypeInitializationException.
        /// </summary>
        static BKPowerManager()
        {
            Log("BKPowerManager constructor+ State = " + GetSystemPowerState());
            Initialize();
        }

        /// <exception cref="System.InvalidOperationException">Could not bind to unmanaged layer, or could not create PowerMonitor wrapper.</exception>
        public static void Initialize()
        {
            // Bind to unmanaged layer
            hevUserActivity          = Synchronisation.CreateEvent(false, false, userActivityEvent);
            hevSystemActivity        = Synchronisation.CreateEvent(false, false, systemActivityEvent);
            hReloadActivityTimeouts  = Synchronisation.CreateEvent(false, false, reloadActivityTimeoutsEvent);

            // Restarts the user activity timer so the device does not go idle while the timeouts
            // are being rewritten.
            SimulateUserActivity();

            // Setup registry, turn off timeouts because that is expensive (switching device between
            // sleep states causes lots and lots of USB activity, interrupts and activity on
            // the device, and this is very power consuming).
            RegistryKey key = GetRegKey("TimeOuts", true);
            // Zero in ACSuspend and BattSuspend disables the system's own suspend timeouts.
            // Suspending is then driven by the monitor's soft suspend request instead.
            key.SetValue("ACSuspend", 0);
            key.SetValue("BattSuspend", 0);
            key.Close();
            ApplyTimeoutChanges();

            // Now find real suspend timeout value in registry, - currently used values
            int acTimeoutSeconds = GetTimeout(PowerSource.AC,      PowerTimeout.suspendRequest, 0);
            int dcTimeoutSeconds = GetTimeout(PowerSource.Battery, PowerTimeout.suspendRequest, 300);
            LogTimeouts("Registry timeouts values");

            powerMonitor = new PowerMonitor(acTimeoutSeconds, dcTimeoutSeconds);
            
            // Make sure that the binding were successful.
            if (IntPtr.Zero == hevUserActivity ||
                IntPtr.Zero == hevSystemActivity ||
                IntPtr.Zero == hReloadActivityTimeouts ||
                null == powerMonitor)
            {
              throw new InvalidOperationException("BKPowerManager.Initialize failed");
            }
            Log("BKPowerManager.Initialize - State = " + GetSystemPowerState());
        }

        /// <summary>
        /// Releases the monitor and the three event handles. Each is reset to zero or null, so
        /// calling Terminate twice is harmless. Other static methods that use powerMonitor will
        /// throw NullReferenceException after this until Initialize runs again.
        /// </summary>
        public static void Terminate()
        {
            if (null != powerMonitor)
            {
                powerMonitor.Terminate();
                powerMonitor = null;
            }
            // Close events
            if (IntPtr.Zero != hevUserActivity)
            {
                Handles.CloseHandle(hevUserActivity);
                hevUserActivity = IntPtr.Zero;
            }
            if (IntPtr.Zero != hevSystemActivity)
            {
                Handles.CloseHandle(hevSystemActivity);
                hevSystemActivity = IntPtr.Zero;
            }
            if (IntPtr.Zero != hReloadActivityTimeouts)
            {
                Handles.CloseHandle(hReloadActivityTimeouts);
                hReloadActivityTimeouts = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Note: Execution continues on, so Thread now must disposed all active resources !
        /// </summary>
        public static void Suspend()
        {
            Suspend(0);
        }

        /// <summary>
        /// Note: Execution continues on, so Thread now must disposed all active resources !
        /// </summary>
        public static void PowerOff()
        {
            PowerOff(0);
        }

        /// <summary>
        /// Note: Execution continues on, so Thread now must disposed all active resources !
        /// </summary>
        /// <param name="powerOnTime">Time at which the device powers on again</param>
        public static void PowerOff(DateTime powerOnTime)
        {
            DateTime now = DateTime.Now;

            long diffInTicks       = (long) now.Ticks;
            long diffInTicksOnTime = (long) powerOnTime.Ticks;
            long diff = diffInTicksOnTime - diffInTicks;

            // Convert difference from ticks to seconds
            long diff_in_seconds = diff/10000000;
            PowerOff( (int)diff_in_seconds );
        }

        
        /// <summary>
        /// Flushes all registry hives to flash first, so settings survive the power-off. It then
        /// arms the automatic power-on timer and enters the off state. Throws if any flush fails,
        /// before anything is powered down.
        /// </summary>
        public static void PowerOff(int timeoutInSeconds)
        {
            // Flush registry to flash
            int success0 = Win32.Registry.RegFlushKey(Win32.Registry.HKEY_CLASSES_ROOT);
            int success1 = Win32.Registry.RegFlushKey(Win32.Registry.HKEY_CURRENT_USER);
            int success2 = Win32.Registry.RegFlushKey(Win32.Registry.HKEY_LOCAL_MACHINE);
            int success3 = Win32.Registry.RegFlushKey(Win32.Registry.HKEY_USERS);
            if (success0 != Win32Constants.ERROR_SUCCESS ||
                success1 != Win32Constants.ERROR_SUCCESS ||
                success2 != Win32Constants.ERROR_SUCCESS ||
                success3 != Win32Constants.ERROR_SUCCESS)
              {
                 throw new InvalidOperationException("BKPowerManager.PowerOff could not flush registry through 'RegFlushKey' Win32 API");
              }

            // Ensure a valid suspend timeout is set
            if (timeoutInSeconds <= 0)
            {
                timeoutInSeconds = 0;
                Log("BKPowerManager.PowerOff: AutoPowerOn occurs in the past. Disabled");
            }

            // Setup timeouts
            SetPowerOffToOnTimeout(timeoutInSeconds);
            // Execution continues on in "Suspend", so Thread now must disposed all active resources
            Suspend(1); // powerOffOnSuspend == 1
        }

        /// <returns>True if the call is succeded</returns>
        public static unsafe bool GetWakeCause(out WakeCause wakeCause)
        {
            // Read wake cause from parameter of kernel IO API
            int fromAPI = 0;
            int apiBufferSize = 0;

            int intSize        = Marshal.SizeOf( fromAPI.GetType() );
            int success;
            
            wakeCause = (WakeCause)fromAPI;
            IntPtr outBuffer       = new IntPtr( &fromAPI );
            IntPtr outBufferSize   = new IntPtr( &apiBufferSize );

            success = Kernel.KernelIoControl(
                16850928,                             // dwIoControlCode: IOCTL_OEM_GET_WAKE_CAUSE
                IntPtr.Zero,                          // lpInBuf
                0,                                    // nInBufSize
                outBuffer,                            // lpOutBuf pointer
                intSize,                              // nOutBufSize
                outBufferSize);                       // pointer to lpBytesReturned

            if (success == 0)
            {
                Log("Failed to call BKWin32.Kernel.IOCTL_OEM_GET_WAKE_CAUSE");
                return false;
            }
            wakeCause = ((WakeCause)fromAPI);
            return true;
        }

        /// <returns>True if the call is succeded</returns>
        public static unsafe bool GetPowerUpCause(out PowerUpCause powerUpCause)
        {
            // Read power up mask from parameter of kernel IO API
            int fromAPI = 0;
            int apiBufferSize = 0;

            int intSize        = Marshal.SizeOf( fromAPI.GetType() );
            int success;
            
            powerUpCause = (PowerUpCause)fromAPI;
            IntPtr outBuffer       = new IntPtr( &fromAPI );
            IntPtr outBufferSize   = new IntPtr( &apiBufferSize );

            success = Kernel.KernelIoControl(
                16850932,                             // dwIoControlCode: IOCTL_OEM_GET_POWER_UP_MASK
                IntPtr.Zero,                          // lpInBuf
                0,                                    // nInBufSize
                outBuffer,                            // lpOutBuf pointer
                intSize,                              // nOutBufSize
                outBufferSize);                       // pointer to lpBytesReturned

            if (success == 0)
            {
                Log("Failed to call BKWin32.Kernel.IOCTL_OEM_GET_POWER_UP_MASK");
                return false;
            }
            powerUpCause = ((PowerUpCause)fromAPI);
            return true;
        }
        
        public delegate void PowerStateChangeCallback(string newState);

        /// <summary>Registers a callback to be called when power state changes.</summary>
        /// <param name="callback"></param>
        public static void AddPowerStateChangeCallback(PowerStateChangeCallback callback)
        {
          powerMonitor.AddPowerStateChangeCallback(callback);
        }

        /// <summary>Un-registers a callback to be called when power state changes. Silently 
        /// ignore unknown <see cref="PowerStateChangeCallback"/>s.</summary>
        /// <param name="callback"></param>
        public static void RemovePowerStateChangeCallback(PowerStateChangeCallback callback)
        {
          powerMonitor.RemovePowerStateChangeCallback(callback);
        }
       
        public delegate void SuspendRequestCallback(int time);
        
        /// <summary>Registers a callback to be called when a soft suspend request is triggered.</summary>
        /// <param name="callback"></param>
        public static void AddSuspendRequestCallback(SuspendRequestCallback callback)
        {
          powerMonitor.AddSuspendRequestCallback(callback);
        }
      
        /// <summary>Un-registers a callback to be called when a soft suspend request is triggered. 
        /// Silently ignores unknown <see cref="SuspendRequestCallback"/>s.</summary>
        /// <param name="callback"></param>
        public static void RemoveSuspendRequestCallback(SuspendRequestCallback callback)
        {
          powerMonitor.RemoveSuspendRequestCallback(callback);
        }
       
        public delegate void PowerSourceChangeCallback(PowerSource powerSource);
        
        /// <summary>Registers a callback to be called when a power source is changed by 
        /// pressing power button, plugging external power cord,etc..</summary>
        /// <param name="callback"></param>
        public static void AddPowerSourceChangeCallback(PowerSourceChangeCallback callback)
        {
          powerMonitor.AddPowerSourceChangeCallback(callback);
        }
      
        /// <summary>Un-registers a callback to be called when a power source is changed by wake up. 
        /// Silently ignores unknown <see cref="PowerSourceChangeCallback"/>s.</summary>
        /// <param name="callback"></param>
        public static void RemovePowerSourceChangeCallback(PowerSourceChangeCallback callback)
        {
          powerMonitor.RemovePowerSourceChangeCallback(callback);
        }

        public delegate void ResumeCallback();
        
        /// <summary>Registers a callback to be called on resume from suspend.</summary>
        /// <param name="callback"></param>
        public static void AddResumeCallback(ResumeCallback callback)
        {
          powerMonitor.AddResumeCallback(callback);
        }
      
        /// <summary>Un-registers a callback to be called on resume from suspend.
        /// Silently ignore unknown <see cref="ResumeCallback"/>s.</summary>
        /// <param name="callback"></param>
        public static void RemoveResumeCallback(ResumeCallback callback)
        {
          powerMonitor.RemoveResumeCallback(callback);
        }
     
        /// <summary>
        /// Retrieves the current system power state.
        /// </summary>
        /// <returns>The system power state</returns>
        /// <exception cref="InvalidOperationException">The current power state couldn't be determined.</exception>
        public static string GetSystemPowerState()
        {
            // The fixed 20-space string is the buffer the API fills in. Its Length sets the size
            // passed to it, so a longer state name would not fit.
            string state            = "                    ";
            int    outBufferSize    = 0;
            int    success;

            success = Win32.Power.GetSystemPowerState(state, state.Length, ref outBufferSize);

            if (success != Win32Constants.ERROR_SUCCESS)
            {
                throw new InvalidOperationException("BKPowerManager.GetSystemPowerState could not retrive System Power State through 'GetSystemPowerState' Win32 API");
            }
            
            // Cuts the result at the first NUL. If the API writes no NUL, IndexOf returns -1 and
            // Remove throws.
            int nulIndex = state.IndexOf("\0");
            return state.Remove(nulIndex, state.Length - nulIndex);
        }

        /// <summary>
        /// Simulates user activity. It disables the device from becoming idle.
        /// </summary>
        /// <exception cref="InvalidOperationException">The event couldn't be set.</exception>
        public static void SimulateUserActivity()
        {
            SetEvent(hevUserActivity, "UserActivity");
        }

        /// <summary>
        /// Simulates system activity. Different significance than User Activity
        /// </summary>
        /// <exception cref="InvalidOperationException">The event couldn't be set.</exception>
        public static void SimulateSystemActivity()
        {
            SetEvent(hevSystemActivity, "SystemActivity");
        }

        /// <summary>
        /// Changes the timeout for the given timeout and applies the change immediately.
        /// </summary>
        /// <param name="powerSource"></param>
        /// <param name="timeout"></param>
        /// <param name="val"></param>
        public static void SetTimeout(PowerSource powerSource, PowerTimeout timeout, int val)
        {
            SetTimeout(powerSource, timeout, val, true);
        }

        /// <summary>
        /// Changes the timeout for the given timeout. To have the
        /// change take effect immediately, set apply to true
        /// in this call, or call ApplyTimeoutChanges() afterwards.
        /// </summary>
        /// <param name="powerSource"></param>
        /// <param name="timeout"></param>
        /// <param name="val"></param>
        /// <param name="apply"></param>
        public static void SetTimeout(PowerSource powerSource, PowerTimeout timeout, int val, bool apply)
        {
            string subKeyName = GetSubKeyName(powerSource, timeout);

            Log("SetTimeout("+subKeyName+","+val+",apply="+apply+")"); 

            // Each time timeout is changing we simulate Activity to ensure that after changes are applied, USER ACTIVITY timeout will be triggered
            // in time. 
            SimulateUserActivity();
            // GetSubKeyName returns null only for enum values outside the defined ones. The
            // registry write is then skipped.
            if (null != subKeyName)
            {
                RegistryKey key = GetRegKey("TimeOuts", true);
                key.SetValue(subKeyName, val);
                key.Close();
                if (apply)
                {
                    ApplyTimeoutChanges();
                }
            }
            if ( timeout == PowerTimeout.suspendRequest )
            {
                // Sets timeout without touching registry in order to 
                // make a fast soft suspend request invocation.
                powerMonitor.SetSuspendRequestTimeout(powerSource, val);
            }
        }

        /// <summary>
        /// Applies recent registry timeout changes
        /// </summary>
        public static void ApplyTimeoutChanges()
        {
            // Reload registry keys for scanning formerly changed registry timeout keys
            SetEvent(hReloadActivityTimeouts, "ReloadTimeout");
        }

        /// <summary>
        /// Retrieves the value for the given timeout.
        /// </summary>
        /// <param name="powerSource"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static int GetTimeout(PowerSource powerSource, PowerTimeout timeout)
        {
          return GetTimeout(GetSubKeyName(powerSource, timeout));
        }

      
        /// <summary>
        /// Retrieves the value for the sub key. 
        /// </summary>
      /// <param name="subKeyName"></param>
        /// <returns></returns>
        /// <exception cref="System.NullReferenceException">Registry key might not exist.</exception>
        private static int GetTimeout(string subKeyName)
        {
            RegistryKey key     = GetRegKey("TimeOuts", false);
            int         timeout = (int)key.GetValue(subKeyName);
            key.Close();
            return timeout;
        }

        /// <summary>
        /// Retrieves the suspend timeout for AC or battery.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NullReferenceException">Registry key might not exist.</exception>
        public static int GetSuspendTimeout(PowerSource powerSource)
        {
            string subKeyName;
            switch(powerSource)
            {
            case PowerSource.AC:
                subKeyName = "ACSuspend";
                break;
            default:
                subKeyName = "BattSuspend";
                break;
            }
            RegistryKey key     = GetRegKey("TimeOuts", false);
            int         timeout = (int)key.GetValue(subKeyName);
            key.Close();
            return timeout;
        }

      
        #region private internal methods specific for initialize
       
        /// <summary>
        /// Retrieves the given timeout, writing the default value first if it can't be read.
        /// </summary>
        private static int GetTimeout(PowerSource source, PowerTimeout timeout, int defaultValue)
        {
          try
          {
            return GetTimeout(source, timeout);
          }
          catch (NullReferenceException)
          {
            try
            {
              SetTimeout(source, timeout, defaultValue);
            }
              catch (NullReferenceException)
              {
                // Suppress a second nullreference exception. Registry is not accessible.
              }
            return GetTimeout( source, timeout);
          }
      }

        #endregion

        #region Activity Timers

        /// <summary>
        /// Retrieves the value for the given timeout.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static int GetTimeout(PowerActivityTimer activity)
        {
            string subkeyName = GetKeyName(activity);
            RegistryKey key = GetRegKey(subkeyName, false);

            // The value name changes from SE generation 4 on.
            string timeoutName = "Timeout";
            ISystemInfo sysInfo = SystemInfoFactory.CreateSystemInfo();
            if( (int)sysInfo.SlmGeneration >= 0x0004 )
            {
                timeoutName = "TimeoutMs"; // New name on SE generation >=  4
            }

            int timeout = (int)key.GetValue(timeoutName);
            key.Close();
            return timeout;
        }

        /// <summary>
        /// Returns null for unknown timers. GetRegKey then builds a path ending in the bare Power
        /// key.
        /// </summary>
        private static string GetKeyName(PowerActivityTimer activity)
        {
            switch (activity)
            {
                case PowerActivityTimer.userActivity:
                    return "ActivityTimers\\UserActivity";
                case PowerActivityTimer.systemActivity:
                    return "ActivityTimers\\SystemActivity";
                default:
                    return null;
            }
        }
        #endregion

        #endregion


        #region private declarations

        /// <summary>
        /// Shared path for suspend (0) and power-off (1). The flag is written to the kernel with
        /// IOCTL_OEM_SET_POWEROFFFLAG right before the forced suspend request. Both calls sit under
        /// one lock so that concurrent callers cannot interleave flag and state changes.
        /// </summary>
        private static unsafe void Suspend(int powerOffOnSuspend) 
        {
            int outBufferSize = 0;
            int intSize       = Marshal.SizeOf( powerOffOnSuspend.GetType() );
            int success       = 0;
            int systemSuspend = 0;

            Log("BKPowerManager.Suspend(), entering "+ (powerOffOnSuspend!=0?"OFF":"SUSPEND")+" state");

            // Synchronize internal access to PowerManager
            lock (typeof(BKPowerManager))
            {
                // Only a plain suspend gets a battery-based off timeout. PowerOff has already set
                // its own on-timeout before calling in.
                if (powerOffOnSuspend == 0)
                {
                    // Setup timeouts
                    SetSuspendToOffTimeout();
                }
                
                // The pointer is to the parameter's own stack slot. It is valid only while this
                // frame is live, which holds for the synchronous IO control call.
                IntPtr inBuffer        = new IntPtr(&powerOffOnSuspend);
                IntPtr outBuffer       = IntPtr.Zero;
                IntPtr p_outBufferSize = new IntPtr(&outBufferSize);

                // Request IO control suspend/power off
                success = Kernel.KernelIoControl(
                    16850852,                                 // dwIoControlCode: IOCTL_OEM_SET_POWEROFFFLAG
                    inBuffer,                                 // lpInBuf
                    intSize,                                  // nInBufSize
                    outBuffer,                                // lpOutBuf
                    0,                                        // nOutBufSize
                    p_outBufferSize);                         // pointer to lpBytesReturned

                // Request system suspend through Win32 API
                systemSuspend =  Win32.Power.SetSystemPowerState(null, 
                                                                 Win32Constants.POWER_STATE_SUSPEND, 
                                                                 Win32Constants.POWER_FORCE);
            }

            // Report failure of IO Control
            if (success == 0)
            {
                throw new InvalidOperationException("BKPowerManager.Suspend KernelIoControl(IOCTL_OEM_SET_POWEROFFFLAG)in Win32API failed");
            }

            // Report failure of system suspend
            if (0 != systemSuspend)
            {
                throw new InvalidOperationException("BKPowerManager.Suspend SetSystemPowerState in Win32API failed");
            }
        }

        /// <param name="timeoutInSeconds"></param>
        private static unsafe void SetPowerOffToOnTimeout(int timeoutInSeconds)
        {
            int outBufferSize = 0; 
            int success       = 0;

            // Setup new PowerOn timeout
            int intSize    = Marshal.SizeOf( timeoutInSeconds.GetType() );
            IntPtr inBuffer = new IntPtr( &timeoutInSeconds );
            IntPtr outBuffer = IntPtr.Zero;
            IntPtr p_outBufferSize = new IntPtr( &outBufferSize );

            // Request IO control
            success   = Kernel.KernelIoControl(
              16850864,                                 // dwIoControlCode: IOCTL_OEM_SET_ONTIMEOUT
              inBuffer,                   // lpInBuf
              intSize,                                  // nInBufSize
              outBuffer,                                // lpOutBuf
              0,                                   // nOutBufSize
              p_outBufferSize);                     // pointer to lpBytesReturned

            if (success == 0)
            {
                Log("BKPowerManager.Suspend KernelIoControl(IOCTL_OEM_SET_ONTIMEOUT)in Win32API failed");
            }
        }
        
        /// <summary>
        /// Computes how long the device may stay suspended on the current battery charge and passes
        /// it to the kernel through IOCTL_OEM_SET_OFFTIMEOUT. The value is in minutes, clamped to
        /// 60..1800 when the battery percentage is known. Throws if the status query or the IO
        /// control fails.
        /// </summary>
        private static unsafe void SetSuspendToOffTimeout()
        {
            // Calculate new PowerOffTimeout
            int success = Win32.Power.GetSystemPowerStatusEx2(
                ref status,
                sizeOfSystemPowerStatusEx2,
                1);
            // Check if call is successfull
            if (success != sizeOfSystemPowerStatusEx2)
            {
                throw new InvalidOperationException(
                    "BKPowerManager.Suspend BKWin32.Power.GetSystemPowerStatusEx2 failed");
            }
            // Called before the null check on powerMonitor is possible here. Suspend must
            // therefore run only after Initialize has created the monitor.
            powerMonitor.Log( status );
            int batterymAhourConsumed = status.BatterymAHourConsumed;
            Log( "Full Battery Charge="+batterymAhourConsumed+" mAh");
            // A negative capacity reading falls back to 4800 so the calculation below still yields
            // a positive limit.
            if (batterymAhourConsumed < 0)
            {
                // To our experience 4800 is the spec for battery charge in 2410
                // All batteries we have seen deliver 4800 mAh, even new ones. What they deliver
                // on heavy load can be much less, because batteries are designed for this artificial spec.
                // Aim here is to keep just enough power to resume from sleep so that power-on-to can
                // be executed.
                batterymAhourConsumed = 4800; // Set to default
                Log("Full Battery Charge is measured  < 0. Set to default.");
            }

            // Integer division happens before the multiply, so the capacity is cut to whole
            // multiples of 18 first. With the 4800 default: 4800 / 18 = 266, then 266 * 60 =
            // 15960.
            int minutesPerDivision = batterymAhourConsumed / 18 * 60;
            int minutesRemaining;

            // A percentage of BATTERY_PERCENTAGE_UNKNOWN cannot be scaled, so a fixed hour is used
            // instead of the formula.
            if (status.BatteryLifePercent == (Byte)Win32Constants.BATTERY_PERCENTAGE_UNKNOWN)
            {
                Log("BatteryLifePercent is undefined.");
                // Use a sane default here - 1 hour
                minutesRemaining = 60;
            }
            else
            {
                Log("BatteryLifePercent=" + status.BatteryLifePercent);
                // Scales the per-division figure by the reported percentage. The multiply comes
                // before the divide so that low percentages do not truncate to zero. At 50 % with
                // the default capacity: 50 * 15960 / 100 = 7980, halved below to 3990, then capped
                // to 1800.
                minutesRemaining = status.BatteryLifePercent * minutesPerDivision / 100;
                // Reserve 50% for Power-On
                minutesRemaining /= 2;
                
                // The result is clamped to 60..1800 minutes. Only the known-percentage branch is
                // clamped; the unknown-percentage branch always uses 60.
                if (minutesRemaining < 60)
                {
                    minutesRemaining = 60; // Minimum suspend time is one power off hour
                }
                else if (minutesRemaining > 1800)
                {
                    minutesRemaining = 1800; // Maximum suspend time
                }
            }
            Log("Minutes Remaining="+minutesRemaining);
            int outBufferSize = 0;

            // Setup new PowerOffTimeout
            int success2   = 0;
            int intSize = Marshal.SizeOf( minutesRemaining.GetType() );
            IntPtr inBuffer = new IntPtr( &minutesRemaining );
            IntPtr outBuffer = IntPtr.Zero;
            IntPtr p_outBufferSize = new IntPtr( &outBufferSize );

            // Request IO control
            success2  = Kernel.KernelIoControl(
              16850856,                                         // dwIoControlCode: IOCTL_OEM_SET_OFFTIMEOUT
              inBuffer,                                         // lpInBuf
              intSize,                                          // nInBufSize
              outBuffer,                                        // lpOutBuf pointer
              0,                                                // nOutBufSize
              p_outBufferSize);                                 // pointer to lpBytesReturned

            // Check for IO control call failure
            if (success2 == 0)
            {
                throw new InvalidOperationException("BKPowerManager.Suspend KernelIoControl(IOCTL_OEM_SET_OFFTIMEOUT)in Win32API failed");
            }
        }

        /// <summary>
        /// Sets the given event
        /// </summary>
        private static void SetEvent(IntPtr handle, string name)
        {
            int success = Synchronisation.SetEvent(handle);
            if (0 == success)
            {
                throw new InvalidOperationException(
                    "BKPowerManager.SetEvent could not set event "+name+" using 'SetEvent' Win32 API");
            }
        }
        
        /// <summary>
        /// Get name of sub key registry entry
        /// </summary>
        /// <param name="powerSource"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private static string GetSubKeyName(PowerSource powerSource, PowerTimeout state)
        {
            switch (powerSource)
            {
                case PowerSource.AC:
                    switch (state)
                    {
                        case PowerTimeout.userIdle:
                            return "ACUserIdle";
                        case PowerTimeout.systemIdle:
                            return "ACSystemidle";
                        case PowerTimeout.suspendRequest:
                            return "BKACSuspendRequest";
                        default:
                            return null;
                    }
                case PowerSource.Battery:
                    switch (state)
                    {
                        case PowerTimeout.userIdle:
                            return "BattUserIdle";
                        case PowerTimeout.systemIdle:
                            return "BattSystemidle";
                        case PowerTimeout.suspendRequest:
                            return "BKBattSuspendRequest";
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opens a sub key of HKLM\System\CurrentControlSet\Control\Power. It throws instead of
        /// returning null, so callers do not check for null. The caller must Close the key.
        /// </summary>
        private static RegistryKey GetRegKey(string name, bool writable)
        {
            RegistryKey Subkey = Microsoft.Win32.Registry.LocalMachine;
            string SubkeyName = @"System\CurrentControlSet\Control\Power\" + name;

            RegistryKey key = Subkey.OpenSubKey(SubkeyName, writable);

            if (null == key)
            {
                throw new InvalidOperationException("BKPowerManager.GetRegKey could not get key for HKLM\\" + SubkeyName);
            }
            return key;
        }

        /// <summary>
        /// Each read can throw if a value is missing. Initialize calls this only after the
        /// suspend-request defaults have been written.
        /// </summary>
        private static void LogTimeouts(string caption)
        {
            Log("{ "+caption);
            Log(" ACUserIdle         = " + GetTimeout(PowerSource.AC,      PowerTimeout.userIdle));
            Log(" ACSystemdle        = " + GetTimeout(PowerSource.AC,      PowerTimeout.systemIdle));
            Log(" ACSuspend          = " + GetTimeout("ACSuspend"));
            Log(" ACSuspendRequest   = " + GetTimeout(PowerSource.AC,      PowerTimeout.suspendRequest));
            Log(" BattUserIdle       = " + GetTimeout(PowerSource.Battery, PowerTimeout.userIdle));
            Log(" BattSystemdle      = " + GetTimeout(PowerSource.Battery, PowerTimeout.systemIdle));
            Log(" BattSuspend        = " + GetTimeout("BattSuspend"));
            Log(" BattSuspendRequest = " + GetTimeout(PowerSource.Battery, PowerTimeout.suspendRequest));
            Log(" UserActivity       = " + GetTimeout(PowerActivityTimer.userActivity));
            Log(" SystemActivity     = " + GetTimeout(PowerActivityTimer.systemActivity));
            Log("}");
        }

        private static void Log(string s)
        {
            // The tick-count prefix lets log lines be ordered and timed in milliseconds since
            // boot.
            Kernel.NKDbgPrintfW(Environment.TickCount+" "+s+"\r\n");
        }

        #endregion
    }
    /// <summary>
    /// Formats power status values for logging.
    /// </summary>
    public class LogFormatter
    {
        const int POWER_STATE_USERIDLE   = 0x01000000;
        const int POWER_STATE_PASSWORD   = 0x10000000;
        const int POWER_STATE_BACKLIGHTON= 0x02000000;

        public LogFormatter()
        {
        }

        public string LineStatus(byte val)
        {
            switch (val)
            {
                case Win32Constants.AC_LINE_OFFLINE:
                    return "AC_LINE_OFFLINE";
                case Win32Constants.AC_LINE_ONLINE:
                    return "AC_LINE_ONLINE";
                case Win32Constants.AC_LINE_BACKUP_POWER:
                    return "AC_LINE_BACKUP_POWER";
                case Win32Constants.AC_LINE_UNKNOWN:
                    return "AC_LINE_UNKNOWN";
                default:
                    return "ILLEGAL VALUE";
            }
        }

        /// <summary>
        /// Combines the set flag names, each followed by a space. Unknown bits outside the listed
        /// flags give an empty string.
        /// </summary>
        public string BatteryFlag(byte val)
        {
            if (0 == val)
            {
                return "NONE";
            }
            if (Win32Constants.BATTERY_FLAG_UNKNOWN == val)
            {
                return "BATTERY_FLAG_UNKNOWN ";
            }

            string ret = "";
            if ((val & Win32Constants.BATTERY_FLAG_HIGH) != 0)
            {
                ret += "BATTERY_FLAG_HIGH ";
            }
            if ((val & Win32Constants.BATTERY_FLAG_LOW) != 0)
            {
                ret += "BATTERY_FLAG_LOW ";
            }
            if ((val & Win32Constants.BATTERY_FLAG_CRITICAL) != 0)
            {
                ret += "BATTERY_FLAG_CRITICAL ";
            }
            if ((val & Win32Constants.BATTERY_FLAG_CHARGING) != 0)
            {
                ret += "BATTERY_FLAG_CHARGING ";
            }
            if ((val & Win32Constants.BATTERY_FLAG_NO_BATTERY) != 0)
            {
                ret += "BATTERY_FLAG_NO_BATTERY ";
            }
            return ret;
        }
                        
        public string LifePercent(byte val)
        {
            // Values 0..100 are a percentage, which is checked before the unknown marker.
            if (val <= 100)
            {
                return val + " %";
            }
            if (Win32Constants.BATTERY_PERCENTAGE_UNKNOWN == val)
            {
                return "BATTERY_PERCENTAGE_UNKNOWN";
            }
            return "ILLEGAL VALUE: " + val;
        }

        public string LifeTime(int val)
        {
            if (-1 == val)
            {
                return "BATTERY_LIFE_UNKNOWN";
            }
            return val.ToString() + " seconds";
        }

        /// <summary>
        /// The low 16 bits of the packed levels value hold the main battery level count.
        /// </summary>
        public string MainNumLevels(int val)
        {
            val %= 65536;
            return val.ToString();
        }

        /// <summary>
        /// The high 16 bits hold the backup battery level count. A negative input gives a negative
        /// result.
        /// </summary>
        public string BackupNumLevels(int val)
        {
            val /= 65536;
            return val.ToString();
        }

        /// <summary>
        /// Matches exact values only. Combinations are recognised only for the two cases listed,
        /// and any other mix of bits reports an illegal value.
        /// </summary>
        public string Flags(int val)
        {
            switch (val)
            {
                case 0:
                    return "NONE";
                case Win32Constants.POWER_STATE_ON:
                    return "POWER_STATE_ON";
                case Win32Constants.POWER_STATE_OFF:
                    return "POWER_STATE_OFF";
                case Win32Constants.POWER_STATE_CRITICAL:
                    return "POWER_STATE_CRITICAL";
                case Win32Constants.POWER_STATE_BOOT:
                    return "POWER_STATE_BOOT";
                case Win32Constants.POWER_STATE_IDLE:
                    return "POWER_STATE_IDLE";
                case Win32Constants.POWER_STATE_SUSPEND:
                    return "POWER_STATE_SUSPEND";
                case Win32Constants.POWER_STATE_RESET:
                    return "POWER_STATE_RESET";
                case Win32Constants.POWER_FORCE:
                    return "POWER_FORCE";
                case (Win32Constants.POWER_STATE_ON | POWER_STATE_PASSWORD | POWER_STATE_BACKLIGHTON):
                    return "POWER_STATE_ON | POWER_STATE_PASSWORD | POWER_STATE_BACKLIGHTON";
                case (POWER_STATE_USERIDLE | POWER_STATE_PASSWORD):
                    return "POWER_STATE_USERIDLE | POWER_STATE_PASSWORD";
                default:
                    return "ILLEGAL VALUE = " + val;
            }
        }

        public string uint16(int val)
        {
            // The upper bound accepts 65536, one above the 16-bit maximum.
            if (0 <= val && val<=65536)
            {
                return val.ToString();
            }
            return "ILLEGAL VALUE = " + val;
        }

        public string int16(int val)
        {
            if (-32768 <= val && val<=32767)
            {
                return val.ToString();
            }
            return "ILLEGAL VALUE = " + val;
        }

        /// <summary>
        /// Reinterprets the bits as unsigned, so -1 prints as 4294967295.
        /// </summary>
        public string uint32(int val)
        {
            return ((uint)val).ToString();
        }

        /// <summary>
        /// The raw value is taken as tenths of a degree, so 253 prints as 25.3.
        /// </summary>
        public string BatteryTemperature(int val)
        {
            float realVal = (float) val;
            realVal = realVal/10;
            return realVal.ToString();
        }
        
        
        public string BatteryChemistry(int val)
        {
            switch (val)
            {
                case Win32Constants.BATTERY_CHEMISTRY_ALKALINE:
                  return "BATTERY_CHEMISTRY_ALKALINE";
                case Win32Constants.BATTERY_CHEMISTRY_NICD:
                  return "BATTERY_CHEMISTRY_NICD";
                case Win32Constants.BATTERY_CHEMISTRY_NIMH:
                  return "BATTERY_CHEMISTRY_NIMH";
                case Win32Constants.BATTERY_CHEMISTRY_LION:
                  return "BATTERY_CHEMISTRY_LION";
                case Win32Constants.BATTERY_CHEMISTRY_LIPOLY:
                  return "BATTERY_CHEMISTRY_LIPOLY";
                case Win32Constants.BATTERY_CHEMISTRY_ZINCAIR:
                  return "BATTERY_CHEMISTRY_ZINCAIR";
                case Win32Constants.BATTERY_CHEMISTRY_UNKNOWN:
                  return "BATTERY_CHEMISTRY_UNKNOWN";
                default:
                  return "ILLEGAL VALUE = " + val;
            }
        }
    }
}
