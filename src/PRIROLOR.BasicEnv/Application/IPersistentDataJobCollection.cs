/*
 * The child job collection: a settable positional indexer, a read-only name indexer and a typed
 * enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataJobCollection : ICollection
	{
        IPersistentDataJobEnumerator GetEnumerator();
        IPersistentDataJob this[int index] { get; set; }
        IPersistentDataJob this[string name] { get; }
	}
} // PRIROLOR.BasicEnv.Application
