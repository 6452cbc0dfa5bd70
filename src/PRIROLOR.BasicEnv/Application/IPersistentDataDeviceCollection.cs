/*
 * The collection of devices, found by position, Guid or name; only the positional indexer has a
 * setter, and GetEnumerator returns the typed device enumerator.
 */
using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataDeviceCollection : ICollection
	{
        IPersistentDataDeviceEnumerator GetEnumerator();
        IPersistentDataDevice this[int index] { get; set; }
        IPersistentDataDevice this[Guid guid] { get; }
        IPersistentDataDevice this[string name] { get; }
    }
} // PRIROLOR.BasicEnv.Application
