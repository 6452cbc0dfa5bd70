/*
 * Declares P/Invoke bindings to the serial-port configuration functions in CoreDll.dll, along with
 * the flag values, enums and structures they exchange. The Get calls fill a WIN32_DCB or
 * WIN32_COMM_TIMEOUTS through an out parameter. The Set calls send a ref copy back to the port
 * handle. All four return false on failure, and the Win32 error code is then available from
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
    // Library for interoperutility with Win32 I/O
    // API functions, which allows managing serial ports

    public class IO
    {

        #region "Constants"
        // DCB constants

        // DCB.Flags
        public const int MODE_BINARY = 0x0001;
        /// <summary>
        /// These flags are ORed into WIN32_DCB.fBitFields, for example MODE_BINARY |
        /// RTS_CONTROL_ENABLE gives 0x1001.
        /// </summary>
        public const int PARITY_CHECKING = 0x0002;
        public const int CTS_OUT_HANDSHAKE = 0x0004;
        public const int DSR_OUT_HANDSHAKE = 0x0008;
        /// <summary>
        /// DTR control is a two-bit field (0x0030), so DTR_CONTROL_DISABLE being zero means
        /// clearing those bits rather than ORing anything in.
        /// </summary>
        public const int DTR_CONTROL_DISABLE = 0x0000;
        public const int DTR_CONTROL_ENABLE = 0x0010;
        public const int DTR_CONTROL_HANDSHAKE = 0x0020;
        public const int DSR_SENSITIVITY = 0x0040;
        public const int TX_CONTINUE_ON_XOFF = 0x0080;
        public const int OUTPUT_XON_XOFF_ENABLE = 0x0100;
        public const int INPUT_XON_XOFF_ENABLE = 0x0200;
        public const int ERROR_CHAR_ENABLE = 0x0400;
        public const int NULL_ENABLE = 0x0800;
        /// <summary>
        /// RTS control is also a two-bit field, 0x3000; RTS_CONTROL_TOGGLE sets both bits, so the
        /// field must be cleared before a new mode is ORed in.
        /// </summary>
        public const int RTS_CONTROL_DISABLE = 0x0000;
        public const int RTS_CONTROL_ENABLE = 0x1000;
        public const int RTS_CONTROL_HANDSHAKE = 0x2000;
        public const int RTS_CONTROL_TOGGLE = 0x3000;
        public const int ABORT_ON_ERROR = 0x4000;

        // Baud rates
        public enum BAUD_RATES
        {
            /// <summary>
            /// Values equal the bits-per-second rate and are cast to int for WIN32_DCB.baudRate.
            /// </summary>
            CBR_110 = 110,
            CBR_300 = 300,
            CBR_600 = 600,
            CBR_1200 = 1200,
            CBR_2400 = 2400,
            CBR_4800 = 4800,
            CBR_9600 = 9600,
            CBR_14400 = 14400,
            CBR_19200 = 19200,
            CBR_38400 = 38400,
            CBR_56000 = 56000,
            CBR_57600 = 57600,
            CBR_115200 = 115200,
            CBR_128000 = 128000,
            CBR_256000 = 256000,
        }

        // Parity constants
        public enum PARITY
        {
            NOPARITY = 0,
            ODDPARITY = 1,
            EVENPARITY = 2,
            MARKPARITY = 3,
            SPACEPARITY = 4,
        }

        // StopBits constants
        public enum STOPBITS
        {
            /// <summary>
            /// These are codes, not counts: ONE5STOPBITS means 1.5 stop bits, and the value is cast
            /// to byte for WIN32_DCB.stopBits.
            /// </summary>
            ONESTOPBIT = 0,
            ONE5STOPBITS = 1,
            TWOSTOPBITS = 2
        }
        #endregion

        #region "Structures"
        /// <summary>
        /// Times are in milliseconds; a read's total limit is multiplier × bytes + constant, so 10,
        /// 100 and 50 bytes gives 600 ms.
        /// </summary>
        public struct WIN32_COMM_TIMEOUTS
        {
            public int ReadIntervalTimeout;
            public int ReadTotalTimeoutMultiplier;
            public int ReadTotalTimeoutConstant;
            public int WriteTotalTimeoutMultiplier;
            public int WriteTotalTimeoutConstant;
        }


        /// <summary>
        /// Field order and sizes must match the native DCB exactly, since the struct is marshalled
        /// field by field in sequence.
        /// </summary>
        public struct WIN32_DCB
        {
            /// <summary>
            /// Win32 expects this to hold the structure's size in bytes.
            /// </summary>
            public int dCBLength;
            public int baudRate;
            public int fBitFields;
            public short wReserved;
            public short xOnLimit;
            public short xOffLimit;
            public byte byteSize;
            public byte parity;
            public byte stopBits;
            public byte xOnChar;
            public byte xOffChar;
            public byte errorChar;
            public byte eofChar;
            public byte evtChar;
            public short wReserved1;
        }
        #endregion

        #region "Declarations"
        /// <summary>
        /// Passing by ref marshals the caller's struct to the native call.
        /// </summary>
        [DllImport("CoreDll.dll", SetLastError = true)]
        public static extern bool SetCommState(
            IntPtr hPort,
            ref WIN32_DCB lpDCB);

        [DllImport("CoreDll.dll", SetLastError = true)]
        public static extern bool GetCommState(
            IntPtr hPort,
            out WIN32_DCB lpDCB);

        [DllImport("CoreDll.dll", SetLastError = true)]
        public static extern bool SetCommTimeouts(
            IntPtr hPort,
            ref WIN32_COMM_TIMEOUTS lpCommTimeouts);

        [DllImport("CoreDll.dll", SetLastError = true)]
        public static extern bool GetCommTimeouts(
            IntPtr hPort,
            out WIN32_COMM_TIMEOUTS lpCommTimeouts);

        #endregion

    }
}
