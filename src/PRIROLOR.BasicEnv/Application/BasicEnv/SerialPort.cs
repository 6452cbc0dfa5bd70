/*
 * Opens a serial port as a Win32 file handle, sets its line settings and timeouts, and offers
 * blocking byte reads and ASCII string writes on it. Port name, baud rate and handshake are stored
 * through the constructors or write-only properties, and Open reads them once to build the device
 * control block. Every read, write and Close call uses the one handle field. Close resets that
 * field to the invalid marker, so the object can be opened again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    
    public class SerialPort
    {
        /// <summary>
        /// When true, IsOpen reports true whatever the handle holds; only the bool constructor sets
        /// it.
        /// </summary>
        bool m_allwaysOpenOnNT;
        private IntPtr hPort = General.INVALID_HANDLE;
        string portName = "";
        int baudRate = 19200;
        /// <summary>
        /// ORed into the DCB bit fields in Open, so it carries flag bits rather than a count; the
        /// default 0 adds none.
        /// </summary>
        int handshake;

        public SerialPort(bool allwaysOpenOnNT)
        {
            m_allwaysOpenOnNT = allwaysOpenOnNT;
        }

        public SerialPort()
        {
           
        }

        public SerialPort(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        public string PortName
        {
            set
            {
                this.portName = value;
            }
        }
        public int BaudRate
        {
            set
            {
                this.baudRate = value;
            }
        }
        public int Handshake
        {
            set
            {
                this.handshake = value;
            }
        }

        /// <summary>
        /// Returns 0 when IsOpen holds after CreateFile, otherwise the error code taken right after
        /// CreateFile. Share mode 0 asks for exclusive access, so a second open of the same port
        /// name fails while this handle is held.
        /// </summary>
        public int Open()
        {
                hPort = File.CreateFile(portName, File.GENERIC_READ | File.GENERIC_WRITE, 0,
                                    null, File.OPEN_EXISTING,
                                    File.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                // Read at once, before later calls can overwrite the thread's last error.
                int err = Error.GetLastError();

                if (IsOpen)
                {
                    IO.WIN32_DCB dcb;
                    
                    IO.GetCommState(hPort, out dcb);
                    
                    dcb.dCBLength = Marshal.SizeOf(typeof(IO.WIN32_DCB));
                    dcb.baudRate = this.baudRate;
                    dcb.byteSize = 8;
                    dcb.parity = (int)IO.PARITY.NOPARITY;
                    // In the Win32 DCB, 0 encodes one stop bit, giving the 8-N-1 frame with the
                    // two lines above.
                    dcb.stopBits = 0;
                    dcb.fBitFields = 0;
                    // Bit 0 is the binary-mode flag. The handshake bits are then added, so a
                    // handshake of 0 leaves binary mode alone.
                    dcb.fBitFields |= 1;
                    dcb.fBitFields |= handshake;

                    dcb.xOnLimit = 1;
                    dcb.xOffLimit = 1;
                    // XOFF (0x13) and XON (0x11) are the standard ASCII flow-control characters.
                    dcb.xOffChar = 0x13;
                    dcb.xOnChar = 0x11;
                    dcb.errorChar = 0x20;
                    dcb.eofChar = 0x20;
                    dcb.evtChar = 0x20;

                    IO.SetCommState(hPort, ref dcb);

                    IO.WIN32_COMM_TIMEOUTS timeouts;

                    timeouts = new IO.WIN32_COMM_TIMEOUTS();
                    // With both multipliers at 0, each read or write call gives up after 1000 ms
                    // in total, whatever the byte count.
                    timeouts.ReadTotalTimeoutMultiplier = 0;
                    timeouts.ReadTotalTimeoutConstant = 1000; // Millisecond
                    timeouts.WriteTotalTimeoutMultiplier = 0;
                    timeouts.WriteTotalTimeoutConstant = 1000; // Millisecond

                    var result = IO.SetCommTimeouts(hPort, ref timeouts);

                    Kernel.NKDbgPrintfW(string.Format("SetCommTimeouts ({0}): {1}\r\n", portName, result));

                    // Reads the timeouts back so the log shows the values the driver kept.
                    if (IO.GetCommTimeouts(hPort, out timeouts))
                    {
                        Kernel.NKDbgPrintfW(string.Format("GetCommTimeouts ({0}): ReadIntervalTimeout {1}, ReadTotalTimeoutConstant {2}, ReadTotalTimeoutMultiplier {3}, WriteTotalTimeoutConstant {4}, WriteTotalTimeoutMultiplier {5}\r\n", portName, timeouts.ReadIntervalTimeout, timeouts.ReadTotalTimeoutConstant, timeouts.ReadTotalTimeoutMultiplier, timeouts.WriteTotalTimeoutConstant, timeouts.WriteTotalTimeoutMultiplier));
                    }

                    return 0;
                }
                else
                {
                    return err;
                }
        }

        public bool IsOpen
        {
            get
            {
                if (m_allwaysOpenOnNT)
                {
                    return true;
                }
                else
                {
                    return (hPort != General.INVALID_HANDLE);
                }
            }
        }

        public void Close()
        {
            if (this.IsOpen)
            {
                File.CloseHandle(hPort);
                hPort = General.INVALID_HANDLE;
            }
        }

        /// <summary>
        /// Asks for buffer.Length bytes and returns the count actually read, which can be fewer, or
        /// 0 after the 1000 ms timeout.
        /// </summary>
        public int ReadBytes(byte[] buffer)
        {
            int BytesRead;

            unsafe
            {
                // Pins the array so its address stays fixed during the native call.
                fixed (byte* bufferPtr = buffer)
                {
                    File.ReadFile(hPort, (IntPtr)bufferPtr, buffer.Length, out BytesRead, IntPtr.Zero);
                }
                int Err = Error.GetLastError();
            }
            return BytesRead;
        }

        public int WriteBytes(byte[] buffer, int bytesToWrite)
        {
            int BytesWritten;

            unsafe
            {
                fixed (byte* bufferPtr = buffer)
                {
                    File.WriteFile(hPort, (IntPtr)bufferPtr, bytesToWrite, out BytesWritten, IntPtr.Zero);
                }
                int Err = Error.GetLastError();
            }
            return BytesWritten;
        }

        public int WriteBytes(byte[] buffer)
        {
            return WriteBytes(buffer, buffer.Length);
        }

        public int Write(string stringData)
        {
            // Encoding.ASCII turns non-ASCII characters into '?', one byte per character, so the
            // returned count equals the string length when the write completes.
            return WriteBytes(Encoding.ASCII.GetBytes(stringData));
        }
        public int WriteLine(string stringData)
        {
            // CR LF is appended, so a 5-character string sends and counts 7 bytes.
            return WriteBytes(Encoding.ASCII.GetBytes(stringData + "\r\n"));
        }


    }
}
