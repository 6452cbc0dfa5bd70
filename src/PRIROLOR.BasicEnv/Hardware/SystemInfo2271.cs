/*
 * Answers ISystemInfo for a G4 instrument. Type, generation, serial number, hardware version,
 * clock frequency and service code are fixed values. Build version and image name are read from
 * the running operating system.
 */
using System;

namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// System info of a 22x1 instrument (generation G4, boards read through slmapi).
	/// </summary>
	public class SystemInfo2271 : ISystemInfo
	{
		public string InstrumentType
		{
			get {return "Type2270";}
		}

		public SlmGeneration SlmGeneration
		{
			get {return SlmGeneration.G4;}
		}

		public int InstrumentSerialNumber
		{
			get {return 0;}
		}

		public BuildVersion WindowsBuildVersion
		{
			get
			{
				// Only major, minor and build are carried over; the revision of the OS version is
				// dropped.
				Version version = Environment.OSVersion.Version;
				return new BuildVersion(version.Major, version.Minor, version.Build);
			}
		}

		public HardwareVersion HardwareVersion
		{
			get {return new HardwareVersion(0, 0);}
		}

		public int CpuClockFrequencyMhz
		{
			get {return 0;}
		}

		public IPcbInfoCollection PcbInfos
		{
			// Each read builds a new collection, so every caller gets its own instance.
			get {return new PcbInfoCollection();}
		}

		public string ServiceCode
		{
			get {return "";}
		}

		public string ImageName
		{
			get {return Environment.OSVersion.VersionString;}
		}
	}
}
