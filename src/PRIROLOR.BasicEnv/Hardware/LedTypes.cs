/*
 * Defines the interface both DLL wrappers implement, each returning 0 on success. The LedFunction
 * and LedInstance values are cast directly into the SettingsInfo fields sent to the driver.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	internal interface IDllLedIntensity
	{
		int Init();
		int DeInit();
		int TraficLightIntensityOff();
		int TraficLightIntensityLow();
		int TraficLightIntensityNorm();
		int TraficLightIntensityHigh();
	}

	internal enum LedFunction
	{
		Off = 0,
		On = 1,
		Blink = 2
	}

	internal enum LedInstance
	{
		Red = 2,
		Yellow = 0,
		Green = 1
	}
}
