/*
 * Narrows IEnumerator so that Current yields an IPersistentDataFunction instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataFunctionEnumerator : IEnumerator
	{
        IPersistentDataFunction Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
