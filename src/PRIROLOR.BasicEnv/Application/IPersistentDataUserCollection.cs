/*
 * Extends ICollection with a typed user enumerator, a settable int indexer and a read-only lookup
 * by name.
 */
using System.Collections;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Persistent Data user collection interface
    /// </summary>
    public interface IPersistentDataUserCollection : ICollection
    {
        IPersistentDataUserEnumerator GetEnumerator();

        IPersistentDataUser this[int index] { get; set; }

        IPersistentDataUser this[string name] { get; }
    };
}
