/*
 * Polls the device power status on a background thread and publishes battery status, charge,
 * lifetime and calibration flag to the model's system parameters, where alarms such as
 * InternalBatteryLowAlarm react to them. A second thread blocks on a named event and triggers an
 * emergency power-off of the model when that event is signaled. Both threads run from construction
 * until Dispose sets endThreads, wakes the waiting thread through the event and joins them.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;

using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application
{
    #region BatteryMonitor

    public class BatteryMonitor : IDisposable
    {
        /// <summary>
        /// Charging and Unknown sit outside the charge scale; GetBatteryStatus never returns
        /// Unknown.
        /// </summary>
        public enum BatteryStatus
        {
            Full,
            High,
            Low,
            Critical,
            Charging,
            Unknown
        }

        /// <summary>
        /// Delay between polls, passed to Thread.Sleep.
        /// </summary>
        private int pollingInterval;
        private IntPtr batteryLowHandle = IntPtr.Zero;

        /// <summary>
        /// Stop flag written by Dispose and read by both threads.
        /// </summary>
        private bool endThreads;
        private Thread batteryMonitorThread;
        private Thread batteryLowThread;

        private Model model;

        public BatteryMonitor(int pollingInterval, Model model)
        {
            this.model = model;

            this.pollingInterval = pollingInterval;

            batteryMonitorThread = new Thread(new ThreadStart(BatteryMonitorThread));
            batteryMonitorThread.Name = "Battery Monitor";
            batteryMonitorThread.Start();

            batteryMonitorThread.SetThreadQuantum(0);

            // Created before the low-voltage thread starts, because that thread waits on this
            // handle from its first pass. Being a named event, it can be signaled by code that
            // opens it by name.
            batteryLowHandle = Synchronisation.CreateEvent(null, 0, 0, "MinOperationalVoltage");

            batteryLowThread = new Thread(new ThreadStart(BatteryLowVoltageThread));
            batteryLowThread.Name = "Battery Low Voltage";
            batteryLowThread.Start();

        }

        #region Dispose

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Shutdown order matters. Dispose raises the flag, then signals the event so the blocked
        /// thread wakes, sees the flag and exits without powering off. It joins that thread and
        /// only then closes the handle it waited on. The monitor thread is joined last and may take
        /// up to one polling interval to notice the flag. With disposing false nothing is done.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Flag System.Dispose to terminate the threads.
                endThreads = true;

                if (batteryLowHandle != IntPtr.Zero)
                {
                    // Wake up the "BatteryLowVoltageThread".
                    Synchronisation.SetEvent(batteryLowHandle);

                    // Finish the "BatteryLowVoltageThread".
                    batteryLowThread.Join();
                    batteryLowThread = null;

                    Handles.CloseHandle(batteryLowHandle);
                    batteryLowHandle = IntPtr.Zero;
                }

                if (batteryMonitorThread != null)
                {
                    // Finish the "BatteryMonitorThread".
                    batteryMonitorThread.Join();
                    batteryMonitorThread = null;
                }
            }
        }

        ~BatteryMonitor()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Parameters are looked up once when the thread starts; each pass writes them all from one
        /// power status snapshot.
        /// </summary>
        private void BatteryMonitorThread()
        {
            IParameter paramBatteryStatus = model.SystemParameters["BatteryStatus"];
            IParameter paramBatteryLifetime = model.SystemParameters["BatteryLifeTime"];
            IParameter paramBatteryMaxCharge = model.SystemParameters["BatteryMaxCharge"];
            IParameter paramBatteryChargePercent = model.SystemParameters["BatteryChargePercent"];
            IParameter paramBatteryCalibrating = model.SystemParameters["BatteryCalibrating"];

            Power.SYSTEM_POWER_STATUS_EX2 powerStatus = new Power.SYSTEM_POWER_STATUS_EX2();
            int powerStatusLength = Marshal.SizeOf(typeof(Power.SYSTEM_POWER_STATUS_EX2));

            while (!endThreads)
            {
                Power.GetSystemPowerStatusEx2(ref powerStatus, powerStatusLength, 0);

                BatteryStatus xBatteryStatus = GetBatteryStatus(powerStatus.BatteryLifePercent, powerStatus.BatteryFlag,
                    powerStatus.ACLineStatus);

                int batteryMaxCharge = powerStatus.BatterymAHourConsumed;
                int batteryChargePercent = powerStatus.BatteryLifePercent;
                // BatteryLifeTime is taken as seconds and later shown as hours:minutes, e.g. 5430
                // s is 1:30:30 and is written as "01:30".
                TimeSpan batteryLifetime = new TimeSpan(0, 0, powerStatus.BatteryLifeTime);
                // Bit 0x10 of BatteryFlag is read as the calibrating flag.
                bool batteryCalibrating = (0x10 == (0x10 & powerStatus.BatteryFlag));

                // Lifetime is marked undefined while charging, and its value is refreshed only
                // when not charging.
                paramBatteryLifetime.Undefined = (BatteryStatus.Charging == xBatteryStatus);
                paramBatteryMaxCharge.Value = batteryMaxCharge;

                // A percentage of 255 is treated as unknown and marks the parameter undefined
                // instead of storing it.
                if (255 == powerStatus.BatteryLifePercent)
                {
                    paramBatteryChargePercent.Undefined = true;
                }
                else
                {
                    paramBatteryChargePercent.Undefined = false;
                    paramBatteryChargePercent.Value = batteryChargePercent;
                }

                paramBatteryCalibrating.Value = batteryCalibrating;
                paramBatteryStatus.Value = xBatteryStatus;

                if (BatteryStatus.Charging != xBatteryStatus)
                {
                    paramBatteryLifetime.Value = batteryLifetime.Hours.ToString("00") + ":" + batteryLifetime.Minutes.ToString("00");
                }

                // Skips the sleep when Dispose raised the flag during this pass.
                if (endThreads)
                {
                    return;
                }
                Thread.Sleep(pollingInterval);
            }
        }

        /// <summary>
        /// Waits without timeout. Each signal outside shutdown logs and requests an emergency
        /// power-off, then the thread waits again.
        /// </summary>
        private void BatteryLowVoltageThread()
        {
            while (!endThreads)
            {
                Synchronisation.WaitForSingleObject(batteryLowHandle, -1);
                if (!endThreads)
                {
                    Model.LogMessage("Low Battery Voltage notification received");
                    model.ModelEmergencyPowerOff();
                }
            }
        }

        /// <summary>
        /// Mains power or the charging flag take precedence over the percentage. Otherwise below 10
        /// is Critical, below 40 Low, below 70 High and the rest Full; e.g. 35% on battery gives
        /// Low and 70% gives Full.
        /// </summary>
        private BatteryStatus GetBatteryStatus(int batteryLifePercent, int batteryFlag, int ACLineStatus)
        {
            BatteryStatus xBatteryStatus;
            if ((Power.AC_LINE_ONLINE == ACLineStatus) ||
                (Power.BATTERY_FLAG_CHARGING == (batteryFlag & Power.BATTERY_FLAG_CHARGING)))
            {
                xBatteryStatus = BatteryStatus.Charging;
            }
            else if (batteryLifePercent < 10)
            {
                xBatteryStatus = BatteryStatus.Critical;
            }
            else if (batteryLifePercent < 40)
            {
                xBatteryStatus = BatteryStatus.Low;
            }
            else if (batteryLifePercent < 70)
            {
                xBatteryStatus = BatteryStatus.High;
            }
            else
            {
                xBatteryStatus = BatteryStatus.Full;
            }

            return xBatteryStatus;
        }
    }

    #endregion
}
