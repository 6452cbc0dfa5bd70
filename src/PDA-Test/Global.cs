using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility.Win32;

namespace PDA_Test
{
	/// <summary>
	/// State and helpers shared by all forms of PDA-Test: the log (list, log file and serial
	/// output), the test settings, the EEPROM on the I2C bus, the registry, the identity of the
	/// instrument and the system calls of the device (power, processes, clock, soft keyboard).
	/// </summary>
	public class Global
	{
		#region Test settings and results
		public enum StopModes
		{
			Stop,
			Loop,
			Ignore
		}

		public static StopModes StopMode = StopModes.Stop;
		public static string TestMode = "";
		public static bool DebugMode = false;
		public static bool LoopAll = false;
		public static bool TestPassed = false;
		public static bool TestAbort = false;
		public static bool UIRunning = false;

		public static string BoardType = "";
		public static string CPUType = "";
		public static int PDAVersion = 0;
		public static string PDAPartNo = "";
		public static int FrontEndVersion = 0;
		public static int DisplayVersion = 0;
		public static int CameraMicVersion = 0;
		#endregion

		#region Log
		// Messages wait in LogMessages until frmMain.UpdateLog moves them to the log list and
		// sets NextMessage back to 0.
		public static string[] LogMessages = new string[1000];
		public static int NextMessage = 0;

		public static bool WriteLogFile = true;
		public static bool WriteSerial = false;
		public static StreamWriter LogFile;
		public static bool LogFileOpen = false;
		const string LogFolder = @"\temp";
		const string LogFileName = @"\temp\testlog.txt";

		/// <summary>
		/// Starts a new log file.
		/// </summary>
		public Global()
		{
			Directory.CreateDirectory(LogFolder);
			LogFile = new StreamWriter(LogFileName, false);
			LogFileOpen = true;
		}

		/// <summary>
		/// Queues a message for the log list and writes it to the log file and the serial output
		/// when these are switched on. A closed log file is created anew by the next message.
		/// </summary>
		public static void AddLog(string Message)
		{
			if (NextMessage < LogMessages.Length)
			{
				LogMessages[NextMessage] = Message;
				NextMessage++;
			}

			if (WriteSerial)
			{
				SerialMessage(Message, true);
			}

			if (WriteLogFile)
			{
				if (!LogFileOpen)
				{
					LogFile = new StreamWriter(LogFileName, false);
					LogFileOpen = true;
				}
				LogFile.WriteLine(Message);
				LogFile.Flush();
			}
		}

		/// <summary>
		/// Writes a message to the serial (debug) output of the instrument, when Force is set or
		/// writing to serial is switched on.
		/// </summary>
		public static void SerialMessage(string Message, bool Force)
		{
			if (Force || WriteSerial)
			{
				Kernel.NKDbgPrintfW(Message + "\r\n");
			}
		}
		#endregion

		#region Registry
		// Paths are written "HKLM/Key/SubKey/ValueName" (or HKCU): the last part names the value.
		private static RegistryKey OpenKey(string Path, bool Write, out string ValueName)
		{
			string[] Parts = Path.Split('/');
			RegistryKey Root;

			switch (Parts[0].ToUpper())
			{
				case "HKLM":
					Root = Microsoft.Win32.Registry.LocalMachine;
					break;
				case "HKCU":
					Root = Microsoft.Win32.Registry.CurrentUser;
					break;
				default:
					throw new ArgumentException("Unknown registry root: " + Path);
			}

			ValueName = Parts[Parts.Length - 1];
			string KeyName = String.Join("\\", Parts, 1, Parts.Length - 2);
			RegistryKey Key = Write ? Root.CreateSubKey(KeyName) : Root.OpenSubKey(KeyName);
			if (Key == null)
			{
				throw new ArgumentException("Registry key not found: " + Path);
			}
			return Key;
		}

		private static object ReadValue(string Path)
		{
			string ValueName;
			RegistryKey Key = OpenKey(Path, false, out ValueName);
			try
			{
				object Value = Key.GetValue(ValueName);
				if (Value == null)
				{
					throw new ArgumentException("Registry value not found: " + Path);
				}
				return Value;
			}
			finally
			{
				Key.Close();
			}
		}

		private static void WriteValue(string Path, object Value, RegistryValueKind Kind, bool Flush)
		{
			string ValueName;
			RegistryKey Key = OpenKey(Path, true, out ValueName);
			try
			{
				Key.SetValue(ValueName, Value, Kind);
				if (Flush)
				{
					Key.Flush();
				}
			}
			finally
			{
				Key.Close();
			}
		}

