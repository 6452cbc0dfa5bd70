/*
 * The function collection: a settable positional indexer, a read-only name indexer and a typed
 * enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataFunctionCollection : ICollection
    {
        IPersistentDataFunctionEnumerator GetEnumerator();
        IPersistentDataFunction this[int index] { get; set; }
        IPersistentDataFunction this[string name] { get; }
    }
} // PRIROLOR.BasicEnv.Application
