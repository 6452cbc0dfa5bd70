/*
 * The source collection: a settable positional indexer, a read-only name indexer and a typed
 * enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataSourceCollection : ICollection
	{
        IPersistentDataSourceEnumerator GetEnumerator();
        IPersistentDataSource this[int index] { get; set; }
        IPersistentDataSource this[string name] { get; }
    }
} // PRIROLOR.BasicEnv.Application
