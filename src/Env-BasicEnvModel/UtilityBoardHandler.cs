/*
 * Polls a utility board for mains, battery and DC voltage, temperature, door state and modem
 * power, and keeps the latest readings for other threads. PortHandler is meant to be called
 * repeatedly. It copies the requested modem state under the critical section, talks to the board
 * without holding the section, then stores all readings together under it. SetModemOn records a
 * requested modem state and a tick deadline that PortHandler waits for before switching power. The
 * getters copy single values out under the same section, where -1 and NaN mean a reading is
 * unknown.
 */
using System;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class UtilityBoardHandler : IDisposable
    {
        protected bool m_disposed;
        private CriticalSection m_criticalSection = new CriticalSection();
        private IUtilityBoard m_utilityBoard = null;
        private IParameterCollection m_outputParameters = null;
        /// <summary>
        /// Door state as stored by PortHandler: 1 is open, 0 is closed and -1 is unknown (no board,
        /// a failed read, or Reset).
        /// </summary>
        private int m_doorOpen;
        /// <summary>
        /// The float readings use NaN for unknown, so callers must test them with float.IsNaN,
        /// because NaN never compares equal.
        /// </summary>
        private float m_mainsVoltage;
        private float m_batteryVoltage;
        private float m_dcVoltage;
        private float m_temperature;
        /// <summary>
        /// Modem power as read back from the board: 1 is on, 0 is off and -1 is unknown. It stays 0
        /// until PortHandler first runs, because Reset does not touch it.
        /// </summary>
        private int m_modemOn;
        /// <summary>
        /// Requested modem power starts as true, so the first PortHandler call that finds the modem
        /// off switches it on.
        /// </summary>
        private bool m_setModemOn = true;
        /// <summary>
        /// Environment.TickCount value that must be passed before PortHandler may change modem
        /// power. It is 0 until SetModemOn is called.
        /// </summary>
        private int m_modemPowerDelayTicksMs;
                
        /// <summary>
        /// Main Role: Read all sensors from utilityboard 
        /// Methods:
        /// Constructor - Specifies object for communicating with utilityboard
        /// PortHandler - Reads all the sensors
        /// Get functions - Allow clients to get information about the sensors
        /// </summary>
        /// <param name="utilityBoard"></param>
        /// <param name="outputParameters"></param>
        [CLSCompliant(false)]
        public UtilityBoardHandler(IUtilityBoard utilityBoard, IParameterCollection outputParameters)
        {
            m_utilityBoard = utilityBoard;
            m_outputParameters = outputParameters;
        }
        
        public void Reset()
        {
            // Marks every sensor reading unknown. The modem readback and the modem request are
            // kept, and the next PortHandler call overwrites these values.
            m_criticalSection.Enter();
            m_doorOpen = -1;
            m_mainsVoltage = Single.NaN;
            m_batteryVoltage = Single.NaN;
            m_dcVoltage = Single.NaN;
            m_temperature = Single.NaN;
            m_criticalSection.Leave();
        }

        [CLSCompliant(false)]
        public void PortHandler()
        {
            // Locals start as unknown, so a missing board, a failed read or an exception still
            // stores unknown for whatever was not read.
            int	doorOpen = -1;
            float mainsVoltage = Single.NaN;
            float batteryVoltage = Single.NaN;
            float dcVoltage = Single.NaN;
            float temperature = Single.NaN;
            int modemOn = -1;
            
            // Only the request is copied under the section, and the board calls below run outside
            // it.
            m_criticalSection.Enter();
            bool setModemOn = m_setModemOn;
            m_criticalSection.Leave();

            try
            {
                // With no board or a closed one, nothing is read and the watchdog is not
                // retriggered.
                if (m_utilityBoard != null && m_utilityBoard.IsOpen)
                {
                    // Each Get call returns 0 on success. Any other value replaces its out value
                    // with NaN.
                    if (m_utilityBoard.GetMainsVoltage(out mainsVoltage) != 0)
                    {
                        mainsVoltage = Single.NaN;
                    }

                    if (m_utilityBoard.GetBatteryVoltage(out batteryVoltage) != 0)
                    {
                        batteryVoltage = Single.NaN;
                    }

                    if (m_utilityBoard.GetDcVoltage(out dcVoltage) != 0)
                    {
                        dcVoltage = Single.NaN;
                    }


                    if (m_utilityBoard.GetTemperature(out temperature) != 0)
                    {
                        temperature = Single.NaN;
                    }
                    
                    bool b = false;
                    if (m_utilityBoard.GetDoorOpenState(out b) != 0)
                    {
                        doorOpen = -1;
                    }
                    else
                    {
                        doorOpen = (b) ? 1 : 0;
                    }
                
                    bool on = false;
                    if (m_utilityBoard.GetModemPower(out on) != 0)
                    {
                        modemOn = -1;
                    }
                    else
                    {
                        modemOn = (on) ? 1 : 0;
                    }

                    // Power is switched only when the request differs from the state just read and
                    // the deadline has passed. Example: SetModemOn(false, 3000) at tick 10000 sets
                    // the deadline to 13000, so switching waits until TickCount exceeds 13000. The
                    // request stays set, so a switch that does not take effect is tried again on
                    // later calls.
                    if (setModemOn != on && Environment.TickCount > m_modemPowerDelayTicksMs)
                    {
                        DebugPrint.Trace("SetModemPower " + setModemOn.ToString(), false);
                        m_utilityBoard.SetModemPower(setModemOn);
                    }

                    // Trig WatchDog
                    m_utilityBoard.SetWatchDogEnable(false);
                    m_utilityBoard.SetWatchDogEnable(true);
                }
            }
            catch (Exception e)
            {
                // An exception ends the reads early. Values gathered before it are still stored,
                // and the rest stay unknown.
                DebugPrint.Trace("PortHandler exception: " + e.ToString(), false);
            }

            // All readings are written in one locked block, so no getter can see the set half
            // updated.
            m_criticalSection.Enter();
            m_doorOpen = doorOpen;
            m_mainsVoltage = mainsVoltage;
            m_batteryVoltage = batteryVoltage;
            m_dcVoltage = dcVoltage;
            m_temperature = temperature;
            m_modemOn = modemOn;
            m_criticalSection.Leave();
        }

        public void SetModemOn(bool on, int delayMs)
        {
            m_criticalSection.Enter();
            // The deadline is an absolute TickCount in milliseconds. A delay of 0 lets PortHandler
            // act as soon as TickCount moves past the current value.
            m_modemPowerDelayTicksMs = Environment.TickCount + delayMs;
            m_setModemOn = on;
            m_criticalSection.Leave();
        }

        /// <summary>
        /// Returns the requested modem state, not the measured one; ModemOn gives the value read
        /// back from the board.
        /// </summary>
        public void GetSetModemOn(out bool setModemOn)
        {
            m_criticalSection.Enter();
            setModemOn = m_setModemOn;
            m_criticalSection.Leave();
        }

        public void DoorOpen(out int doorOpen)
        {
            m_criticalSection.Enter();
            doorOpen = m_doorOpen;
            m_criticalSection.Leave();
        }

        public void MainsVoltage(out float mainsVoltage)
        {
            m_criticalSection.Enter();
            mainsVoltage = m_mainsVoltage;
            m_criticalSection.Leave();
        }

        public void BatteryVoltage(out float batteryVoltage)
        {
            m_criticalSection.Enter();
            batteryVoltage = m_batteryVoltage;
            m_criticalSection.Leave();
        }

        public void DCVoltage(out float dcVoltage)
        {
            m_criticalSection.Enter();
            dcVoltage = m_dcVoltage;
            m_criticalSection.Leave();
        }

        public void Temperature(out float temperature)
        {
            m_criticalSection.Enter();
            temperature = m_temperature;
            m_criticalSection.Leave();
        }

        public void ModemOn(out int modemOn)
        {
            m_criticalSection.Enter();
            modemOn = m_modemOn;
            m_criticalSection.Leave();
        }

        ~UtilityBoardHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only marks the object as disposed, under a lock on the instance; no board resource is
        /// released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                }
            }
        }
    }
}
