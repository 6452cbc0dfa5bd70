/*
 * Declares static native entry points into one driver library: one pair that initializes and
 * deinitializes it, and four calls that set intensity to off, low, normal or high.
 */
using System.Runtime.InteropServices;
namespace PRIROLOR.BasicEnv.Hardware
{
    internal sealed class DllLedIntensity
    {
        /// <summary>
        /// SetLastError keeps the native error code for Marshal.GetLastWin32Error after each call.
        /// </summary>
        [DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int Init2270ulan();
		[DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int DeInit2270ulan();
		
		[DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int TraficLightIntensityOff();
		[DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int TraficLightIntensityLow();
		[DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int TraficLightIntensityNorm();
		[DllImport("uLan2270Driver.dll", SetLastError = true)]
		public static extern int TraficLightIntensityHigh();
		
		/// <summary>
		/// A private constructor blocks outside instantiation, so only the static externs are used.
		/// </summary>
		private DllLedIntensity()
		{
			
		}
    }
}
