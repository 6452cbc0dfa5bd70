/*
 * Opens the watchdog device once through a private constructor and exposes it as a single shared
 * IWatchdog instance. Kick and Disable each send a fixed control code to that handle through
 * DeviceIoControl and raise InvalidOperationException on failure. The finalizer disables the
 * watchdog and then closes the handle. The handle is shared by every caller of TheWatchdog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;


using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Tools;
using File = PRIROLOR.Platform.Utility.Win32.File;

namespace PRIROLOR.BasicEnv.Hardware
{
    /// <summary>
    /// Represents access to the watchdog device.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Scope = "member", Target = "PRIROLOR.BasicEnv.Hardware.Watchdog.#.cctor()",
        Justification = "This is a Singleton constructor. In the case of failure, it throws an exception to all the field accesses")]
    [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", Scope = "member", Target = "PRIROLOR.BasicEnv.Hardware.Watchdog.#.cctor()",
        Justification = "This is a Singleton constructor")]
    public sealed class Watchdog : IWatchdog
    {
        #region Public Members
        /// <summary>
        /// The singleton watchdog instance
        /// </summary>
        public static readonly IWatchdog TheWatchdog = new Watchdog();
        #endregion

        #region Public Interface
        /// <summary>
        /// Feed (Kick) the watchdog.
        /// </summary>
        public void Kick()
        {
            // Kick sends no input or output buffers, only the control code, to the driver.
            bool succeeded =
                File.DeviceIoControl(handle, IoctlKick, IntPtr.Zero, 0, IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
            if (!succeeded)
            {
                // The last Win32 error is read straight after the failed call, before other calls
                // can overwrite it, and formatted into the message.
                int errorCode = Error.GetLastError();
                string msg = Error.GetFormatMessage(errorCode);
                string text = "Watchdog: DeviceIoControl(kick) failed, GetLastError() = \"" + msg + "\".";
                throw new InvalidOperationException(text);
            }
        }

        /// <summary>
        /// Disable the watchdog.
        /// <remarks>
        /// WARNING: This function should not normally be called by application software.
        /// </remarks>
        /// </summary>
        public void Disable()
        {
            // This mirrors Kick, but with the disable control code.
            bool succeeded =
                File.DeviceIoControl(handle, IoctlDisable, IntPtr.Zero, 0, IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
            if (!succeeded)
            {
                int errorCode = Error.GetLastError();
                string msg = Error.GetFormatMessage(errorCode);
                string text = "Watchdog: DeviceIoControl(disable) failed, GetLastError() = \"" + msg + "\".";
                throw new InvalidOperationException(text);
            }
        }
        #endregion

        #region Construction and destruction

        /// <summary>
        /// Runs once, from the static field initializer. If opening fails, the IOException escapes
        /// the type initializer, so every later access to TheWatchdog throws
        /// TypeInitializationException.
        /// </summary>
        private Watchdog()
        {
            IoctlKick = 0x01011FB8;
            IoctlDisable = 0x01011FBC;
            // "DOG1:" opens the watchdog device
            handle = File.CreateFile("DOG1:", GENERIC_WRITE, 0, null, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile signals failure with the invalid handle value, not an exception.
            if (handle == General.INVALID_HANDLE)
            {
                int errorCode = Error.GetLastError();
                string msg = Error.GetFormatMessage(errorCode);
                string text = "Watchdog: invalid handle returned when attempting to open device \"DOG1:\". GetLastError() = \"" + msg + "\".";
                throw new IOException(text);
            }
        }

        /// <summary>
        /// The watchdog is disabled while the handle is still open, and closed afterwards. The
        /// guard makes the whole body a no-op once the handle has been invalidated.
        /// </summary>
        ~Watchdog()
        {
            if (handle != General.INVALID_HANDLE)
            {
                // Every exception from Disable is swallowed and only traced, because an exception
                // escaping a finalizer would end the process.
                try
                {
                    Disable();
                }
                catch (Exception e) { if (Debug.TraceWarning) Debug.Trace("WatchdogDevice: Finalizer, Disable() threw an exception. Message = \"" + e.Message + "\"."); }
                catch { if (Debug.TraceWarning) Debug.Trace("WatchdogDevice: Finalizer, Disable() threw a non-CLS compliant exception."); }
                finally
                {
                    // Inside finally, so the handle is closed even when Disable threw. Resetting
                    // it to INVALID_HANDLE stops a later pass from closing it again.
                    int closeHandleRet = Handles.CloseHandle(handle);
                    handle = General.INVALID_HANDLE;
                    // CloseHandle returns 0 (zero) on error.
                    if (closeHandleRet == 0)
                        if (Debug.TraceWarning)
                        {
                            // The error is fetched and formatted only when warning tracing is on.
                            int errorCode = Error.GetLastError();
                            string msg = Error.GetFormatMessage(errorCode);
                            string text = "WatchdogDevice: CloseHandle() failed. GetLastError() = \"" + msg + "\".";
                            Debug.Trace(text);
                        }
                }
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Win32 CreateFile arguments: write access, and OPEN_EXISTING fails when the device is
        /// absent instead of creating it. Share mode 0 requests exclusive access.
        /// </summary>
        private const int GENERIC_WRITE = 0x40000000;
        private const int OPEN_EXISTING = 3;

        // NOTE: IA-64 on 64bit Windows needs 64bit pointers, so we need to use the IntPtr type.
        private IntPtr handle;

        /// <summary>
        /// These are assigned only in the constructor and never changed afterwards.
        /// </summary>
        private readonly int IoctlKick;
        private readonly int IoctlDisable;
        #endregion
    }
}
