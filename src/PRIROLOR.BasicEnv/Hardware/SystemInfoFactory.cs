/*
 * Chooses the ISystemInfo implementation by operating system type. It checks 22x1 before 22x0 and
 * falls back to NoSystemInfo when neither matches.
 */
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Hardware
{
	public class SystemInfoFactory
	{
		public static ISystemInfo CreateSystemInfo()
		{
      if (BKOperatingSystem.IsType22x1)
      {
        return new SystemInfo2271();
      }

      if (BKOperatingSystem.IsType22x0)
      {
        return new SystemInfo2270();
      }

      return new NoSystemInfo();
    }
	}
}
