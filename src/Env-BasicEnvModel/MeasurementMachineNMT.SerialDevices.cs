/*
 * Sets up a single-channel noise measurement instance: it builds the processing blocks, wires each
 * block's Outputs into the inputs of the blocks and display buffer that consume them, and attaches
 * the parameter change handlers. It then opens the GPS and weather serial ports, trying a second
 * port name when the first fails. It starts worker threads that poll those ports and the utility
 * board. A detect thread waits on named attach and detach events and moves the GPS and weather
 * ports between port names as converters come and go. The loops share the port objects,
 * utilityBoard and the *ThreadRunning flags, and only do anything after Initialize has run with
 * createFunctionBlocks set. CloseStreamer and StreamerDiskSpaceCheck handle streamer teardown and
 * the storage space check.
 */
using System;
using System.Text;

using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Application;
using NMTStreamer;


using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  internal partial class MeasurementMachineNMT : MeasurementMachineBase, NMTStreamer.IDatasourceNotification, NMTStreamer.IStreamerNotification, NMTStreamer.IConnectionInfo
  {
    /// <summary>
    /// Binary gigabyte (2^30 bytes); dividing a byte count by it gives GiB, so 2147483648 bytes
    /// becomes 2.0.
    /// </summary>
    private const double BytesPerGigabyte = 1073741824.0;

    /// <summary>
    /// Output parameter names that CloseStreamer marks Undefined when asked to; the loop there
    /// indexes outputParameters with each name in turn.
    /// </summary>
    private static readonly string[] StreamerStatusOutputs =
    {
      "StreamerStart",
      "NextSetupBegin",
      "SetupBegin",
      "SetupEnd",
      "IncomingMessageCount",
      "OutgoingMessageCount",
      "ConnectionTime",
      "ConnectionTimePercentage",
      "ConnectionCount",
      "ConnectResponse",
      "LastCommit",
      "RoundTrip",
      "ResendStatus"
    };

    /// <summary>
    /// When measurementsSupported is false, or createFunctionBlocks is false, the method returns
    /// without creating any block, port or thread. Otherwise it creates the blocks, wires them,
    /// initializes the frontend and parameters, and only then opens ports and starts threads. Those
    /// threads dereference the handlers and ports built earlier in this method.
    /// </summary>
    public override void Initialize(bool createFunctionBlocks)
    {
      if (!measurementsSupported)
      {
        return;
      }
      if (createFunctionBlocks)
      {
        utilityBoard = UtilityBoardFactory.CreateUtilityBoard();
        utilityBoardHandler = new UtilityBoardHandler(utilityBoard, outputParameters);

        gpsHandler = new GpsHandler(utilityBoard);
        weatherHandler = new WeatherHandler(utilityBoard);
        alarmData = new AlarmData(this);

        nmtLeqAverager = new NMTLeqAverager(TChannels.Ch1, this);
        nmtMax = new NMTMax(TChannels.Ch1, this);
        oneMinuteData = new OneMinuteData(TChannels.Ch1, this);
        variableMinuteData = new VariableMinuteData(this);
        oneHourData = new OneHourData(this);
        cicData = new CicData(TChannels.Ch1, this);
        eventData = new EventData(TChannels.Ch1, model, this);
        weatherData = new WeatherData(this);
        weatherUpdate = new WeatherUpdate(this, model);
        timeSynchronization = new TimeSynchronization(this);
        setupData = new SetupData(this);
        continuousSoundRecordingControl = new ContinuousSoundRecordingControl(this);

        // These three checks guard the chained dereference used to create the streamer. Each
        // throws ArgumentNullException naming the first missing link.
        if (model == null)
        {
          throw new ArgumentNullException("this.model");
        }

        if (model.CurrentDevice == null)
        {
          throw new ArgumentNullException("this.model.CurrentDevice");
        }

        if (model.CurrentDevice.StorageDevice == null)
        {
          throw new ArgumentNullException("this.model.CurrentDevice.StorageDevice");
        }

        // The streamer is created for the current storage device path. The service outputs are
        // only set to their ready state when creation returned an instance.
        m_NoiseAcquisition = CreateStreamer(model.CurrentDevice.StorageDevice.DevicePath, false, model.SlmGeneration);

        if (m_NoiseAcquisition != null)
        {
          outputParameters["ServiceState"].Value = NMTServiceStates.Init;
          // AND with the complement clears only the Error bit and leaves every other status bit as
          // it was.
          outputParameters["NMTStatus"].ValueInt32 &= ~(int) StreamerState.Error;
          outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.Ready");
        }

        fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
        // Typed references to the concrete display buffers give access to members the base-typed
        // fields do not expose.
        CPBFastDisplayBuffer cpbFastDisplayBuffer = (CPBFastDisplayBuffer) fastDisplayBuffer;

        slowDisplayBuffer = new NMTDisplayBuffer(TChannels.Ch1, this, model, frontend, outputParameters, templateModel, m_NoiseAcquisition);
        NMTDisplayBuffer nmtDisplayBuffer = (NMTDisplayBuffer) slowDisplayBuffer;

        nmtSoundRecordingBlock = new NMTSoundRecording((Model) model, this, this.frontend);

        calibration = new Calibration(frontend);
        watchdog = new WatchDogBlock((Model) model);

        CreateSetMeasurementOutputs(true);

        nmtLeqAverager.FrontEnd = frontend;
        nmtMax.FrontEnd = frontend;
        oneMinuteData.FrontEnd = frontend;
        variableMinuteData.FrontEnd = frontend;
        oneHourData.FrontEnd = frontend;
        cicData.FrontEnd = frontend;
        nmtDisplayBuffer.FrontEnd = frontend;

        // Only channel 1 of the CPB frontend outputs is used, so each array is indexed with
        // TChannels.Ch1.
        OutputsCPB outputs = (OutputsCPB) frontend.Outputs;

        cpbFastDisplayBuffer.LinstInput = outputs.LInstOutput[(int) TChannels.Ch1];
        cpbFastDisplayBuffer.LCPBinstInput = outputs.CpbLInstOutput[(int) TChannels.Ch1];
        nmtDisplayBuffer.FrontendInputs = outputs;
        nmtLeqAverager.FrontendInputs = outputs;
        nmtMax.FrontendInputs = outputs;
        oneMinuteData.FrontendInputs = outputs;
        eventData.FrontendInputs = outputs;
        cicData.FrontendInputs = outputs;

        // Block outputs become block inputs. CIC and one-hour data feed the event block, and
        // one-minute data feeds the event, variable-minute, one-hour, weather and continuous
        // recording blocks. The event block's soundTrigger drives the sound recording block.
        eventData.CicInputs = cicData.Outputs;
        eventData.OneHourInputs = oneHourData.Outputs;
        eventData.OneMinuteData = oneMinuteData.Outputs;
        oneMinuteData.CicInputs = cicData.Outputs;
        variableMinuteData.OneMinuteInputs = oneMinuteData.Outputs;
        continuousSoundRecordingControl.OneMinuteInputs = oneMinuteData.Outputs;
        oneHourData.OneMinuteInputs = oneMinuteData.Outputs;
        timeSynchronization.OneHourDataInputs = oneHourData.Outputs;
        nmtSoundRecordingBlock.Trigger = eventData.Outputs.soundTrigger;
        weatherData.OneMinuteInputs = oneMinuteData.Outputs;

        // The slow display buffer receives the outputs of every block so it can present all
        // results.
        nmtDisplayBuffer.LeqAveragerInputs = nmtLeqAverager.Outputs;
        nmtDisplayBuffer.MaxInputs = nmtMax.Outputs;
        nmtDisplayBuffer.OneMinuteInputs = oneMinuteData.Outputs;
        nmtDisplayBuffer.VariableMinuteInputs = variableMinuteData.Outputs;
        nmtDisplayBuffer.OneHourInputs = oneHourData.Outputs;
        nmtDisplayBuffer.EventInputs = eventData.Outputs;
        nmtDisplayBuffer.CicInputs = cicData.Outputs;
        nmtDisplayBuffer.SoundRecordingInputs = nmtSoundRecordingBlock.Outputs;
        nmtDisplayBuffer.WeatherInputs = weatherData.Outputs;
        nmtDisplayBuffer.SetupInputs = setupData.Outputs;
        nmtDisplayBuffer.AlarmInputs = alarmData.Outputs;
        nmtDisplayBuffer.TimeSynchronizationInputs = timeSynchronization.Outputs;

        // Calibration reads the channel 1 100 ms Leq and CPB Leq outputs. Its sample rate and
        // timing factor are fixed here rather than taken from setup.
        nmtDisplayBuffer.CalibrationStateInput = calibration.CurrentCalibStateOutput;
        calibration.Leq100msInput = outputs.CalibrationLeq100msOutput[(int) TChannels.Ch1];
        calibration.LeqCpbInput = outputs.CpbLeqOutput[(int) TChannels.Ch1];
        calibration.NoOfInputSamplesPerSec = 5;
        calibration.TimingFactor = 2;

        // The frontend is initialized only after all inputs and outputs have been connected.
        frontend.Initialize();

        InitializeSystemParameterEvents();
        InitializeSystemParameters();

        InitializeBaseSetupParameterEvents();
        InitializeBaseSetupParameters();

        InitializeNMTSetupParameterEvents();
        InitializeNMTSetupParameter();

        InitializeSoundRecordingSetupParameterEvents();
        InitializeSoundRecordingSetupParameters();

        InitializeExtraSetupParameterEvents();
        InitializeExtraSetupParameters();

        InitializeOutputParameterEvents();

        InitializeTriggerInputSetupParameterEvents();
        InitializeTriggerInputSetupParameters();

        // CPB bandwidth is forced to octaves in both the setup parameter and the DSP program after
        // the setup groups have been initialized, so these two stay in agreement.
        setupParameters["CPBBandwidth"].Value = DSPCpbBandwidth.Octaves;
        frontend.Settings.DSPProgram = DSPCpbBandwidth.Octaves;

        // measurementsSupported was already checked on entry, so this branch runs whenever the
        // method gets this far.
        if (measurementsSupported)
        {
          // The running flag is set before Start so the new thread's loop does not see false on
          // its first check.
          windScreenAutoDetectRunning = true;

          windScreenAutoDetectThread = new Thread(WindScreenAutoDetectThread);
          windScreenAutoDetectThread.Name = "Windscreen Detect(1)";
          windScreenAutoDetectThread.Start();
          windScreenAutoDetectThread.SetThreadQuantum(0);

          // The GPS port is tried as COM4: first and as SER1: if that stays closed, both at 4800
          // baud. OpenGps only opens a port when CheckForGPSConnectedToSerialPort accepts it.
          serialPortGps = new SerialPort("COM4:", 4800);
          OpenGps("COM4:");
          if (!serialPortGps.IsOpen)
          {
            serialPortGps = new SerialPort("SER1:", 4800);
            OpenGps("SER1:");
          }

          // The GPS thread starts even when no port opened, because its loop checks IsOpen on
          // every pass and the detect thread may open the port later.
          serialPortGpsThreadRunning = true;

          serialPortGpsThread = new Thread(SerialPortGpsThread);
          serialPortGpsThread.Name = "Serial Port GPS";
          serialPortGpsThread.Start();

          // The weather port is tried as SER2: first and falls back to SER0:, both at 19200 baud.
          serialPortWeather = new SerialPort("SER2:", 19200);
          OpenWeather("SER2:");
          if (!serialPortWeather.IsOpen)
          {
            serialPortWeather = new SerialPort("SER0:", 19200);
            OpenWeather("SER0:");
          }

          serialPortWeatherThreadRunning = true;

          serialPortWeatherThread = new Thread(SerialPortWeatherThread);
          serialPortWeatherThread.Name = "Serial Port weather";
          serialPortWeatherThread.Start();

          // The utility board thread starts whatever Open returned. Its loop switches between
          // publishing readings and marking them Undefined by checking utilityBoard.IsOpen.
          OpenUtilityBoard();

          utilityBoardThreadRunning = true;
          utilityBoardThread = new Thread(UtilityBoardThread);
          utilityBoardThread.Name = "Utility board";
          utilityBoardThread.Start();

          // The detect thread has no running flag. It ends only when its wait returns a value
          // other than the four device events.
          utilityBoardDetectThread = new Thread(UtilityBoardDetectThread);
          utilityBoardDetectThread.Name = "Utility board detect";
          utilityBoardDetectThread.Start();
        }

        // These system parameters are disabled for this machine, and TurnOffAfter is pinned to "0"
        // before it is locked.
        systemParameters["ProjectPrefixSelector"].Enabled = false;
        systemParameters["ProjectPrefix"].Enabled = false;
        systemParameters["MultiUser"].Enabled = false;
        systemParameters["TurnOffAfter"].ValueString = "0";
        systemParameters["TurnOffAfter"].Enabled = false;

        // The configured reminder value is saved in a field before the output is forced to Off and
        // disabled, so the saved value survives the override.
        automaticCalibrationReminder = (PRIROLOR.BasicEnv.Application.AutomaticCalibrationReminder) outputParameters["AutomaticCalibrationReminder"].Value;
        outputParameters["AutomaticCalibrationReminder"].Value = AutomaticCalibrationReminder.Off;
        outputParameters["AutomaticCalibrationReminder"].Enabled = false;

        nmtDisplayBuffer.SetupInfo = setupInfo;

        // The streamer manager is told it can accept a measurement setup only after all blocks and
        // parameters are ready.
        if (m_StreamerManager != null)
        {
          m_StreamerManager.ReadyForMeasurementSetup();
        }
      }
    }

    /// <summary>
    /// Enabling also clears Undefined on the voltage and temperature readings, and disabling sets
    /// it. The door and modem readings are not touched here; the utility board loop handles those.
    /// </summary>
    private void EnableUtilityBoardParameters(bool enabled)
    {
      setupParameters["PhysicalUnit"].Enabled = enabled;
      setupParameters["BatteryLowLimit"].Enabled = enabled;
      setupParameters["ModemTemperatureHighLimit"].Enabled = enabled;
      setupParameters["TemperatureHighLimit"].Enabled = enabled;

      setupParameters["ModemPowerInterval"].Enabled = enabled;
      setupParameters["TemperatureControlledModemPower"].Enabled = enabled;
      setupParameters["TimeControlledModemPower"].Enabled = enabled;

      outputParameters["UtilityBoardMainVoltage"].Undefined = !enabled;
      outputParameters["UtilityBoardBatteryVoltage"].Undefined = !enabled;
      outputParameters["UtilityBoardExternalDCVoltage"].Undefined = !enabled;

      outputParameters["UtilityBoardTemperature"].Undefined = !enabled;
    }

    /// <summary>
    /// Creates four named auto-reset events (manual reset 0, initial state 0) for FTDI and PL2303
    /// converter attach and detach, plus an unnamed fifth event. WaitForMultipleObjects with
    /// wait-all 0 and timeout -1 waits indefinitely and returns the index of the signalled handle.
    /// </summary>
    private void UtilityBoardDetectThread()
    {
      utilityBoardHandles[0] = Synchronisation.CreateEvent(null, 0, 0, "FTDI_RS232_CONVERTER_DETECTED_EVENT");
      utilityBoardHandles[1] = Synchronisation.CreateEvent(null, 0, 0, "FTDI_RS232_CONVERTER_DETACHED_EVENT");
      utilityBoardHandles[2] = Synchronisation.CreateEvent(null, 0, 0, "PL2303_RS232_CONVERTER_DETECTED_EVENT");
      utilityBoardHandles[3] = Synchronisation.CreateEvent(null, 0, 0, "PL2303_RS232_CONVERTER_DETACHED_EVENT");
      utilityBoardHandles[4] = Synchronisation.CreateEvent(null, 0, 0, null);

      int rc;

      for (;;)
      {
        DebugPrint.Trace("Wait for multiple objects NMT", false);
        rc = WaitForMultipleObjects(utilityBoardHandles.Length, utilityBoardHandles, 0, -1);
        DebugPrint.Trace("Event detected NMT", false);

        // After any event the thread waits WarningPeriodMs before acting on it.
        Thread.Sleep(WarningPeriodMs);

        // On an FTDI attach the board is opened if it is closed. If the board is then open, GPS
        // moves to SER1: and weather to SER2:; otherwise only weather moves, to SER0:. Each port
        // is closed before its name and rate are changed and it is reopened.
        if (rc == 0)
        {
          DebugPrint.Trace("WAIT_OBJECT_0", false);
          if (!utilityBoard.IsOpen)
          {
            OpenUtilityBoard();
          }

          if (utilityBoard.IsOpen)
          {
            CloseGps();
            serialPortGps.PortName = "SER1:";
            serialPortGps.BaudRate = 4800;
            OpenGps("SER1:");

            CloseWeather();
            serialPortWeather.PortName = "SER2:";
            serialPortWeather.BaudRate = 19200;
            OpenWeather("SER2:");
          }
          else
          {
            CloseWeather();
            serialPortWeather.PortName = "SER0:";
            serialPortWeather.BaudRate = 19200;
            OpenWeather("SER0:");
          }
        }
        else if (rc == 1)
        {
          DebugPrint.Trace("WAIT_OBJECT_0 + 1", false);
          if (utilityBoard.IsOpen)
          {
            CloseUtilityBoard();

            CloseGps();

            CloseWeather();
          }
          else
          {
            CloseWeather();
          }
        }
        else if (rc == 2)
        {
          DebugPrint.Trace("WAIT_OBJECT_0 + 2", false);
          CloseGps();
          serialPortGps.PortName = "COM4:";
          serialPortGps.BaudRate = 4800;
          OpenGps("COM4:");
        }
        else if (rc == 3)
        {
          DebugPrint.Trace("WAIT_OBJECT_0 + 3", false);
          CloseGps();
        }
        else
          break;
      }

      // Index 4 is the unnamed event and is logged as a requested exit. Any other value that ends
      // the loop is logged as a wait error.
      if (rc == 4)
      {
        DebugPrint.Trace("WAIT_OBJECT_0 + 4 (Exit)", false);
      }
      else
      {
        DebugPrint.Trace("WAIT_OBJECT (Error)", false);
      }

      DebugPrint.Trace("Serial port detect thread closing", false);

      // Releases the named event handles and closes all three devices once the loop has ended.
      Handles.CloseHandle(utilityBoardHandles[0]);
      Handles.CloseHandle(utilityBoardHandles[1]);
      Handles.CloseHandle(utilityBoardHandles[2]);
      Handles.CloseHandle(utilityBoardHandles[3]);
      CloseGps();
      CloseWeather();
      CloseUtilityBoard();
    }

    /// <summary>
    /// Each 200 ms pass feeds the GPS handler whenever the port is open. Coordinates are published
    /// at most once per WarningPeriodMs, and only when both the longitude and latitude parameters
    /// exist.
    /// </summary>
    private void SerialPortGpsThread()
    {
      IParameter owner = outputParameters["GPSLongitude"];
      IParameter lat = outputParameters["GPSLatitude"];
      int lastTicks = Environment.TickCount;
      bool enabled = (owner != null && lat != null);

      while (serialPortGpsThreadRunning)
      {
        if (serialPortGps.IsOpen)
        {
          gpsHandler.SerialPortHandler(serialPortGps);
        }

        if (enabled)
        {
          int ticks = Environment.TickCount;
          // Subtraction in unchecked int arithmetic still yields the elapsed milliseconds after
          // Environment.TickCount wraps to negative.
          int dt = ticks - lastTicks;
          if (dt > WarningPeriodMs)
          {
            lastTicks = ticks;

            // With the port open, a running handler with a valid GPGGA fix publishes coordinates,
            // and every other state publishes NaN. With the port closed, both values become
            // Undefined and GPSType is reset to None.
            if (serialPortGps.IsOpen)
            {
              if (gpsHandler.Running)
              {
                if (gpsHandler.GpggaValid)
                {
                  // The GPS type is set to ZZ0229 (the internal receiver) only once a valid GPGGA fix has been seen.
                  // OpenGps leaves it as Unknown until then.
                  GPSType = EnmResourceInfoReport.GPSType.ZZ0229;
                  owner.SetValue(gpsHandler.LongitudeDecimalDegrees);
                  lat.SetValue(gpsHandler.LatitudeDecimalDegrees);
                }
                else
                {
                  owner.SetValue(double.NaN);
                  lat.SetValue(double.NaN);
                }
              }
              else
              {
                owner.SetValue(double.NaN);
                lat.SetValue(double.NaN);
              }
            }
            else
            {
              owner.Undefined = true;
              lat.Undefined = true;
              GPSType = NMTStreamer.EnmResourceInfoReport.GPSType.None;
            }
          }
        }

        Thread.Sleep(200);
      }

      // The port is closed when the loop exits after serialPortGpsThreadRunning has been cleared.
      CloseGps();
    }

    /// <summary>
    /// Close streamer because of some catastrophe.
    /// </summary>
    /// <param name="message">Message to write to log</param>
    public void Reset(string message)
    {
      // CloseStreamer(false) leaves the status outputs defined; NMTStreamer.Restart.Reset then
      // receives the same message.
      DebugPrint.Trace(message);
      CloseStreamer(false);
      NMTStreamer.Restart.Reset(message);
    }

    /// <summary>
    /// Feeds the weather handler every 200 ms while the port is open, and closes the port once
    /// serialPortWeatherThreadRunning is cleared.
    /// </summary>
    private void SerialPortWeatherThread()
    {
      while (serialPortWeatherThreadRunning)
      {
        if (serialPortWeather.IsOpen)
        {
          weatherHandler.SerialPortHandler(serialPortWeather);
        }

        Thread.Sleep(200);
      }

      CloseWeather();
    }

    /// <summary>
    /// PortHandler runs on every pass whether or not the board is open. Readings are only published
    /// when all six output parameters exist.
    /// </summary>
    private void UtilityBoardThread()
    {
      IParameter doorOpen = outputParameters["UtilityBoardDoorOpen"];
      IParameter mainVoltage = outputParameters["UtilityBoardMainVoltage"];
      IParameter batteryVoltage = outputParameters["UtilityBoardBatteryVoltage"];
      IParameter extDC = outputParameters["UtilityBoardExternalDCVoltage"];
      IParameter tempInt = outputParameters["UtilityBoardTemperature"];
      IParameter modemOn = outputParameters["UtilityBoardModemOn"];

      bool enabled = (mainVoltage != null && batteryVoltage != null && extDC != null
        && tempInt != null && doorOpen != null && modemOn != null);

      while (utilityBoardThreadRunning)
      {
        utilityBoardHandler.PortHandler();

        if (enabled)
        {
          if (utilityBoard.IsOpen)
          {
            float valF = float.NaN;

            utilityBoardHandler.MainsVoltage(out valF);
            mainVoltage.SetValue(valF);

            utilityBoardHandler.BatteryVoltage(out valF);
            batteryVoltage.SetValue(valF);

            utilityBoardHandler.DCVoltage(out valF);
            extDC.SetValue(valF);

            utilityBoardHandler.Temperature(out valF);
            tempInt.SetValue(valF);

            // The handler reports -1 for an unknown state, which is published as "NaN"; 1 becomes
            // "Yes" and any other value becomes "No".
            int val = -1;
            utilityBoardHandler.DoorOpen(out val);
            if (val == -1)
            {
              doorOpen.SetValue("NaN");
            }
            else
            {
              doorOpen.SetValue(val == 1 ? "Yes" : "No");
            }

            utilityBoardHandler.ModemOn(out val);
            if (val == -1)
            {
              modemOn.SetValue("NaN");
            }
            else
            {
              modemOn.SetValue(val == 1 ? "Yes" : "No");
            }
          }
          else
          {
            // When the board is closed, all six readings are marked Undefined rather than left at
            // their last values.
            mainVoltage.Undefined = true;
            batteryVoltage.Undefined = true;
            extDC.Undefined = true;
            tempInt.Undefined = true;
            doorOpen.Undefined = true;
            modemOn.Undefined = true;
          }
        }

        Thread.Sleep(WarningPeriodMs);
      }
    }

    /// <summary>
    /// Open returns 0 on success. Any other code disables the board parameters, and the code is
    /// returned unchanged.
    /// </summary>
    private int OpenUtilityBoard()
    {
      int rc = utilityBoard.Open();
      if (rc != 0)
      {
        EnableUtilityBoardParameters(false);
        DebugPrint.Trace("No utility board found", false);
      }
      else
      {
        DebugPrint.Trace("Utility board open", false);
        EnableUtilityBoardParameters(true);
      }

      return rc;
    }

    /// <summary>
    /// The handler is reset before the board is closed. The parameters are disabled even when Close
    /// reports failure.
    /// </summary>
    private void CloseUtilityBoard()
    {
      DebugPrint.Trace("Closing Utility board", false);

      utilityBoardHandler.Reset();

      if (utilityBoard.Close() != 0)
      {
        DebugPrint.Trace("Could not close utility board", false);
      }
      else
      {
        DebugPrint.Trace("Utility board closed", false);
      }

      EnableUtilityBoardParameters(false);
    }

    /// <summary>
    /// The port name is only passed to the presence check. serialPortGps must already be configured
    /// for that same port, which each caller does before calling.
    /// </summary>
    private void OpenGps(string portName)
    {
      DebugPrint.Trace("Trying to open GPS port", false);

      if (!CheckForGPSConnectedToSerialPort(portName))
      {
        DebugPrint.Trace("Could not open GPS port", false);
        GPSType = EnmResourceInfoReport.GPSType.None;
        return;
      }

      serialPortGps.Open();
      if (serialPortGps.IsOpen)
      {
        DebugPrint.Trace("GPS port open", false);

        // Each PGRMO sentence gets its checksum appended before it is written. The commands
        // configure which sentences the receiver outputs, and GPGGA is among those enabled.
        serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,,2*"));
        serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,GPGGA,1*"));
        serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,PGRME,1*"));
        serialPortGps.WriteLine(AddCheckSumToGpsSentence("$PGRMO,GPRMC,1*"));
        DebugPrint.Trace("GPS ready", false);

        GPSType = EnmResourceInfoReport.GPSType.Unknown;
      }
      else
      {
        DebugPrint.Trace("Could not open GPS port", false);
        GPSType = EnmResourceInfoReport.GPSType.None;
      }
    }

    private void CloseGps()
    {
      DebugPrint.Trace("Closing GPS port", false);
      serialPortGps.Close();
      GPSType = EnmResourceInfoReport.GPSType.None;
    }

    /// <summary>
    /// Mirrors OpenGps for the weather station. On success the handler's SetupWeather runs on the
    /// opened port; on either failure WeatherStationType becomes None.
    /// </summary>
    private void OpenWeather(string portName)
    {
      DebugPrint.Trace("Trying to open weather port", false);

      if (!CheckForWSConnectedToSerialPort(portName))
      {
        WeatherStationType = EnmResourceInfoReport.WeatherStationType.None;
        DebugPrint.Trace("Could not open Weather port");
        return;
      }

      serialPortWeather.Open();
      if (serialPortWeather.IsOpen)
      {
        DebugPrint.Trace("Weather port open", false);
        weatherHandler.SetupWeather(serialPortWeather);
      }
      else
      {
        WeatherStationType = EnmResourceInfoReport.WeatherStationType.None;
        DebugPrint.Trace("Could not open Weather port");
      }
    }

    /// <summary>
    /// The handler state is reset before the port is closed, so no partial weather data remains
    /// from the previous port.
    /// </summary>
    private void CloseWeather()
    {
      DebugPrint.Trace("Closing weather port", false);

      weatherHandler.ResetAll();

      serialPortWeather.Close();
      WeatherStationType = EnmResourceInfoReport.WeatherStationType.None;
    }

    /// <summary>
    /// XORs every character between the leading '$' and the trailing '*', because the loop starts
    /// at index 1 and stops before the last character. Each character is truncated to a byte, and
    /// the result is appended as two uppercase hex digits. For example, "$A*" gives 0x41 and
    /// returns "$A*41".
    /// </summary>
    private string AddCheckSumToGpsSentence(string sentence)
    {
      byte checkSum = 0;
      for (int index = 1; index < sentence.Length - 1; index++)
      {
        checkSum ^= (byte) sentence[index];
      }

      return sentence + checkSum.ToString("X2");
    }

    /// <summary>
    /// Subscriptions use +=, so calling this method twice would make every handler run twice on
    /// each change.
    /// </summary>
    public void InitializeNMTSetupParameterEvents()
    {
      setupParameters["StopMode"].AfterChange += StopModeAfterChangeHandler;
      setupParameters["StopMode"].BeforeChange += StopModeBeforeChangeHandler;
      setupParameters["PresetTimespan"].AfterChange += PresetTimespanAfterChangeHandler;
      setupParameters["PresetTimespan"].BeforeChange += PresetTimespanBeforeChangeHandler;
      setupParameters["CPBBandwidth"].AfterChange += CpbBandwidthAfterChangeHandler;
      setupParameters["CPBBandwidth"].BeforeChange += CpbBandwidthBeforeChangeHandler;
      setupParameters["BroadBandFreqWeight"].AfterChange += BroadBandFreqWeightAfterChangeHandler;
      setupParameters["BroadBandFreqWeight"].BeforeChange += BroadBandFreqWeightBeforeChangeHandler;
      setupParameters["PeakFreqWeight"].AfterChange += PeakFreqWeightAfterChangeHandler;
      setupParameters["PeakFreqWeight"].BeforeChange += PeakFreqWeightBeforeChangeHandler;
      setupParameters["CpbFreqWeight"].AfterChange += CpbFreqWeightAfterChangeHandler;
      setupParameters["CpbFreqWeight"].BeforeChange += CpbFreqWeightBeforeChangeHandler;

      systemParameters["ServerName"].AfterChange += ServerNameAfterChangeHandler;
      systemParameters["PortNumber"].AfterChange += PortNumberAfterChangeHandler;
      systemParameters["InstanceName"].AfterChange += InstanceNameAfterChangeHandler;
      setupParameters["BKSerialNumber"].AfterChange += BKSerialNumberAfterChangeHandler;
      systemParameters["AutoConnect"].AfterChange += AutoConnectAfterChangeHandler;
      systemParameters["DatastoreRetention"].AfterChange += DatastoreRetentionAfterChangeHandler;

      setupParameters["PhysicalUnit"].AfterChange += PhysicalUnitAfterChangeHandler;
      setupParameters["TemperatureHighLimit"].AfterChange += TemperatureHighLimitAfterChangeHandler;
      setupParameters["BatteryLowLimit"].AfterChange += BatteryLowLimitAfterChangeHandler;
      setupParameters["ModemTemperatureHighLimit"].AfterChange += ModemTemperatureHighLimitAfterChangeHandler;
      setupParameters["ModemPowerInterval"].AfterChange += ModemPowerIntervalAfterChangeHandler;
      setupParameters["TemperatureControlledModemPower"].AfterChange += TemperatureControlledModemPowerAfterChangeHandler;
      setupParameters["TimeControlledModemPower"].AfterChange += TimeControlledModemPowerAfterChangeHandler;

      setupParameters["SoundBitsPerSample"].AfterChange += NMTSoundBitsPerSampleAfterChangeHandler;
      setupParameters["SoundBitsPerSample"].BeforeChange += NMTSoundBitsPerSampleBeforeChangeHandler;
    }

    /// <summary>
    /// Each of the three stages has its own try with an empty catch, so a failure in one stage
    /// neither stops the later stages nor reaches the caller. The stages run in order: disable
    /// recording and reset the outputs, stop the UI thread, then release the streamer manager.
    /// </summary>
    public void CloseStreamer(bool undefineOutput)
    {
      try
      {
        DebugPrint.Trace("Closing Streamer");

        if (nmtSoundRecordingBlock != null)
        {
          nmtSoundRecordingBlock.Disable();
        }

        if (undefineOutput)
        {
          // OR with 2 sets that status bit and keeps the rest, so a status of 5 becomes 7.
          outputParameters["NMTStatus"].ValueInt32 |= 2;
          foreach (string outputName in StreamerStatusOutputs)
          {
            outputParameters[outputName].Undefined = true;
          }
        }

        EnableServerControlledParameters(true);
      }
      catch
      {
      }

      try
      {
        // Setting the stop flag before Join lets the UI thread's loop end; Join blocks the caller
        // until that thread has finished.
        m_StreamerInfo.StreamerUIThreadStop = true;
        if (m_StreamerInfo.StreamerUIThread != null)
        {
          m_StreamerInfo.StreamerUIThread.Join();
          m_StreamerInfo.StreamerUIThread = null;
        }
      }
      catch
      {
      }

      try
      {
        // The manager is unregistered, disposed and set to null, so a second call skips this
        // stage.
        if (m_StreamerManager != null)
        {
          m_StreamerManager.UnregisterDatasource();
          ((IDisposable) m_StreamerManager).Dispose();
          m_StreamerManager = null;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Sets or clears the busy state on every model user.
    /// </summary>
    private void ProgressIndicator(bool enable)
    {
      DebugPrint.Trace("ProcessIndicator Enable=" + enable, false);

      for (int userIndex = 0; userIndex < model.ModelUsers.Count; userIndex++)
      {
        model.ModelUsers[userIndex].WaitBusy(enable);
      }
    }

    /// <summary>
    /// Converts both byte counts to GiB and fails when either one is below the streamer manager's
    /// requirement. For example, an AvailableSpace of 5368709120 gives 5.0 GiB, which fails against
    /// a requirement of 8 and shows an error popup. An exception is shown as a message and returns
    /// false because enoughSpace starts false. The busy indicator is cleared in finally on every
    /// path.
    /// </summary>
    public bool StreamerDiskSpaceCheck(IStorageDevice sd)
    {
      bool enoughSpace = false;

      try
      {
        ProgressIndicator(true);

        double availableGB = sd.AvailableSpace / BytesPerGigabyte;
        double requiredAvailableGB = NMTStreamer.StreamerManager.AvailableFreeSpaceRequiredGB;
        double totalGB = sd.TotalSpace / BytesPerGigabyte;
        double requiredTotalGB = NMTStreamer.StreamerManager.TotalSpaceRequiredGB;

        if (availableGB < requiredAvailableGB || totalGB < requiredTotalGB)
        {
          string text = string.Format(model.Localization.GetString("GUI.StorageDeviceNotEnoughFreeSpace"), requiredAvailableGB, requiredTotalGB);
          model.QueryUser(text, PopUpButtons.Ok, PopUpSeverity.Error);
          enoughSpace = false;
        }
        else
        {
          enoughSpace = true;
        }
      }
      catch (Exception ex)
      {
        model.ShowMessage(ex.Message, PopUpSeverity.Error);
      }
      finally
      {
        ProgressIndicator(false);
      }

      return enoughSpace;
    }
  }
}