		public static void GetRegistryValue(string Path, ref uint Value)
		{
			Value = unchecked((uint)(int)ReadValue(Path));
		}

		public static void GetRegistryValue(string Path, out string Value)
		{
			Value = ReadValue(Path).ToString();
		}

		/// <summary>
		/// Reads the data of a value as bytes, whatever its type (a DWORD gives its 4 bytes, a
		/// string its UTF-16 characters); Count comes back as the number of bytes read.
		/// </summary>
		public static void GetRegistryValue(string Path, out byte[] Value, ref int Count)
		{
			object Data = ReadValue(Path);
			if (Data is int)
			{
				Value = BitConverter.GetBytes((int)Data);
			}
			else if (Data is string)
			{
				Value = Encoding.Unicode.GetBytes((string)Data + "\0");
			}
			else
			{
				Value = (byte[])Data;
			}
			Count = Value.Length;
		}

		public static void SetRegistryValue(string Path, uint Value, bool Flush)
		{
			WriteValue(Path, unchecked((int)Value), RegistryValueKind.DWord, Flush);
		}

		public static void SetRegistryValue(string Path, ref string Value, bool Flush)
		{
			WriteValue(Path, Value, RegistryValueKind.String, Flush);
		}

		/// <summary>
		/// Writes the first Count bytes of Value as a binary value.
		/// </summary>
		public static void SetRegistryValue(string Path, byte[] Value, int Count, bool Flush)
		{
			byte[] Data = new byte[Count];
			Array.Copy(Value, Data, Count);
			WriteValue(Path, Data, RegistryValueKind.Binary, Flush);
		}
		#endregion

		#region EEPROM
		// The EEPROM on the I2C bus. Fields written "with checksum" are followed by one byte that
		// holds the XOR of their bytes.
		const string I2CEEPROMName = "I2CEEPROMSupport.dll";

		[DllImport(I2CEEPROMName, EntryPoint = "InitI2CEEPROM")]
		public static extern bool InitI2CEEPROM();

		[DllImport(I2CEEPROMName, EntryPoint = "ExitI2CEEPROM")]
		public static extern bool ExitI2CEEPROM();

		[DllImport(I2CEEPROMName, EntryPoint = "ReadDataFromI2CEEPROM")]
		private static extern bool ReadDataFromI2CEEPROM(int StartAddress, byte[] DataBuffer, ref int DataLength);

		[DllImport(I2CEEPROMName, EntryPoint = "WriteDataToI2CEEPROM")]
		private static extern bool WriteDataToI2CEEPROM(int StartAddress, byte[] DataBuffer, int DataLength);

		/// <summary>
		/// Waits up to Timeout ms for the next edge of the 1 Hz output of the real-time clock on
		/// the I2C bus; the bus must be open (InitI2CEEPROM).
		/// </summary>
		[DllImport(I2CEEPROMName, EntryPoint = "WaitForRTCChange")]
		public static extern bool WaitForRTCChange(int Timeout);

		private static byte Checksum(byte[] Data, uint Length)
		{
			byte Sum = 0;
			for (int ii = 0; ii < Length; ii++)
			{
				Sum ^= Data[ii];
			}
			return Sum;
		}

		/// <summary>
		/// Reads Length bytes from Address into Data. With ChecksumOK set on entry the checksum
		/// byte after the field is read too, and ChecksumOK tells on return whether it matched.
		/// </summary>
		public static void ReadEEPROM(uint Address, ref uint Length, ref byte[] Data, ref bool ChecksumOK)
		{
			int Count = (int)Length + (ChecksumOK ? 1 : 0);
			byte[] Buffer = new byte[Count];

			if (!InitI2CEEPROM())
			{
				throw new IOException("EEPROM could not be opened");
			}
			try
			{
				if (!ReadDataFromI2CEEPROM((int)Address, Buffer, ref Count))
				{
					throw new IOException("EEPROM could not be read at 0x" + Address.ToString("X4"));
				}
			}
			finally
			{
				ExitI2CEEPROM();
			}

			Array.Copy(Buffer, Data, (int)Length);
			if (ChecksumOK)
			{
				ChecksumOK = (Buffer[Length] == Checksum(Data, Length));
			}
		}

