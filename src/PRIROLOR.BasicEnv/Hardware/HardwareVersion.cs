/*
 * Holds a major and minor number that cannot change after construction. Only the two-argument
 * constructor is public.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	public class HardwareVersion
	{
		public readonly int MajorVersion;
		public readonly int MinorVersion;

		public HardwareVersion(int majorVersion, int minorVersion)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
		}

		private HardwareVersion() {}
	}
}
