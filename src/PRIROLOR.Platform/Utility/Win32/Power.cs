/*
 * Declares Windows CE power-management interop: status constants and flag bits, the sequential
 * structs that GetSystemPowerStatusEx and GetSystemPowerStatusEx2 fill, calls to get and set the
 * system power state, and the RequestPowerNotifications/StopPowerNotifications pair whose
 * notifications use the broadcast structs. The class holds only constants and static externs and
 * cannot be instantiated.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class Power
	{
		public const int AC_LINE_OFFLINE = 0x00;
		public const int AC_LINE_ONLINE = 0x01;
		public const int AC_LINE_BACKUP_POWER = 0x02;
		public const int AC_LINE_UNKNOWN = 0xff;

		/// <summary>
		/// Battery flag values are bits that can be combined, e.g. HIGH | CHARGING = 0x09; 0xff
		/// means unknown rather than all bits set.
		/// </summary>
		public const int BATTERY_FLAG_HIGH = 0x01;
		public const int BATTERY_FLAG_LOW = 0x02;
		public const int BATTERY_FLAG_CRITICAL = 0x04;
		public const int BATTERY_FLAG_CHARGING = 0x08;
		public const int BATTERY_FLAG_CALIBRATING = 0x10;
		public const int BATTERY_FLAG_NO_BATTERY = 0x80;
		public const int BATTERY_FLAG_UNKNOWN = 0xff;

		public const int BATTERY_PERCENTAGE_UNKNOWN = 0xff;

		/// <summary>
		/// Lifetime fields are int, so unknown is -1 rather than the 0xff used by the byte fields.
		/// </summary>
		public const int BATTERY_LIFE_UNKNOWN = -1;

		public const int BATTERY_CHEMISTRY_ALKALINE = 0x01;
		public const int BATTERY_CHEMISTRY_NICD = 0x02;
		public const int BATTERY_CHEMISTRY_NIMH = 0x03;
		public const int BATTERY_CHEMISTRY_LION = 0x04;
		public const int BATTERY_CHEMISTRY_LIPOLY = 0x05;
		public const int BATTERY_CHEMISTRY_ZINCAIR = 0x06;
		public const int BATTERY_CHEMISTRY_UNKNOWN = 0xff;

		public const int POWER_STATE_ON = 0x00010000;
		public const int POWER_STATE_OFF = 0x00020000;
		public const int POWER_STATE_CRITICAL = 0x00040000;
		public const int POWER_STATE_BOOT = 0x00080000;
		public const int POWER_STATE_IDLE = 0x00100000;
		public const int POWER_STATE_SUSPEND = 0x00200000;
		public const int POWER_STATE_RESET = 0x00800000;

		public const int POWER_FORCE = 0x00001000;

		/// <summary>
		/// All 32 bits set, written unchecked because 0xffffffff exceeds int.MaxValue.
		/// </summary>
		public const int POWER_NOTIFY_ALL = unchecked((int)0xffffffff);

		public const int PBT_TRANSITION = 0x0001;
		public const int PBT_RESUME = 0x0002;
		public const int PBT_POWERSTATUSCHANGE = 0x0004;
		public const int PBT_POWERINFOCHANGE = 0x0008;

		private Power()
		{
		}

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct SYSTEM_POWER_STATUS_EX
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;

			/// <summary>
			/// Fills out the first four bytes so BatteryLifeTime starts at offset 4; the backup
			/// block then occupies offsets 12 to 23, giving a 24-byte struct.
			/// </summary>
			public byte Reserved1;

			public int BatteryLifeTime;
			public int BatteryFullLifeTime;

			public byte Reserved2;
			public byte BackupBatteryFlag;
			public byte BackupBatteryLifePercent;
			public byte Reserved3;

			public int BackupBatteryLifeTime;
			public int BackupBatteryFullLifeTime;
		}

		/// <summary>
		/// A nonzero fUpdate asks for a fresh reading from the battery driver instead of cached
		/// values; a zero return means failure.
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "GetSystemPowerStatusEx")] public static extern int GetSystemPowerStatusEx(ref SYSTEM_POWER_STATUS_EX pStatus, int fUpdate);

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct SYSTEM_POWER_STATUS_EX2
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;

			public byte Reserved1;

			public int BatteryLifeTime;
			public int BatteryFullLifeTime;

			public byte Reserved2;
			public byte BackupBatteryFlag;
			public byte BackupBatteryLifePercent;
			public byte Reserved3;

			public int BackupBatteryLifeTime;
			public int BackupBatteryFullLifeTime;

			/// <summary>
			/// These fields begin at offset 24, after the same 24-byte prefix as
			/// SYSTEM_POWER_STATUS_EX; BatteryChemistry lands at offset 52, and Pack 4 rounds the
			/// size to 56.
			/// </summary>
			public int BatteryVoltage;
			public int BatteryCurrent;
			public int BatteryAverageCurrent;
			public int BatteryAverageInterval;
			public int BatterymAHourConsumed;
			public int BatteryTemperature;
			public int BackupBatteryVoltage;
			public byte BatteryChemistry;
		}

		/// <summary>
		/// dwLen is the buffer size in bytes, normally Marshal.SizeOf of the struct, which is 56
		/// with this layout.
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "GetSystemPowerStatusEx2")] public static extern int GetSystemPowerStatusEx2(ref SYSTEM_POWER_STATUS_EX2 pStatus, int dwLen, int fUpdate);

		/// <summary>
		/// StateFlags takes a POWER_STATE_ value and Options may carry POWER_FORCE.
		/// </summary>
		[DllImport("CoreDll.dll")] public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		/// <summary>
		/// Buffer is the caller's string, which receives the state name (CE strings are UTF-16).
		/// </summary>
		[DllImport("CoreDll.dll", CharSet = CharSet.Unicode)] public static extern int GetSystemPowerState(string Buffer, int Length, ref int Flags);

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct POWER_BROADCAST
		{
			/// <summary>
			/// Message carries the PBT_ notification type; Length counts the bytes of data that
			/// follow this header.
			/// </summary>
			public int Message;
			public int Flags;
			public int Length;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct POWER_BROADCAST_POWER_INFO
		{
			public int NumLevels;
			public int BatteryLifeTime;
			public int BatteryFullLifeTime;
			public int BackupBatteryLifeTime;
			public int BackupBatteryFullLifeTime;
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
			public byte BackupBatteryFlag;
			/// <summary>
			/// Five ints fill offsets 0 to 19 and five bytes fill offsets 20 to 24, so Pack 4 pads
			/// the struct to 28 bytes.
			/// </summary>
			public byte BackupBatteryLifePercent;
		}

		/// <summary>
		/// Flags selects PBT_ types or POWER_NOTIFY_ALL; the returned handle is what
		/// StopPowerNotifications later takes.
		/// </summary>
		[DllImport("CoreDll.dll")] public static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, int Flags);

		[DllImport("CoreDll.dll")] public static extern int StopPowerNotifications(IntPtr h);
	}
}
