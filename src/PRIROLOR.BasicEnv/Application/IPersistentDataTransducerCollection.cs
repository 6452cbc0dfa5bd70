/*
 * A read-only transducer collection that is indexed only by position.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTransducerCollection : ICollection
	{
        IPersistentDataTransducer this[int index] { get; }
    }
} // PRIROLOR.BasicEnv.Application
