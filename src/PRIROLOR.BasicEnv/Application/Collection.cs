/*
 * Declares three collection values: Setup, Output and System, numbered 0, 1 and 2.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public enum Collection
	{
		Setup,
		Output,
		System
	}
}
