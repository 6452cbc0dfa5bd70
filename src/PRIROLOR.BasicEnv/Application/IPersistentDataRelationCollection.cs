/*
 * The relation collection: a settable positional indexer, a read-only name indexer and a typed
 * enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataRelationCollection : ICollection
	{
        IPersistentDataRelationEnumerator GetEnumerator();
        IPersistentDataRelation this[int index] { get; set; }
        IPersistentDataRelation this[string name] { get; }
    }
} // PRIROLOR.BasicEnv.Application