		public static bool WriteEEPROM(uint Address, uint Length, byte[] Data, bool WithChecksum)
		{
			return WriteEEPROM(Address, Length, Data, WithChecksum, false);
		}

		/// <summary>
		/// Writes Length bytes of Data to Address, followed by their checksum when WithChecksum is
		/// set; with Verify the bytes are read back and compared. A failure is logged and gives
		/// false.
		/// </summary>
		public static bool WriteEEPROM(uint Address, uint Length, byte[] Data, bool WithChecksum, bool Verify)
		{
			int Count = (int)Length + (WithChecksum ? 1 : 0);
			byte[] Buffer = new byte[Count];
			Array.Copy(Data, Buffer, (int)Length);
			if (WithChecksum)
			{
				Buffer[Length] = Checksum(Data, Length);
			}

			bool Ok = InitI2CEEPROM();
			if (Ok)
			{
				Ok = WriteDataToI2CEEPROM((int)Address, Buffer, Count);
				if (Ok && Verify)
				{
					byte[] ReadBack = new byte[Count];
					int ReadCount = Count;
					Ok = ReadDataFromI2CEEPROM((int)Address, ReadBack, ref ReadCount);
					for (int ii = 0; Ok && ii < Count; ii++)
					{
						Ok = (ReadBack[ii] == Buffer[ii]);
					}
				}
				ExitI2CEEPROM();
			}
			if (!Ok)
			{
				AddLog("- EEPROM write failed at 0x" + Address.ToString("X4"));
			}
			return Ok;
		}

		/// <summary>
		/// The serial number at address 4 (4 bytes with checksum), or "" when none is stored.
		/// </summary>
		public static string GetSerialNumber()
		{
			uint Length = 4;
			byte[] Data = new byte[Length];
			bool ChecksumOK = true;
			ReadEEPROM(4, ref Length, ref Data, ref ChecksumOK);
			if (!ChecksumOK)
			{
				return "";
			}
			return ConvertBytes2Serial(Data).ToString("0000000");
		}

		/// <summary>
		/// The hardware version at address 12 (major, minor), or "" when none is stored.
		/// </summary>
		public static string GetHWVersion()
		{
			uint Length = 2;
			byte[] Data = new byte[Length];
			bool ChecksumOK = false;
			ReadEEPROM(12, ref Length, ref Data, ref ChecksumOK);
			if (Data[0] == 0xFF && Data[1] == 0xFF)
			{
				return "";
			}
			return Data[0].ToString() + "." + Data[1].ToString();
		}

		/// <summary>
		/// The LAN MAC (at 0x1000-16) or the USB MAC (at 0x1000-8), 6 bytes with checksum, as 12
		/// hex digits, or "" when none is stored.
		/// </summary>
		public static string GetMACAddress(bool USB)
		{
			uint Length = 6;
			byte[] Data = new byte[Length];
			bool ChecksumOK = true;
			ReadEEPROM(USB ? (uint)(0x1000 - 8) : (uint)(0x1000 - 16), ref Length, ref Data, ref ChecksumOK);
			if (!ChecksumOK)
			{
				return "";
			}
			return ConvertBytes2HexString(Data, Length);
		}

		/// <summary>
		/// Writes \Temp\PCB.txt, the record of this unit: serial number, hardware version, MAC
		/// addresses and the identification of each board present. Test results are appended to it
		/// after each test run.
		/// </summary>
		public static void MakePCBFile(string SerialNumber, string HWVersion, string LANMAC, string USBMAC)
		{
			StreamWriter sw = new StreamWriter(@"\Temp\PCB.txt", false);
			try
			{
				sw.WriteLine("Serial;" + SerialNumber);
				sw.WriteLine("HW Version;" + HWVersion);
				sw.WriteLine("LAN MAC;" + LANMAC);
				sw.WriteLine("USB MAC;" + USBMAC);

				ISystemInfo SystemInfo = SystemInfoFactory.CreateSystemInfo();
				Pcb[] Boards = new Pcb[] { Pcb.Pda, Pcb.Frontend, Pcb.Display, Pcb.CameraMic };
				foreach (Pcb Board in Boards)
				{
					IPcbInfo Info = SystemInfo.PcbInfos[Board];
					if (Info.PartNo != "")
					{
						sw.WriteLine("PCB;" + Board + ";" + Info.PartNo + ";" +
							Info.VersionNoPcb.ToString("00") + "." + Info.VersionNoMount.ToString("00") + ";" +
							Info.SupplierID.Trim() + "-" + Info.SupplierBatch.ToString("000000000") + "-" + Info.UniquePcbNo.ToString("000"));
					}
				}
			}
			finally
			{
				sw.Close();
			}
			AddLog("- PCB-file created");
		}
		#endregion

