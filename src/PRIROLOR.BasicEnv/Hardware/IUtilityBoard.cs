/*
 * Declares the operations callers use to drive a utility board: opening and closing it, reading
 * voltages, temperature and door, heat and power-on states, switching GPS, WS, modem, LED and USB
 * power, setting the watchdog and RS-232 reset, and reading or writing PROM cells. Each member
 * except SetUsbPower and IsOpen returns an int status and hands data back through out parameters,
 * with 0 treated as success by the implementations here.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
    using System.Text;

    public interface IUtilityBoard
	{
		int Close();

        int ReturnsInt();

		int GetBatteryVoltage( out float voltage );

		int GetDcVoltage( out float voltage );

		int GetDoorOpenState( out bool open );

		int GetGpsPower( out bool on );

		int GetHeatOnState( out bool on );

		int GetLedPower( out bool on );

		int GetMainsVoltage( out float voltage );

		int GetPowerOnState( out bool occurred );

		int GetRs232Reset( out bool reset );

		int GetTemperature( out float temperature );

		int GetUnicodeErrorCodeString( string lpLanguage, int StatusCode, StringBuilder lpErrorMessageBuffer );

		int GetWatchDog280Seconds( out bool on );

        int GetWsPower(out bool on);

        int GetModemPower(out bool on);

		/// <summary>
		/// Lets callers check whether Open succeeded before issuing other calls.
		/// </summary>
		bool IsOpen { get; }

		int Open();

		int ReadIdProm( int addressInProm, out byte value );

		int WriteIdProm( int addressInProm, byte value );

		int ReadConfigProm( int addressInProm, out short value );

		int SetGpsPower( bool on );

		int SetLedPower( bool on );

		int SetRs232Reset( bool reset );

		int SetWatchDog280Seconds( bool on );

		int SetWatchDogEnable( bool on );

        int SetWsPower(bool on);

        int SetModemPower(bool on);

        bool SetUsbPower(bool on);
	}

}
