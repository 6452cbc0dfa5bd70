/*
 * The template collection: a settable positional indexer, a read-only name indexer, a typed
 * enumerator and a Sort that takes an IComparer.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTemplateCollection : ICollection
	{
        IPersistentDataTemplateEnumerator GetEnumerator();
        IPersistentDataTemplate this[int index] { get; set; }
        IPersistentDataTemplate this[string name] { get; }

        void Sort(IComparer comparer);
    }
} // PRIROLOR.BasicEnv.Application
