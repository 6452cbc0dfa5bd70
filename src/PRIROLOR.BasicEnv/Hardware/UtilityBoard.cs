/*
 * Wraps a native board library through P/Invoke, one static extern per operation, and forwards
 * each public method to its native counterpart together with the stored handle. Open must run
 * first: it obtains the handle from NMTUB_Open, then initialises the board with NMTUB_Init, and
 * isOpen becomes true only when both return 0. Close releases the handle and clears isOpen. The
 * other methods do not check isOpen, so calling them before a successful Open passes the default
 * handle 0. Native status codes are returned unchanged.
 */
namespace PRIROLOR.BasicEnv.Hardware {
    using System.Text;
    using System.Runtime.InteropServices;

    public class UtilityBoard : IUtilityBoard {
        /// <summary>
        /// The library is loaded by this name on the first extern call, and that call throws
        /// DllNotFoundException if it cannot be found.
        /// </summary>
        private const string dllName = "NmtUtilityBoard.dll";

        /// <summary>
        /// SetLastError on each import keeps the native last-error value readable through
        /// Marshal.GetLastWin32Error right after the call.
        /// </summary>
        [DllImport(dllName, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int NMTUB_Open(out int handle);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_Init(int handle);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_Close(int handle);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetMainsVoltage(int handle, out float voltage);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetDcVoltage(int handle, out float voltage);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetBatteryVoltage(int handle, out float voltage);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetTemperature(int handle, out float temperature);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetDoorOpenState(int handle, out bool open);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetHeatOnState(int handle, out bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetPowerOnState(int handle, out bool occurred);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetRS232Reset(int handle, bool reset);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetRS232Reset(int handle, out bool reset);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetGpsPower(int handle, bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetGpsPower(int handle, out bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetWSPower(int handle, bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetWSPower(int handle, out bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetModemPower(int handle, bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetModemPower(int handle, out bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetDebugLed(int handle, bool occurred);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetDebugLed(int handle, out bool occurred);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetWatchDog280Seconds(int handle, bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_GetWatchDog280Seconds(int handle, out bool on);

        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_SetWatchDogEnable(int handle, bool on);

        /// <summary>
        /// The final argument is a byte count, and ReadIdProm passes 1, so one byte moves at the
        /// given address.
        /// </summary>
        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_ReadIdProm(int handle, int addressInProm, out byte value, int dwDataLength);

        /// <summary>
        /// The byte goes by reference with a length, mirroring the read call, and WriteIdProm
        /// passes a length of 1.
        /// </summary>
        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_WriteIdProm(int handle, int addressInProm, out byte value, int dwDataLength);
        /// <summary>
        /// Reads a 16-bit value and takes no length argument.
        /// </summary>
        [DllImport(dllName, SetLastError = true)]
        private static extern int NMTUB_ReadConfigProm(int handle, int addressInProm, out short value);

        /// <summary>
        /// EntryPoint binds this managed name to the export NMTUB_GetErrorCodeString. Without a
        /// CharSet, the language string and buffer are marshalled as ANSI, the C# default.
        /// </summary>
        [DllImport(dllName, EntryPoint = "NMTUB_GetErrorCodeString", SetLastError = true)]
        private static extern int NMTUB_GetUnicodeErrorCodeString(string lpLanguage, int StatusCode, StringBuilder lpErrorMessageBuffer, int dwDataLength);

        /// <summary>
        /// Takes no handle and returns a bool, which is marshalled as a 4-byte Win32 BOOL by
        /// default.
        /// </summary>
        [DllImport(dllName, SetLastError = true)]
        private static extern bool NMTUB_SetUsbPower(bool on);

        /// <summary>
        /// Construction does not touch the hardware, and Open must be called before the board is
        /// used.
        /// </summary>
        public UtilityBoard() {
            isOpen = false;
        }

        /// <summary>
        /// Returns 0 without any native call.
        /// </summary>
        public int ReturnsInt() {
            return 0;
        }

        public bool IsOpen {
            get { return isOpen; }
        }

        public int Open() {
            int ret = NMTUB_Open(out handle);
            // Init runs only when the open call succeeded, and its status then replaces the open
            // status as the result.
            if (ret == 0) {
                ret = NMTUB_Init(handle);
            }

            // For example, if open returns 0 and init returns 5, Open returns 5 and isOpen stays
            // false.
            isOpen = ret == 0;
            return ret;
        }

        /// <summary>
        /// When not open, it returns 0 without calling the library, so a second Close is a no-op.
        /// </summary>
        public int Close() {
            int ret = 0;
            if (isOpen) {
                ret = NMTUB_Close(handle);
                // isOpen is cleared even when NMTUB_Close reports a nonzero status.
                isOpen = false;
            }
            return ret;
        }

        /// <summary>
        /// This getter and the ones below pass the stored handle straight through without checking
        /// isOpen.
        /// </summary>
        public int GetMainsVoltage(out float voltage) {
            return NMTUB_GetMainsVoltage(handle, out voltage);
        }

        public int GetDcVoltage(out float voltage) {
            return NMTUB_GetDcVoltage(handle, out voltage);
        }

        public int GetBatteryVoltage(out float voltage) {
            return NMTUB_GetBatteryVoltage(handle, out voltage);
        }

        public int GetTemperature(out float temperature) {
            return NMTUB_GetTemperature(handle, out temperature);
        }

        public int GetDoorOpenState(out bool open) {
            return NMTUB_GetDoorOpenState(handle, out open);
        }

        public int GetHeatOnState(out bool on) {
            return NMTUB_GetHeatOnState(handle, out on);
        }

        public int GetPowerOnState(out bool occurred) {
            return NMTUB_GetPowerOnState(handle, out occurred);
        }

        public int SetRs232Reset(bool reset) {
            return NMTUB_SetRS232Reset(handle, reset);
        }

        public int GetRs232Reset(out bool reset) {
            return NMTUB_GetRS232Reset(handle, out reset);
        }

        public int SetGpsPower(bool on) {
            return NMTUB_SetGpsPower(handle, on);
        }

        public int GetGpsPower(out bool on) {
            return NMTUB_GetGpsPower(handle, out on);
        }

        public int SetWsPower(bool on) {
            return NMTUB_SetWSPower(handle, on);
        }

        public int GetWsPower(out bool on) {
            return NMTUB_GetWSPower(handle, out on);
        }

        public int SetModemPower(bool on) {
            return NMTUB_SetModemPower(handle, on);
        }

        public int GetModemPower(out bool on) {
            return NMTUB_GetModemPower(handle, out on);
        }

        /// <summary>
        /// The LED methods map to the native debug-LED calls.
        /// </summary>
        public int SetLedPower(bool on) {
            return NMTUB_SetDebugLed(handle, on);
        }

        public int GetLedPower(out bool on) {
            return NMTUB_GetDebugLed(handle, out on);
        }

        public int SetWatchDog280Seconds(bool on) {
            return NMTUB_SetWatchDog280Seconds(handle, on);
        }

        public int GetWatchDog280Seconds(out bool on) {
            return NMTUB_GetWatchDog280Seconds(handle, out on);
        }

        public int SetWatchDogEnable(bool on) {
            return NMTUB_SetWatchDogEnable(handle, on);
        }

        /// <summary>
        /// Needs no handle, so it works regardless of Open. It returns the native bool rather than
        /// a status code.
        /// </summary>
        public bool SetUsbPower(bool on) {
            return NMTUB_SetUsbPower(on);
        }

        public int ReadIdProm(int addressInProm, out byte value) {
            return NMTUB_ReadIdProm(handle, addressInProm, out value, 1);
        }

        public int WriteIdProm(int addressInProm, byte value) {
            // The byte is passed by reference to the native write with a length of 1.
            return NMTUB_WriteIdProm(handle, addressInProm, out value, 1);
        }

        public int ReadConfigProm(int addressInProm, out short value) {
            return NMTUB_ReadConfigProm(handle, addressInProm, out value);
        }

        /// <summary>
        /// Native text is capped by a 100-character buffer, then appended to the
        /// caller's buffer, so existing content is kept.
        /// </summary>
        public int GetUnicodeErrorCodeString(string lpLanguage, int StatusCode, StringBuilder lpErrorMessageBuffer) {
            StringBuilder str = new StringBuilder(100);
            int ret = NMTUB_GetUnicodeErrorCodeString(lpLanguage, StatusCode, str, str.Capacity);
            // The text is appended whatever status the native call reports.
            lpErrorMessageBuffer.Append(str.ToString());
            return ret;
        }

        private string ToUnicode(string s) {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; ++i) {
                char c = s[i];
                // The remainder modulo 256 keeps the low byte.
                char c1 = (char)((uint)c % 256);
                // Division by 256 keeps the high byte, which is 0 for characters below 256.
                char c2 = (char)((uint)c / 256);

                sb.Append(c1);
                sb.Append(c2);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Set by NMTUB_Open and passed to every call that takes a handle; it stays 0 until Open
        /// runs.
        /// </summary>
        private int handle;
        /// <summary>
        /// True only between a successful Open and the next Close; it controls whether Close calls
        /// the library.
        /// </summary>
        private bool isOpen;
    }
}
