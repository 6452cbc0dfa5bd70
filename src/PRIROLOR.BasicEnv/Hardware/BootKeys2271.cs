/*
 * Reports boot options from SystemGetBootOptions in slmapi.dll. Only AppDefinedPressed and
 * ActiveSyncPressed can be true: they test bit 2 and bit 1 of the result. The other properties
 * always return false. The native function is called again on every query, and nothing is cached.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Hardware
{
	public class BootKeys2271 : PRIROLOR.BasicEnv.Hardware.IBootKeys
	{
    const int BOOT_OPTION_ACTIVESYNC = 1;
    const int BOOT_OPTION_APP_DEFINED = 2;

    [DllImport("slmapi.dll", SetLastError=true)]
    private static extern int SystemGetBootOptions();

    public BootKeys2271()
		{ }

		//---------------------------------------
		// PRIROLOR.BasicEnv.Hardware.IBootKeys
		//---------------------------------------
		public bool CleanBootPressed
		{
			get {return false;}
		}

		public bool RestoreFactorySettingsPressed
		{
			get {return false;}
		}

		public bool TouchCalibrationPressed
		{
			get {return false;}
		}

		public bool ImageDownloadPressed
		{
			get {return false;}
		}

		public bool AppDefinedPressed
		{
			get {return ((SystemGetBootOptions() & BOOT_OPTION_APP_DEFINED) != 0);}
		}

		public bool ActiveSyncPressed
		{
			get {return ((SystemGetBootOptions() & BOOT_OPTION_ACTIVESYNC) != 0);}
		}

		public bool RndisPressed
		{
			get {return false;}
		}

		public bool UpdateApplicationPressed
		{
			get {return false;}
		}
	}
}
