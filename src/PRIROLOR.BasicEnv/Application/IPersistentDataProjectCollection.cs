/*
 * The project collection: a settable positional indexer, a read-only name indexer, a typed
 * enumerator and a Sort that takes an IComparer.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataProjectCollection : ICollection
	{
        IPersistentDataProjectEnumerator GetEnumerator();
        IPersistentDataProject this[int index] { get; set; }
        IPersistentDataProject this[string name] { get; }

        void Sort(IComparer comparer);
    }
} // PRIROLOR.BasicEnv.Application
