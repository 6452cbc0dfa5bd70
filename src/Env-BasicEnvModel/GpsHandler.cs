/*
 * Frames NMEA sentences from a serial byte stream and turns the newest GPGGA, PGRME and GPRMC
 * sentences into position, UTC time, error estimates and fix status. SerialPortHandler reads raw
 * bytes and feeds each one to PutStateMachine, which collects bytes from '$' to a line feed and
 * stores the latest text of each of the three types. ParseGpsData or ParseGpsDataSimple later
 * checks the checksums and parses those stored strings into fields that the properties expose.
 * Both the storing and the parsing sides take criticalSection around the shared sentence strings.
 * After more than 20 seconds without data, SerialPortHandler power-cycles USB and clears all
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;
using System.Threading;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class GpsHandler
    {
        /// <summary>
        /// Framer states. Start throws bytes away until a '$' arrives. SearchingLF appends bytes
        /// until a line feed arrives or buffer is full.
        /// </summary>
        private enum BufferStates
        {
            Start,
            SearchingLF
        }
        /// <summary>
        /// Reasons handed to ResetGpgga, ResetPgrme and ResetGprmc when a parse step gives up.
        /// </summary>
        private enum ErrorCode
        {
            NoError,
            Reset,
            SentenceLength,
            GpggaTime,
            GpggaLatitude,
            GpggaLongitude,
            GpggaNorthSouth,
            GpggaEastWest,
            GpggaGpsQuality,
            GpggaNoSatellites,
            GprmcPositionStatus,
            Exception,
            CheckSum
        }
        /// <summary>
        /// Holds one sentence, from '$' through the line feed. A sentence that does not fit in its
        /// 100 bytes is dropped.
        /// </summary>
        private byte[] buffer = new byte[100];
        /// <summary>
        /// Target of each SerialPort.ReadBytes call. Only the first bytesRead entries are fed to
        /// the framer.
        /// </summary>
        private byte[] inBuffer = new byte[1000];
        private PRIROLOR.BasicEnv.Hardware.IUtilityBoard utilityBoard;
        /// <summary>
        /// Kept across reads, so a sentence split over several serial chunks is still put together.
        /// </summary>
        private BufferStates bufferState;
        /// <summary>
        /// Next write position in buffer, which is also the count of bytes gathered so far for the
        /// current sentence.
        /// </summary>
        private int bufferIndex;
        /// <summary>
        /// Newest complete, still unparsed sentence of each type. PutStateMachine stores it and the
        /// Parse methods consume it; null means nothing new has arrived.
        /// </summary>
        private string gpggaBuffer;
        private string pgrmeBuffer;
        private string gprmcBuffer;
        /// <summary>
        /// Shared between the receive path in PutStateMachine and ParseGpsData /
        /// ParseGpsDataSimple, which both read and replace the three sentence strings.
        /// </summary>
        private CriticalSection criticalSection = new CriticalSection();
        // GPGGA data
        private bool gpggaValidData;
        private int gpggaUtcHour;
        private int gpggaUtcMin;
        private float gpggaUtcSec;
        /// <summary>
        /// Latitude and longitude are kept unsigned, in the degrees-and-minutes form that
        /// ToDecimalDegrees expects. The hemisphere characters supply the sign in the properties.
        /// </summary>
        private double gpggaLatitude;
        private char gpggaNorthSouth;
        private double gpggaLongitude;
        private char gpggaEastWest;
        private int gpggaGpsQuality;
        private int gpggaNoSatellites;
        private double gpggaHorizontalDilution;
        private double gpggaAltitude;
        private double gpggaGeoidalHeight;
        private double gpggaDifferentialAge;
        private int gpggaDifferentialReferenceID;
        // PGRME data
        private bool pgrmeValidData;
        /// <summary>
        /// Set to 999.9 when the PGRME field is empty or after a reset.
        /// </summary>
        private double pgrmeHorizontalPositionError;
        private double pgrmeVerticalPositionError;
        private double pgrmePositionError;
        private bool gprmcValidData;
        // GPRMC data
        private char gprmcPositionStatus;
        // statistics
        private int dataCount;
        private int dataValidCount;
        /// <summary>
        /// Set true whenever bytes arrive and false after a USB power cycle. It is volatile, so
        /// reads through Running are not cached.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Number of USB power cycles so far. It appears only in the trace message.
        /// </summary>
        private int resetCount;
        /// <summary>
        /// Environment.TickCount, in milliseconds, of the last read that returned data. The silence
        /// timeout is measured from this value.
        /// </summary>
        private int lastReceivedTimeTickCount;

        /// <summary>
        /// Starts with the framer in Start, not running, and all parsed values cleared.
        /// utilityBoard is kept for the USB power cycle in SerialPortHandler.
        /// </summary>
        [CLSCompliant(false)]
        public GpsHandler(PRIROLOR.BasicEnv.Hardware.IUtilityBoard utilityBoard)
        {
            this.utilityBoard = utilityBoard;
            this.bufferState = BufferStates.Start;
            this.running = false;
            this.resetCount = 0;
            this.lastReceivedTimeTickCount = 0;
            ResetAll();
        }

        /// <summary>
        /// Sets every GPGGA value to zero or blank, drops any pending GPGGA sentence and marks the
        /// GPGGA data invalid.
        /// </summary>
        private void ResetGpgga(ErrorCode errorCode)
        {
            // time measurement
            this.gpggaValidData = false;
            gpggaUtcHour = 0;
            gpggaUtcMin = 0;
            gpggaUtcSec = 0f;
            // latitude
            gpggaLatitude = 0.0;
            gpggaNorthSouth = ' ';
            // longitude
            gpggaLongitude = 0.0;
            gpggaEastWest = ' ';
            // gps quality
            gpggaGpsQuality = 0;
            gpggaNoSatellites = 0;
            gpggaHorizontalDilution = 0.0;
            gpggaAltitude = 0.0;
            gpggaGeoidalHeight = 0.0;
            gpggaDifferentialAge = 0.0;
            gpggaDifferentialReferenceID = 0;
            // buffer
            gpggaBuffer = null;
        }

        /// <summary>
        /// Marks PGRME data invalid, sets all three errors to 999.9 and discards the pending
        /// sentence.
        /// </summary>
        private void ResetPgrme(ErrorCode errorCode)
        {
            this.pgrmeValidData = false;
            this.pgrmeHorizontalPositionError = 999.9f;
            this.pgrmeVerticalPositionError = 999.9f;
            this.pgrmePositionError = 999.9f;
            this.pgrmeBuffer = null;
        }

        /// <summary>
        /// Marks GPRMC data invalid, blanks the status and discards the pending sentence.
        /// </summary>
        private void ResetGprmc(ErrorCode errorCode)
        {
            this.gprmcValidData = false;
            this.gprmcPositionStatus = ' ';
            this.gprmcBuffer = null;
        }

        /// <summary>
        /// Clears every parsed value and pending sentence. The statistics counters, running flag
        /// and framer state stay as they are.
        /// </summary>
        public void ResetAll()
        {
            ResetGpgga(ErrorCode.NoError);
            ResetPgrme(ErrorCode.NoError);
            ResetGprmc(ErrorCode.NoError);
        }

        /// <summary>
        /// Called with the GPS serial port. It reads what is available, records when data last
        /// arrived, may power-cycle a silent receiver, and then passes each byte read to
        /// PutStateMachine in order.
        /// </summary>
        [CLSCompliant(false)]
        public void SerialPortHandler(SerialPort serialPort)
        {
            int bytesRead = serialPort.ReadBytes(inBuffer);
            // Any data refreshes the timestamp and sets running, which arms the silence check
            // below.
            if (bytesRead > 0)
            {
                this.lastReceivedTimeTickCount = Environment.TickCount;
                this.running = true;
            }
            else if (running)
            {
                // Tested only while running, and only when the current tick count is above the
                // stored one.
                if (Environment.TickCount > lastReceivedTimeTickCount)
                {   // overflow
                    // The threshold is 20000 ms of silence. Example: last data at tick 100000 and
                    // now 120001 gives 20001 > 20000, so the power cycle runs.
                    if ((Environment.TickCount - lastReceivedTimeTickCount) > 20000)
                    {   // reset SiRecord because it seems to ignore the gps data
                        resetCount++;
                        DebugPrint.Trace("GpsHandler calling SetUsbPower. Count " + resetCount.ToString(), true);
                        utilityBoard.SetUsbPower(false);
                        // Blocks the calling thread for 5 seconds while USB power is off.
                        Thread.Sleep(5000);
                        utilityBoard.SetUsbPower(true);
                        ResetAll();
                        // Clearing running stops further power cycles until bytes arrive and set
                        // it again.
                        running = false;
                    }
                }
            }
            // Runs zero times when nothing was read.
            for (int index = 0; index < bytesRead; ++index)
            {
                PutStateMachine(inBuffer[index]);
            }
        }

        /// <summary>
        /// Builds sentences one byte at a time. A '$' seen during SearchingLF is stored as ordinary
        /// data and does not start a new sentence.
        /// </summary>
        private void PutStateMachine(byte inByte)
        {
            switch (this.bufferState)
            {
                case BufferStates.Start:
                    // Each byte handled in Start resets the index, so junk between sentences is
                    // discarded.
                    bufferIndex = 0;
                    if (inByte == '$')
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
                    // The stored sentence keeps its '$', any carriage return and the line feed,
                    // because the checksum check and trimming in the parsers count on them.
                    if (inByte == (byte)0x0A)
                    {   // end of sentence found
                        buffer[bufferIndex++] = inByte;
                        // There must be '$' plus five type characters before bytes 1 to 5 are read
                        // as the type. For example "$GPGGA,..." gives "GPGGA".
                        if (bufferIndex >= 6)
                        {
                            try
                            {
                                // Taken around the store because the Parse methods read and clear
                                // these strings under the same criticalSection.
                                this.criticalSection.Enter();
                                // check sentence type
                                string message = Encoding.ASCII.GetString(this.buffer, 1, 5);
                                // Only the three known types are kept, each one overwriting any
                                // earlier unparsed sentence of its type. Every other type is
                                // dropped.
                                switch (message)
                                {
                                    case "GPGGA":
                                        // store gpgga buffer
                                        this.gpggaBuffer = Encoding.ASCII.GetString(this.buffer, 0, bufferIndex);
                                        break;
                                    case "PGRME":
                                        // store pgrme buffer
                                        this.pgrmeBuffer = Encoding.ASCII.GetString(this.buffer, 0, bufferIndex);
                                        break;
                                    case "GPRMC":
                                        // store gprmc buffer
                                        this.gprmcBuffer = Encoding.ASCII.GetString(this.buffer, 0, bufferIndex);
                                        break;
                                }
                            }
                            finally
                            {
                                this.criticalSection.Leave();
                            }
                        }
                        // now start again to search if a new sentence starts
                        bufferState = BufferStates.Start;
                    }
                    else
                    {
                        buffer[bufferIndex++] = inByte;
                        // Reaching 100 bytes without a line feed abandons the sentence, and the
                        // next byte is handled in Start.
                        if (bufferIndex >= this.buffer.Length)
                        {   // buffer overflow, no valid sentence
                            bufferState = BufferStates.Start;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks and parses the pending GPGGA sentence into the gpgga fields and returns
        /// gpggaValidData. With no pending sentence or a bad checksum it returns early, leaving the
        /// earlier values and validity as they were. An empty required field (time through
        /// satellite count) resets all GPGGA data and returns false, and any exception does the
        /// same through the catch.
        /// </summary>
        private bool ParseGpggaBuffer()
        {
            bool validData = false;
            ErrorCode errorCode = ErrorCode.NoError;

            try
            {
                // check null buffer
                if (this.gpggaBuffer == null)
                {
                    return this.gpggaValidData;
                }
                // check checksum
                if (!CheckSum(this.gpggaBuffer))
                {
                    return this.gpggaValidData;
                }
                // remove parts of message
                this.gpggaBuffer = this.gpggaBuffer.Substring(7);
                this.gpggaBuffer = this.gpggaBuffer.Remove(this.gpggaBuffer.IndexOf('*'), 5);
                // split buffer into parts
                char[] seperators = new char[] { ',' };
                string[] parts = this.gpggaBuffer.Split(seperators);
                // A GPGGA body has 14 fields: time, latitude, N/S, longitude, E/W, quality,
                // satellites, dilution, altitude, unit, geoidal height, unit, DGPS age and station
                // ID.
                if (parts.Length != 14)
                {
                    ResetGpgga(ErrorCode.SentenceLength);
                    return this.gpggaValidData;
                }
                // utc time
                if (parts[0].Length > 0)
                {
                    // Reads hhmmss using only the two whole-second digits, so "123519.50" gives
                    // 12, 35 and 19.
                    gpggaUtcHour = int.Parse(parts[0].Substring(0, 2));
                    gpggaUtcMin = int.Parse(parts[0].Substring(2, 2));
                    gpggaUtcSec = float.Parse(parts[0].Substring(4, 2), CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaUtcHour = 0;
                    gpggaUtcMin = 0;
                    gpggaUtcSec = 0f;
                    ResetGpgga(ErrorCode.GpggaTime);
                    return this.gpggaValidData;
                }
                // latitude
                if (parts[1].Length > 0)
                {
                    gpggaLatitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaLatitude = 0.0;
                    ResetGpgga(ErrorCode.GpggaLatitude);
                    return this.gpggaValidData;
                }
                // north / south
                if (parts[2].Length > 0)
                {
                    gpggaNorthSouth = parts[2][0];
                }
                else
                {
                    gpggaNorthSouth = ' ';
                    ResetGpgga(ErrorCode.GpggaNorthSouth);
                    return this.gpggaValidData;
                }
                // longitude
                if (parts[3].Length > 0)
                {
                    gpggaLongitude = double.Parse(parts[3], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaLongitude = 0.0;
                    ResetGpgga(ErrorCode.GpggaLatitude);
                    return this.gpggaValidData;
                }
                // east / west
                if (parts[4].Length > 0)
                {
                    gpggaEastWest = parts[4][0];
                }
                else
                {
                    gpggaEastWest = ' ';
                    ResetGpgga(ErrorCode.GpggaEastWest);
                    return this.gpggaValidData;
                }
                // gps quality
                if (parts[5].Length > 0)
                {
                    gpggaGpsQuality = int.Parse(parts[5]);
                }
                else
                {
                    gpggaGpsQuality = 0;
                    ResetGpgga(ErrorCode.GpggaGpsQuality);
                    return this.gpggaValidData;
                }
                // number of satelites
                if (parts[6].Length > 0)
                {
                    gpggaNoSatellites = int.Parse(parts[6]);
                }
                else
                {
                    gpggaNoSatellites = 0;
                    ResetGpgga(ErrorCode.GpggaNoSatellites);
                    return this.gpggaValidData;
                }
                // horizontal dilution
                if (parts[7].Length > 0)
                {
                    // From here on, an empty field becomes 0.0 or 0 instead of failing. Fields 9
                    // and 11 hold unit letters and are never read.
                    gpggaHorizontalDilution = double.Parse(parts[7], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaHorizontalDilution = 0.0;
                }
                // altitude
                if (parts[8].Length > 0)
                {
                    gpggaAltitude = double.Parse(parts[8], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaAltitude = 0.0;
                }
                // altitude unit M
                // geoidal height
                if (parts[10].Length > 0)
                {
                    gpggaGeoidalHeight = double.Parse(parts[10], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaGeoidalHeight = 0.0;
                }
                // geoidal height unit M
                // time since last DGPS update
                if (parts[12].Length > 0)
                {
                    gpggaDifferentialAge = double.Parse(parts[12], CultureInfo.InvariantCulture);
                }
                else
                {
                    gpggaDifferentialAge = 0.0;
                }
                // differential reference station ID
                if (parts[13].Length > 0)
                {
                    gpggaDifferentialReferenceID = int.Parse(parts[13]);
                }
                else
                {
                    gpggaDifferentialReferenceID = 0;
                }
                // parse successful
                validData = true;
            }
            catch
            {
                // A non-numeric field, or a time shorter than six characters, throws and ends
                // here, which leads to a full GPGGA reset below.
                errorCode = ErrorCode.Exception;
                validData = false;
            }
            // Reached only when no early return ran, since a return inside try skips this block.
            this.gpggaValidData = validData;
            if (!validData)
            {
                ResetGpgga(errorCode);
            }
            return this.gpggaValidData;
        }

        /// <summary>
        /// Parses the pending PGRME sentence the same way: checksum, trim, then exactly six fields
        /// (horizontal error, unit, vertical error, unit, overall error, unit). An empty error
        /// field becomes 999.9 instead of failing, while a wrong field count or an exception resets
        /// PGRME and returns false.
        /// </summary>
        private bool ParsePgrmeBuffer()
        {
            bool validData = false;
            ErrorCode errorCode = ErrorCode.NoError;

            try
            {
                // check null buffer
                if (this.pgrmeBuffer == null)
                {
                    return this.pgrmeValidData;
                }
                // check checksum
                if (!CheckSum(this.pgrmeBuffer))
                {
                    return this.pgrmeValidData;
                }
                // remove parts of message
                this.pgrmeBuffer = this.pgrmeBuffer.Substring(7);
                this.pgrmeBuffer = this.pgrmeBuffer.Remove(this.pgrmeBuffer.IndexOf('*'), 5);
                // split buffer into parts
                char[] seperators = new char[] { ',' };
                string[] parts = this.pgrmeBuffer.Split(seperators);
                if (parts.Length != 6)
                {
                    ResetPgrme(ErrorCode.SentenceLength);
                    return this.pgrmeValidData;
                }
                // horizontal position error
                if (parts[0].Length > 0)
                {
                    this.pgrmeHorizontalPositionError = double.Parse(parts[0], CultureInfo.InvariantCulture);
                }
                else
                {
                    this.pgrmeHorizontalPositionError = 999.9f;
                }
                // vertical position error
                if (parts[2].Length > 0)
                {
                    this.pgrmeVerticalPositionError = double.Parse(parts[2], CultureInfo.InvariantCulture);
                }
                else
                {
                    this.pgrmeVerticalPositionError = 999.9f;
                }
                // position error
                if (parts[4].Length > 0)
                {
                    this.pgrmePositionError = double.Parse(parts[4], CultureInfo.InvariantCulture);
                }
                else
                {
                    this.pgrmePositionError = 999.9f;
                }
                // parse successful
                validData = true;
            }
            catch
            {
                errorCode = ErrorCode.Exception;
                validData = false;
            }
            this.pgrmeValidData = validData;
            if (!validData)
            {
                ResetPgrme(errorCode);
            }
            return this.pgrmeValidData;
        }

        /// <summary>
        /// Reads only the status field (index 1) of the pending GPRMC sentence and needs at least
        /// two fields. A 'V' status adds to dataCount and an 'A' adds to both counters. Any other
        /// character is stored and still counts as valid, but adds to neither counter.
        /// </summary>
        private bool ParseGprmcBuffer()
        {
            ErrorCode errorCode = ErrorCode.NoError;
            bool validData = false;

            try
            {
                // check null buffer
                if (this.gprmcBuffer == null)
                {
                    return this.gprmcValidData;
                }
                // check checksum
                if (!CheckSum(this.gprmcBuffer))
                {
                    return this.gprmcValidData;
                }
                // remove parts of message
                this.gprmcBuffer = this.gprmcBuffer.Substring(7);
                this.gprmcBuffer = this.gprmcBuffer.Remove(this.gprmcBuffer.IndexOf('*'), 5);
                // split buffer into parts
                char[] seperators = new char[] { ',' };
                string[] parts = this.gprmcBuffer.Split(seperators);
                if (parts.Length < 2)
                {
                    ResetGprmc(ErrorCode.SentenceLength);
                    return this.gprmcValidData;
                }
                // position status
                if (parts[1].Length > 0)
                {
                    this.gprmcPositionStatus = parts[1][0];
                    // for statistic purpose
                    // A = valid
                    // V = invalid
                    if (gprmcPositionStatus == 'V')
                    {
                        dataCount++;
                    }
                    else if (gprmcPositionStatus == 'A')
                    {
                        dataCount++;
                        dataValidCount++;
                    }
                }
                else
                {
                    gprmcPositionStatus = ' ';
                    ResetGprmc(ErrorCode.GprmcPositionStatus);
                    return this.gprmcValidData;
                }
                validData = true;
            }
            catch
            {
                errorCode = ErrorCode.Exception;
                validData = false;
            }
            this.gprmcValidData = validData;
            if (!validData)
            {
                ResetGprmc(errorCode);
            }
            return this.gprmcValidData;
        }

        /// <summary>
        /// XORs every character between '$' and '*' and compares the result with the two hex digits
        /// after '*'. The '*' must sit exactly five characters from the end (star, two digits, CR,
        /// LF). Example: "$AB*03\r\n" gives 0x41 ^ 0x42 = 0x03, a match. With no '*' it returns
        /// false, and non-hex digits throw, which the calling parsers catch.
        /// </summary>
        private bool CheckSum(string buffer)
        {
            bool validCheckSum = false;
            System.UInt32 calculatedChecksum;
            System.UInt32 decodedChecksum;

            int index = buffer.IndexOf("*");
            if ((index != -1) && ((buffer.Length - index) == 5))
            {
                calculatedChecksum = 0;
                for (int i = 1; i < index; i++)
                {
                    calculatedChecksum ^= buffer[i];
                }
                decodedChecksum = uint.Parse(buffer.Substring(index + 1, 2), NumberStyles.AllowHexSpecifier);
                validCheckSum = (decodedChecksum == calculatedChecksum);
            }
            return validCheckSum;
        }

        /// <summary>
        /// Parses GPGGA, then PGRME, then GPRMC under criticalSection and returns true only when
        /// all three succeed. Short-circuit evaluation means a failure skips the later parsers,
        /// whose sentences stay pending. On success the three strings are cleared, so a later call
        /// with no new sentences returns the stored validity and values.
        /// </summary>
        public bool ParseGpsData()
        {
            try
            {
                this.criticalSection.Enter();
                // only if all three messages are parsed successfull, the parse is successfull
                if (!ParseGpggaBuffer() || !ParsePgrmeBuffer() || !ParseGprmcBuffer())
                {
                    return false;
                }
                this.gpggaBuffer = null;
                this.pgrmeBuffer = null;
                this.gprmcBuffer = null;
                return true;
            }
            finally
            {
                this.criticalSection.Leave();
            }
        }

        /// <summary>
        /// Needs only GPGGA and GPRMC to succeed. PGRME is then parsed if present, but its result
        /// does not change the return value and its pending string is not cleared here.
        /// </summary>
        public bool ParseGpsDataSimple()
        {
            try
            {
                this.criticalSection.Enter();
                if (!ParseGpggaBuffer() || !ParseGprmcBuffer())
                {
                    return false;
                }
                this.gpggaBuffer = null;
                this.gprmcBuffer = null;
                // optional, not used
                ParsePgrmeBuffer();
                return true;
            }
            finally
            {
                this.criticalSection.Leave();
            }
        }

        #region Properties

        public bool GpggaValid
        {
            get { return this.gpggaValidData; }
        }

        public double Longitude
        {
            // 'E' keeps the value positive and any other character negates it. The result stays in
            // degrees-and-minutes form.
            get { return gpggaLongitude * ((gpggaEastWest == 'E') ? 1 : -1); }
        }

        public double LongitudeDecimalDegrees
        {
            get { return this.ToDecimalDegrees(this.Longitude); }
        }

        public double Latitude
        {
            get { return gpggaLatitude * ((gpggaNorthSouth == 'N') ? 1 : -1); }
        }

        public double LatitudeDecimalDegrees
        {
            get { return this.ToDecimalDegrees(this.Latitude); }
        }

        /// <summary>
        /// Converts ddmm.mmmm or dddmm.mmmm to decimal degrees on the magnitude, then restores the
        /// sign. Example: 4807.038 gives floor(48.07038) = 48 degrees plus 7.038 / 60 = 0.1173, so
        /// 48.1173; -4807.038 gives -48.1173.
        /// </summary>
        private double ToDecimalDegrees(double value)
        {
            double minutes = 0;
            double dividend = 0;
            double decimalDegrees = 0;

            double val = value;
            if (value < 0.0)
            {
                val = -value;
            }
            dividend = Math.Floor(val / 100);
            minutes = (val - dividend * 100) / 60;
            decimalDegrees = dividend + minutes;
            if (value < 0.0)
            {
                decimalDegrees = -decimalDegrees;
            }

            return decimalDegrees;
        }

        public double Altitude
        {
            get { return this.gpggaAltitude; }
        }

        public int GpsQuality
        {
            get { return this.gpggaGpsQuality; }
        }

        public int NoSatellites
        {
            get { return this.gpggaNoSatellites; }
        }

        public double PositionError
        {
            get { return this.pgrmePositionError; }
        }

        public TimeSpan TimeOfDay
        {
            // 10,000,000 is the number of TimeSpan ticks in a second. Example: 12, 35 and 19 give
            // 12:35:19, and after a reset the result is zero.
            get { return new TimeSpan(gpggaUtcHour * TimeSpan.TicksPerHour +
                gpggaUtcMin * TimeSpan.TicksPerMinute + (long)Math.Round(gpggaUtcSec * 10000000.0)); }
        }

        public char PositionStatus
        {
            get { return this.gprmcPositionStatus; }
        }

        /// <summary>
        /// Only ParseGprmcBuffer increments this. The setter lets callers reset the statistics.
        /// </summary>
        public int DataCount
        {
            get { return this.dataCount; }
            set { this.dataCount = value; }
        }

        public int DataValidCount
        {
            get { return dataValidCount; }
            set { this.dataValidCount = value; }
        }

        public bool Running
        {
            get { return running; }
        }
        
        #endregion

    }
}
