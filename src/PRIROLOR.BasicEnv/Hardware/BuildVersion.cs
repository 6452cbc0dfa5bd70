/*
 * Holds a major, minor and build number that cannot change after construction. The private
 * parameterless constructor leaves the three-argument constructor as the only way to create one.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	public class BuildVersion
	{
		public readonly int MajorVersion;
		public readonly int MinorVersion;
		public readonly int BuildNumber;

		public BuildVersion(int majorVersion, int minorVersion, int buildNumber)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			BuildNumber = buildNumber;
		}

		private BuildVersion() {}
	}
}