		#region Conversions
		/// <summary>
		/// The serial number as 4 bytes, most significant first.
		/// </summary>
		public static void ConvertSerial2Bytes(ref byte[] Data, uint SerialNumber)
		{
			Data[0] = (byte)(SerialNumber >> 24);
			Data[1] = (byte)(SerialNumber >> 16);
			Data[2] = (byte)(SerialNumber >> 8);
			Data[3] = (byte)SerialNumber;
		}

		public static uint ConvertBytes2Serial(byte[] Data)
		{
			return ((uint)Data[0] << 24) | ((uint)Data[1] << 16) | ((uint)Data[2] << 8) | Data[3];
		}

		/// <summary>
		/// Two hex digits per byte, e.g. "0080DA" fills 3 bytes.
		/// </summary>
		public static void ConvertHexString2Bytes(string HexString, ref byte[] Data)
		{
			for (int ii = 0; ii < Data.Length && 2 * ii + 1 < HexString.Length; ii++)
			{
				Data[ii] = Convert.ToByte(HexString.Substring(2 * ii, 2), 16);
			}
		}

		public static string ConvertBytes2HexString(byte[] Data, uint Length)
		{
			return ConvertBytes2HexString(Data, Length, 0);
		}

		/// <summary>
		/// Length bytes from Offset as upper-case hex digits, e.g. 0x12 gives "12".
		/// </summary>
		public static string ConvertBytes2HexString(byte[] Data, uint Length, uint Offset)
		{
			StringBuilder Text = new StringBuilder();
			for (uint ii = Offset; ii < Offset + Length; ii++)
			{
				Text.Append(Data[ii].ToString("X2"));
			}
			return Text.ToString();
		}

		/// <summary>
		/// A UTF-16 buffer (as the device returns text) as a string, terminating zeros included.
		/// </summary>
		public static string Unicode2AsciiString(byte[] Data)
		{
			return Encoding.Unicode.GetString(Data);
		}
		#endregion

		#region Identity and versions
		/// <summary>
		/// The device name of the instrument.
		/// </summary>
		public static string GetIdentity()
		{
			return Dns.GetHostName();
		}

		/// <summary>
		/// "Type22x1" for a G4 instrument; otherwise the instrument type of the system info, e.g.
		/// "Type2270", or "" when the instrument type is not known.
		/// </summary>
		public static string GetBoardType()
		{
			ISystemInfo SystemInfo = SystemInfoFactory.CreateSystemInfo();
			if (SystemInfo.SlmGeneration >= SlmGeneration.G4)
			{
				return "Type22x1";
			}
			return SystemInfo.InstrumentType == null ? "" : SystemInfo.InstrumentType;
		}

		/// <summary>
		/// The version of the operating system image, as "major.minor.build", e.g. "2.00.037".
		/// </summary>
		public static string GetKernelVersion()
		{
			Version Ver = Environment.OSVersion.Version;
			return Ver.Major.ToString() + "." + Ver.Minor.ToString("00") + "." + Math.Max(Ver.Build, 0).ToString("000");
		}

		// Version texts of the device; frmAbout reads the boot image (2) and the CPLD (5) the same
		// way.
		internal static int IOCTL_OEM_GET_DEVICEVER = (0x00000101 << 16) | (2001 << 2);
		const int DeviceVersionProtocol = 4;

