/*
 * Polls hardware and front-end data on every Timer3 compute tick and turns the readings into
 * event-style outputs that other code reads by reference. AlarmData reads voltages, the door
 * contact, temperature and modem state from the utility board, records state changes with a UTC
 * timestamp, and switches modem power by a daily time window and by temperature. CicData steps a
 * per-channel state machine through three timed windows, averaging one CPB level in each and
 * exchanging a sync flag with the front end between windows. ContinuousSoundRecordingControl turns
 * the one-minute data end flag into a sound-recording trigger. Each "endOf" flag is set by one
 * Compute call and cleared at the start of the next, so a consumer sees it for exactly one tick.
 */
using PRIROLOR.BasicEnv.DebugTraces;
using System;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class for alarm functionality via the utility board (door open, mains on, ...)
    /// Normally these data are accessed via the UtilityBoardHandler class 
    /// but they are routed to outputs because of the alarm data.
    /// </summary>
    public class AlarmData : System.IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool) under a lock, so later Dispose calls skip the release block.
        /// </summary>
        protected bool disposed;
        /// <summary>
        /// Always cast to MeasurementMachineNMT where it is used, so passing any other
        /// implementation makes the constructor throw InvalidCastException.
        /// </summary>
        private IMeasurementMachine measurementMachine;
        private UtilityBoardHandler utilityBoardHandler;
        /// <summary>
        /// Compute clamps any mains, DC or battery reading at or below 10 to exactly 0, for example
        /// 8.5 becomes 0, which then counts as mains off.
        /// </summary>
        public static readonly float voltageZeroLimit = 10f; // Values lower than this are considered 0
        /// <summary>
        /// Makes voltageHigh switch on above voltageLimit + 1 and off only below voltageLimit; with
        /// the default limit of 12, a reading of 12.5 leaves the flag as it was.
        /// </summary>
        public static readonly float voltageHysteresis = 1f;

        /// <summary>
        /// Makes temperatureHigh clear only below temperatureLimit - 1; with the default of 50 a
        /// reading of 49.5 keeps the alarm set, while 48.9 clears it.
        /// </summary>
        private static readonly float temperatureHysteresis = 1f; // Degrees Celsius
        private static readonly int modemTemperatureHysteresis = 1; // Degrees Celsius

        /// <summary>
        /// Passed as the delay only on power-off calls to SetModemOn; power-on calls pass 0.
        /// </summary>
        private static readonly int powerDelayMs = 30000; // Millisecs wait times before and after power off to modem

        private float voltageLimit;
        private float temperatureLimit;
        private float modemTemperatureLimit;
        private bool modemTemperatureHigh;
        /// <summary>
        /// Never assigned in the constructor, so it stays 0 until the setter runs;
        /// TimeToTurnOffModem subtracts 60 seconds from it before comparing.
        /// </summary>
        private int modemPowerIntervalSec;
        /// <summary>
        /// The temperature helpers act only when this equals YesNo.No, and TimeToTurnOnModem checks
        /// the temperature on-point only in that same case.
        /// </summary>
        private PRIROLOR.BasicEnv.Application.YesNo temperatureControlledModemPower;
        /// <summary>
        /// Both timed helpers return false unless this equals YesNo.No.
        /// </summary>
        private PRIROLOR.BasicEnv.Application.YesNo timeControlledModemPower;
        /// <summary>
        /// Null until the first timed power-off; while it is null, each timed helper returns true
        /// as soon as its setting check passes.
        /// </summary>
        private DateTime? lastModemOffLocalTime;
        /// <summary>
        /// True from a timed power-off until TimeToTurnOnModem allows power back on; while set, the
        /// temperature power-on path in Compute is blocked.
        /// </summary>
        private bool modemOffByTime;
        /// <summary>
        /// Created once in the constructor and never replaced, so the reference returned by Outputs
        /// stays valid and shows every change Compute makes.
        /// </summary>
        private AlarmDataInOut outputs;
        /// <summary>
        /// DoorOpen
        /// </summary>
        public bool DoorOpen 
        {
            // Written straight into the shared outputs. After the door state is initialised,
            // Compute compares the next board reading with this value, so a value that disagrees
            // with the board produces a door event on the next tick.
            set {outputs.doorOpen = value;}
        }
        /// <summary>
        /// MainsOn
        /// </summary>
        public bool MainsOn 
        {
            // Same pattern as DoorOpen: a value that disagrees with the board after initialisation
            // becomes a mains event on the next tick.
            set {outputs.mainsOn = value;}
        }
        /// <summary>
        /// VoltageHigh
        /// </summary>
        public bool VoltageHigh 
        {
            // Overrides the hysteresis state that Compute keeps in outputs.voltageHigh.
            set {outputs.voltageHigh = value;}
        }
        /// <summary>
        /// TemperatureHigh
        /// </summary>
        public bool TemperatureHigh 
        {
            // Overrides the hysteresis state that Compute keeps in outputs.temperatureHigh.
            set {outputs.temperatureHigh = value;}
        }
        /// <summary>
        /// VoltageLimit
        /// </summary>
        public float VoltageLimit 
        {
            // Replaces the constructor default of 12 and takes effect at the next Compute.
            set{voltageLimit = value;}
        }
        /// <summary>
        /// TemperatureLimit
        /// </summary>
        public float TemperatureLimit 
        {
            set {temperatureLimit = value;}
        }
        /// <summary>
        /// ModemTemperatureLimit
        /// </summary>
        public float ModemTemperatureLimit 
        {
            // Defaults to 0 because the constructor does not assign it; both modem temperature
            // helpers and TimeToTurnOnModem compare against it.
            set {modemTemperatureLimit = value;}
        }
        /// <summary>
        /// ModemTemperatureHigh
        /// </summary>
        public bool ModemTemperatureHigh 
        {
            set {modemTemperatureHigh = value;}
        }
        /// <summary>
        /// ModemPowerIntervalSec
        /// </summary>
        public int ModemPowerIntervalSec
        {
            set{modemPowerIntervalSec = value;}
        }
        /// <summary>
        /// TemperatureControlledModemPower
        /// </summary>
        public PRIROLOR.BasicEnv.Application.YesNo TemperatureControlledModemPower
        {
            set{temperatureControlledModemPower = value;}
        }
        /// <summary>
        /// TimeControlledModemPower
        /// </summary>
        public PRIROLOR.BasicEnv.Application.YesNo TimeControlledModemPower
        {
            set{timeControlledModemPower = value;}
        }
        /// <summary>
        /// outputs
        /// </summary>
        public AlarmDataInOut Outputs 
        {
            // Returns the one shared instance, not a copy, so callers see later changes.
            get{ return outputs;}
        }
        /// <summary>
        /// Each flag stays false until the first valid reading of its quantity. That first reading
        /// only sets the output state, without a timestamp or end flag, so only later transitions
        /// count as events.
        /// </summary>
        private bool m_voltageHighInitialised=false;
        private bool m_mainsOnInitialised=false;
        private bool m_doorOpenInitialised=false;
        private bool m_temperatureHighInitialised=false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="measurementMachine"></param>
        public AlarmData(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            // The handler is captured once here, so Compute keeps using this board handler even
            // after Dispose clears measurementMachine.
            this.utilityBoardHandler = ((MeasurementMachineNMT) this.measurementMachine).UtilityBoardHandler;

            outputs = new AlarmDataInOut();
            
            // Defaults for the voltage and temperature alarms; the modem limit and interval are
            // left at 0 until set.
            voltageLimit = 12.0f;
            temperatureLimit = 50.0f;
            modemOffByTime = false;

            lastModemOffLocalTime = null;

            // Only the end flags are cleared here; the state and timestamp fields keep their
            // default values until Compute fills them.
            ResetDoorAlarm();
            ResetMainsAlarm();
            ResetVoltageAlarm();
            ResetTemperatureAlarm();
            ResetModemPowerAlarm();
        }

        /// <summary>
        /// CommandHandler
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        public void CommandHandler(CommandType command, System.Object data)
        {
            // Any command other than Reset and Compute is ignored.
            switch(command)
            {
                case CommandType.Reset:
                    ResetDoorAlarm();
                    ResetMainsAlarm();
                    ResetVoltageAlarm();
                    ResetTemperatureAlarm();
                    ResetModemPowerAlarm();
                    break;

                case CommandType.Compute:
                    // Unboxes data as FrontendBase.Timers, so data must be a boxed Timers value; a
                    // null or a different type throws here before the timer comparison.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                        Compute();
                    break;
            }
        }

        private void ResetDoorAlarm()
        {
            outputs.endOfDoorAlarmData = false;
        }
        private void ResetMainsAlarm()
        {
            outputs.endOfMainsAlarmData = false;
        }

        private void ResetVoltageAlarm()
        {
            outputs.endOfVoltageAlarmData = false;
        }
        private void ResetTemperatureAlarm()
        {
            outputs.endOfTemperatureAlarmData = false;
        }
        private void ResetModemPowerAlarm()
        {
            outputs.endOfModemPowerAlarmData = false;
        }
        private void Compute()
        {
            // End flags raised on the previous tick are cleared first, so a flag set later in this
            // call is visible to consumers only until the next Compute.
            if(outputs.endOfDoorAlarmData)
                ResetDoorAlarm();
            if (outputs.endOfMainsAlarmData)
                ResetMainsAlarm();

            if (outputs.endOfVoltageAlarmData)
                ResetVoltageAlarm();
            if (outputs.endOfTemperatureAlarmData)
                ResetTemperatureAlarm();
            if (outputs.endOfModemPowerAlarmData)
                ResetModemPowerAlarm();

            // Read through the same cast as the constructor; the UTC value stamps events and the
            // local value drives the modem timing.
            var currentTimeUtc = ((MeasurementMachineNMT) measurementMachine).CurrentTime;
            // DateTime's default value has Year 1, so every evaluation below waits until the
            // machine clock has been set.
            if (currentTimeUtc.Year > 1) // This indicates a valid date-time has been attained
            {
                var currentTimeLocal = ((MeasurementMachineNMT) measurementMachine).CurrentLocalTime;

                // These are out parameters, so the handler always assigns them; the NaN and -1
                // checks below skip a quantity only when the handler itself returns those values.
                float mainsVoltage = float.NaN;
                utilityBoardHandler.MainsVoltage(out mainsVoltage);
                float dcVoltage = float.NaN;
                utilityBoardHandler.DCVoltage(out dcVoltage);
                float batteryVoltage = float.NaN;
                utilityBoardHandler.BatteryVoltage(out batteryVoltage);
                int doorOpen = -1;
                utilityBoardHandler.DoorOpen(out doorOpen);
                float temperature = float.NaN;
                utilityBoardHandler.Temperature(out temperature);
                int modemOn = -1;
                utilityBoardHandler.ModemOn(out modemOn);

                // If any one of the three voltages is NaN, both the voltage alarm and the mains
                // detection are skipped for this tick.
                if(!float.IsNaN(mainsVoltage) && !float.IsNaN(dcVoltage) && !float.IsNaN(batteryVoltage))
                {
                    if (mainsVoltage <= voltageZeroLimit)
                        mainsVoltage = 0.0f;
                    if (dcVoltage <= voltageZeroLimit)
                        dcVoltage = 0.0f;
                    if (batteryVoltage <= voltageZeroLimit)
                        batteryVoltage = 0.0f;

                    // The highest of the three clamped supplies is tested. For example, mains 0,
                    // DC 13.5 and battery 12.2 give 13.5, which exceeds 12 + 1 and raises
                    // voltageHigh.
                    float voltage = Math.Max(mainsVoltage, Math.Max(dcVoltage, batteryVoltage));

                    if (!m_voltageHighInitialised)
                    {
                        m_voltageHighInitialised = true;
                        // The first state uses the upper threshold only, so a first reading
                        // between 12 and 13 starts as not high, and later readings down to 12 do
                        // not produce an event.
                        outputs.voltageHigh = voltage > voltageHysteresis + voltageLimit;
                        DebugPrint.Trace(string.Format("AlarmData.outputs.voltageHigh initialised to " + outputs.voltageHigh));
                    }
                    else
                    {
                        if(voltage > voltageLimit + voltageHysteresis && !outputs.voltageHigh)
                        {
                            outputs.voltageHigh = true;
                            outputs.voltageAlarmTime = currentTimeUtc;
                            outputs.endOfVoltageAlarmData = true;
                        }

                        // Cannot fire in the same tick as the rise above, because a voltage above
                        // limit + 1 is never below the limit.
                        if(voltage < voltageLimit && outputs.voltageHigh)
                        {
                            outputs.voltageHigh = false;
                            outputs.voltageAlarmTime = currentTimeUtc;
                            outputs.endOfVoltageAlarmData = true;
                        }
                    }

                    if (!m_mainsOnInitialised)
                    {
                        m_mainsOnInitialised = true;
                        // Mains counts as on only when the raw reading was above voltageZeroLimit,
                        // because smaller readings were clamped to 0 earlier.
                        outputs.mainsOn = mainsVoltage != 0.0f;
                        DebugPrint.Trace(string.Format("AlarmData.outputs.mainsOn initialised to " + outputs.mainsOn));
                    }
                    else
                    {
                        // Mains uses no hysteresis beyond the zero clamp, so each crossing of 10
                        // volts toggles mainsOn and raises an event.
                        if ((mainsVoltage != 0.0f) != outputs.mainsOn)
                        {
                            outputs.mainsOn = !outputs.mainsOn;
                            outputs.mainsAlarmTime = currentTimeUtc;
                            outputs.endOfMainsAlarmData = true;
                        }
                    }
                }


                if (doorOpen != -1)
                {
                    if (!m_doorOpenInitialised)
                    {
                        m_doorOpenInitialised = true;
                        // Only a reading of 1 means open; any other value except -1 is treated as
                        // closed.
                        outputs.doorOpen = doorOpen == 1;
                        DebugPrint.Trace(string.Format("AlarmData.outputs.doorOpen initialised to " + outputs.doorOpen));
                    }
                    else
                    {
                        if ((doorOpen == 1) != outputs.doorOpen)
                        {
                            outputs.doorOpen = !outputs.doorOpen;
                            outputs.doorAlarmTime = currentTimeUtc;
                            outputs.endOfDoorAlarmData = true;
                        }
                    }
                }

                if (!float.IsNaN(temperature))
                {
                    if (!m_temperatureHighInitialised)
                    {
                        m_temperatureHighInitialised = true;
                        // Unlike the running check, initialisation compares against the bare
                        // limit, so a first reading of 49.5 starts as not high.
                        outputs.temperatureHigh = temperature > temperatureLimit;
                        DebugPrint.Trace(string.Format("AlarmData.outputs.temperatureHigh initialised to " + outputs.temperatureHigh));
                    }
                    else
                    {
                        if (temperature > temperatureLimit && !outputs.temperatureHigh)
                        {
                            outputs.temperatureHigh = true;
                            outputs.temperatureAlarmTime = currentTimeUtc;
                            outputs.endOfTemperatureAlarmData = true;
                        }

                        // Together with the rise test above, this leaves a dead band from limit -
                        // 1 to limit, where temperatureHigh keeps its previous value.
                        if (temperature < temperatureLimit - temperatureHysteresis && outputs.temperatureHigh)
                        {
                            outputs.temperatureHigh = false;
                            outputs.temperatureAlarmTime = currentTimeUtc;
                            outputs.endOfTemperatureAlarmData = true;
                        }
                    }
                }

                // ModemOn==1 and ModemOn==0 are mutually exclusive as on DHAP units,
                // a capacitor ensure that when item is turned on, it remains on for approx 2ms when item is turned off.
                if (modemOn != -1 && !float.IsNaN(temperature))
                {
                    // The commanded modem state is read back from the handler and compared below
                    // with the measured state in actualEstimatedModemOn.
                    bool setModemOn = false;
                    utilityBoardHandler.GetSetModemOn(out setModemOn);
                    bool actualEstimatedModemOn = modemOn == 1;

                    // Disturbance values could toggle off the modem OFF, tis check ensures an accurate value is read.
                    if(modemOffByTime)
                    {
                        // During a timed off period, any tick that still measures the modem as on
                        // moves lastModemOffLocalTime forward, which delays the 30-second power-on
                        // check in TimeToTurnOnModem.
                        if(actualEstimatedModemOn)
                        {
                            lastModemOffLocalTime = currentTimeLocal;
                        }
                    }

                    // If Modem shoud on and Modem powered on....
                    if (setModemOn)
                    {
                        // If Timing of power-off is required....
                        if (actualEstimatedModemOn && TimeToTurnOffModem(currentTimeLocal))
                        {
                            // A timed power-off records the time and sets modemOffByTime, and the
                            // return skips the temperature checks for this tick.
                            utilityBoardHandler.SetModemOn(false, powerDelayMs);
                            lastModemOffLocalTime = currentTimeLocal;
                            modemOffByTime = true;
                            outputs.modemPowerOn = true;
                            outputs.modemPowerAlarmTime = currentTimeUtc;
                            outputs.endOfModemPowerAlarmData = true;
                            return;
                        }
                    }

                    // Or if Modem should now turn ON......and must have exceeded the time when it should remain unpowered.
                    else
                    {
                        // Only a modem switched off by time and measured off can reach
                        // TimeToTurnOnModem, which applies its own temperature and 30-second
                        // conditions.
                        if(!setModemOn && !actualEstimatedModemOn && modemOffByTime)
                        {
                            if(TimeToTurnOnModem(temperature, currentTimeLocal))
                            {
                                modemOffByTime = false; // Set to false immediately before SetModemOn because SetModemOn thread includes a finite wait....  ie. more modemThread locks could be initiated.
                                utilityBoardHandler.SetModemOn(true, 0); // Time to turn ON immediately, no wait required.
                                outputs.modemPowerOn = false;
                                outputs.modemPowerAlarmTime = currentTimeUtc;
                                outputs.endOfModemPowerAlarmData = true;
                                return;
                            }
                        }
                    }    


                    // if Modem shoud on and power on....
                    if (setModemOn)
                    {
                        // ..... but its too hot..
                        if (actualEstimatedModemOn && TempTimeToTurnOff(temperature))
                        {
                            // Reached only when neither timed branch returned. A temperature
                            // power-off leaves modemOffByTime false, so its power-on comes from
                            // TempTimeToTurnOn below, not from the timed path.
                            utilityBoardHandler.SetModemOn(false, powerDelayMs);
                            outputs.modemPowerOn = true;
                            outputs.modemPowerAlarmTime = currentTimeUtc;
                            outputs.endOfModemPowerAlarmData = true;
                            return;
                        }
                    }
                    else
                    {
                        // If Timing of power-on is required and it should now power on...
                        if (!setModemOn && !actualEstimatedModemOn && !modemOffByTime && TempTimeToTurnOn(temperature))
                        {
                            // Requires modemOffByTime to be false, so a timed off period can only
                            // be ended by the TimeToTurnOnModem branch above.
                            utilityBoardHandler.SetModemOn(true, 0);
                            outputs.modemPowerOn = false;
                            outputs.modemPowerAlarmTime = currentTimeUtc;
                            outputs.endOfModemPowerAlarmData = true;
                        }
                    }   

                } // if (modemOn != -1 && !float.IsNaN(temperature))


            } // if (currentTimeUtc.Year > 1)


        }

        /// <summary>
        /// Returns true only when the setting equals No and the temperature is below
        /// modemTemperatureLimit - 1. With a limit of 45, 43.9 powers on and 44 does not; between
        /// 44 and 45 the modem keeps its state.
        /// </summary>
        private bool TempTimeToTurnOn(float temperature)
        {
            if(temperatureControlledModemPower != Application.YesNo.No)
                return false;
            if(temperature < modemTemperatureLimit - modemTemperatureHysteresis)
            {
                DebugPrint.Trace(string.Format("TempTimeToTurnOn: Temperature {0} < ModemTemperatureLimit {1} - modemTemperatureHysteresis {2}", temperature,  modemTemperatureLimit, modemTemperatureHysteresis));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the setting equals No and the temperature is strictly above
        /// modemTemperatureLimit. Together with TempTimeToTurnOn this forms a one-degree hysteresis
        /// band.
        /// </summary>
        private bool TempTimeToTurnOff(float temperature)
        {
            if(temperatureControlledModemPower != Application.YesNo.No)
                return false;
            if(temperature > modemTemperatureLimit)
            {
                DebugPrint.Trace(string.Format("TempTimeToTurnOff: Temperature {0} > ModemTemperatureLimit {1}", temperature, modemTemperatureLimit));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Power-off is allowed at local time 01:55 once the configured interval since the last power-off has passed.
        /// </summary>
        /// <param name="currentLocalDateTime"></param>
        private bool TimeToTurnOffModem(DateTime currentLocalDateTime)
        {
            // The settings check comes before the null check, so an unset last-off time forces a
            // power-off only while timed control is active.
            if(timeControlledModemPower != Application.YesNo.No)
                return false;

            // With no recorded power-off, the first eligible tick switches off at any time of day,
            // not only in the 01:55 window.
            if(lastModemOffLocalTime == null)
            {
                DebugPrint.Trace("TimeToTurnOffModem: currentLocalDateTime==null");
                return true;
            }

            // The window covers the whole local minute 01:55, so several Timer3 ticks can fall
            // inside it. After a power-off, setModemOn is false, which keeps this branch from
            // running again until the modem is commanded on.
            bool timeAllowed = currentLocalDateTime.Hour == 1 && currentLocalDateTime.Minute == 55;

            if(!timeAllowed)
                return false;

            // The 60 seconds taken off the interval allow for ticks landing at different seconds
            // within the minute. With 86400 seconds and a last off at 01:55:10, the next day at
            // 01:55:00 is later than 01:54:10 and qualifies.
            if(currentLocalDateTime > lastModemOffLocalTime.Value.AddSeconds(modemPowerIntervalSec - 60))
            {
                DebugPrint.Trace(string.Format("TempTimeToTurnOff: local time {0:yyyy-MM-dd HH:mm:ss} > last local time {1:yyyy-MM-dd HH:mm:ss} + {2} sec", currentLocalDateTime, lastModemOffLocalTime, modemPowerIntervalSec));
                return true;
            }
            return false;
        }
        private bool TimeToTurnOnModem(float temperature, DateTime currentLocalDateTime)
        {
            if(timeControlledModemPower != Application.YesNo.No)
                return false;

            // The temperature gate applies only when the temperature setting equals No. With a
            // limit of 45, 44.5 is above 44 and blocks power-on.
            if(temperatureControlledModemPower == Application.YesNo.No)
            {
                // if ambient temperature is not lower than on-point, then don't allow powering-on 
                if(temperature > modemTemperatureLimit - modemTemperatureHysteresis) 
                    return false;
            }

            // A missing last-off time lets power-on proceed at once, once the temperature gate has
            // passed.
            if(lastModemOffLocalTime == null) // Power-on allowed as above temperature was acceptable...
            {
                DebugPrint.Trace("TimeToTurnOnModem: currentLocalDateTime == null");
                return true;
            }

            // Power-on needs more than 30 seconds since the last power-off, or since the modem was
            // last measured on while switched off by time.
            if(currentLocalDateTime > lastModemOffLocalTime.Value.AddSeconds(30))
            {
                DebugPrint.Trace(string.Format("TimeToTurnOnModem: local time {0:yyyy-MM-dd HH:mm:ss} > last local time {1:yyyy-MM-dd HH:mm:ss} + 30sec", currentLocalDateTime, lastModemOffLocalTime));
                return true;
            }
            return false;
        }

        #region interface IDisposable

        /// <summary>
        /// The finaliser calls Dispose(false), which only marks the object disposed.
        /// </summary>
        ~AlarmData()
        {
            Dispose(false);
        }
        /// <summary>
        /// Suppresses finalisation before releasing, so the finaliser will not run Dispose(false)
        /// again for this object.
        /// </summary>
        public void Dispose()
        {
            //step 2
            GC.SuppressFinalize(this);

            //step 3
            Dispose(true);
        }
        /// <summary>
        /// lock(this) serialises concurrent Dispose calls; only the measurementMachine reference is
        /// dropped, and the board handler and outputs stay reachable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock(this)
            {
                //step 5
                if(!this.disposed)
                {
                    //step 4
                    if (disposing)
                    {
                        //dispose managed objects
                        this.measurementMachine = null;
                    }

                    //step 6
                    disposed = true;
                }
            }
        }

        #endregion        
    }

    /// <summary>
    /// Class wrapping all outputs for the AlarmData class
    /// </summary>
    public class AlarmDataInOut 
    {
        // outputs
        /// <summary>
        /// DoorOpen
        /// </summary>
        public bool doorOpen;
        /// <summary>
        /// DoorAlarmTime
        /// </summary>
        public DateTime doorAlarmTime;
        /// <summary>
        /// MainsOn
        /// </summary>
        public bool mainsOn;
        /// <summary>
        /// MainsAlarmTime
        /// </summary>
        public DateTime mainsAlarmTime;
        /// <summary>
        /// VoltageHigh
        /// </summary>
        public bool voltageHigh;
        /// <summary>
        /// VoltageAlarmTime
        /// </summary>
        public DateTime voltageAlarmTime;
        /// <summary>
        /// TemperatureHigh
        /// </summary>
        public bool temperatureHigh;
        /// <summary>
        /// TemperatureAlarmTime
        /// </summary>
        public DateTime temperatureAlarmTime;
        /// <summary>
        /// ModemPowerOn
        /// </summary>
        public bool modemPowerOn;
        /// <summary>
        /// ModemPowerAlarmTime
        /// </summary>
        public DateTime modemPowerAlarmTime;
        /// <summary>
        /// EndOfDoorAlarmData
        /// </summary>
        public bool endOfDoorAlarmData;
        /// <summary>
        /// EndOfMainsAlarmData
        /// </summary>
        public bool endOfMainsAlarmData;
        /// <summary>
        /// EndOfVoltageAlarmData
        /// </summary>
        public bool endOfVoltageAlarmData;
        /// <summary>
        /// EndOfTemperatureAlarmData
        /// </summary>
        public bool endOfTemperatureAlarmData; 
        /// <summary>
        /// EndOfModemPowerAlarmData
        /// </summary>
        public bool endOfModemPowerAlarmData;
    }

    /// <summary>
    /// Runs one measurement per channel: after Start it averages a level over three consecutive
    /// windows (before, under, after), switching the front end's CIC setting on for the under
    /// window. Between windows it waits for the front end to report the sync flag for this channel.
    /// </summary>
    public class CicData : System.IDisposable
    {
        public static readonly short ReportedCicValue = -10000;
        protected bool disposed;
        private Hardware.TChannels channel;
        private IMeasurementMachine measurementMachine;
        private Application.FrontendBase frontEnd;
        /// <summary>
        /// In WaitForTrigger, nextState holds the window to enter once the front end reports sync;
        /// Idle and End wait for Start.
        /// </summary>
        private CICState state;
        private CICState nextState;
        private FreqWeight frequencyWeighting;
        private TimeWeight timeWeighting;
        private int weightingIndex;
        /// <summary>
        /// The number of Timer3 ticks counted as one second: each window lasts countMax = seconds ×
        /// samplesPerSecond ticks, for example 5 × 2 = 10 by default.
        /// </summary>
        private int samplesPerSecond;
        // Values with trigger to trigger measurement
        private const int beforeSec = 5;
        private const int underSec = 5;
        private const int afterSec = 5;
        /// <summary>
        /// count is reset when a window starts and compared for equality with countMax, so a window
        /// closes exactly on its countMax-th sample.
        /// </summary>
        private int count;
        private int countMax;
        private double leqDose;
        /// <summary>
        /// Only element [0, 19] of this channel's array is read, once per tick in IncrementDose.
        /// </summary>
        private short[,] cpbLeqInput;
        private CicDataInOut outputs;
        private enum CICState
        {
            Idle,
            WaitForTrigger,
            Before,
            Under,
            After,
            End
        }
        public PRIROLOR.BasicEnv.Application.OutputsCPB FrontendInputs
        {
            // Selects this channel's slice of the CPB output; it must be set before Start, because
            // the Before window indexes cpbLeqInput on its first tick.
            set { cpbLeqInput = value.CpbLeqOutput[(int)channel]; }
        }
        public CicDataInOut Outputs
        {
            get { return outputs; }
        }
        public PRIROLOR.BasicEnv.Application.FrontendBase FrontEnd
        {
            // Must be set before Start, because Start's Synchronization setter writes
            // frontEnd.Settings.
            set { frontEnd = value; }
        }
        public PRIROLOR.BasicEnv.Application.FreqWeight FrequencyWeighting
        {
            set 
            { 
                frequencyWeighting = value;
                // Both weighting setters recompute weightingIndex from the current pair.
                WeightingIndex();
            }
        }
        public PRIROLOR.BasicEnv.Application.TimeWeight TimeWeighting
        {
            set 
            { 
                timeWeighting = value;
                WeightingIndex();
            }
        }
        public int SamplesPerSecond
        {
            set 
            {
                samplesPerSecond = value;
            }
        }
        public CicData(Hardware.TChannels channel, IMeasurementMachine measurementMachine)
        {
            this.channel = channel;
            this.measurementMachine = measurementMachine;
            frequencyWeighting = FreqWeight.NoFreqWeight;
            timeWeighting = TimeWeight.Fast;
            WeightingIndex();
            outputs = new CicDataInOut();
            state = CICState.Idle;
            // Default rate of 2; setting SamplesPerSecond after Start changes only the windows
            // whose countMax has not been computed yet.
            samplesPerSecond = 2;
        }
        public void CommandHandler(CommandType command, System.Object data)
        {
            switch (command)
            {
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                        Compute();
                    break;              
            }
        }
        // External
        public void Start()
        {
            // Calling Start at any state restarts the sequence; each Leq result is preset to
            // -32768 until its window completes.
            outputs.startTime = ((MeasurementMachineNMT)this.measurementMachine).CurrentTime;
            outputs.leqBefore = -32768.0f;
            outputs.leqUnder = -32768.0f;
            outputs.leqAfter = -32768.0f;
            // Raises the sync request; Compute stays in WaitForTrigger until the front end echoes
            // the flag for this channel.
            Synchronization = true;
            outputs.running = true;
            nextState = CICState.Before;
            countMax = beforeSec * samplesPerSecond;
            state = CICState.WaitForTrigger;
        }
        // Internal
        private void Compute()
        {
            // Idle has no case, so ticks do nothing until Start runs.
            switch (state)
            {
                case CICState.WaitForTrigger:
                    // End of Calculation tick
                    if (Synchronization)
                    {
                        Synchronization = false;
                        state = nextState;
                        leqDose = 0.0;
                        count = 0;
                    }
                    break;
                case CICState.Before:
                    // Each tick adds one sample; with the defaults the before window closes on the
                    // 10th tick.
                    IncrementDose();
                    if (count == countMax)
                    {
                        outputs.leqBefore = CalculateLeq();
                        nextState = CICState.Under;
                        countMax = underSec * samplesPerSecond;
                        // CIC is switched on between the before and under windows and off again
                        // before the after window, each time followed by a new sync handshake.
                        frontEnd.Settings.CIC = true;
                        Synchronization = true;
                        state = CICState.WaitForTrigger;
                    }
                    break;
                case CICState.Under:
                    IncrementDose();
                    if (count == countMax)
                    {
                        outputs.leqUnder = CalculateLeq();
                        nextState = CICState.After;
                        countMax = afterSec * samplesPerSecond;
                        frontEnd.Settings.CIC = false;
                        Synchronization = true;
                        state = CICState.WaitForTrigger;
                    }
                    break;
                case CICState.After:
                    IncrementDose();
                    if (count == countMax)
                    {
                        // End holds endOfData true for one tick; the following tick clears running
                        // and endOfData and returns to Idle.
                        outputs.leqAfter = CalculateLeq();
                        state = CICState.End;
                        outputs.endOfData = true;
                    }
                    break;
                case CICState.End:
                    outputs.running = false;
                    outputs.endOfData = false;
                    state = CICState.Idle;
                    break;           
            }
        }
        // Internal
   private bool Synchronization
   {
    // Reads and writes go to different places: the getter reads the front end's output flag at
    // index 0 for this channel, while the setter writes the request into frontEnd.Settings.
    get { return ((OutputsCPB)((FrontendNMT)frontEnd).Outputs).SyncInfoOutput[(int)channel][0]; }
    set { frontEnd.Settings.SyncInfo = value; }
   }
        private void IncrementDose()
        {
            // Samples are summed after conversion by FromdB100, and CalculateLeq turns the average
            // back with TodB100 and divides by 100; two samples with converted values a and b give
            // TodB100((a + b) / 2) / 100.
            double leq = PRIROLOR.Platform.Data.DB100.FromdB100(cpbLeqInput[0, 19]);
            leqDose += leq;
            count++;
        }

   private float CalculateLeq()
        {
            // A window with no samples reports 0 instead of dividing by zero.
            if (count > 0)
                return (float)(PRIROLOR.Platform.Data.DB100.TodB100(leqDose / (double)count)/100.0);
            else
                return 0.0f;
        }
        private void WeightingIndex()
        {
            weightingIndex = (int)frequencyWeighting * 3 + (int)timeWeighting;
        }

        #region interface IDisposable

        ~CicData()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            //step 2
            GC.SuppressFinalize(this);

            //step 3
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            lock(this)
            {
                //step 5
                if(!this.disposed)
                {
                    //step 4
                    if (disposing)
                    {
                        //dispose managed objects
                        this.cpbLeqInput = null;
                        // Drops the input, front end and machine references so that later use
                        // fails instead of acting on stale objects.
                        this.frontEnd = null;
                        this.measurementMachine = null;
                    }

                    //step 6
                    disposed = true;
                }
            }
        }

        #endregion        
    }

    /// <summary> 
    /// Class wrapping all inputs and outputs for the CicData class
    /// </summary>
    public class CicDataInOut
    {
        /// <summary>
        /// Each holds -32768 from Start until its window completes, then the averaged level.
        /// </summary>
        public float leqBefore;
        public float leqUnder;
        public float leqAfter;
        public float cicLevel;
        /// <summary>
        /// True from Start until the tick after the after window ends.
        /// </summary>
        public bool running;
        public DateTime startTime;
        /// <summary>
        /// True for exactly one Compute tick after the after window completes.
        /// </summary>
        public bool endOfData;
    }
    /// <summary>
    /// Writes one trigger per Timer3 tick into soundTrigger[0], driven by the one-minute data end
    /// flag. When that flag is seen it reports Stopped, and on the following tick it reports
    /// Trigged unless the flag is still set.
    /// </summary>
    public class ContinuousSoundRecordingControl : System.IDisposable
    {
        protected bool disposed;
        private IMeasurementMachine measurementMachine;
        /// <summary>
        /// Must be assigned before the first Compute, because Compute reads its endOfData on every
        /// tick.
        /// </summary>
        private OneMinuteDataInOut oneMinuteInputs;
        ContinuousSoundRecordingControlInOut outputs;
        /// <summary>
        /// OneMinuteInputs
        /// </summary>
        public OneMinuteDataInOut OneMinuteInputs
        {
            set{oneMinuteInputs = value;}
        }
        /// <summary>
        /// Outputs
        /// </summary>
        public ContinuousSoundRecordingControlInOut Outputs
        {
            get{ return outputs;}
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ContinuousSoundRecordingControl(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            outputs = new ContinuousSoundRecordingControlInOut();
            // Only endOfData is cleared; soundTrigger already exists because the outputs
            // constructor allocated it.
            Reset();
        }
        /// <summary>
        /// CommandHandler
        /// </summary>
        public void CommandHandler(CommandType command, System.Object data)
        {
            switch(command)
            {
                case CommandType.Reset:
                    Reset();
                    break;
                
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                        Compute();
                    break;
            }
        }
        /// <summary>
        /// ResetOutputs
        /// </summary>
        public void Reset()
        {
            // Clears only endOfData; the last trigger value stays until the next Compute
            // overwrites it.
            outputs.endOfData = false;
        }
        // private methods /////////////////////////////////////////////////////
        // compute results every second
        private void Compute()
        {
            // Example trace: on tick N the one-minute flag is set, so the result is Stopped and
            // endOfData becomes true. On tick N+1 Trigged is written, but if the one-minute flag
            // is still set it is replaced by Stopped again.
            outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Idle;
            if(outputs.endOfData)
            {
                Reset();
                outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Trigged;
            }
            if(oneMinuteInputs.endOfData)
            {
                outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Stopped;
                outputs.endOfData = true;
            }
        }

        #region interface IDisposable

        /// <summary>
        /// Same disposal pattern as AlarmData: the finaliser only marks the object disposed.
        /// </summary>
        ~ContinuousSoundRecordingControl()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            //step 2
            GC.SuppressFinalize(this);

            //step 3
            Dispose(true);
        }
        /// <summary>
        /// Only the machine reference is cleared; oneMinuteInputs and outputs stay reachable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock(this)
            {
                //step 5
                if(!this.disposed)
                {
                    //step 4
                    if (disposing)
                    {
                        //dispose managed objects
                        this.measurementMachine = null;
                    }

                    //step 6
                    disposed = true;
                }
            }
        }

        #endregion        

    }
    /// <summary>
    /// Class wrapping all inputs and outputs for the ContinuousSoundRecordingControl class
    /// </summary>
    public class ContinuousSoundRecordingControlInOut 
    {
        // outputs
        /// <summary>
        /// endOfData
        /// </summary>
        public bool endOfData;
        /// <summary>
        /// soundTrigger
        /// </summary>
        public NMTSoundRecording.SoundTriggerType[] soundTrigger;

        /// <summary>
        /// Constructor
        /// </summary>
        public ContinuousSoundRecordingControlInOut()
        {
            // A single-element array that Compute updates in place at index 0, so a consumer
            // holding this array reference sees each new trigger.
            soundTrigger = new NMTSoundRecording.SoundTriggerType[1];
        }
    }
}
