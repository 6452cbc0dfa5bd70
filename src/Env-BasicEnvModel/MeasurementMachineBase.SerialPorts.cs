/*
 * Probes, opens and re-routes the serial links to a GPS receiver and a weather station,
 * periodically toggles the watchdog of a utility board, and implements a set of
 * IMeasurementMachine members, many of them empty virtual hooks. InitializeSerialPorts probes
 * candidate ports and opens the two links, then starts four threads: two poll their open port
 * every 200 ms and pass it to a handler, one re-arms the board watchdog, and one waits on driver
 * events and reopens or closes ports in response. The port objects serialPortGps and
 * serialPortWeather are shared by these threads. The detect thread changes their port name and
 * baud rate in place, and the polling threads see the result through IsOpen. The remaining members
 * read and write model parameters, some under the Enter/Leave lock, and start or stop a trigger
 * input thread.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv {

    using System;
    using PRIROLOR.BasicEnv.DataDescriptors;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
    using PRIROLOR.Platform.Utility.Win32;
    using Microsoft.Win32;
    using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable {

        #region Class-internal members

        /// <summary>
        /// Probes a port for GPS traffic by opening a private SerialPort at 4800 baud, reading at
        /// most two chunks, and looking for "$G" or "$P", the sentence starts used by NMEA 0183
        /// receivers. Returns true only when one appears. A failure to open, or any exception,
        /// gives false. On the normal path the probe closes its own port, so OpenGps can open the
        /// shared serialPortGps on the same device afterwards.
        /// </summary>
        public bool CheckForGPSConnectedToSerialPort(string portName)
        {
            try
            {
                SerialPort serialPort = new SerialPort(portName, 4800);
                serialPort.Open();
                if (!serialPort.IsOpen)
                {
                    DebugPrint.Trace("CheckForGPSConnectedToSerialPort could not open " + portName);
                    return false;
                }
                else
                {
                    bool ret = false;
                    DebugPrint.Trace("CheckForGPSConnectedToSerialPort now checks " + portName);
                    bool end = false;
                    int loopVar = 0;
                    byte[] buffer = new byte[256];
                    string totalBytesRead = "";

                    // At most two reads are made, each followed by a 100 ms pause. The loop stops
                    // after the first round if a marker has already been seen.
                    while (!end && loopVar < 2)
                    {
                        int bytesRead = serialPort.ReadBytes(buffer);
                        // Only the bytesRead bytes just received are decoded, so bytes left in the
                        // buffer from an earlier round never enter the text. Bytes above 127
                        // decode as '?'.
                        string bytesToString = System.Text.Encoding.ASCII.GetString(buffer, 0, bytesRead);
                        DebugPrint.Trace("CheckForGPSConnectedToSerialPort read: " + bytesToString);
                        // Text is accumulated across rounds, so a marker split between two reads
                        // is still found. For example, "$" at the end of the first chunk and "G"
                        // at the start of the second still match.
                        totalBytesRead = totalBytesRead + bytesToString;
                        Thread.Sleep(100);
                        loopVar++;

                        if (totalBytesRead.Contains("$G") || totalBytesRead.Contains("$P"))
                        {
                            DebugPrint.Trace("CheckForGPSConnectedToSerialPort found " + portName + " in use for GPS");
                            end = true;
                            ret = true;
                        }
                    }
                    serialPort.Close();
                    DebugPrint.Trace("CheckForGPSConnectedToSerialPort now exits");
                    return ret;
                }
            }
            catch (Exception exception)
            {
                DebugPrint.Trace("CheckForGPSConnectedToSerialPort threw exception: " + exception.Message);
            }
            return false;
        }


        /// <summary>
        /// Same probe as the GPS one, but at 19200 baud with a 2048-byte buffer. It accepts the
        /// port when any of three fixed weather station markers appears in the accumulated text.
        /// </summary>
        public bool CheckForWSConnectedToSerialPort(string portName)
        {
            try
            {
                SerialPort serialPort = new SerialPort(portName, 19200);
                serialPort.Open();
                if (!serialPort.IsOpen)
                {
                    DebugPrint.Trace("CheckForWSConnectedToSerialPort could not open " + portName);
                    return false;
                }
                else
                {
                    bool ret = false;
                    DebugPrint.Trace("CheckForWSConnectedToSerialPort now checks " + portName);
                    bool end = false;
                    int loopVar = 0;
                    byte[] buffer = new byte[2048];
                    string totalBytesRead = "";

                    while (!end && loopVar < 2)
                    {
                        int bytesRead = serialPort.ReadBytes(buffer);
                        string bytesToString = System.Text.Encoding.ASCII.GetString(buffer, 0, bytesRead);
                        DebugPrint.Trace("CheckForWSConnectedToSerialPort read: " + bytesToString);
                        totalBytesRead = totalBytesRead + bytesToString;
                        Thread.Sleep(100);
                        loopVar++;

                        // Start-up Env-1567
                        if (totalBytesRead.Contains("0tX,Start-up@I\\") || totalBytesRead.Contains("0r1") || totalBytesRead.Contains("0r5"))
                        {
                            DebugPrint.Trace("CheckForWSConnectedToSerialPort found " + portName + " in use for Weather Station");
                            end = true;
                            ret = true;
                        }
                    }
                    serialPort.Close();
                    DebugPrint.Trace("CheckForWSConnectedToSerialPort now exits");
                    return ret;
                }
            }
            catch (Exception exception)
            {
                DebugPrint.Trace("CheckForWSConnectedToSerialPort threw exception: " + exception.Message);
            }
            return false;
        }

        #endregion

        #region Serial port handling

        /// <summary>
        /// Creates the board, both handlers and GpsData before any port or thread, because the
        /// threads started below use them at once. Each link has a first-choice port and a
        /// fallback. If OpenGps on COM4: leaves serialPortGps closed, a new SerialPort for SER1:
        /// replaces it, and weather falls back from SER2: to SER0: the same way. The polling
        /// threads are started even when both tries fail, because they skip a closed port and the
        /// detect thread may open it later.
        /// </summary>
        protected void InitializeSerialPorts()
        {
            utilityBoard = UtilityBoardFactory.CreateUtilityBoard();
            gpsHandler = new GpsHandler(utilityBoard);
            weatherHandler = new WeatherHandler(utilityBoard);
            gpsData = new GpsData(gpsHandler);

            // The serial port connected to the Utility board is expected on both Sammy and ED-2D
            serialPortGps = new SerialPort("COM4:", 4800);
            // OpenGps opens serialPortGps only when the probe saw GPS text. A port that exists but
            // carries no GPS data therefore also leaves it closed and triggers the fallback.
            OpenGps("COM4:");
            if (!serialPortGps.IsOpen)
            {
                // Fall back to using SER1: for GPS if the Utility board is not plugged in (Env-192)
                serialPortGps = new SerialPort("SER1:", 4800);
                OpenGps("SER1:");
            }
            // The running flag is set before Start, so the loop condition already holds when the
            // thread first runs.
            this.serialPortGpsThreadRunning = true;
            serialPortGpsThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(SerialPortGpsThread);
            serialPortGpsThread.Name = "Serial Port GPS";
            serialPortGpsThread.Start();

            // The serial port connected to the Utility board is expected on both Sammy and ED-2D
            serialPortWeather = new SerialPort("SER2:", 19200);
            this.OpenWeather("SER2:");
            if (!serialPortWeather.IsOpen)
            {
                // Fall back to using SER0: for the weather station if the Utility board is not plugged in (Env-192)
                serialPortWeather = new SerialPort("SER0:", 19200);
                this.OpenWeather("SER0:");
            }
            this.serialPortWeatherThreadRunning = true;
            serialPortWeatherThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(SerialPortWeatherThread);
            serialPortWeatherThread.Name = "Serial Port weather";
            serialPortWeatherThread.Start();

            // Open utility board
            utilityBoard.Open();
            this.utilityBoardThreadRunning = true;
            utilityBoardThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(UtilityBoardThread);
            utilityBoardThread.Name = "Utility board";
            utilityBoardThread.Start();

            // Set threads for unplugged detection of utility board
            utilityBoardDetectThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(UtilityBoardDetectThread);
            utilityBoardDetectThread.Name = "Utility board detect";
            utilityBoardDetectThread.Start();
        }

        /// <summary>
        /// The shared port is opened only after a separate probe object has confirmed GPS text on
        /// that port. Once it is open, four configuration sentences are written, each passed
        /// through AddCheckSumToGpsSentence so the receiver gets a two-digit hex checksum after the
        /// '*'.
        /// </summary>
        private void OpenGps(string portName)
        {
            if (this.CheckForGPSConnectedToSerialPort(portName))
            {
                serialPortGps.Open();
                if (serialPortGps.IsOpen)
                {
                    // 2-rates, and only standard sentences
                    serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,,2*"));
                    // 1-rate, and standard sentences
                    serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,GPGGA,1*"));
                    serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,PGRME,1*"));
                    serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,GPRMC,1*"));
                }
            }
        }

        /// <summary>
        /// Resets the GPS handler before closing the port, so handler state from the old link is
        /// cleared first. Called by the detect thread before each port move and by the GPS thread
        /// when it stops.
        /// </summary>
        private void CloseGps()
        {
            gpsHandler.ResetAll();
            serialPortGps.Close();
        }

        /// <summary>
        /// Polls every 200 ms, calling the handler only while the shared port is open, so a port
        /// closed or moved by the detect thread is skipped until it is reopened. Clearing
        /// serialPortGpsThreadRunning ends the loop and closes the GPS link from this thread.
        /// </summary>
        private void SerialPortGpsThread()
        {
            while (this.serialPortGpsThreadRunning)
            {
                if (serialPortGps.IsOpen)
                {
                    gpsHandler.SerialPortHandler(serialPortGps);
                }

                Thread.Sleep(200);
            }

            this.CloseGps();
        }

        /// <summary>
        /// Return a copy of s including the checksum
        /// </summary>
        /// <param name="s">Sentence starting with $ and ending with *; the characters between them are included in the checksum calculation</param>
        /// <returns>The sentence followed by the checksum, as it should be sent to the device.</returns>
        private string AddCheckSumToGpsSentence(string s)
        {
            // XORs every character between the first and the last, then formats the result as two
            // uppercase hex digits. For "$AB*" the loop covers indices 1 and 2: 0x41 ^ 0x42 =
            // 0x03, giving "$AB*03". Strings shorter than three characters XOR nothing and get
            // "00" appended.
            byte check = 0;
            for (int loopVar = 1; loopVar < s.Length - 1; loopVar++)
            {
                // Each char is truncated to its low byte, which is exact for the ASCII text of
                // these sentences.
                check ^= (byte)s[loopVar];
            }
            return s + String.Format("{0:X2}", check);
        }

        /// <summary>
        /// Same probe-then-open pattern as OpenGps. Once the shared weather port is open, it is
        /// handed to the handler's SetupWeather.
        /// </summary>
        private void OpenWeather(string portName)
        {
            if (this.CheckForWSConnectedToSerialPort(portName))
            {
                serialPortWeather.Open();
                if (serialPortWeather.IsOpen)
                {
                    weatherHandler.SetupWeather(serialPortWeather);
                }
            }
        }

        /// <summary>
        /// Mirrors CloseGps for the weather link: handler reset first, then the port close.
        /// </summary>
        private void CloseWeather()
        {
            weatherHandler.ResetAll();
            serialPortWeather.Close();
        }

        /// <summary>
        /// Mirrors the GPS polling thread: polls the shared weather port every 200 ms while it is
        /// open, and calls CloseWeather once its running flag is cleared.
        /// </summary>
        private void SerialPortWeatherThread()
        {
            while (this.serialPortWeatherThreadRunning)
            {
                if (serialPortWeather.IsOpen)
                {
                    weatherHandler.SerialPortHandler(serialPortWeather);
                }

                Thread.Sleep(200);
            }

            this.CloseWeather();
        }

        /// <summary>
        /// Disables and then re-enables the board watchdog once every WarningPeriodMs while
        /// utilityBoardThreadRunning stays true. Nothing is closed when this loop ends.
        /// </summary>
        private void UtilityBoardThread()
        {
            while (this.utilityBoardThreadRunning)
            {
                utilityBoard.SetWatchDogEnable(false);
                utilityBoard.SetWatchDogEnable(true);
                Thread.Sleep(MeasurementMachineBase.WarningPeriodMs);
            }
        }

        /// <summary>
        /// Blocks on five events: a detected and a detached event for each of two converter kinds,
        /// shared by name with the driver, plus an unnamed event at index 4 whose signal ends the
        /// loop. CreateEvent with zero flags gives auto-reset events that start unsignalled, so
        /// each signal wakes the wait once. WaitForMultipleObjects with waitAll 0 and timeout -1
        /// (INFINITE) returns the index of the signalled handle, which picks one branch below.
        /// </summary>
        private void UtilityBoardDetectThread()
        {
            int res = 0;
            // The event used by device driver for detection and removal of RS-232 converter
            int waitRes;

            this.utilityBoardHandles[0] = Synchronisation.CreateEvent(null, 0, 0, "FTDI_RS232_CONVERTER_DETECTED_EVENT");
            this.utilityBoardHandles[1] = Synchronisation.CreateEvent(null, 0, 0, "FTDI_RS232_CONVERTER_DETACHED_EVENT");
            this.utilityBoardHandles[2] = Synchronisation.CreateEvent(null, 0, 0, "PL2303_RS232_CONVERTER_DETECTED_EVENT");
            this.utilityBoardHandles[3] = Synchronisation.CreateEvent(null, 0, 0, "PL2303_RS232_CONVERTER_DETACHED_EVENT");
            this.utilityBoardHandles[4] = Synchronisation.CreateEvent(null, 0, 0, null);
            while (true)
            {
                DebugPrint.Trace("Wait for multiple objects GPS and weather", false);
                // When several events are signalled at once, the lowest index is reported and only
                // that event is reset. A detach and an attach arriving together are therefore
                // handled in two loop rounds.
                waitRes = WaitForMultipleObjects(utilityBoardHandles.Length, utilityBoardHandles, 0, -1);
                DebugPrint.Trace("Event detected GPS and weather", false);
                // The pause happens before every branch, including the stop signal, so shutdown is
                // also delayed by WarningPeriodMs.
                Thread.Sleep(MeasurementMachineBase.WarningPeriodMs); // Wait for CE to re-enumerate
                // Index 0 means a converter of the first kind was attached. The board is opened if
                // needed. If it is open, GPS moves to SER1: and weather to SER2:; otherwise only
                // weather moves to SER0:. The existing port objects are retargeted by setting
                // PortName and BaudRate after Close, so the polling threads keep working on the
                // same references.
                if (waitRes == 0 /*WAIT_OBJECT_0*/) {
                    DebugPrint.Trace("WAIT_OBJECT_0", false);
                    if (!utilityBoard.IsOpen) {
                        res = utilityBoard.Open();
                    }
                    DebugPrint.Trace("Utility board open error code: " + res.ToString(), false);
                    if (utilityBoard.IsOpen) {
                        this.CloseGps();
                        serialPortGps.PortName = "SER1:";
                        serialPortGps.BaudRate = 4800;
                        this.OpenGps("SER1:");
                        this.CloseWeather();
                        serialPortWeather.PortName = "SER2:";
                        serialPortWeather.BaudRate = 19200;
                        this.OpenWeather("SER2:");
                    }
                    else {
                        this.CloseWeather();
                        serialPortWeather.PortName = "SER0:";
                        serialPortWeather.BaudRate = 19200;
                        this.OpenWeather("SER0:");
                    }
                }
                else if (waitRes == 1 /*WAIT_OBJECT_0 + 1*/) {
                    DebugPrint.Trace("WAIT_OBJECT_0 + 1", false);
                    if (utilityBoard.IsOpen) {
                        res = utilityBoard.Close();
                        DebugPrint.Trace("Utility board close error code: " + res.ToString(), false);
                        this.CloseGps();
                        this.CloseWeather();
                    }
                    else {
                        this.CloseWeather();
                    }
                }
                else if (waitRes == 2 /*WAIT_OBJECT_0 + 2*/) {
                    DebugPrint.Trace("WAIT_OBJECT_0 + 2", false);
                    this.CloseGps();
                    serialPortGps.PortName = "COM4:";
                    serialPortGps.BaudRate = 4800;
                    this.OpenGps("COM4:");
                }
                else if (waitRes == 3 /*WAIT_OBJECT_0 + 3*/) {
                    DebugPrint.Trace("WAIT_OBJECT_0 + 3", false);
                    this.CloseGps();
                }
                else if (waitRes == 4 /*WAIT_OBJECT_0 + 4*/) {
                    DebugPrint.Trace("WAIT_OBJECT_0 + 4", false);
                    break;
                }
                else {
                    // Any other result, such as a failed wait, also leaves the loop rather than
                    // waiting again.
                    DebugPrint.Trace("WAIT_OBJECT_0 + unknown", false);
                    break;
                }
            }

            // After the loop, the named event handles are released and then both links and the
            // board are closed, so the end of this thread also shuts the serial side down.
            Handles.CloseHandle(this.utilityBoardHandles[0]);
            Handles.CloseHandle(this.utilityBoardHandles[1]);
            Handles.CloseHandle(this.utilityBoardHandles[2]);
            Handles.CloseHandle(this.utilityBoardHandles[3]);

            this.CloseGps();
            this.CloseWeather();
            utilityBoard.Close();
        }
        #endregion

        #region IMeasurementMachine Members

        public virtual void InitializeExtraSetupParameters() {
            // Left empty on purpose. See TimerCountdown for an override
        }

        public virtual void InitializeExtraSetupParameterEvents() {
            // Left empty on purpose. See TimerCountdown for an override
        }

        /// <summary>
        /// True only on a Type2270 whose two channels have the same TransducerId, and only if
        /// calibration is active or ChannelUsed is BothChannels. For example, equal IDs with a
        /// single channel selected and no calibration give false. Any other instrument type gives
        /// false whatever the IDs.
        /// </summary>
        public virtual bool SameTransducerUsedForBothChannels {
            get {
                string transducerIdA = model.SystemParameters["TransducerId" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)].ValueString;
                string transducerIdB = model.SystemParameters["TransducerId" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].ValueString;
                ChannelUsed channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                if ((model.InstrumentType == PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2270) && (transducerIdA == transducerIdB)) {
                    if (calibration.CalibrationActive) {
                        return true;
                    }
                    else {
                        // I fact this is ok if the measurement shall be performed on both channels
                        if (channel == ChannelUsed.BothChannels) {
                            return true;
                        }
                        else {
                            return false;
                        }
                    }
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// True only when the transducer is CCLD powered and the frontend board versions fall in
        /// one of three ranges: PCB 11 to 13 with mount below 8, PCB 15 with mount below 5, or PCB
        /// 16 with mount below 2. For example, PCB 12 mount 7 gives true, PCB 14 gives false with
        /// any mount, and PCB 16 mount 2 gives false. System info is queried only in the CCLD case.
        /// </summary>
        public virtual bool HardwareCCLDIncompatible {
            get {
                // Dont't accept NW transducers when incompatible hardware
                // See RIM220-18
                if (TransducerCCLDPowered()) {
                    PRIROLOR.BasicEnv.Hardware.IPcbInfoCollection pcbInfos = PRIROLOR.BasicEnv.Hardware.SystemInfoFactory.CreateSystemInfo().PcbInfos;
                    PRIROLOR.BasicEnv.Hardware.IPcbInfo pcbInfo = pcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Frontend];
                    if (((pcbInfo.VersionNoPcb >= 11) && (pcbInfo.VersionNoPcb <= 13) && (pcbInfo.VersionNoMount < 8)) ||
                        ((pcbInfo.VersionNoPcb == 15) && (pcbInfo.VersionNoMount < 5)) ||
                        ((pcbInfo.VersionNoPcb == 16) && (pcbInfo.VersionNoMount < 2))) {
                        return true;
                    }
                }
                return false;
            }
        }

        public virtual void ResetBA() {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void ResetRT() {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void ZoomOut() {
            // Virtual placeholder. To be overridden in derived classes
        }
        
        public virtual void NoZoom() {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void OnIntParameterChange(string parameterName, int parameterValue) {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void OnBoolParameterChange(string parameterName, bool parameterValue) {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void OnDoubleParameterChange(string parameterName, double parameterValue) {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void AlignWithReference() {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual void SelectedSpectrumType(string spectrumType) {
            // Virtual placeholder. To be overridden in derived classes
        }

        /// <summary>
        /// Both accessors go through Enter and Leave, so the flag is read and written under the
        /// same lock this class uses for its other state.
        /// </summary>
        public bool WindscreenSuspendUpdate {
            get {
                Enter();
                bool ret = this.windscreenSuspendUpdate;
                Leave();
                return ret;
            }
            set {
                Enter();
                this.windscreenSuspendUpdate = value;
                Leave();
            }
        }

        /// <summary>
        /// Runs entirely under the Enter/Leave lock, which finally releases even on the early
        /// return. A save only sets hasCopyOfSetup, and a second save before a restore does
        /// nothing. A restore always replaces temporary transducers. Only when a save is pending
        /// does it also reset the peak recording level lists of both channels, clear the flag and
        /// re-run the windscreen check.
        /// </summary>
        public void SaveOrRestoreSetup(bool save) {

            Enter();

            try {

                if (save) {

                    // See header for Env-392
                    // See header for Env-1453
                    if (hasCopyOfSetup) {
                        return;
                    }
                    hasCopyOfSetup = true;
                }
                else {

                    templateModel.ReplaceTemporaryTransducers();

                    if (hasCopyOfSetup) {
                        // Done once per channel, Ch1 then Ch2, each with its own MaxInputLevel and
                        // with -1 cast to MaxRecordingLevel inside unchecked as the level.
                        NewValueListMaxPeakRecordingLevel(
                            (double)setupParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)].Value,
                            unchecked((MaxRecordingLevel)(-1)),
                            TChannels.Ch1
                        );

                        NewValueListMaxPeakRecordingLevel(
                            (double)setupParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value,
                            unchecked((MaxRecordingLevel)(-1)),
                            TChannels.Ch2
                        );

                        hasCopyOfSetup = false;

                        // See Env-151
                        if (measurementsSupported && ((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect"].Value == WindScreenAutoDetect.On)) {
                            bool calibrating = calibration.CalibrationActive;
                            bool corrChanged = false;
                            bool corrChanged2 = false;
                            WindScreenCorrection windScreenSetting = (WindScreenCorrection)model.SetupParameters["WindScreenCorrection"].Value;
                            WindScreenCorrection windScreenSetting2 = (WindScreenCorrection)model.SetupParameters["WindScreenCorrection" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value;
                            CheckWindScreen(out windScreenSetting, out corrChanged, out windScreenSetting2, out corrChanged2);
                            // See Env-2267
                            if (!calibrating) {
                                if (corrChanged || corrChanged2) {
                                    model.SetupParameters["WindScreenCorrection"].Value = windScreenSetting;
                                    model.SetupParameters["WindScreenCorrection" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value = windScreenSetting2;
                                }
                            }
                        }
                    }
                }
            }
            finally {
                Leave();
            }
        }

        /// <summary>
        /// Stops the trigger input only for a real source, because None and NoneForFFT never start
        /// a thread in StartStopTriggerInput. UnSuspend restarts it under the same test and also
        /// reapplies the annotation headphone gain when measurements are supported.
        /// </summary>
        public virtual void Suspend() {
            if ((triggerInputSource != TriggerInputType.None) && (triggerInputSource != TriggerInputType.NoneForFFT)) {
                StartStopTriggerInput(false);
            }
        }

        public virtual void UnSuspend() {
            if ((triggerInputSource != TriggerInputType.None) && (triggerInputSource != TriggerInputType.NoneForFFT)) {
                StartStopTriggerInput(true);
            }
            if (measurementsSupported) {
                frontend.Settings.HeadphoneOutputAnnotationGain = this.systemParameters["HeadphoneGainAnnotation"].ValueSingle;
            }
        }

        /// <summary>
        /// Throws on a null container. It then creates the annotation under the annotation lock,
        /// using a name the container generates for the given type; finally releases the lock even
        /// if creation throws.
        /// </summary>
        public virtual IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container,
            PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone) {

            if (container == null) {
                throw new Exception("CreateAnnotation: Container instance null");
            }

            PRIROLOR.BasicEnv.Application.IPersistentDataAnnotation ret = null;
            EnterAnnotationCriticalSection();

            try {
                ret = container.CreateAnnotationBegin(container.GenerateAnnotationName(type), type);
            }
            finally {
                LeaveAnnotationCriticalSection();
            }
            return ret;
        }

        // Env_AB_182
        public virtual void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, PRIROLOR.Platform.Utility.DateTimeZone startTime, PRIROLOR.Platform.Utility.DateTimeZone stopTime) {
            // Virtual placeholder. To be overridden in derived classes
        }

        /// <summary>
        /// Short-circuits, so frontend is not read when measurements are unsupported.
        /// </summary>
        public virtual bool MeasurementBusy {
            get {
                return (measurementsSupported && frontend.Busy);
            }
        }
        /// <summary>
        /// See header for Env-2152
        /// Modified according to Env-2462
        /// I do not think the calibration affects this, so I have removed.
        /// See header
        /// </summary>
        public virtual bool MuteDirectInputToHeadphones {
            // Setter only. True saves the current HeadphoneOutput in oldHeadphoneOutput and
            // switches to AnnotationsOnly; false writes the saved value back. Calls are meant to
            // come in pairs, true first; otherwise false restores whatever oldHeadphoneOutput held
            // before.
            set {
                if (value) {
                    // Mute direct inputs in 2270/2260
                    this.oldHeadphoneOutput = (HeadphoneOutputType)this.model.SystemParameters["HeadphoneOutput"].Value;
                    this.model.SystemParameters["HeadphoneOutput"].Value = HeadphoneOutputType.AnnotationsOnly;
                }
                else {
                    // Restore system setting
                    this.model.SystemParameters["HeadphoneOutput"].Value = this.oldHeadphoneOutput;
                }
            }
        }

        public virtual void SwapTemporaryProject(TemporaryProjectSource source, PRIROLOR.Platform.Utility.DateTimeZone NewStartTime, PRIROLOR.Platform.Utility.DateTimeZone CurrentEndTime) {
            // Virtual placeholder. To be overridden in derived classes
        }

        public virtual IPersistentDataAnnotation SwapSound(PRIROLOR.Platform.Utility.DateTimeZone currentTime) {
            // Virtual placeholder. To be overridden in derived classes
            return null;
        }

        /// <summary>
        /// Stores the start time, converted to local time, as a two-digit year, month and day
        /// followed by a space. The invariant culture keeps the text independent of the device's
        /// culture settings.
        /// </summary>
        public virtual void SetProjectPrefixFromDate(PRIROLOR.Platform.Utility.DateTimeZone startDateTimeZone) {
            // Env-289
            model.SystemParameters["ProjectPrefixFromDate"].ValueString = startDateTimeZone.ToLocalTime().ToString("yyMMdd ", System.Globalization.CultureInfo.InvariantCulture);
        }

        public OutputParameterGroupIndex ResultSelector {
            get {
                return resultSelector;
            }
        }

        public GpsData GpsDataFunctionBlock
        {
            get { return this.gpsData; }
        }

        #endregion

        #region Action Handler

        /// <summary>
        /// Default answer used by SpeedTestResult when the disk speed is Unknown and timerActive is
        /// false. Derived classes can override it.
        /// </summary>
        protected virtual bool TemplateSpeedTestResult() {
            return true;
        }

        // See header for Env-2024
        protected virtual bool TemplateRequiresSpeedTest() {
            return false;
        }

        /// <summary>
        /// Returns true when the current storage device is accepted. The main device always passes,
        /// and Ok passes. Fail passes unless timerActive or the template requires a test, in which
        /// case the user decides. Unknown with timerActive checks the disk format and then runs a
        /// speed test that must end Ok. Unknown without it defers to TemplateSpeedTestResult.
        /// </summary>
        public virtual bool SpeedTestResult() {

            bool ret = true;
            // For example, TimerStart false with a recording mode other than Off gives true.
            // TimerStart true, or mode Off, gives false.
            bool timerActive =
                (!model.Timers.TimerStart &&
                 !(((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value) == SoundRecordingMode.Off));
            DiskSpeedStatus myDiskSpeed = model.CurrentDevice.DiskSpeed;

            // Always allow test if not timer based
            // ref Env124
            if (model.CurrentDevice.IsMainDevice) {
                return ret;
            }
            else {
                switch (myDiskSpeed) {
                    // ref ACOU_GT_0035|Req A, Section 1.1
                    case DiskSpeedStatus.Fail:
                        if (timerActive || TemplateRequiresSpeedTest()) {
                            ret = false;
                            PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.Explorer.CheckSpeed.MemoryDeviceFailedUseAnyway"), PopUpButtons.YesAndNo, PopUpSeverity.Information);
                            if (answer == PopUpAnswer.Yes) {
                                ret = true;
                            }
                        }
                        else {
                            ret = true;
                        }
                        break;

                    case DiskSpeedStatus.Ok:
                        ret = true;
                        break;

                    case DiskSpeedStatus.Unknown:
                        if (timerActive) {
                            int syswriteFormat;
                            PRIROLOR.BasicEnv.Application.DiskToolsWrapper.CheckDiskFormat(this.model.CurrentDevice.StorageDevice.DevicePath, out syswriteFormat);
                            // A reported format of 0 ends the check: the user is warned and the
                            // result is false, with no speed test run.
                            if (syswriteFormat == 0) {
                                // EnvBZ-1403
                                // EnvBZ-1425
                                this.model.QueryUser(this.model.Localization.GetString("GUI.Explorer.NonDefaultDiscFormat"),
                                    PopUpButtons.Cancel, PopUpSeverity.Warning);
                                ret = false;
                                return ret;
                            }
                            else {
                                // DiskSpeed is read again after MakeSpeedTest, so the fresh result
                                // decides. Fail and Unknown both give false.
                                model.MakeSpeedTest(model.CurrentDevice);
                                switch (model.CurrentDevice.DiskSpeed) {
                                    case DiskSpeedStatus.Fail:
                                    case DiskSpeedStatus.Unknown:
                                        // Not ok - ask user
                                        ret = false;
                                        goto default;

                                    case DiskSpeedStatus.Ok:
                                        // If disk speed test ok then allow continue
                                        ret = true;
                                        goto default;

                                    default:
                                        // If not ok then leave timer setting
                                        break;
                                }
                            }
                        }
                        else {
                            ret = TemplateSpeedTestResult();
                        }
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Base default: no warning needed. Derived classes can override it.
        /// </summary>
        protected virtual bool SetupChangeWarningNeeded()
        {
            return false;
        }

        // The parameter templateParameter dictates setting of ProjectDirty parameter
        // Added templateParameter to only to send silent standby trap if something fishy has happened.
        protected virtual void SetupParameterChanged(bool templateParameter)
        {
            // ProjectDirty is set only when CantStore is false, whereas
            // SetupParameterNotCriticalChanged sets it without that test.
            if (!CantStore)
            {
                this.systemParameters["ProjectDirty"].SetValue(true);
            }

            // A change to a saved project detaches it: ProjectName becomes undefined, the current
            // project is cleared and the saved flag is reset.
            if (this.templateModel.CurrentProjectIsSaved)
            {
                PRIROLOR.Platform.Utility.IParameter projectName = this.systemParameters["ProjectName"];
                projectName.Undefined = true;
                this.model.CurrentProject = null;
                this.templateModel.CurrentProjectIsSaved = false;
            }

            if (templateParameter)
            {
                this.systemParameters["TemplateDirty"].SetValue(true);
            }
        }

        /// <summary>
        /// Unlike SetupParameterChanged, it always marks the project dirty and leaves a saved
        /// project attached.
        /// </summary>
        protected virtual void SetupParameterNotCriticalChanged(bool templateParameter)
        {
            // The project gets dirty if we change the template
            systemParameters["ProjectDirty"].SetValue(true);
            if (templateParameter)
            {
                systemParameters["TemplateDirty"].SetValue(true);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Does nothing without an auto starter. Otherwise true reports that the preset time was
        /// reached and false aborts the auto start.
        /// </summary>
        protected void TimerPresetTimeReached(bool presetTimeReached) {
            if (this.autoStarter == null) {
                return;
            }
            else {
                if (presetTimeReached) {
                    this.autoStarter.PresetTimeReached();
                }
                else {
                    this.autoStarter.Abort();
                }
            }
        }

        /// <summary>
        /// Does nothing when measurements are unsupported. A start enables the hardware for the
        /// selected source and, only then, runs ExecuteTriggerInput on a new thread. ZH0666 starts
        /// only if it is supported and not yet enabled, so a repeated start does not create a
        /// second thread. Other source types start nothing.
        /// </summary>
        protected void StartStopTriggerInput(bool Start) {

            bool CanStart = false;

            if (measurementsSupported) {
                if (Start) {
                    switch (this.triggerInputSource) {
                        case TriggerInputType.ZH0666:
                            if (frontend.Settings.MatronSupported) {
                                if (!frontend.Settings.MatronEnable) {
                                    frontend.Settings.MatronEnable = true;
                                    ZH0666On = false;
                                    CanStart = true;
                                }
                            }
                            break;

                        case TriggerInputType.VoltageAt:
                            frontend.Settings.ExternalTriggerEnable = true;
                            CanStart = true;
                            break;

                        case TriggerInputType.VoltageLevel:
                            frontend.Settings.TachoVoltageEnableDisable = true; //TachoV, TachoC, Tacho
                            CanStart = true;
                            break;
                    }
                    if (CanStart) {
                        this.triggerInputRunning = true;
                        this.triggerInputThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(ExecuteTriggerInput);
                        this.triggerInputThread.Name = "Trigger Input Thread";
                        this.triggerInputThread.Start();
                        this.triggerInputThread.SetThreadQuantum(0);
                    }
                }
                else {
                    // A stop clears triggerInputRunning, waits for the thread with Join and drops
                    // the reference before disabling the hardware. ZH0666 acts only when supported
                    // and enabled, and it turns the LED off and calls StopWaitForMatronSwitch
                    // before Join. VoltageAt and VoltageLevel call Join without such a test, so
                    // they need a thread started earlier.
                    switch (this.triggerInputSource) {
                        case TriggerInputType.ZH0666:
                            if (frontend.Settings.MatronSupported && frontend.Settings.MatronEnable) {
                                ZH0666On = false;
                                frontend.Settings.MatronLed = ZH0666On;
                                this.triggerInputRunning = false;
                                frontend.StopWaitForMatronSwitch();
                                this.triggerInputThread.Join();
                                this.triggerInputThread = null;
                                frontend.Settings.MatronEnable = false;
                            }
                            break;

                        case TriggerInputType.VoltageAt:
                            this.triggerInputRunning = false;
                            this.triggerInputThread.Join();
                            this.triggerInputThread = null;
                            frontend.Settings.ExternalTriggerEnable = false;
                            break;

                        case TriggerInputType.VoltageLevel:
                            this.triggerInputRunning = false;
                            this.triggerInputThread.Join();
                            this.triggerInputThread = null;
                            frontend.Settings.TachoVoltageEnableDisable = false;
                            break;
                    }
                }
            }
        }
        #endregion Utility

    }
}
