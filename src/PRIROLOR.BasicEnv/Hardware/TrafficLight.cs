/*
 * Exposes one static Led per traffic-light colour. It also exposes a support flag that is copied
 * once from Led.IsLedsSupported when the type initializes.
 */
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Hardware
{
	public sealed class TrafficLight
	{
		private TrafficLight()
		{ 
		}
			
		static public readonly Led RedLed = new Led(LedInstance.Red);
		static public readonly Led YellowLed = new Led(LedInstance.Yellow);
		static public readonly Led GreenLed = new Led(LedInstance.Green);
		static public readonly bool IsLedsSupported = Led.IsLedsSupported;
	}
}