		/// <summary>
		/// The communication protocol the device reports, or "" when it reports none.
		/// </summary>
		public static unsafe string GetProtocolType()
		{
			int Id = DeviceVersionProtocol;
			int BytesReturned = 0;
			byte[] Buffer = new byte[256];
			KernelIoControl(IOCTL_OEM_GET_DEVICEVER, new IntPtr((void*)&Id), sizeof(int), Buffer, Buffer.Length, ref BytesReturned);
			return Unicode2AsciiString(Buffer).Split('\0')[0];
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEM_INFO
		{
			public ushort wProcessorArchitecture;
			public ushort wReserved;
			public int dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public IntPtr dwActiveProcessorMask;
			public int dwNumberOfProcessors;
			public int dwProcessorType;
			public int dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		}

		[DllImport("coredll.dll", EntryPoint = "GetSystemInfo")]
		private static extern void GetSystemInfo(out SYSTEM_INFO lpSystemInfo);

		/// <summary>
		/// Processor name with level and revision, e.g. "STRONGARM 4.6".
		/// </summary>
		public static string GetCPUType()
		{
			SYSTEM_INFO Info;
			string Name;

			GetSystemInfo(out Info);
			switch (Info.dwProcessorType)
			{
				case 386: Name = "INTEL 386"; break;
				case 486: Name = "INTEL 486"; break;
				case 586: Name = "INTEL PENTIUM"; break;
				case 1824: Name = "ARM720"; break;
				case 2080: Name = "ARM820"; break;
				case 2336: Name = "ARM920"; break;
				case 2577: Name = "STRONGARM"; break;
				case 8664: Name = "AMD X8664"; break;
				case 70001: Name = "ARM 7TDMI"; break;
				default: Name = "PROCESSOR " + Info.dwProcessorType; break;
			}
			return Name + " " + Info.wProcessorLevel + "." + Info.wProcessorRevision;
		}

		/// <summary>
		/// Reads the PCB-ID of the PDA board: its version and part number.
		/// </summary>
		public static void GetPDAVersion()
		{
			IPcbInfo PDAInfo = SystemInfoFactory.CreateSystemInfo().PcbInfos[Pcb.Pda];
			PDAVersion = PDAInfo.VersionNoPcb;
			PDAPartNo = PDAInfo.PartNo;
		}

		/// <summary>
		/// The IPv4 address of the instrument, "0.0.0.0" when it has none, or "&lt;Unknown&gt;"
		/// when it cannot be read.
		/// </summary>
		public static string GetIPAddress()
		{
			try
			{
				foreach (IPAddress Address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
				{
					if (Address.AddressFamily == AddressFamily.InterNetwork)
					{
						return Address.ToString();
					}
				}
				return "0.0.0.0";
			}
			catch (Exception)
			{
				return "<Unknown>";
			}
		}
		#endregion

		#region Measurements
		/// <summary>
		/// Reads one of the four auxiliary ADC inputs of the AC97 codec, in volts.
		/// </summary>
		public static double MeasureADC(int Channel)
		{
			int ADCValue = 0;

			if (Channel < 0 || Channel > 3)
			{
				throw new ArgumentException("Illegal channel number (0-3)");
			}
			// Channel select bits: channel 2 gives (2 << 2) | 0x10 = 0x18.
			Channel = (Channel << 2) | 0x10;

			AC97.AC97Init();
			AC97.AC97RegisterWriteDll(AC97.AC97ADCControl, 0x8000 + Channel, AC97.DEV_AUDIO);			// start ADC, select channel
			AC97.AC97RegisterWriteDll(AC97.AC97FeatureCSR2, 4096 + 16, AC97.DEV_AUDIO);					// power up the converter
			AC97.AC97RegisterWriteDll(AC97.AC97ADCControl, 0x8000 + Channel + 128, AC97.DEV_AUDIO);	// restart the conversion
			// Bit 15 of the data register marks a finished conversion.
			do
			{
				System.Threading.Thread.Sleep(10);
				AC97.AC97RegisterReadDll(AC97.AC97ADCData, out ADCValue, AC97.DEV_AUDIO);
			} while ((ADCValue & 0x8000) == 0);
			AC97.AC97Deinit();

			// 10-bit result, 7.5 V full scale: 512 gives 3.75 V.
			return ((ADCValue & 0x3FF) * (3.0 * 2.5)) / (1 << 10);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct STORE_INFORMATION
		{
			public int dwStoreSize;
			public int dwFreeSize;
		}

		[DllImport("coredll.dll", EntryPoint = "GetStoreInformation")]
		private static extern bool GetStoreInformation(out STORE_INFORMATION lpsi);

		/// <summary>
		/// Free bytes of the storage memory (object store) or of the program memory.
		/// </summary>
		public static long GetFreeMemory(bool Storage)
		{
			if (Storage)
			{
				STORE_INFORMATION Info;
				if (!GetStoreInformation(out Info))
				{
					throw new IOException("Storage memory could not be read");
				}
				return Info.dwFreeSize;
			}
			Memory.MEMORYSTATUS Status = new Memory.MEMORYSTATUS();
			Status.dwLength = Marshal.SizeOf(typeof(Memory.MEMORYSTATUS));
			Memory.GlobalMemoryStatus(ref Status);
			return Status.dwAvailPhys;
		}

		[DllImport("coredll.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Unicode)]
		public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailableToCaller,
			out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);
		#endregion

		#region Time
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEM_TIME
		{
			public ushort Year;
			public ushort Month;
			public ushort DayOfWeek;
			public ushort Day;
			public ushort Hour;
			public ushort Minute;
			public ushort Second;
			public ushort Milliseconds;
		}

		public struct TIME_ZONE_INFORMATION
		{
			public int Bias;
			public string StandardName;
		}

		[DllImport("coredll.dll", EntryPoint = "SetLocalTime")]
		public static extern bool SetLocalTime(ref SYSTEM_TIME lpSystemTime);

		[DllImport("coredll.dll", EntryPoint = "GetLocalTime")]
		private static extern void GetLocalTime(out SYSTEM_TIME lpSystemTime);

		/// <summary>
		/// Date and time of the clock, which runs from the real-time clock.
		/// </summary>
		public static void GetDateTimeFromRTC(ref SYSTEM_TIME SystemTime)
		{
			GetLocalTime(out SystemTime);
		}

		/// <summary>
		/// Bias in minutes (UTC = local time + Bias) and name of the time zone.
		/// </summary>
		public static void GetTimeZoneInformation(ref TIME_ZONE_INFORMATION TZInfo)
		{
			TimeZoneInfo Zone = TimeZoneInfo.Local;
			TZInfo.Bias = -(int)Zone.BaseUtcOffset.TotalMinutes;
			TZInfo.StandardName = Zone.StandardName;
		}
		#endregion

		#region System calls
		public static int IOCTL_OEM_EXT_POWER = (0x00000101 << 16) | (2022 << 2);
		public static int IOCTL_OEM_CHARGE_ENB = (0x00000101 << 16) | (2024 << 2);
		public static int IOCTL_OEM_SET_POWEROFFFLAG = (0x00000101 << 16) | (2025 << 2);

		[DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
		public static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize,
			byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

		[DllImport("coredll.dll", EntryPoint = "SetSystemPowerState", CharSet = CharSet.Unicode)]
		public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		[DllImport("coredll.dll", EntryPoint = "TouchCalibrate")]
		public static extern bool TouchCalibrate();

		/// <summary>
		/// PROCESS_INFORMATION: filled in by CreateProcess.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo
		{
			public int Process = 0;
			public int Thread = 0;
			public int ProcessID = 0;
			public int ThreadID = 0;
		}

		[DllImport("coredll.dll", EntryPoint = "CreateProcess", CharSet = CharSet.Unicode)]
		public static extern int CreateProcess(string strImageName, string strCmdLine, IntPtr pProcessAttributes,
			IntPtr pThreadAttributes, Int32 bInheritsHandle, Int32 dwCreationFlags, IntPtr pEnvironment,
			IntPtr pCurrentDir, byte[] bArray, ProcessInfo oProc);

		public static bool SetEvent(IntPtr Event)
		{
			return Synchronisation.SetEvent(Event) != 0;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SIPINFO
		{
			public int cbSize;
			public int fdwFlags;
			public Rectangles.RECT rcVisibleDesktop;
			public Rectangles.RECT rcSipRect;
			public int dwImDataSize;
			public IntPtr pvImData;
		}

		[DllImport("coredll.dll", EntryPoint = "SipGetInfo")]
		private static extern bool SipGetInfo(ref SIPINFO pSipInfo);

		[DllImport("coredll.dll", EntryPoint = "SipSetInfo")]
		private static extern bool SipSetInfo(ref SIPINFO pSipInfo);

		/// <summary>
		/// Moves the soft keyboard so that its top left corner is at X, Y.
		/// </summary>
		public static void SetSIPPosition(int X, int Y)
		{
			SIPINFO Info = new SIPINFO();
			Info.cbSize = Marshal.SizeOf(typeof(SIPINFO));
			if (SipGetInfo(ref Info))
			{
				int Width = Info.rcSipRect.right - Info.rcSipRect.left;
				int Height = Info.rcSipRect.bottom - Info.rcSipRect.top;
				Info.rcSipRect.left = X;
				Info.rcSipRect.top = Y;
				Info.rcSipRect.right = X + Width;
				Info.rcSipRect.bottom = Y + Height;
				SipSetInfo(ref Info);
			}
		}
		#endregion
	}
}
