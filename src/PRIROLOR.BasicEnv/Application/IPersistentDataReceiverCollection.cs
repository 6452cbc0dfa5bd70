/*
 * The receiver collection: a settable positional indexer, a read-only name indexer and a typed
 * enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataReceiverCollection : ICollection
	{
        IPersistentDataReceiverEnumerator GetEnumerator();
        IPersistentDataReceiver this[int index] { get; set; }
        IPersistentDataReceiver this[string name] { get; }

    }
} // PRIROLOR.BasicEnv.Application
