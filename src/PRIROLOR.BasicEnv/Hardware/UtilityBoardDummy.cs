/*
 * Stands in for the board without any native calls: each int-returning member returns 0, IsOpen
 * always reports true, and reads give fixed values (battery 13, DC 9, mains 15, temperature 35,
 * door closed, heating off). WS and modem power are remembered, so a setter changes what its
 * getter later returns. The GPS and USB setters store values that no getter reads back. Members
 * are implemented explicitly, so they are reachable only through an IUtilityBoard reference.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
    using System.Text;

    public class UtilityBoardDummy : IUtilityBoard
    {
        /// <summary>
        /// All four flags start true, so the WS and modem getters report power on until switched
        /// off.
        /// </summary>
        private bool m_modemPowerOn = true;
        private bool m_usbPowerOn = true;
        private bool m_wsPower = true;
        private bool m_gpsPower = true;

        int IUtilityBoard.Close()
        {
            return 0;
        }

        int IUtilityBoard.ReturnsInt()
        {
            return 0;
        }

        int IUtilityBoard.GetBatteryVoltage(out float voltage)
        {
            voltage = 13;
            return 0;
        }

        int IUtilityBoard.GetDcVoltage(out float voltage)
        {
            voltage = 9;
            return 0;
        }

        int IUtilityBoard.GetDoorOpenState(out bool open)
        {
            open = false;
            return 0;
        }

        /// <summary>
        /// Reports true regardless of what SetGpsPower stored.
        /// </summary>
        int IUtilityBoard.GetGpsPower(out bool on)
        {
            on = true;
            return 0;
        }

        int IUtilityBoard.GetHeatOnState(out bool on)
        {
            on = false;
            return 0;
        }

        int IUtilityBoard.GetLedPower(out bool on)
        {
            on = false;
            return 0;
        }

        int IUtilityBoard.GetMainsVoltage(out float voltage)
        {
            voltage = 15;
            return 0;
        }

        int IUtilityBoard.GetPowerOnState(out bool occurred)
        {
            occurred = false;
            return 0;
        }

        int IUtilityBoard.GetRs232Reset(out bool reset)
        {
            reset = false;
            return 0;
        }

        int IUtilityBoard.GetTemperature(out float temperature)
        {
            temperature = 35;
            return 0;
        }

        /// <summary>
        /// Leaves the caller's buffer untouched, unlike UtilityBoard, which appends the native
        /// text.
        /// </summary>
        int IUtilityBoard.GetUnicodeErrorCodeString(string lpLanguage, int StatusCode, StringBuilder lpErrorMessageBuffer)
        {
            return 0;
        }

        /// <summary>
        /// Always reports the 280-second watchdog as on, whatever SetWatchDog280Seconds received.
        /// </summary>
        int IUtilityBoard.GetWatchDog280Seconds(out bool on)
        {
            on = true;
            return 0;
        }

        int IUtilityBoard.GetWsPower(out bool on)
        {
            on = m_wsPower;
            return 0;
        }

        int IUtilityBoard.GetModemPower(out bool on)
        {
            on = m_modemPowerOn;
            return 0;
        }

        /// <summary>
        /// True even before Open or after Close.
        /// </summary>
        bool IUtilityBoard.IsOpen
        {
            get { return true; }
        }

        int IUtilityBoard.Open()
        {
            return 0;
        }

        int IUtilityBoard.ReadIdProm(int addressInProm, out byte value)
        {
            value = 0;
            return 0;
        }

        /// <summary>
        /// The value is discarded, and ReadIdProm still returns 0 after a write.
        /// </summary>
        int IUtilityBoard.WriteIdProm(int addressInProm, byte value)
        {
            return 0;
        }

        int IUtilityBoard.ReadConfigProm(int addressInProm, out short value)
        {
            value = 0;
            return 0;
        }

        int IUtilityBoard.SetGpsPower(bool on)
        {
            // Stored only; GetGpsPower ignores this field.
            m_gpsPower = on;
            return 0;
        }

        int IUtilityBoard.SetLedPower(bool on)
        {
            return 0;
        }

        int IUtilityBoard.SetRs232Reset(bool reset)
        {
            return 0;
        }

        int IUtilityBoard.SetWatchDog280Seconds(bool on)
        {
            return 0;
        }

        int IUtilityBoard.SetWatchDogEnable(bool on)
        {
            return 0;
        }

        int IUtilityBoard.SetWsPower(bool on)
        {
            m_wsPower = on;
            return 0;
        }

        int IUtilityBoard.SetModemPower(bool on)
        {
            m_modemPowerOn = on;
            return 0;
        }

        /// <summary>
        /// The flag is stored, but the result is always false.
        /// </summary>
        bool IUtilityBoard.SetUsbPower(bool on)
        {
            m_usbPowerOn = on;
            return false;
        }
    }
}
