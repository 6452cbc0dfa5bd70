namespace PRIROLOR.BasicEnv.Hardware
{
	public static class DllLedIntensityFactory
	{
		internal static IDllLedIntensity Create()
		{
			string msg = "DllLedIntensityFactory.Create() returns ";
			IDllLedIntensity ip;
			SlmGeneration generation = SystemInfoFactory.CreateSystemInfo().SlmGeneration;
			// The comparison relies on SlmGeneration being declared in hardware order, with G4
			// and later above G3.
			if (generation <= SlmGeneration.G3)
			{
				PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace(msg + "DllLedIntensityG0G1G2G3");
				ip = new DllLedIntensityG0G1G2G3();
			}
			else
			{
				PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace(msg + "DllLedIntensityG4");
				ip = new DllLedIntensityG4();
			}
			return ip;
		}
	}
}
