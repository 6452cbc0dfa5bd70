namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// What the instrument knows about its own hardware and software.
	/// </summary>
	public interface ISystemInfo
	{
		string InstrumentType { get; }
		SlmGeneration SlmGeneration { get; }
		int InstrumentSerialNumber { get; }
		BuildVersion WindowsBuildVersion { get; }
		HardwareVersion HardwareVersion { get; }
		int CpuClockFrequencyMhz { get; }
		IPcbInfoCollection PcbInfos { get; }
		string ServiceCode { get; }
		/// <summary>Name of the operating-system image the instrument runs (the upgrade picks the firmware file by it).</summary>
		string ImageName { get; }
	}
}
