/*
 * Receives lines from a weather sensor unit over a serial port, keeps the latest line of each of
 * five kinds, and turns them into numeric readings on request. SerialPortHandler feeds each
 * received byte to PutStateMachine. The state machine recognises the prefixes 0r1, 0r2, 0r3, 0r5
 * and 0xU, collects bytes up to a line feed and stores the line in its slot under the critical
 * section. Each ParseWeatherData method takes the same section, checks the three checksum
 * characters before CR LF, splits the fields into readings, then clears the slot so each line is
 * parsed once. SerialPortHandler also power-cycles the USB supply through the utility board after
 * 20 s of silence, and re-sends the sensor setup once data returns.
 */
using System;
using System.Text;
using PRIROLOR.BasicEnv.Hardware;

using PRIROLOR.Platform.Utility;
using DebugPrint = PRIROLOR.BasicEnv.DebugTraces.DebugPrint;
using System.Threading;
using System.Globalization;
using PRIROLOR.BasicEnv.DebugTraces;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class WeatherHandler
    {
        private IUtilityBoard utilityBoard;
        private CriticalSection criticalSection = new CriticalSection();

        private BufferStates bufferState;
        private int bufferIndex;
        /// <summary>
        /// Assembly buffer for one line; a line that reaches 100 bytes without a line feed is
        /// dropped.
        /// </summary>
        private byte[] buffer = new byte[100];
        /// <summary>
        /// Filled by SerialPort.ReadBytes on each SerialPortHandler call; only the first count
        /// bytes of a call are valid.
        /// </summary>
        private byte[] inBuffer = new byte[1000];

        /// <summary>
        /// Latest complete raw line of each kind, including prefix, checksum and CR LF, or null
        /// when none is waiting. PutStateMachine overwrites these, so only the newest line between
        /// two parses is kept.
        /// </summary>
        private string r1Buffer;
        private string r2Buffer;
        private string r3Buffer;
        private string r5Buffer;
        private string xUBuffer;

        /// <summary>
        /// Each ValidData flag tells whether the last parse of that kind succeeded. It stays set
        /// with no new line and is cleared only when a new line fails or ResetAll runs.
        /// </summary>
        private bool r1ValidData;
        private float r1WindDirection;
        /// <summary>
        /// -1 marks wind speed as unknown, the same value ResetR1 restores.
        /// </summary>
        private float r1WindSpeed = -1;

        private bool r2ValidData;
        private float r2Temperature;
        private float r2Humidity;
        private float r2Pressure;

        private bool r3ValidData;
        private float r3RainGauge;

        private bool r5ValidData = false;
        private float r5InternalTemperature;
        private float r5ExternalPower;

        private bool xUValidData;
        private string xUTypeNumber;

        /// <summary>
        /// running is true once data has arrived and false again after a power cycle. resetted is
        /// true only between a power cycle and the next received data.
        /// </summary>
        private bool running;
        private int resetCount;
        private bool resetted;
        /// <summary>
        /// Environment.TickCount of the last read that returned bytes.
        /// </summary>
        private int lastReceivedTimeTickCount;

        /// <summary>
        /// One entry per byte value, built once by CreateCrcTable in the constructor.
        /// </summary>
        private ushort[] crcTable;

        /// <summary>
        /// A line must begin with 0, then either r followed by 1, 2, 3 or 5, or x followed by U,
        /// then any bytes up to a line feed.
        /// </summary>
        private enum BufferStates
        {
            Start,
            SearchingRX,
            SearchingU,
            SearchingIndex,
            SearchingLF
        }

        /// <summary>
        /// Passed to the Reset methods to name why a group of readings was dropped; each Reset
        /// method clears the same fields whatever code it gets.
        /// </summary>
        private enum ErrorCode
        {
            NoError,
            Reset,
            SentenceLength,
            Exception,
            R1WindDirection,
            R1WindSpeed,
            R2Temperature,
            R2Humidity,
            R2Pressure,
            R3RainGauge,
            R5InternalTemperature,
            R5ExternalPower,
            XUTypeNumber,
            CRCError
        }

        [CLSCompliant(false)]
        public WeatherHandler(IUtilityBoard utilityBoard)
        {
            this.utilityBoard = utilityBoard;
            bufferState = BufferStates.Start;
            running = false;
            resetCount = 0;
            resetted = false;
            crcTable = new ushort[256];
            CreateCrcTable();
        }

        /// <summary>
        /// Builds the lookup table for a right-shifting 16-bit CRC. For each byte value, the eight
        /// low bits are shifted out one at a time. Whenever the low bit of value XOR temp is 1, the
        /// shifted value is XORed with 0xA001, so entry 0 is always 0.
        /// </summary>
        private void CreateCrcTable()
        {
            ushort value;
            ushort temp;

            for (ushort i = 0; i < crcTable.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ 0xA001);
                    }
                    else
                    {
                        value = (ushort)(value >> 1);
                    }
                    temp = (ushort)(temp >> 1);
                }
                crcTable[i] = value;
            }
        }

        /// <summary>
        /// Replaces the last five characters of a line with freshly computed checksum characters
        /// and CR LF, so the input must already end in five characters to be replaced.
        /// </summary>
        private string SetCrc(string buffer)
        {
            CrcCalc(buffer, out char ch0, out char ch1, out char ch2);
            return buffer.Substring(0, buffer.Length - 5) + ch0 + ch1 + ch2 + "\r\n";
        }

        /// <summary>
        /// Runs the table-driven CRC, starting from 0, over every character except the last five
        /// (three checksum characters and CR LF). The table index is the low byte of crc XOR the
        /// character. The 16-bit result is split into 4, 6 and 6 bits, and each part is ORed with
        /// 0x40 to give a printable character. Example: crc 0x1234 gives 0x41 'A', 0x48 'H' and
        /// 0x74 't'.
        /// </summary>
        private void CrcCalc(string buffer, out char ch0, out char ch1, out char ch2)
        {
            char[] bufchr = buffer.Substring(0, buffer.Length - 5).ToCharArray();

            ushort crc = 0;

            for (int i = 0; i < bufchr.Length; ++i)
            {
                byte tableIndex = (byte)(crc ^ bufchr[i]);
                crc = (ushort)((crc >> 8) ^ crcTable[tableIndex]);
            }
            ch0 = (char)(0x40 | (crc >> 12));
            ch1 = (char)(0x40 | ((crc >> 6) & 0x3F));
            ch2 = (char)(0x40 | (crc & 0x3F));
        }

        /// <summary>
        /// Compares the three characters just before CR LF with the computed ones. A string shorter
        /// than five characters makes Substring throw, which the parse methods catch before
        /// clearing that reading.
        /// </summary>
        private bool CrcCheck(string buffer)
        {
            char[] crc = buffer.Substring(buffer.Length - 5, 3).ToCharArray();
            CrcCalc(buffer, out char ch0, out char ch1, out char ch2);
            return (crc[0] == ch0 && crc[1] == ch1 && crc[2] == ch2);
        }
        
        /// <summary>
        /// Each Reset method sets one group back to not valid and drops any waiting raw line. Wind
        /// speed returns to -1, the other numbers to 0 and the type number to an empty string.
        /// </summary>
        private void ResetR1(ErrorCode errorCode)
        {
            r1ValidData = false;
            r1WindDirection = 0.0f;
            r1WindSpeed = -1.0f;
            r1Buffer = null;
        }

        private void ResetR2(ErrorCode errorCode)
        {
            r2ValidData = false;
            r2Temperature = 0.0f;
            r2Humidity = 0.0f;
            r2Pressure = 0.0f;
            r2Buffer = null;
        }

        private void ResetR3(ErrorCode errorCode)
        {
            r3ValidData = false;
            r3RainGauge = 0.0f;
            r3Buffer = null;
        }

        private void ResetR5(ErrorCode errorCode)
        {
            r5ValidData = false;
            r5InternalTemperature = 0.0f;
            r5ExternalPower = 0.0f;
            r5Buffer = null;
        }

        private void ResetXU(ErrorCode errorCode)
        {
            xUValidData = false;
            xUTypeNumber = "";
            xUBuffer = null;
        }
        
        /// <summary>
        /// Used after a USB power cycle so that no reading from before the outage stays marked
        /// valid.
        /// </summary>
        public void ResetAll()
        {
            ResetR1(ErrorCode.Reset);
            ResetR2(ErrorCode.Reset);
            ResetR3(ErrorCode.Reset);
            ResetR5(ErrorCode.Reset);
            ResetXU(ErrorCode.Reset);
        }

        /// <summary>
        /// Sends 13 configuration commands in a fixed order with a 100 ms pause after each, so the
        /// call blocks for about 1.3 s. 0XZ is sent first and again last, with the settings for
        /// each sensor group in between.
        /// </summary>
        [CLSCompliant(false)]
        public void SetupWeather(SerialPort serialPort)
        {
            // Enable R1
            serialPort.WriteLine("0XZ"); Thread.Sleep(100);                     //  sensor sleep
            serialPort.WriteLine("0XU,M=p"); Thread.Sleep(100);                 //  set polling mode (specifically used when polling).
            serialPort.WriteLine("0SU,R=1010000000000000"); Thread.Sleep(100);  //  parameter response flags for the wind sensor
            serialPort.WriteLine("0SU,I=1,S=Y,H=Y"); Thread.Sleep(100);         //  one new measurement per second. Permit units m/s and km/h (m/s needed)

            // Enable R2
            serialPort.WriteLine("0WU,R=0100100000000000"); Thread.Sleep(100);  //  parameter response fags for the weather sensor
            serialPort.WriteLine("0WU,I=1,A=1,U=M,D=0,N=W"); Thread.Sleep(100); //  one new measurement per second. Enable pressure avarage (lasts over 1 minute), metric units, dewpoint sent, atmospheric pressure as the reference

            // Enable R5
            serialPort.WriteLine("0TU,R=1101000000000000"); Thread.Sleep(100);  // parameter response flags for the temperature sensor
            serialPort.WriteLine("0TU,I=1,P=H,T=C"); Thread.Sleep(100);         // one new measurement per second, unit of power HP and unit of temperature Celsius

            // Enable R3
            serialPort.WriteLine("0RU,R=1000000000000000"); Thread.Sleep(100);  //  parameter response fags for the weather sensor
            serialPort.WriteLine("0RU,I=60,U=M,S=M,M=T,Z=A"); Thread.Sleep(100);//  60 seconds measurement interval, units mm/h, resolution in 0.1mm

            // Monitor XU
            serialPort.WriteLine("0XU"); Thread.Sleep(100);

            // Start all sensors measuring             
            serialPort.WriteLine("0XU,M=a"); Thread.Sleep(100);                 // enable automatic sending of XU messages at 1 second interval
            serialPort.WriteLine("0XZ"); Thread.Sleep(100);                     // measuring start
            DebugPrint.Trace("Weather setup completed", false);
        }

        [CLSCompliant(false)]
        public void SerialPortHandler(SerialPort serialPort)
        {
            // ReadBytes returns how many bytes were placed in inBuffer; zero means nothing arrived
            // since the last call.
            int count = serialPort.ReadBytes(inBuffer);

            if (count > 0)
            {
                // Setup is re-sent only on the first data after a power cycle, before those bytes
                // are parsed. At start-up resetted is false, so this method does not configure the
                // unit.
                if (!running && resetted)
                {                    
                    SetupWeather(serialPort);
                }
                lastReceivedTimeTickCount = Environment.TickCount;
                resetted = false;
                running = true;
            }
            else
            {
                // The timeout needs TickCount to be above the last receive time, so after
                // TickCount wraps to negative values the check waits until it passes that time
                // again. Example: a last receive at 1000 and a current tick of 21001 gives 20001
                // ms, over 20000, so the USB supply is switched off for 5 s and back on, blocking
                // the caller meanwhile.
                if (running && Environment.TickCount > lastReceivedTimeTickCount && (Environment.TickCount - lastReceivedTimeTickCount) > 20000)
                {
                    resetCount++;
                    DebugPrint.Trace(String.Format("WeatherHandler calling SetUsbPower. Count " + resetCount.ToString()), true);
                    this.utilityBoard.SetUsbPower(false);
                    Thread.Sleep(5000);
                    this.utilityBoard.SetUsbPower(true);
                    // Readings are cleared and running is dropped, so the silence is not counted
                    // again until new data arrives; resetted then triggers SetupWeather.
                    ResetAll();
                    running = false;
                    resetted = true;
                }
            }

            // All received bytes pass through the state machine whichever branch ran above. A line
            // may span several calls, because the state and bufferIndex persist between them.
            for (int i = 0; i < count; ++i)
            {
                PutStateMachine(inBuffer[i]);
            }
        }

        private void PutStateMachine(byte inByte)
        {
            switch (bufferState)
            {
                // bufferIndex restarts here, so a line begins only at a 0. A byte that breaks a
                // prefix in a later state is not re-examined as a new start.
                case BufferStates.Start:
                    bufferIndex = 0;
                    if (inByte == (byte)'0')
                    {
                        buffer[bufferIndex++] = inByte;
                        bufferState = BufferStates.SearchingRX;
                    }
                    else
                    {
                        bufferState = BufferStates.Start;
                    }
                    break;

                case BufferStates.SearchingRX:
                    if (inByte == (byte)'r')
                    {
                        buffer[bufferIndex++] = inByte;
                        bufferState = BufferStates.SearchingIndex;
                    }
                    else if (inByte == (byte)'x')
                    {
                        buffer[bufferIndex++] = inByte;
                        bufferState = BufferStates.SearchingU;
                    }
                    else
                    {
                        bufferState = BufferStates.Start;
                    }
                    break;

                case BufferStates.SearchingU:
                    if (inByte == (byte)'U')
                    {
                        buffer[bufferIndex++] = inByte;
                        bufferState = BufferStates.SearchingLF;                        
                    }
                    else
                    {
                        bufferState = BufferStates.Start;
                    }
                    break;

                case BufferStates.SearchingIndex:
                    if (inByte == (byte)'1' || inByte == (byte)'2' || inByte == (byte)'3' || inByte == (byte)'5')
                    {
                        buffer[bufferIndex++] = inByte;
                        bufferState = BufferStates.SearchingLF;
                    }
                    else
                    {
                        bufferState = BufferStates.Start;
                    }
                    break;

                case BufferStates.SearchingLF:
                    // The line feed is stored too, so a stored line ends in the CR LF that the
                    // checksum code skips.
                    if (inByte == (byte)'\n')
                    {
                        buffer[bufferIndex++] = inByte;
                        // The first three bytes select the slot. A 0xU line is kept only if
                        // splitting on commas and equals signs gives 25 pieces; ParseXUBuffer sees
                        // 24 once the prefix is removed.
                        if (bufferIndex >= 4)
                        {
                            try
                            {
                                criticalSection.Enter();
                                String rXStr = System.Text.Encoding.ASCII.GetString(buffer, 0, 3);
                                switch (rXStr)
                                {
                                    case "0r1":
                                        r1Buffer = System.Text.Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                                        break;

                                    case "0r2":
                                        r2Buffer = System.Text.Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                                        break;

                                    case "0r3":
                                        r3Buffer = System.Text.Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                                        break;

                                    case "0r5":
                                        r5Buffer = System.Text.Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                                        break;

                                    case "0xU":
                                        String line = System.Text.Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                                        char[] separator = { ',', '=' };
                                        String[] strSplit = line.Split(separator);
                                        if (strSplit.Length == 25)
                                        {                 
                                            xUBuffer = line;
                                        }
                                        break;
                                }
                            }
                            finally
                            {
                                criticalSection.Leave();
                            }
                        }
                        bufferState = BufferStates.Start;
                    }
                    else
                    {
                        buffer[bufferIndex++] = inByte;
                        // Bytes are stored until the buffer is full. At 100 the partial line is
                        // dropped and the next byte is checked as a line start, so a line feed is
                        // always written below index 100.
                        if (bufferIndex >= buffer.Length)
                            bufferState = BufferStates.Start;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the previous flag when no new line is waiting. Otherwise it checks the CRC,
        /// strips the first four characters and the five-character tail, and needs exactly four
        /// pieces. The last character of each value is dropped before parsing with the invariant
        /// culture. Example: 0r1,a=123D,b=4.5M plus checksum and CR LF gives pieces a, 123D, b and
        /// 4.5M, so direction is 123 and speed is 4.5. Any failure, including an exception, clears
        /// all R1 readings.
        /// </summary>
        private bool ParseR1Buffer()
        {
            bool ok = false;
            ErrorCode errorCode = ErrorCode.NoError;
            try
            {
                if (r1Buffer == null)
                {
                    return r1ValidData;
                }

                if (!CrcCheck(r1Buffer))
                {
                    ResetR1(ErrorCode.CRCError);
                    return r1ValidData;
                }

                r1Buffer = r1Buffer.Substring(4);
                r1Buffer = r1Buffer.Substring(0, r1Buffer.Length - 5);

                char[] separator = { ',', '=' };
                String[] strSplit = r1Buffer.Split(separator);

                if (strSplit.Length != 4)
                {
                    ResetR1(ErrorCode.SentenceLength);
                    return r1ValidData;
                }

                // The do/while(false) lets break leave at the first empty value with errorCode
                // set; ok becomes true only when every field has parsed.
                do
                {
                    if (strSplit[1].Length > 0)
                    {
                        r1WindDirection = float.Parse(strSplit[1].Substring(0, (strSplit[1].Length - 1)), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        r1WindDirection = 0.0f;
                        errorCode = ErrorCode.R1WindDirection;
                        break;
                    }

                    if (strSplit[3].Length > 0)
                    {
                        r1WindSpeed = float.Parse(strSplit[3].Substring(0, (strSplit[3].Length - 1)), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        r1WindSpeed = -1.0f;
                        errorCode = ErrorCode.R1WindSpeed;
                        break;
                    }
                    ok = true;
                }
                while (false);

            }
            catch
            {
                ok = false;
                errorCode = ErrorCode.Exception;
            }
            r1ValidData = ok;
            if (!ok)
            {
                ResetR1(errorCode);
            }
            return r1ValidData;
        }

        /// <summary>
        /// Same steps as ParseR1Buffer with six pieces. Temperature, humidity and pressure are the
        /// values at pieces 1, 3 and 5, each with its last character dropped.
        /// </summary>
        private bool ParseR2Buffer()
        {
            ErrorCode errorCode = ErrorCode.NoError;
            bool ok = false;
            try
            {
                if (r2Buffer == null)
                {
                    return r2ValidData;
                }

                if (!CrcCheck(r2Buffer))
                {
                    ResetR2(ErrorCode.CRCError);
                    return r2ValidData;
                }

                r2Buffer = r2Buffer.Substring(4);
                r2Buffer = r2Buffer.Substring(0, r2Buffer.Length - 5);

                char[] separator = { ',', '=' };
                String[] strSplit = r2Buffer.Split(separator);

                if (strSplit.Length != 6)
                {
                    ResetR2(ErrorCode.SentenceLength);
                    return r2ValidData;
                }

                do
                {
                    if (strSplit[1].Length > 0)
                    {
                        r2Temperature = float.Parse(strSplit[1].Substring(0, strSplit[1].Length - 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        r2Temperature = 0.0f;
                        errorCode = ErrorCode.R2Temperature;
                        break;
                    }

                    if (strSplit[3].Length > 0)
                    {
                        r2Humidity = float.Parse(strSplit[3].Substring(0, strSplit[3].Length - 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        errorCode = ErrorCode.R2Humidity;
                        r2Humidity = 0.0f;
                        break;
                    }

                    // Pressure is accepted only when its value ends in H; any other ending clears
                    // all R2 readings.
                    if (strSplit[5].Length > 0 && strSplit[5].EndsWith("H"))
                    {
                        r2Pressure = float.Parse(strSplit[5].Substring(0, strSplit[5].Length - 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        errorCode = ErrorCode.R2Pressure;
                        r2Pressure = 0.0f;
                        break;
                    }
                    ok = true;
                }
                while (false);

            }
            catch
            {
                ok = false;
                errorCode = ErrorCode.Exception;
            }
            r2ValidData = ok;
            if (!ok)
            {
                ResetR2(errorCode);
            }
            return r2ValidData;
        }

        /// <summary>
        /// Same steps for a line holding a single name=value pair. The rain value at piece 1 loses
        /// its last character before parsing.
        /// </summary>
        private bool ParseR3Buffer()
        {
            ErrorCode errorCode = ErrorCode.NoError;
            bool ok = false;

            try
            {
                if (r3Buffer == null)
                {
                    return r3ValidData;
                }

                if (!CrcCheck(r3Buffer))
                {
                    ResetR3(ErrorCode.CRCError);
                    return r3ValidData;
                }

                r3Buffer = r3Buffer.Substring(4);
                r3Buffer = r3Buffer.Substring(0, r3Buffer.Length - 5);

                 char[] separator = { ',', '=' };
                String[] strSplit = r3Buffer.Split(separator);

                if(strSplit.Length != 2)
                {
                    ResetR3(ErrorCode.SentenceLength);
                    return r3ValidData;
                }

                if (strSplit[1].Length > 0)
                {
                    r3RainGauge = float.Parse(strSplit[1].Substring(0, strSplit[1].Length - 1), CultureInfo.InvariantCulture);
                }
                else
                {
                    r3RainGauge = 0.0f;
                    errorCode = ErrorCode.R3RainGauge;
                }
                ok = true;

            }
            catch
            {
                ok = false;
                errorCode = ErrorCode.Exception;
            }
            r3ValidData = ok;
            if (!ok)
            {
                ResetR3(errorCode);
            }
            return r3ValidData;
        }

        /// <summary>
        /// Same steps as ParseR1Buffer, with internal temperature at piece 1 and external power at
        /// piece 3.
        /// </summary>
        private bool ParseR5Buffer()
        {
            ErrorCode errorCode = ErrorCode.NoError;
            bool ok = false;

            try
            {
                if (r5Buffer == null)
                {
                    return r5ValidData;
                }

                if (!CrcCheck(r5Buffer))
                {
                    ResetR5(ErrorCode.CRCError);
                    return r5ValidData;
                }

                r5Buffer = r5Buffer.Substring(4);
                r5Buffer = r5Buffer.Substring(0, r5Buffer.Length - 5);

                char[] separator = { ',', '=' };
                String[] strSplit = r5Buffer.Split(separator);

                if (strSplit.Length != 4)
                {
                    ResetR5(ErrorCode.SentenceLength);
                    return r5ValidData;
                }

                do
                {
                    if (strSplit[1].Length > 0)
                    {
                        r5InternalTemperature = float.Parse(strSplit[1].Substring(0, strSplit[1].Length - 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        r5InternalTemperature = 0.0f;
                        errorCode = ErrorCode.R5InternalTemperature;
                        break;
                    }

                    if (strSplit[3].Length > 0)
                    {
                        r5ExternalPower = float.Parse(strSplit[3].Substring(0, strSplit[3].Length - 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        r5ExternalPower = 0.0f;
                        errorCode = ErrorCode.R5ExternalPower;
                        break;
                    }
                    ok = true;
                }
                while (false);

            }
            catch
            {
                ok = false;
                errorCode = ErrorCode.Exception;
            }
            r5ValidData = ok;
            if (!ok)
            {
                ResetR5(errorCode);
            }
            return r5ValidData;
        }

        /// <summary>
        /// Needs 24 pieces after the prefix and tail are removed. Piece 21 is kept unchanged as the
        /// type number, without dropping its last character.
        /// </summary>
        private bool ParseXUBuffer()
        {
            ErrorCode errorCode = ErrorCode.NoError;
            bool ok = false;

            try
            {
                if (xUBuffer == null)
                {
                    return xUValidData;
                }

                if (!CrcCheck(xUBuffer))
                {
                    ResetXU(ErrorCode.CRCError);
                    return xUValidData;
                }

                xUBuffer = xUBuffer.Substring(4);
                xUBuffer = xUBuffer.Substring(0, xUBuffer.Length - 5);

                char[] separator = { ',', '=' };
                String[] strSplit = xUBuffer.Split(separator);
             
                if (strSplit.Length != 24)
                {
                    ResetXU(ErrorCode.SentenceLength);
                    return xUValidData;
                }

                do
                {
                    if (strSplit[21].Length > 0)
                    {
                        xUTypeNumber = strSplit[21];
                    }
                    else
                    {
                        xUTypeNumber = "";
                        errorCode = ErrorCode.XUTypeNumber;
                        break;
                    }
                    ok = true;
                }
                while (false);
            }
            catch
            {
                errorCode = ErrorCode.Exception;
                ok = false;
            }
            xUValidData = ok;
            if (!ok)
            {
                ResetXU(errorCode);
            }
            return xUValidData;
        }

        /// <summary>
        /// Holds the critical section so the state machine cannot replace r1Buffer during the
        /// parse. On success the raw line is cleared, and later calls return true from the kept
        /// flag until a new line arrives and fails. Every failure path has already cleared the line
        /// through ResetR1.
        /// </summary>
        public bool ParseWeatherDataR1()
        {
            try
            {
                criticalSection.Enter();
                if (!ParseR1Buffer())
                {
                    return false;
                }
                r1Buffer = null;
                return true;
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        public bool ParseWeatherDataR2()
        {
            try
            {
                criticalSection.Enter();
                if (!ParseR2Buffer())
                {
                    return false;
                }
                r2Buffer = null;
                return true;
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        public bool ParseWeatherDataR3()
        {
            try
            {
                criticalSection.Enter();
                if (!ParseR3Buffer())
                {
                    return false;
                }
                r3Buffer = null;
                return true;
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        public bool ParseWeatherDataR5()
        {
            try
            {
                criticalSection.Enter();
                if (!ParseR5Buffer())
                {
                    return false;
                }
                r5Buffer = null;
                return true;
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        public bool ParseWeatherDataXU()
        {
            try
            {
                criticalSection.Enter();
                if (!ParseXUBuffer())
                {
                    return false;
                }
                xUBuffer = null;
                return true;
            }
            finally
            {
                criticalSection.Leave();
            }
        }

        /// <summary>
        /// The properties read the fields without the critical section and reflect the last parse,
        /// not lines still waiting.
        /// </summary>
        public float WindSpeed
        {
            get { return r1WindSpeed; }
        }

        public float WindDirection
        {
            get { return r1WindDirection; }
        }

        public bool R1ValidData
        {
            get { return r1ValidData; }
        }

        public float Temperature
        {
            get { return r2Temperature; }
        }

        public float Humidity
        {
            get { return r2Humidity; }
        }

        public float Pressure
        {
            get { return r2Pressure; }
        }

        public bool R2ValidData
        {
            get { return r2ValidData; }
        }

        public float RainGauge
        {
            get { return r3RainGauge; }
        }

        public bool R3ValidData
        {
            get { return r3ValidData; }
        }

        public float InternalTemperature
        {
            get { return r5InternalTemperature; }
        }

        public float ExternalPower
        {
            get { return r5ExternalPower; }
        }

        public bool R5ValidData
        {
            get { return r5ValidData; }
        }

        public string TypeNumber
        {
            get { return xUTypeNumber; }
        }

        /// <summary>
        /// False from construction until the first data arrives, and again after each power cycle
        /// until data returns.
        /// </summary>
        public bool Running
        {
            get { return running; }
        }
    }
}
