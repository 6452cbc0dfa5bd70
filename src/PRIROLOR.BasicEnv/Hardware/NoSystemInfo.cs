using System;

namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// System info of a machine that is neither a 22x0 nor a 22x1 instrument: nothing is known
	/// about the instrument, so type, serial number and versions are empty; only the operating
	/// system version is read.
	/// </summary>
	public class NoSystemInfo : ISystemInfo
	{
		public string InstrumentType
		{
			get {return null;}
		}

		public SlmGeneration SlmGeneration
		{
			get {return SlmGeneration.UnknownGeneration;}
		}

		public int InstrumentSerialNumber
		{
			get {return 0;}
		}

		public BuildVersion WindowsBuildVersion
		{
			get
			{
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
