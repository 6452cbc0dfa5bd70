/*
 * Narrows IEnumerator so that Current yields an IPersistentDataJob instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataJobEnumerator : IEnumerator
	{
		IPersistentDataJob Current { get; }
	}
} // PRIROLOR.BasicEnv.Application
