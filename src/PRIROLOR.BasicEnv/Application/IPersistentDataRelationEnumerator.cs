/*
 * Narrows IEnumerator so that Current yields an IPersistentDataRelation instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataRelationEnumerator : IEnumerator
	{
        IPersistentDataRelation Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
