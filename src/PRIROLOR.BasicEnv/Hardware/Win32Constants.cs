/*
 * Publishes the Win32 error, power-state, AC line, battery flag and battery chemistry values of
 * the platform's Error and Power wrappers as constants of one class in this namespace. Because
 * they are const, their values are copied into the calling code when it is built. A caller
 * therefore has to be rebuilt to see a changed value in the wrappers.
 */
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// The Win32 error and power constants BKPowerManager uses, handed on from the Win32
	/// wrapper classes Error and Power.
	/// </summary>
	public class Win32Constants
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated; it only holds
		/// constants.
		/// </summary>
		private Win32Constants() {}

		/// <summary>
		/// Result code of a Win32 call that succeeded.
		/// </summary>
		public const int ERROR_SUCCESS = Error.ERROR_SUCCESS;

		/// <summary>
		/// Power states of a device or of the system, and the flag that forces a state change.
		/// </summary>
		public const int POWER_STATE_ON = Power.POWER_STATE_ON;
		public const int POWER_STATE_OFF = Power.POWER_STATE_OFF;
		public const int POWER_STATE_CRITICAL = Power.POWER_STATE_CRITICAL;
		public const int POWER_STATE_BOOT = Power.POWER_STATE_BOOT;
		public const int POWER_STATE_IDLE = Power.POWER_STATE_IDLE;
		public const int POWER_STATE_SUSPEND = Power.POWER_STATE_SUSPEND;
		public const int POWER_STATE_RESET = Power.POWER_STATE_RESET;
		public const int POWER_FORCE = Power.POWER_FORCE;

		/// <summary>
		/// Values for the status of the AC power line.
		/// </summary>
		public const int AC_LINE_OFFLINE = Power.AC_LINE_OFFLINE;
		public const int AC_LINE_ONLINE = Power.AC_LINE_ONLINE;
		public const int AC_LINE_BACKUP_POWER = Power.AC_LINE_BACKUP_POWER;
		public const int AC_LINE_UNKNOWN = Power.AC_LINE_UNKNOWN;

		/// <summary>
		/// Battery status flags, and the value used when the charge percentage is not known.
		/// </summary>
		public const int BATTERY_FLAG_HIGH = Power.BATTERY_FLAG_HIGH;
		public const int BATTERY_FLAG_LOW = Power.BATTERY_FLAG_LOW;
		public const int BATTERY_FLAG_CRITICAL = Power.BATTERY_FLAG_CRITICAL;
		public const int BATTERY_FLAG_CHARGING = Power.BATTERY_FLAG_CHARGING;
		public const int BATTERY_FLAG_NO_BATTERY = Power.BATTERY_FLAG_NO_BATTERY;
		public const int BATTERY_FLAG_UNKNOWN = Power.BATTERY_FLAG_UNKNOWN;
		public const int BATTERY_PERCENTAGE_UNKNOWN = Power.BATTERY_PERCENTAGE_UNKNOWN;

		/// <summary>
		/// Codes for the chemistry of the battery.
		/// </summary>
		public const int BATTERY_CHEMISTRY_ALKALINE = Power.BATTERY_CHEMISTRY_ALKALINE;
		public const int BATTERY_CHEMISTRY_NICD = Power.BATTERY_CHEMISTRY_NICD;
		public const int BATTERY_CHEMISTRY_NIMH = Power.BATTERY_CHEMISTRY_NIMH;
		public const int BATTERY_CHEMISTRY_LION = Power.BATTERY_CHEMISTRY_LION;
		public const int BATTERY_CHEMISTRY_LIPOLY = Power.BATTERY_CHEMISTRY_LIPOLY;
		public const int BATTERY_CHEMISTRY_ZINCAIR = Power.BATTERY_CHEMISTRY_ZINCAIR;
		public const int BATTERY_CHEMISTRY_UNKNOWN = Power.BATTERY_CHEMISTRY_UNKNOWN;
	}
}
