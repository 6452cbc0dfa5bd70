/*
 * Defines enums for measurement mode, whether sources or receivers come first in the flow, and two
 * off/on switches.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public enum MeasurementMode
	{
		Parallel,
		Serial,
		Mixed
	}

	public enum MeasurementFlow
	{
		SourcesFirst,
		ReceiversFirst,
		Manual
	}

	public enum MeasAllPos
	{
		off,
		on
	}

	public enum MapBased
	{
		off,
		on
	}
}
