/*
 * Implements IDllLedIntensity for G4 and later hardware by forwarding the four intensity calls to
 * slmapi.dll. Init and DeInit make no native call and return 0, so on this hardware the open and
 * close steps in LedIntensity cannot fail there.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	internal sealed class DllLedIntensityG4 : IDllLedIntensity
	{
		[System.Runtime.InteropServices.DllImport("slmapi.dll", EntryPoint="TraficLightIntensityOff", SetLastError = true)]
	    public static extern int IntensityOff();
		[System.Runtime.InteropServices.DllImport("slmapi.dll", EntryPoint="TraficLightIntensityLow", SetLastError = true)]
	    public static extern int IntensityLow();
		[System.Runtime.InteropServices.DllImport("slmapi.dll", EntryPoint="TraficLightIntensityNorm", SetLastError = true)]
	    public static extern int IntensityNorm();
		[System.Runtime.InteropServices.DllImport("slmapi.dll", EntryPoint="TraficLightIntensityHigh", SetLastError = true)]
	    public static extern int IntensityHigh();
		
		private IDllLedIntensity DllLedIntensity()
		{
			return null;
		}

		/// <summary>
		/// Because this returns 0, the first native call OpenMicroLan makes on G4 is
		/// TraficLightIntensityOff.
		/// </summary>
		public int Init()
		{
			return 0;
		}
		
		public int DeInit()
		{
			return 0;
		}
		
		public int TraficLightIntensityOff()
		{
			return IntensityOff();
		}
		
		public int TraficLightIntensityLow()
		{
			return IntensityLow();
		}
		
		public int TraficLightIntensityNorm()
		{
			return IntensityNorm();
		}
		
		public int TraficLightIntensityHigh()
		{
			return IntensityHigh();
		}
	}
}
