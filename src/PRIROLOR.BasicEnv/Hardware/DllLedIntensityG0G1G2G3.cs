/*
 * Implements IDllLedIntensity for SLM generations up to G3 by forwarding each call to a native
 * entry point in uLan2270Driver.dll and returning its int result unchanged. LedIntensity treats 0
 * as success for every one of these calls.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	internal sealed class DllLedIntensityG0G1G2G3 : IDllLedIntensity
	{[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="Init2270ulan", SetLastError = true)]
	    public static extern int Init2270ulan();
		[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="DeInit2270ulan", SetLastError = true)]
	    public static extern int DeInit2270ulan();
		[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="TraficLightIntensityOff", SetLastError = true)]
	    public static extern int IntensityOff();
		[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="TraficLightIntensityLow", SetLastError = true)]
	    public static extern int IntensityLow();
		[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="TraficLightIntensityNorm", SetLastError = true)]
	    public static extern int IntensityNorm();
		[System.Runtime.InteropServices.DllImport("uLan2270Driver.dll", EntryPoint="TraficLightIntensityHigh", SetLastError = true)]
	    public static extern int IntensityHigh();
		
		private IDllLedIntensity DllLedIntensity()
		{
			return null;
		}

		/// <summary>
		/// LedIntensity.OpenMicroLan calls this before any intensity call. A non-zero result makes
		/// OpenMicroLan leave Open false and set Error to -1.
		/// </summary>
		public int Init()
		{
			return Init2270ulan();
		}
		
		/// <summary>
		/// LedIntensity.CloseMicroLan calls this only while Open is true. A non-zero result keeps
		/// Open true and sets Error to -2.
		/// </summary>
		public int DeInit()
		{
			return DeInit2270ulan();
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
